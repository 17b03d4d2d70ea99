/*
 * Turns a boolean binding value into the text "1" for true or "0" for false; converting back is
 * not supported.
 */
using System;

namespace OrderProcess.Converters
{
    public class BooleanToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly, so the binding must supply a boxed bool.
            if ((bool)value)
                return "1";
            else
                return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
