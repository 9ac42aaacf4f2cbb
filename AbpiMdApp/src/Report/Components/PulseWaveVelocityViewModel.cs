/*
 * Exposes one measurement's pulse wave velocity results to a report view as display-ready values:
 * formatted numbers, a result brush and a footnote about missing patient data. Every getter reads
 * straight from the wrapped MeasurementData. Any change raised by the measurement or its patient
 * is forwarded as a change of all properties, so bindings re-read everything.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ElveNo;

namespace AbpiMdApp.Report.Components
{
	public class PulseWaveVelocityViewModel : INotifyPropertyChanged
	{
		private MeasurementData Measurement { get; set; }

		public string baPWVValue {
			get
			{
				// Formats to one decimal place, so 8.46 shows as 8.5, while a null value shows as
				// N/A.
				return Measurement.PWVData.baPWVValue?.ToString("N1") ?? "N/A";
			}
		}

		public string cfPWVValue {
			get
			{
				return Measurement.PWVData.PWVValue?.ToString("N1") ?? "N/A";
			}
		}

		public int? ArterialAge {
			get
			{
				return (int?)Measurement.PWVData.ArterialAge;
			}
		}

		public int? PatientHeight {
			get
			{
				return (int?)Measurement.PWVData.Height;
			}
		}

		public Brush BrushcfPWV {
			get
			{
				// Maps the measurement's interface colour to the matching application brush
				// resource; any other colour falls back to black.
				if (Measurement.BrushcfPWV == Constants.Colors.InterfaceErrorRed)
				{
					return (Brush)Application.Current.FindResource("MESIRed");
				}
				else if (Measurement.BrushcfPWV == Constants.Colors.InterfaceOkGreen)
				{
					return (Brush)Application.Current.FindResource("MESIGreen");
				}
				else if (Measurement.BrushcfPWV == Constants.Colors.InterfaceWarningYellow)
				{
					return (Brush)Application.Current.FindResource("MESIYellow");
				}

				return Brushes.Black;
			}
		}

		public string cfPWVNotAccountedFor
		{
			get
			{
				var age = string.Empty;
				var secondMissingItem = string.Empty;
				var thirdMissingItem = string.Empty;
				var message = "";
				// A null measurement or patient counts as a missing birth date here, so the
				// footnote still appears.
				if (!(Measurement?.Patient?.DateOfBirth.HasValue ?? false))
				{
					age = Localization.Reports.Get("PatientAge").ToLower();
				}
				if (!string.IsNullOrWhiteSpace(age))
				{
					// Only the age slot is ever filled; the second and third placeholders get
					// empty strings, and an empty result hides the footnote.
					message = "*" + string.Format(Localization.Reports.Get("PatientsMetadataNotAccountedFor"), age, secondMissingItem, thirdMissingItem);
				}
				return message;
			}
		}

		public PulseWaveVelocityViewModel(MeasurementData data)
		{
			Measurement = data;
			Measurement.PropertyChanged += (s, e) =>
			{
				// A null property name tells WPF bindings that every property may have changed.
				NotifyPropertyChanged(null);
			};
			// Patient is dereferenced directly, so data and its Patient must not be null when the
			// view model is built.
			Measurement.Patient.PropertyChanged += (s, e) =>
			{
				NotifyPropertyChanged(null);
			};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
