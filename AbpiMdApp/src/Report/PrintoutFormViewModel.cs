/*
 * Gathers every section of a printed report into one bindable view model that the form pages reach
 * through their Model property. The main constructor takes the dominant arm's measurement and
 * builds each section view model from it, the report metadata and the institution data. It also
 * copies the flags that choose which sections print. Every setter raises a change notification.
 * BlackAndWhite reads a global setting and is refreshed whenever that settings object reports a
 * change. A chart view model from an earlier build is reused only if it matches the new
 * measurement.
 */
using AbpiMdApp.Report.Components;

using AbpiMdApp.Settings;

namespace AbpiMdApp.Report
{
	public class PrintoutFormViewModel : PropertyChangedTemplate
	{
		/// <summary>
		/// The dominant arm's measurement. Several section view models are built from this same
		/// object.
		/// </summary>
		private ReportMeasurementData measurement;

		private PatientDataViewModel patientData;

		private InstitutionDataViewModel institutionData;

		private ReportMetadataViewModel reportMetadata;

		private MeasurementMetadataViewModel measurementMetadata;

		private ReferenceScaleViewModel referenceScale;

		private RiskFactorsViewModel riskFactors;

		private SymptomsViewModel patientSymptoms;

		private MeasurementChartsViewModel measurementCharts;

		private MeasurementCommentViewModel measurementComment;

		private ICDDiagnosesViewModel _ICDDiagnoses;

		private PulseWaveVelocityViewModel pulseWaveVelocity;

		/// <summary>
		/// Flags that choose which optional sections print. The main constructor copies them from
		/// the report metadata.
		/// </summary>
		private bool printRiskFactors;
		private bool printSymptoms;
		private bool printICDDiagnosis;
		private bool printReferenceScale;
		private bool printGraphs;
		private bool printPWV;

		public ReportMeasurementData Measurement
		{
			get
			{
				return measurement;
			}
			set
			{
				measurement = value;
				NotifyPropertyChanged("Measurement");
			}
		}

		public PatientDataViewModel PatientData
		{
			get
			{
				return patientData;
			}
			set
			{
				patientData = value;
				NotifyPropertyChanged("PatientData");
			}
		}

		public InstitutionDataViewModel InstitutionData
		{
			get
			{
				return institutionData;
			}

			set
			{
				institutionData = value;
				NotifyPropertyChanged("InstitutionData");
				// BlackAndWhite has no setter, so it is also raised here so bindings re-read the
				// global setting when the institution data is replaced.
				NotifyPropertyChanged("BlackAndWhite");
			}
		}

		public ReportMetadataViewModel ReportMetadata
		{
			get
			{
				return reportMetadata;
			}
			set
			{
				reportMetadata = value;
				NotifyPropertyChanged("ReportMetadata");
			}
		}

		public MeasurementMetadataViewModel MeasurementMetadata
		{
			get
			{
				return measurementMetadata;
			}
			set
			{
				measurementMetadata = value;
				NotifyPropertyChanged("MeasurementMetadata");
			}
		}

		public ReferenceScaleViewModel ReferenceScale
		{
			get
			{
				return referenceScale;
			}
			set
			{
				referenceScale = value;
				NotifyPropertyChanged("ReferenceScale");
			}
		}

		public RiskFactorsViewModel RiskFactors
		{
			get
			{
				return riskFactors;
			}
			set
			{
				riskFactors = value;
				NotifyPropertyChanged("RiskFactors");
			}
		}

		public SymptomsViewModel PatientSymptoms
		{
			get
			{
				return patientSymptoms;
			}
			set
			{
				patientSymptoms = value;
				NotifyPropertyChanged("PatientSymptoms");
			}
		}

		public MeasurementChartsViewModel MeasurementCharts
		{
			get
			{
				return measurementCharts;
			}
			set
			{
				measurementCharts = value;
				NotifyPropertyChanged("MeasurementCharts");
			}
		}

		public MeasurementCommentViewModel MeasurementComment
		{
			get
			{
				return measurementComment;
			}
			set
			{
				measurementComment = value;
				NotifyPropertyChanged("MeasurementComment");
			}
		}

		public ICDDiagnosesViewModel ICDDiagnoses
		{
			get
			{
				return _ICDDiagnoses;
			}
			set
			{
				_ICDDiagnoses = value;
				NotifyPropertyChanged("ICDDiagnoses");
			}
		}

		public PulseWaveVelocityViewModel PulseWaveVelocity
		{
			get
			{
				return pulseWaveVelocity;
			}
			set
			{
				pulseWaveVelocity = value;
				NotifyPropertyChanged("PulseWaveVelocity");
			}
		}

		public bool PrintRiskFactors
		{
			get
			{
				return printRiskFactors;
			}
			set
			{
				printRiskFactors = value;
				NotifyPropertyChanged("PrintRiskFactors");
			}
		}

		public bool PrintSymptoms
		{
			get
			{
				return printSymptoms;
			}
			set
			{
				printSymptoms = value;
				NotifyPropertyChanged("PrintSymptoms");
			}
		}

		public bool PrintICDDiagnosis
		{
			get
			{
				return printICDDiagnosis;
			}
			set
			{
				printICDDiagnosis = value;
				NotifyPropertyChanged("PrintICDDiagnosis");
			}
		}

