/*
 * Turns a measured value plus left and right error codes into the text shown by a WPF
 * multi-binding. With both codes zero, it formats the value with the template given as the
 * converter parameter. It returns "N/A" when that value is zero or not a number. Otherwise both
 * codes are expanded into error lists, and the first listed kind found on either side, in a fixed
 * priority order, supplies the text. Codes holding none of those kinds still show the formatted
 * value, and any cast or format failure yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AbpiMdApp.Converters
{
    public class ABPIMeasurementErrorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null while the first binding has no value yet, before anything is cast.
            if (values[0] == DependencyProperty.UnsetValue)
                return null;

            string template = (string)parameter;

            try
            {
                // The second and third bound values must be boxed ints; any other type throws, and
                // the catch returns null.
                int leftError = (int)values[1];
                int rightError = (int)values[2];

                string errorString = string.Empty;
                // Check error values
                if(leftError == 0 && rightError == 0)
                {
                    // No error
                    if(float.TryParse(values[0].ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out float val))
                    {
                        if (val == 0)
                            return "N/A";
                        else
                            return string.Format(template, values[0]);
                    }
                    else
                    {
                        return "N/A";
                    }
                }

                List<MeasurementErrors> leftErrors = ErrorData.ErrorNumberToErrorList(leftError);
                List<MeasurementErrors> rightErrors = ErrorData.ErrorNumberToErrorList(rightError);

                // Priority order: HeartRateError, AnomalyDetected, NoOscillations, Underinflated,
                // SpikeDetected, AbpiIndexError, SystolicPressureError. For example, Underinflated
                // on the left and HeartRateError on the right gives the HeartRateError text.
                if (leftErrors.Any(x => x == MeasurementErrors.HeartRateError) || rightErrors.Any(x => x == MeasurementErrors.HeartRateError))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.HeartRateError);

                else if (leftErrors.Any(x => x == MeasurementErrors.AnomalyDetected) || rightErrors.Any(x => x == MeasurementErrors.AnomalyDetected))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AnomalyDetected);
                else if (leftErrors.Any(x => x == MeasurementErrors.NoOscillations) || rightErrors.Any(x => x == MeasurementErrors.NoOscillations))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.NoOscillations);
                else if (leftErrors.Any(x => x == MeasurementErrors.Underinflated) || rightErrors.Any(x => x == MeasurementErrors.Underinflated))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.Underinflated);
                else if (leftErrors.Any(x => x == MeasurementErrors.SpikeDetected) || rightErrors.Any(x => x == MeasurementErrors.SpikeDetected))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SpikeDetected);
                else if (leftErrors.Any(x => x == MeasurementErrors.AbpiIndexError) || rightErrors.Any(x => x == MeasurementErrors.AbpiIndexError))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AbpiIndexError);
                else if (leftErrors.Any(x => x == MeasurementErrors.SystolicPressureError) || rightErrors.Any(x => x == MeasurementErrors.SystolicPressureError))
                    errorString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SystolicPressureError);
                else
                    return string.Format(template, values[0]);

                return errorString;
            }
            catch (Exception ex)
            {
                return null;
            }


        }

        /// <summary>
        /// One-way only; throws if a binding tries to write back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
