using System;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.Messaging;

namespace OrderProcess.Helpers
{
    /// <summary>
    /// MVVM Light's ObservableObject with a message to the views.
    /// </summary>
    public class ObservableObject : GalaSoft.MvvmLight.ObservableObject
    {
        public void SendMessage(string message)
        {
            Messenger.Default.Send(message);
        }
    }

    public static class ObservableObjectExtensions
    {
        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads from the view model.
        /// </summary>
        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> property) where T : GalaSoft.MvvmLight.ObservableObject
        {
            viewModel.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
