/*
 * Each setter stores its field and raises PropertyChanged with the property's name, even when the
 * value is unchanged, so the editor and preview can bind to every field. Properties with a
 * ProtoMember number are the ones the archive serializes; IsInitialized, ShowArchive,
 * MeasurementList and the derived DominantArmMeasurement are left out. DominantArmMeasurement is
 * computed from the two arm fields on each read, Patient falls back to it, and SetMeasurements is
 * the one path that also keeps LeftArmUsed in step with it. Forward keeps the three sections'
 * change forwarding intact when a section is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// What the report editor edits and the report archive keeps: the measurements, patient and sections of one report.
    /// </summary>
    [ProtoContract]
    public class ReportMetadataViewModel : INotifyPropertyChanged
    {
        private Guid? reportId;
        private DateTime? createdAt;
        private bool hasBeenSaved;
        private bool isInitialized;
        private bool showArchive;
        /// <summary>
        /// Starts as type 0; because ReportType compares by Value, this equals the first entry of
        /// ReportTypes although it is a different instance.
        /// </summary>
        private ReportType reportType = new ReportType() { Value = 0 };
        private string measurementDescription;
        private string operatorName;
        private PatientData patient;
        /// <summary>
        /// Starts over an empty array, so MeasurementList is not null before one is assigned.
        /// </summary>
        private ReportMeasurementDataSelectionViewModel measurementList = new ReportMeasurementDataSelectionViewModel(new ReportMeasurementData[0]);
        private ReportMeasurementData leftArmMeasurement;
        private ReportMeasurementData rightArmMeasurement;
        private bool leftArmUsed;
        /// <summary>
        /// Created here because the constructor subscribes to all three sections and would throw on
        /// a null one.
        /// </summary>
        private ICDDiagnosesViewModel icdDiagnoses = new ICDDiagnosesViewModel(true);
        private ReportSymptomsViewModel reportSymptoms = new ReportSymptomsViewModel(true);
        private RiskFactorsViewModel riskFactors = new RiskFactorsViewModel(new Models.RiskFactorsModel());
        private bool printGraphs;
        private bool printICDDiagnosis;
        private bool printPWV;
        private bool printReferenceScale;
        private bool printRiskFactors;
        private bool printSymptoms;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A change inside the diagnoses, symptoms or risk factors is raised as a change of that section.
        /// </summary>
        public ReportMetadataViewModel()
        {
            // Attached in the constructor because field initializers cannot refer to instance
            // methods; after this, the setters move these handlers with Forward instead of adding
            // new ones.
            icdDiagnoses.PropertyChanged += ICDDiagnosesChanged;
            reportSymptoms.PropertyChanged += ReportSymptomsChanged;
            riskFactors.PropertyChanged += RiskFactorsChanged;
        }

        /// <summary>
        /// The ProtoMember numbers are the field tags in stored reports: renumbering or reusing one
        /// makes existing archives read into the wrong property.
        /// </summary>
        [ProtoMember(1)]
        public Guid? ReportId { get => reportId; set { reportId = value; NotifyPropertyChanged(nameof(ReportId)); } }

        [ProtoMember(2)]
        public DateTime? CreatedAt { get => createdAt; set { createdAt = value; NotifyPropertyChanged(nameof(CreatedAt)); } }

        [ProtoMember(3)]
        public bool HasBeenSaved { get => hasBeenSaved; set { hasBeenSaved = value; NotifyPropertyChanged(nameof(HasBeenSaved)); } }

        /// <summary>
        /// Not serialized, so an archived report comes back with the default false.
        /// </summary>
        public bool IsInitialized { get => isInitialized; set { isInitialized = value; NotifyPropertyChanged(nameof(IsInitialized)); } }

        /// <summary>
        /// True while an archived report is shown; the preview is then not rebuilt on edits.
        /// </summary>
        public bool ShowArchive { get => showArchive; set { showArchive = value; NotifyPropertyChanged(nameof(ShowArchive)); } }

        [ProtoMember(4)]
        public ReportType ReportType { get => reportType; set { reportType = value; NotifyPropertyChanged(nameof(ReportType)); } }

        /// <summary>
        /// A fresh set of three instances per view model; a selector bound to ReportType finds its
        /// entry through ReportType's value equality.
        /// </summary>
        public IEnumerable<ReportType> ReportTypes { get; } = new[] { new ReportType() { Value = 0 }, new ReportType() { Value = 1 }, new ReportType() { Value = 2 } };

        [ProtoMember(5)]
        public string MeasurementDescription { get => measurementDescription; set { measurementDescription = value; NotifyPropertyChanged(nameof(MeasurementDescription)); } }

        [ProtoMember(6)]
        public string OperatorName { get => operatorName; set { operatorName = value; NotifyPropertyChanged(nameof(OperatorName)); } }

        /// <summary>
        /// The patient chosen for the report, else the patient of the dominant arm's measurement.
        /// </summary>
        [ProtoMember(7)]
        public PatientData Patient { get => patient ?? DominantArmMeasurement?.Patient; set { patient = value; NotifyPropertyChanged(nameof(Patient)); } }

        /// <summary>
        /// Another name for Patient: setting it raises Patient, not SelectedPatient, and setting
        /// either to null restores the fallback to the dominant arm's patient.
        /// </summary>
        public PatientData SelectedPatient { get => Patient; set => Patient = value; }

        /// <summary>
        /// Not serialized, so a stored report carries no list of candidate measurements.
        /// </summary>
        public ReportMeasurementDataSelectionViewModel MeasurementList { get => measurementList; set { measurementList = value; NotifyPropertyChanged(nameof(MeasurementList)); } }

        [ProtoMember(8)]
        public ReportMeasurementData LeftArmMeasurement
        {
            get => leftArmMeasurement;
            // DominantArmMeasurement is raised too, since it is derived from both arms;
            // LeftArmUsed is left as it was, unlike in SetMeasurements.
            set { leftArmMeasurement = value; NotifyPropertyChanged(nameof(LeftArmMeasurement)); NotifyPropertyChanged(nameof(DominantArmMeasurement)); }
        }

        [ProtoMember(9)]
        public ReportMeasurementData RightArmMeasurement
        {
            get => rightArmMeasurement;
            set { rightArmMeasurement = value; NotifyPropertyChanged(nameof(RightArmMeasurement)); NotifyPropertyChanged(nameof(DominantArmMeasurement)); }
        }

        /// <summary>
        /// The measurement the report rests on: of the two arms, the one with the higher brachial systolic pressure.
        /// </summary>
        public ReportMeasurementData DominantArmMeasurement
        {
            get
            {
                // With one arm missing the other is returned, and null when both are.
                if (LeftArmMeasurement == null || RightArmMeasurement == null)
                {
                    return LeftArmMeasurement ?? RightArmMeasurement;
                }
                // The strict comparison lets the left arm win ties: left 130 and right 120 gives
                // left, 120 and 130 gives right, 125 and 125 gives left. Both measurements need an
                // EndBrachialPressure here.
                return RightArmMeasurement.EndBrachialPressure.SystolicPressure > LeftArmMeasurement.EndBrachialPressure.SystolicPressure
                    ? RightArmMeasurement : LeftArmMeasurement;
            }
        }

        /// <summary>
        /// Stored as set; only SetMeasurements derives it from the dominant arm.
        /// </summary>
        [ProtoMember(10)]
        public bool LeftArmUsed { get => leftArmUsed; set { leftArmUsed = value; NotifyPropertyChanged(nameof(LeftArmUsed)); } }

        [ProtoMember(11)]
        public ICDDiagnosesViewModel ICDDiagnoses { get => icdDiagnoses; set { icdDiagnoses = Forward(icdDiagnoses, value, ICDDiagnosesChanged); NotifyPropertyChanged(nameof(ICDDiagnoses)); } }

        [ProtoMember(12)]
        public ReportSymptomsViewModel ReportSymptoms { get => reportSymptoms; set { reportSymptoms = Forward(reportSymptoms, value, ReportSymptomsChanged); NotifyPropertyChanged(nameof(ReportSymptoms)); } }

        [ProtoMember(13)]
        public RiskFactorsViewModel RiskFactors { get => riskFactors; set { riskFactors = Forward(riskFactors, value, RiskFactorsChanged); NotifyPropertyChanged(nameof(RiskFactors)); } }

        [ProtoMember(14)]
        public bool PrintGraphs { get => printGraphs; set { printGraphs = value; NotifyPropertyChanged(nameof(PrintGraphs)); } }

        [ProtoMember(15)]
        public bool PrintICDDiagnosis { get => printICDDiagnosis; set { printICDDiagnosis = value; NotifyPropertyChanged(nameof(PrintICDDiagnosis)); } }

        [ProtoMember(16)]
        public bool PrintPWV { get => printPWV; set { printPWV = value; NotifyPropertyChanged(nameof(PrintPWV)); } }

        [ProtoMember(17)]
        public bool PrintReferenceScale { get => printReferenceScale; set { printReferenceScale = value; NotifyPropertyChanged(nameof(PrintReferenceScale)); } }

        [ProtoMember(18)]
        public bool PrintRiskFactors { get => printRiskFactors; set { printRiskFactors = value; NotifyPropertyChanged(nameof(PrintRiskFactors)); } }

        [ProtoMember(19)]
        public bool PrintSymptoms { get => printSymptoms; set { printSymptoms = value; NotifyPropertyChanged(nameof(PrintSymptoms)); } }

        /// <summary>
        /// The measurements chosen for the left and the right arm; the dominant one's arm becomes the arm used.
        /// All three are set before any change is raised, so listeners see the chosen pair.
        /// </summary>
        public void SetMeasurements(ReportMeasurementData leftArmMeasurement, ReportMeasurementData rightArmMeasurement)
        {
            this.leftArmMeasurement = leftArmMeasurement;
            this.rightArmMeasurement = rightArmMeasurement;
            // Read through the getters, which already see the new fields: only a left measurement
            // gives true, only a right one or neither gives false, and with both it is true when
            // the left has the higher or an equal systolic pressure.
            leftArmUsed = DominantArmMeasurement != null && DominantArmMeasurement == leftArmMeasurement;
            NotifyPropertyChanged(nameof(LeftArmMeasurement));
            NotifyPropertyChanged(nameof(RightArmMeasurement));
            NotifyPropertyChanged(nameof(DominantArmMeasurement));
            NotifyPropertyChanged(nameof(LeftArmUsed));
        }

        /// <summary>
        /// Moves the handler from the section held before to the one set now, and gives the new one back.
        /// </summary>
        private static T Forward<T>(T previous, T value, PropertyChangedEventHandler handler) where T : class, INotifyPropertyChanged
        {
            // The null checks let the setters accept null and handle the first assignment from a
            // null field.
            if (previous != null) previous.PropertyChanged -= handler;
            if (value != null) value.PropertyChanged += handler;
            return value;
        }

        /// <summary>
        /// The inner property's name is dropped; listeners only learn which section changed.
        /// </summary>
        private void ICDDiagnosesChanged(object sender, PropertyChangedEventArgs e) => NotifyPropertyChanged(nameof(ICDDiagnoses));

        private void ReportSymptomsChanged(object sender, PropertyChangedEventArgs e) => NotifyPropertyChanged(nameof(ReportSymptoms));

        private void RiskFactorsChanged(object sender, PropertyChangedEventArgs e) => NotifyPropertyChanged(nameof(RiskFactors));

        public void NotifyPropertyChanged(string property)
        {
            // Without subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
