/*
 * Dialog for editing user account settings, whose DataContext is expected to be a
 * UserSettingsViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using OrderProcess.ViewModel;

namespace OrderProcess.Views
{
	/// <summary>
	/// Interaction logic for UserAccountWindow.xaml
	/// </summary>
	public partial class UserAccountWindow : Window
	{
		public UserAccountWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The dialog closes with true only when Save returns true; when Save returns false, the
		/// window stays open.
		/// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if ((DataContext as UserSettingsViewModel).Save())
			{
				this.DialogResult = true;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
