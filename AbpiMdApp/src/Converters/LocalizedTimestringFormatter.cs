using System;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    public class LocalizedTimestringFormatter : IMultiValueConverter
    {
        /// <summary>
        /// Input that is not a DateTime falls back to DateTime.MinValue. '/' and ':' take the
        /// separators of the culture bound as the second value.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var locCulture = (System.Globalization.CultureInfo)values[1];
            DateTime dateTime = values[0] as DateTime? ?? DateTime.MinValue;
            return dateTime.ToString("dd/MM/yyyy HH:mm", locCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
