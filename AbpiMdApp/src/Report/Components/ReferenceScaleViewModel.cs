/*
 * Supplies a report's reference scale with left and right ABI values from one measurement: whether
 * each value may be shown, its text or error message, and slider positions. Each side combines the
 * shared brachial error code with that side's ankle error code, and null measurement parts are
 * read as zero. Slider values are seeded from the measurement in the constructor and clamped to
 * the scale's range when read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ElveNo;

namespace AbpiMdApp.Report.Components
{
	public class ReferenceScaleViewModel : INotifyPropertyChanged
	{
		public bool ShowRightABIValue { get => ShowABIValue(Measurement?.MeasurementErrors?.BrachialError ?? 0, Measurement?.MeasurementErrors?.RightAnkleError ?? 0, Measurement?.RightAbpi ?? 0);  }
		public bool ShowLeftABIValue { get => ShowABIValue(Measurement?.MeasurementErrors?.BrachialError ?? 0, Measurement?.MeasurementErrors?.LeftAnkleError ?? 0, Measurement?.LeftAbpi ?? 0);  }
		public string RightABI { get => GetABIValueString(Measurement?.MeasurementErrors?.BrachialError ?? 0, Measurement?.MeasurementErrors?.RightAnkleError ?? 0, Measurement?.RightAbpi ?? 0, "{0:F2}");  }

		private double rightABISliderValue = 0.6;
		public double RightABISliderValue
		{
			get
			{
				// Clamps to the 0.6 to 1.6 scale: 0.45 reads as 0.6, 1.9 as 1.6 and 1.05 stays
				// unchanged, while the field keeps the raw value.
				return rightABISliderValue < 0.6 ? 0.6 : rightABISliderValue > 1.6 ? 1.6 : rightABISliderValue;
			}
			set
			{
				rightABISliderValue = value;
				NotifyPropertyChanged("RightABISliderValue");
			}
		}

		private double leftABISliderValue = 0.6;
		public double LeftABISliderValue
		{
			get
			{
				return leftABISliderValue < 0.6 ? 0.6 : leftABISliderValue > 1.6 ? 1.6 : leftABISliderValue;
			}
			set
			{
				leftABISliderValue = value;
				NotifyPropertyChanged("LeftABISliderValue");
			}
		}
		public string LeftABI { get => GetABIValueString(Measurement?.MeasurementErrors?.BrachialError ?? 0, Measurement?.MeasurementErrors?.LeftAnkleError ?? 0, Measurement?.LeftAbpi ?? 0, "{0:F2}");  }

		private MeasurementData Measurement { get; set; }

		public ReferenceScaleViewModel(MeasurementData data)
		{
			Measurement = data;
			// Seeds the sliders from the measured ABI values; the getters clamp them, so an ABI of
			// 0 still puts the slider at 0.6.
			LeftABISliderValue = Measurement.LeftAbpi;
			RightABISliderValue = Measurement.RightAbpi;
		}

		private bool ShowABIValue(int brachialError, int ankleError, double value)
		{
			//Show the value if there is no error and the value is non-zero.
			var showValue = true;
			if (brachialError == 0 && ankleError == 0)
			{
				float parsedValue;
				// A value that fails to parse is treated like zero and hidden.
				var result = float.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue);
				if (result)
				{
					if (parsedValue == 0)
					{
						showValue = false;
					}
				}
				else
				{
					showValue = false;
				}
			}
			else
			{
				showValue = false;
			}
			return showValue;
		}

		private string GetABIValueString(int brachialError, int ankleError, double value, string formatString = "{0:F2}")
		{
			var errorMessagesString = string.Empty;

			// With no error on either cuff, a zero or unparseable value gives N/A and anything
			// else is formatted, so 0.876 with F2 becomes 0.88.
			if (brachialError == (int)MeasurementErrors.None && ankleError == (int)MeasurementErrors.None)
			{
				float parsedValue;
				var result = float.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue);
				if (result)
				{
					if (parsedValue == 0)
					{
						return "N/A";
					}
					else
					{
						return string.Format(formatString, value);
					}
				}
				else
				{
					return "N/A";
				}				
			}

			// Each error number is converted into a list of errors so both cuffs can be checked
			// for one error type.
			List<MeasurementErrors> listBrachialErrors = ErrorData.ErrorNumberToErrorList(brachialError);
			List<MeasurementErrors> listAnkleErrors = ErrorData.ErrorNumberToErrorList(ankleError);

			// Heart rate is checked on its own; its message survives only if no error in the chain
			// below matches, because a match there overwrites it.
			if (listBrachialErrors.Any(x => x == MeasurementErrors.HeartRateError) || listAnkleErrors.Any(x => x == MeasurementErrors.HeartRateError))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.HeartRateError);
			}
			// The chain takes the first matching error in this priority order, from anomaly down
			// to systolic pressure.
			if (listBrachialErrors.Any(x => x == MeasurementErrors.AnomalyDetected) || listAnkleErrors.Any(x => x == MeasurementErrors.AnomalyDetected))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AnomalyDetected);
			}

			else if (listBrachialErrors.Any(x => x == MeasurementErrors.NoOscillations) || listAnkleErrors.Any(x => x == MeasurementErrors.NoOscillations))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.NoOscillations);
			}
			else if (listBrachialErrors.Any(x => x == MeasurementErrors.Underinflated) || listAnkleErrors.Any(x => x == MeasurementErrors.Underinflated))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.Underinflated);
			}
			else if (listBrachialErrors.Any(x => x == MeasurementErrors.SpikeDetected) || listAnkleErrors.Any(x => x == MeasurementErrors.SpikeDetected))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SpikeDetected);
			}
			else if (listBrachialErrors.Any(x => x == MeasurementErrors.AbpiIndexError) || listAnkleErrors.Any(x => x == MeasurementErrors.AbpiIndexError))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AbpiIndexError);
			}
			else if (listBrachialErrors.Any(x => x == MeasurementErrors.SystolicPressureError) || listAnkleErrors.Any(x => x == MeasurementErrors.SystolicPressureError))
			{
				errorMessagesString = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SystolicPressureError);
			}
			else if (string.IsNullOrEmpty(errorMessagesString))
			{
				return string.Format(formatString, value);
			}
			return errorMessagesString;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
