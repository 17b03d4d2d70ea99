using System.Windows.Input;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// One entry of the orders grid's context menu.
    /// </summary>
    public class ContextMenuIemModel
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
    }
}