		public bool PrintReferenceScale
		{
			get
			{
				return printReferenceScale;
			}
			set
			{
				printReferenceScale = value;
				NotifyPropertyChanged("PrintReferenceScale");
			}
		}

		public bool PrintGraphs
		{
			get
			{
				return printGraphs;
			}
			set
			{
				printGraphs = value;
				NotifyPropertyChanged("PrintGraphs");
			}
		}

		public bool PrintPWV
		{
			get
			{
				return printPWV;
			}
			set
			{
				printPWV = value;
				NotifyPropertyChanged("PrintPWV");
			}
		}

		/// <summary>
		/// Read-only and backed by a global setting; bindings see new values only through the
		/// notifications raised elsewhere in this class.
		/// </summary>
		public bool BlackAndWhite
		{
			get
			{
				return GlobalAppSettings.PrintBlackAndWhiteOnly;
			}
		}

		/// <summary>
		/// Leaves every section null and every print flag false.
		/// </summary>
		public PrintoutFormViewModel()
		{

		}

		/// <summary>
		/// The dominant arm measurement must be non-null because IsBrachialOnly and
		/// IsLeftArmMeasurement are used on it directly. RiskFactors, ReportSymptoms and
		/// ICDDiagnoses on reportModel are also dereferenced.
		/// </summary>
		public PrintoutFormViewModel(Interfaces.ReportMetadataViewModel reportModel, InstitutionData Institution, System.Guid? ReportId, MeasurementChartsViewModel previousModel = null)
		{
			Measurement = reportModel.DominantArmMeasurement;
			// Keeps previousModel only when MeasurementsMatch returns true. A null previousModel
			// gives null ?? false, which is false, so it stays null and new charts are built.
			if (!(previousModel?.MeasurementsMatch(Measurement) ?? false))
			{
				previousModel = null;
			}
			PatientData = new Components.PatientDataViewModel(reportModel.Patient);
			InstitutionData = new Components.InstitutionDataViewModel(Institution);
			InstitutionData.OperatorName = reportModel.OperatorName;
			// A brachial-only measurement is labelled "BP" with the blood pressure title; any
			// other measurement is labelled "ABI".
			InstitutionData.MeasurementType = Measurement.IsBrachialOnly ? "BP" : "ABI";
			InstitutionData.MeasurementTypeFullName = Measurement.IsBrachialOnly ? App_GlobalResources.Reports.BloodPressure : App_GlobalResources.Reports.ABILong;
			PrintRiskFactors = reportModel.PrintRiskFactors;
			PrintSymptoms = reportModel.PrintSymptoms;
			PrintICDDiagnosis = reportModel.PrintICDDiagnosis;
			PrintReferenceScale = reportModel.PrintReferenceScale;
			PrintGraphs = reportModel.PrintGraphs;
			PrintPWV = reportModel.PrintPWV;
			// A missing ReportId gets a fresh GUID, so every build without an id has a different
			// report identity.
			var reportData = new Models.ReportData
			{
				Id = ReportId.HasValue ? ReportId.Value : System.Guid.NewGuid(),
				TimeOfMeasurement = Measurement?.MeasureStart,
			};
			ReportMetadata = new ReportMetadataViewModel(reportData);
			// Must come before MeasurementCharts, which reads HasBothMeasurements from it.
			MeasurementMetadata = new MeasurementMetadataViewModel(reportModel.LeftArmMeasurement, reportModel.RightArmMeasurement);
			ReferenceScale = new ReferenceScaleViewModel(Measurement);
			RiskFactors = new RiskFactorsViewModel(reportModel.RiskFactors.RiskFactorsModel);
			PatientSymptoms = new SymptomsViewModel(reportModel.ReportSymptoms.SymptomsModel);
			// Set on the shared measurement before the chart and pulse wave view models are
			// created from it.
			Measurement.IsLeftArmMeasurement = reportModel.LeftArmUsed;
			// Either the matching previous chart model or a new one built from this measurement.
			MeasurementCharts = previousModel ?? new MeasurementChartsViewModel(Measurement, MeasurementMetadata.HasBothMeasurements);
			MeasurementComment = new MeasurementCommentViewModel { MeasurementDescription = reportModel.MeasurementDescription, };
			PulseWaveVelocity = new PulseWaveVelocityViewModel(Measurement);
			// The three diagnosis slots are passed in order: first, second, third.
			ICDDiagnoses = new ICDDiagnosesViewModel(reportModel.ICDDiagnoses.First, reportModel.ICDDiagnoses.Second, reportModel.ICDDiagnoses.Third);

			// A null property name tells bindings that every property changed, so BlackAndWhite is
			// re-read. The static event holds this view model only weakly, so a replaced one can be
			// collected; its handler then removes itself.
			var self = new System.WeakReference<PrintoutFormViewModel>(this);
			// Declared as null first so the lambda can refer to its own delegate when it
			// unsubscribes.
			System.ComponentModel.PropertyChangedEventHandler settingsChanged = null;
			settingsChanged = (s, e) =>
			{
				if (self.TryGetTarget(out PrintoutFormViewModel model))
				{
					model.NotifyPropertyChanged((string)null);
				}
				else
				{
					GlobalAppSettings.PropertyChanged -= settingsChanged;
				}
			};
			GlobalAppSettings.PropertyChanged += settingsChanged;
		}
	}
}
