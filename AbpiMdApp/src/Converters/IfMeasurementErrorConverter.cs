using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using AbpiMdApp.Report.Components;

namespace AbpiMdApp.Converters
{
    /// <summary>
    /// Takes the value to show and the cuff's error code. ConverterParameter is "format/kind", the kind being Systolic,
    /// Diastolic, Mean or HeartRate: the value is formatted, or replaced by the code of the error that concerns it.
    /// </summary>
    public class IfMeasurementErrorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Nothing is shown until both bound values are resolved.
            if (values.Any(v => v == null || v == DependencyProperty.UnsetValue))
            {
                return null;
            }
            string[] formatAndKind = ((string)parameter).Split('/');
            var kind = (MeasurementChartsViewModel.ValueType)Enum.Parse(typeof(MeasurementChartsViewModel.ValueType), formatAndKind[1], true);

            return MeasurementChartsViewModel.GetValueString(System.Convert.ToInt32(values[1]), kind, System.Convert.ToDouble(values[0]), formatAndKind[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
