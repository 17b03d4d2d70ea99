/*
 * Dialog code-behind whose OK and Cancel buttons only set DialogResult to true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using OrderProcess.ViewModel;
using GetOrdersLibrary;
using OrderProcess.Helpers;
using System.Windows.Interactivity;
using System.Net.NetworkInformation;

namespace OrderProcess
{
	public partial class ShippingOptionsWindow : Window
	{
		
		public ShippingOptionsWindow()
		{
			this.InitializeComponent();
            
		}
		private void OKBtn_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
			// return that value.
			this.DialogResult = true;
		}
		private void CancelBtn_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
