namespace OrderProcess.Views
{
    /// <summary>
    /// Shows the packing slips of OrderViewModel.PackSlipPrintOrders before they are printed.
    /// </summary>
    public partial class PackingSlipPrintView : PrintView
    {
        public PackingSlipPrintView()
        {
            InitializeComponent();
        }
    }
}
