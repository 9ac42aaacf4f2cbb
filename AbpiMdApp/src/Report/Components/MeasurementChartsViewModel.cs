/*
 * Builds the chart data and pressure labels for one arm-and-ankles measurement report. The
 * constructor does all the work: it formats each site's pressures through GetValueString, detrends
 * the brachial and both ankle pressure series in parallel, and turns them into point collections.
 * From those series it cuts a window around the arm's peak for the waveform charts. It scales the
 * oscillation and waveform chart heights against a shared maximum. MeasurementsMatch compares
 * later data against the stored copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using AbpiMdApp.App_GlobalResources;

namespace AbpiMdApp.Report.Components
{
	public class MeasurementChartsViewModel : INotifyPropertyChanged
	{
		public int GraphHeightArm { get; set; }
		public int GraphHeightLeftLeg { get; set; }
		public int GraphHeightRigthLeg { get; set; }
		private ReportMeasurementData Measurement { get; set; }
		public string ArmSystolicPressure { get; set; }
		public string ArmDiastolicPressure { get; set; }
		public string LeftLegSystolicPressure { get; set; }
		public string LeftLegDiastolicPressure { get; set; }
		public string RightLegSystolicPressure { get; set; }
		public string RightLegDiastolicPressure { get; set; }
		/// <summary>
		/// Zero width collapses the oscillation column; a star width lets it take the remaining
		/// space. HasOscilationGraphs defaults to true and is set true again by the constructor.
		/// </summary>
		public GridLength OscillationGraphColumnWidth
		{
			get
			{
				if (!HasOscilationGraphs)
					return new GridLength(0);
				else
					return new GridLength(1,GridUnitType.Star);
			}
		}
		public bool HasOscilationGraphs { get; set; } = true;
		public PointCollection ArmOscilations { get; set; }
		public double armChartHeight { get; set; }

		public PointCollection LeftLegOscilations { get; set; }
		public double leftLegChartHeight { get; set; }
		public PointCollection RightLegOscilations { get; set; }
		public double rightLegChartHeight { get; set; }

		public PointCollection ArmWaveforms { get; set; }
		public double armWaveformChartHeight { get; set; }

		public PointCollection LeftLegWaveforms { get; set; }
		public double leftLegWaveformChartHeight { get; set; }
		public PointCollection RightLegWaveforms { get; set; }
		public double rightLegWaveformChartHeight { get; set; }
		public string armChartOrigin { get; set; }

		public string leftLegChartOrigin { get; set; }
		public string rightLegChartOrigin { get; set; }

		public string armWaveformChartOrigin { get; set; }
		public string leftLegWaveformChartOrigin { get; set; }
		public string rightLegWaveformChartOrigin { get; set; }


		public string RightSmartArmSystolicPressure { get; set; }
		public string RightSmartArmDiastolicPressure { get; set; }
		public string LeftSmartArmSystolicPressure { get; set; }
		public string LeftSmartArmDiastolicPressure { get; set; }
		public bool IsPadError { get; set; } = true;
		public bool IsBrachialOnly { get; set; }
		public bool IsLeftArm { get; set; }
		public bool IsRightArm { get; set; }
		private bool _hasSmartArmData;
		/// <summary>
		/// This is the only property whose setter raises PropertyChanged, so changes to the other
		/// properties after binding are not signalled.
		/// </summary>
		public bool HasSmartArmData
		{
			get => _hasSmartArmData;
			set
			{
				_hasSmartArmData = value;
				NotifyPropertyChanged("HasSmartArmData");
			}
		}

		public string ArmColor { get; set; }
		public string ChosenArm { get; set; }
		/// <summary>
		/// With null data the constructor returns at once. IsLeftArm and IsRightArm are then both
		/// false, HasOscilationGraphs keeps its default of true, every pressure string and point
		/// collection stays null, and Measurement stays null.
		/// </summary>
		public MeasurementChartsViewModel(ReportMeasurementData data, bool HasBothArms)
		{
			IsLeftArm = data != null && data.IsLeftArmMeasurement;
			if (data == null)
			{
				return;
			}

			IsRightArm = !IsLeftArm;
			// The colour is #FDDA0A for a left-arm measurement and #E9262A otherwise, matching the
			// localized ChosenArm label set just below.
			ArmColor = "#FDDA0A";
			if (!IsLeftArm)
				ArmColor = "#E9262A";

			ChosenArm = IsLeftArm ? Strings.LeftArm2 : Strings.RightArm2;

			// A new ReportMeasurementData is built from data and kept privately, and every later
			// read goes through it. MeasurementsMatch also relies on it.
			Measurement = new ReportMeasurementData(data);
			HasOscilationGraphs = true;

			ArmSystolicPressure = GetValueString(Measurement.MeasurementErrors.BrachialError, ValueType.Systolic, Measurement.EndBrachialPressure.SystolicPressure);
			ArmDiastolicPressure = GetValueString(Measurement.MeasurementErrors.BrachialError, ValueType.Diastolic, Measurement.EndBrachialPressure.DiastolicPressure);

      LeftLegSystolicPressure = GetValueString(Measurement.MeasurementErrors.LeftAnkleError, ValueType.Systolic, Measurement.EndLeftAnklePressure.SystolicPressure);
			LeftLegDiastolicPressure = GetValueString(Measurement.MeasurementErrors.LeftAnkleError, ValueType.Diastolic, Measurement.EndLeftAnklePressure.DiastolicPressure);

			RightLegSystolicPressure = GetValueString(Measurement.MeasurementErrors.RightAnkleError, ValueType.Systolic, Measurement.EndRightAnklePressure.SystolicPressure);
			RightLegDiastolicPressure = GetValueString(Measurement.MeasurementErrors.RightAnkleError, ValueType.Diastolic, Measurement.EndRightAnklePressure.DiastolicPressure);

			// A missing smart-arm pressure becomes 0, which GetValueString shows as "N/A" when
			// that site has no error.
			RightSmartArmDiastolicPressure = GetValueString(Measurement.MeasurementErrors.RightSmartArmError, ValueType.Diastolic, Measurement.RightSmartArmBrachialPressure?.DiastolicPressure ?? 0);
			RightSmartArmSystolicPressure = GetValueString(Measurement.MeasurementErrors.RightSmartArmError, ValueType.Systolic, Measurement.RightSmartArmBrachialPressure?.SystolicPressure ?? 0);
			LeftSmartArmDiastolicPressure = GetValueString(Measurement.MeasurementErrors.LeftSmartArmError, ValueType.Diastolic, Measurement.LeftSmartArmBrachialPressure?.DiastolicPressure ?? 0);
			LeftSmartArmSystolicPressure = GetValueString(Measurement.MeasurementErrors.LeftSmartArmError, ValueType.Systolic, Measurement.LeftSmartArmBrachialPressure?.SystolicPressure ?? 0);

      IsBrachialOnly = data.IsBrachialOnly;

			var deflation = Measurement.MeasurementPoints.ToList();
			if (Measurement.Synchronized)
			{
				// For a synchronized recording only part of the deflation is kept. With start 1000
				// and end 5000 it skips 1300 samples and takes 3900, that is, samples 1300 through
				// 5199.
				deflation = Measurement.MeasurementPoints.Skip(Measurement.DeflationStartSample + 300).Take(Measurement.DeflationEndSample - Measurement.DeflationStartSample - 100).ToList();
			}

			var p1 = new List<double>();
			var p2 = new List<double>();
			var p3 = new List<double>();
			// The three detrending calls run as parallel tasks, each writing only its own list.
			// Wait blocks the constructor until all three finish, so p1 to p3 are final before
			// they are read. Because the empty continuation runs even when a task faults, Wait
			// does not rethrow. A failed list stays empty, and its series is drawn empty.
			Task.Factory.ContinueWhenAll(new[] {
			Task.Factory.StartNew(() => { p1 = TrendRemover.RemoveTrend(deflation.Select(p => p.BrachialPressure).ToList()); }),
			Task.Factory.StartNew(() => { p2 = TrendRemover.RemoveTrend(deflation.Select(p => p.LeftAnklePressure).ToList()); }),
			Task.Factory.StartNew(() => { p3 = TrendRemover.RemoveTrend(deflation.Select(p => p.RightAnklePressure).ToList()); }) },
			tasks => { }).Wait();

			if (Measurement.Synchronized)
			{
				// The detrended deflation window computed above.
        ArmOscilations = new PointCollection(p1.Select((e, i) => new Point(i, e)));
        LeftLegOscilations = new PointCollection(p2.Select((e, i) => new Point(i, e)));
        RightLegOscilations = new PointCollection(p3.Select((e, i) => new Point(i, e)));
			}
			else
			{
        // Without synchronization the whole point list is detrended. Each sample index becomes X
        // and the detrended value becomes Y.
        ArmOscilations = new PointCollection(p1.Select((e, i) => new Point(i, e)));
        LeftLegOscilations = new PointCollection(p2.Select((e, i) => new Point(i, e)));
        RightLegOscilations = new PointCollection(p3.Select((e, i) => new Point(i, e)));
			}

			// For an empty series IndexOf returns −1, which selects the leading-window branch below.
			var maxOscillationIndex = ArmOscilations.IndexOf(ArmOscilations.OrderByDescending(e => e.Y).FirstOrDefault());

			// Each chart's span is the difference between its highest and lowest Y, or 0 for an
			// empty series.
			var armOscillationChartHeight = ArmOscilations.Any() ? (ArmOscilations.Max(p => p.Y)- ArmOscilations.Min(p => p.Y)) : 0;
			var leftLegOscillationChartHeight = LeftLegOscilations.Any() ? LeftLegOscilations.Max(p => p.Y)- LeftLegOscilations.Min(p => p.Y) : 0;
			var rightLegOscillationChartHeight = RightLegOscilations.Any() ? RightLegOscilations.Max(p => p.Y) - RightLegOscilations.Min(p => p.Y) : 0;

			armChartOrigin = "0.5 0.5";
			leftLegChartOrigin = "0.5 0.5";
			rightLegChartOrigin = "0.5 0.5";

			// The starting value of 1.0 is replaced by the largest of the three spans, which is
			// then capped at 1000; when every span is 0 it is 1.0 again, so no height is NaN.
			var maxHeight = 1.0;
			// The nested comparisons pick the largest of the three spans. With arm 400, left 250
			// and right 300, left is not above right, so arm 400 is compared with right 300 and
			// 400 wins.
			if (leftLegOscillationChartHeight > rightLegOscillationChartHeight)
			{
				maxHeight = armOscillationChartHeight > leftLegOscillationChartHeight ? armOscillationChartHeight : leftLegOscillationChartHeight;
			}
			else
			{
				maxHeight = armOscillationChartHeight > rightLegOscillationChartHeight ? armOscillationChartHeight : rightLegOscillationChartHeight;
			}

			// The cap limits the divisor. A span of 1500 gives 1500 / 1000 × 80 = 120, so such a
			// chart can exceed the usual 80.
			if(maxHeight > 1000)
			{
				maxHeight = 1000;
			}
			else if (maxHeight == 0)
			{
				maxHeight = 1.0;
			}

			// A series is scaled by 0.6 when any of its points lies above the shared maximum. The
			// spans used for the heights below were taken before this scaling.
			if (ArmOscilations.Any(y => y.Y > maxHeight))
			{
				ArmOscilations = new PointCollection(ArmOscilations.Select((p) => new Point(p.X, p.Y * 0.6)));
			}
			if (LeftLegOscilations.Any(y => y.Y > maxHeight))
			{
				LeftLegOscilations = new PointCollection(LeftLegOscilations.Select((p) => new Point(p.X, p.Y * 0.6)));
			}
			if (RightLegOscilations.Any(y => y.Y > maxHeight))
			{
				RightLegOscilations = new PointCollection(RightLegOscilations.Select((p) => new Point(p.X, p.Y * 0.6)));
			}



			// Heights are proportional to span, and the largest uncapped span maps to 80. With arm
			// 400 and left 200, the heights are 80 and 40.
			armChartHeight = (armOscillationChartHeight / maxHeight) * 80;
			leftLegChartHeight = (leftLegOscillationChartHeight / maxHeight) * 80;
			rightLegChartHeight = (rightLegOscillationChartHeight / maxHeight) * 80;

			armWaveformChartOrigin = string.Empty;
			leftLegWaveformChartOrigin = string.Empty;
			rightLegWaveformChartOrigin = string.Empty;

			// The peak index is found on the arm series before scaling, and a positive factor
			// keeps the peak in place. The same window is applied to all three series. With the
			// peak at 900, the code skips 300 and takes up to 1200 points, covering indices 300 to
			// 1499. A peak below 600, or −1, takes the first 1200 points instead.
			if (maxOscillationIndex >= 600)
			{
				ArmWaveforms = new PointCollection(ArmOscilations.Skip(maxOscillationIndex - 600).Take(1200));
				LeftLegWaveforms = new PointCollection(LeftLegOscilations.Skip(maxOscillationIndex - 600).Take(1200));
				RightLegWaveforms = new PointCollection(RightLegOscilations.Skip(maxOscillationIndex - 600).Take(1200));
			}
			else
			{
				ArmWaveforms = new PointCollection(ArmOscilations.Take(1200));
				LeftLegWaveforms = new PointCollection(LeftLegOscilations.Take(1200));
				RightLegWaveforms = new PointCollection(RightLegOscilations.Take(1200));
			}

			// The spans are recomputed from the windows. If a window is empty, the span from the
			// full series is kept.
			if(ArmWaveforms.Any())
			{
				armOscillationChartHeight = ArmWaveforms.Max(p => p.Y) - ArmWaveforms.Min(p => p.Y);
			}
			if (LeftLegWaveforms.Any())
			{
				leftLegOscillationChartHeight = LeftLegWaveforms.Max(p => p.Y) - LeftLegWaveforms.Min(p => p.Y);
			}
			if (RightLegWaveforms.Any())
			{
				rightLegOscillationChartHeight = RightLegWaveforms.Max(p => p.Y) - RightLegWaveforms.Min(p => p.Y);
			}

			armWaveformChartOrigin = "0.5 0.5";
			leftLegWaveformChartOrigin = "0.5 0.5";
			rightLegWaveformChartOrigin = "0.5 0.5";

			// The waveform heights use the same largest-span rule, 1000 cap, zero guard and ×80
			// scale as the oscillation heights.
			maxHeight = 1.0;
			if (leftLegOscillationChartHeight > rightLegOscillationChartHeight)
			{
				maxHeight = armOscillationChartHeight > leftLegOscillationChartHeight ? armOscillationChartHeight : leftLegOscillationChartHeight;
			}
			else
			{
				maxHeight = armOscillationChartHeight > rightLegOscillationChartHeight ? armOscillationChartHeight : rightLegOscillationChartHeight;
			}

			if (maxHeight > 1000)
			{
				maxHeight = 1000;
			}
			else if (maxHeight == 0)
			{
				maxHeight = 1.0;
			}

			armWaveformChartHeight = (armOscillationChartHeight / maxHeight) * 80;
			leftLegWaveformChartHeight = (leftLegOscillationChartHeight / maxHeight) * 80;
			rightLegWaveformChartHeight = (rightLegOscillationChartHeight / maxHeight) * 80;
		}

		/// <summary>
		/// The result is true only when the ids are equal, a measurement was stored, and both are
		/// on the same arm. A model built from null data never matches, and null input matches only
		/// a stored measurement whose Id is null.
		/// </summary>
		public bool MeasurementsMatch(ReportMeasurementData measurement)
		{
			return ((measurement?.Id == Measurement?.Id) &&
				(Measurement != null && measurement?.IsLeftArmMeasurement == Measurement?.IsLeftArmMeasurement));
		}
		internal enum ValueType
		{
			Systolic = 0,
			Diastolic = 1,
			Mean = 2,
			Heartrate = 3
		}

		/// <summary>
		/// With no error code, the method shows the value, or "N/A" when it is 0. Otherwise it
		/// decodes the error code, and four general errors take precedence in this order: anomaly,
		/// no oscillations, underinflation, spike. If none of them applies, only the error for the
		/// requested value type replaces the number. For example, 121.6 with only a diastolic error
		/// formats as "122" for Systolic. With a nonzero code, a value of 0 is shown as "0" rather
		/// than "N/A".
		/// </summary>
		internal static string GetValueString(int Error, ValueType ValueType, double Value, string FormatString = "{0:F0}")
		{
			var error = string.Empty;

			if (Error == 0)
			{
				if (Value == 0)
					return "N/A";
				else
					return string.Format(FormatString, Value);
			}

			var Errors = ErrorData.ErrorNumberToErrorList(Error);

			if (Errors.Any(x => x == MeasurementErrors.AnomalyDetected))
			{
				error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.AnomalyDetected);
			}
			else if (Errors.Any(x => x == MeasurementErrors.NoOscillations))
			{
				error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.NoOscillations);
			}
			else if (Errors.Any(x => x == MeasurementErrors.Underinflated))
			{
				error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.Underinflated);
			}
			else if (Errors.Any(x => x == MeasurementErrors.SpikeDetected))
			{
				error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SpikeDetected);
			}
			else
			{
				switch (ValueType)
				{
				case ValueType.Systolic:
					if (Errors.Any(x => x == MeasurementErrors.SystolicPressureError))
					{
						error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.SystolicPressureError);
					}
					else
					{
						return string.Format(FormatString, Value);
					}
					break;
				case ValueType.Diastolic:
					if (Errors.Any(x => x == MeasurementErrors.DiastolicPressureError))
					{
						error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.DiastolicPressureError);
					}
					else
					{
						return string.Format(FormatString, Value);
					}
					break;
				case ValueType.Mean:
					if (Errors.Any(x => x == MeasurementErrors.MeanPressureError))
					{
						error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.MeanPressureError);
					}
					else
					{
						return string.Format(FormatString, Value);
					}
					break;
				case ValueType.Heartrate:
					if (Errors.Any(x => x == MeasurementErrors.HeartRateError))
					{
						error = ErrorData.ErrorNumberToErrorString((int)MeasurementErrors.HeartRateError);
					}
					else
					{
						return string.Format(FormatString, Value);
					}
					break;
				}
			}
			// The method reaches this line only after a general or value-specific error string has
			// been chosen, or when the value type matches no case.
			return error;
		}
		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
