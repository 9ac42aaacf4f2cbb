using System;
using System.Globalization;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    /// <summary>
    /// Shows a key of the Reports dictionary (such as a risk factor's, symptom's or diagnosis' key) as its text.
    /// </summary>
    public class ReportTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : Localization.Reports.Get(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
