using System;
using Interface.Model;

namespace OrderProcess.Converters
{
    /// <summary>
    /// Shows the service an order ships with: its mail class's display name, one of the names
    /// ShipServiceComparer ranks.
    /// </summary>
    public class ShipServiceDisplayConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((Orders)value).SelectedMailClass.DisplayName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
