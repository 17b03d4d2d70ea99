using System;
using System.Windows;

namespace OrderProcess.Views
{
    /// <summary>
    /// Shows the packing slips of OrderViewModel.PackSlipPrintOrders; Print hands on to OnPrint.
    /// </summary>
    public partial class PackingSlipPrintView : Window
    {
        public PackingSlipPrintView()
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
