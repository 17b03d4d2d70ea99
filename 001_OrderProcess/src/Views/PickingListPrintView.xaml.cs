namespace OrderProcess.Views
{
    /// <summary>
    /// Shows the picking list of OrderViewModel.PickListPrintOrders before they are printed.
    /// </summary>
    public partial class PickingListPrintView : PrintView
    {
        public PickingListPrintView()
        {
            InitializeComponent();
        }
    }
}
