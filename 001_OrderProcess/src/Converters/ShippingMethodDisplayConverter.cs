/*
 * Converts a ShippingMethodType value into the text of its Description attribute for display in a
 * binding; ConvertBack passes values through unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using Interface.Model;

namespace OrderProcess.Converters
{
    public class ShippingMethodDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // value must be non-null and its text must name a ShippingMethodType member that
            // carries a DescriptionAttribute; the first such attribute supplies the text.
            DescriptionAttribute da =
                (typeof (ShippingMethodType).GetMember(value.ToString())[0].GetCustomAttributes(
                    typeof (DescriptionAttribute), false)[0] as DescriptionAttribute);
            return da.Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // The display text is returned as-is and is not mapped back to an enum value.
            return value;
        }
    }
}
