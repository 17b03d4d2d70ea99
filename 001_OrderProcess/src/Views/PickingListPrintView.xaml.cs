using System;
using System.Windows;

namespace OrderProcess.Views
{
    /// <summary>
    /// Shows the picking list of OrderViewModel.PickListPrintOrders; Print hands on to OnPrint.
    /// </summary>
    public partial class PickingListPrintView : Window
    {
        public PickingListPrintView()
        {
            InitializeComponent();
        }

        public Action OnPrint { get; set; }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            OnPrint();
            DialogResult = true;
        }
    }
}
