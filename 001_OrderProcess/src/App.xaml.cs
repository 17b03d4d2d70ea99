using System.Windows;
using System.Windows.Threading;
using OrderProcess.ViewModel;

namespace OrderProcess
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Unhandled UI exceptions are shown on the message line and logged instead of ending the
        /// program.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ViewModelLocator.OrderViewModel.OnUnhandledException(e.Exception);
            e.Handled = true;
        }
    }
}
