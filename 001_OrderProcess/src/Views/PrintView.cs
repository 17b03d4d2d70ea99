using System;
using System.Windows;

namespace OrderProcess.Views
{
    /// <summary>
    /// A print preview dialog: its Print button hands on to OnPrint and closes the dialog.
    /// </summary>
    public class PrintView : Window
    {
        public Action OnPrint { get; set; }

        protected void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            OnPrint();
            DialogResult = true;
        }
    }
}
