/*
 * Lower-cases string values for display using the current culture's casing rules. Any other value,
 * including null, passes through unchanged, and converting back always yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    public class StringToLowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is string)
                return ((string)value).ToLower();

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
