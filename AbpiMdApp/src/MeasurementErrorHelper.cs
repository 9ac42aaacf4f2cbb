/*
 * Turns a MeasurementErrors value into text for display or for a code column. GetErrorDescription
 * returns a localized message looked up by a key that matches the enum member's name. GetErrorCode
 * returns a short fixed code instead. Both switches list the same twelve device errors. Any other
 * value falls to a generic result: the UnknownError text, or "N/A".
 */
namespace AbpiMdApp
{
    public static class MeasurementErrorHelper
    {
        /// <summary>
        /// Returns null for None, so callers can treat a null result as "no error to show".
        /// </summary>
        public static string GetErrorDescription(MeasurementErrors error)
        {
            switch (error)
            {
                #region Device Errors
                case MeasurementErrors.NoOscillations:	
                    return Localization.Get("NoOscillations");
                case MeasurementErrors.AnomalyDetected: 
                    return Localization.Get("AnomalyDetected");
                case MeasurementErrors.Underinflated:
                    return Localization.Get("Underinflated");
                case MeasurementErrors.HeartRateError:
                    return Localization.Get("HeartRateError");
                case MeasurementErrors.AbpiIndexError:
                    return Localization.Get("AbpiIndexError");
                case MeasurementErrors.InflationError:
                    return Localization.Get("InflationError");
                case MeasurementErrors.DeflationTooFast:
                    return Localization.Get("DeflationTooFast");
                case MeasurementErrors.SystolicPressureError:
                    return Localization.Get("SystolicPressureError");
                case MeasurementErrors.DiastolicPressureError:
                    return Localization.Get("DiastolicPressureError");
                case MeasurementErrors.MeanPressureError:
                    return Localization.Get("MeanPressureError");
                case MeasurementErrors.SpikeDetected:
                    return Localization.Get("SpikeDetected");
                case MeasurementErrors.MeasurementTerminated:
                    return Localization.Get("MeasurementTerminated");
                // None is the only member that yields no text at all; it is not routed to
                // UnknownError.
                case MeasurementErrors.None:
                    return null;
                #endregion
                // Any value not listed above, such as a new enum member, gets the UnknownError
                // message rather than an exception.
                default:
                    return Localization.Get("UnknownError");
            }
        }
        /// <summary>
        /// Codes are plain literals and are not localized. The first member maps to "PAD" rather
        /// than an E-number, and E2 to E12 follow in switch order.
        /// </summary>
        public static string GetErrorCode(MeasurementErrors error)
        {
            switch (error)
            {
                case MeasurementErrors.NoOscillations: return "PAD";
                case MeasurementErrors.AnomalyDetected: return "E2";
                case MeasurementErrors.Underinflated: return "E3";
                case MeasurementErrors.HeartRateError: return "E4";
                case MeasurementErrors.AbpiIndexError: return "E5";
                case MeasurementErrors.InflationError: return "E6";
                case MeasurementErrors.DeflationTooFast: return "E7";
                case MeasurementErrors.SystolicPressureError: return "E8";
                case MeasurementErrors.DiastolicPressureError: return "E9";
                case MeasurementErrors.MeanPressureError: return "E10";
                case MeasurementErrors.SpikeDetected: return "E11";
                case MeasurementErrors.MeasurementTerminated: return "E12";
                // None and any unlisted value both give "N/A".
                default: return "N/A";
            }
        }
    }
}
