/*
 * Holds one blood-pressure measurement: raw samples, end pressures at arm and ankles, ABPI values,
 * errors, patient data and pulse wave velocity results, stored with protobuf-net under fixed
 * ProtoMember tags and exposed to a WPF view through INotifyPropertyChanged. A measurement is
 * built either empty and then filled sample by sample through AddMeasurementSample, or in one step
 * from a hardware MeasurementBufferModel. Setters raise change notices, and the Brush properties
 * turn stored values into green, yellow, red, black or transparent brushes, so LeftAbpi, RightAbpi
 * and patient changes also notify the matching Brush property. CalculatePWV reads the samples,
 * writes its results into PWVData and saves the whole object through DataSerializer. BloodPressure
 * and ErrorData hold the values it uses, and ErrorData also splits an error number into single
 * flags.
 */
using AbpiMdApp.Measurement;
using TALBEZA;
using GDTParser.V21;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

using Colors = AbpiMdApp.Constants.Colors;

namespace AbpiMdApp
{
    /// <summary>
    /// ProtoInclude lets protobuf-net store a Report.ReportMeasurementData under tag 1000 of this
    /// contract and restore it as that subtype; tag numbers in this class must not be reused or
    /// changed, or stored data loads into the wrong members.
    /// </summary>
    [Serializable]
    [ProtoContract]
    [ProtoInclude(1000, typeof(Report.ReportMeasurementData))]
    public class MeasurementData : INotifyPropertyChanged
    {
        private BloodPressure endBrachialPressure;
        private BloodPressure endLeftAnklePressure;
        private BloodPressure endRightAnklePressure;
        private BloodPressure leftSmartArmBrachialPressure;
        private BloodPressure rightSmartArmBrachialPressure;
        private float? leftSmartArm;
        private float? rightSmartArm;
        private bool isSmartArm;
        private int heartRate;
        private float leftAbpi;
        private float rightAbpi;
        private PatientData patient;
        private ErrorData measurementErrors;
        private bool isBrachialOnly;
        private bool isNew;
        private bool isGDT;
        private List<MeasurementSample> filteredPoints;
        private string description;
        private string physician;
        private NewTestRequestObject inputRequest;
        private bool hasBeenGDTSynced;
        private bool uploadedTomRECORDS;
        private Guid? ownerId;
        private Guid? id;
        /// <summary>
        /// Holds Int32.MaxValue until Index is set.
        /// </summary>
        private int index = Int32.MaxValue;
        private string reportFileName;

        /// <summary>
        /// Created on first read of PWVData, so that property never returns null.
        /// </summary>
        private PWVData _PWVData;

        /// <summary>
        /// Used for new measurements and, because protobuf-net runs the parameterless constructor
        /// unless told to skip it, also before stored values are read in; stored members then
        /// overwrite these defaults.
        /// </summary>
        public MeasurementData()
        {
            // Starts empty; AddMeasurementSample appends to it during a recording.
            MeasurementPoints = new BindingList<MeasurementSample>();

            EndBrachialPressure = new BloodPressure();
            EndLeftAnklePressure = new BloodPressure();
            EndRightAnklePressure = new BloodPressure();
            Patient = new PatientData();
            // -200 marks SPAMP as absent: BrushSPamp shows Transparent for any negative value.
            SPAMP = -200;
            // All error fields start at zero, meaning no error; CanCalculatePWV and the ABPI
            // brushes test them against zero.
            MeasurementErrors = new ErrorData { BrachialError = 0, LeftAnkleError = 0, RightAnkleError = 0 };
            IsBrachialOnly = false;
            Description = "";
            Physician = "";
            // Set on the field, so no PropertyChanged notice is raised while the object is being
            // built.
            id = Guid.NewGuid();

            // Keeps PWVData.Height and Patient.Height equal in both directions; the equality
            // checks let a change made by one handler stop at the other instead of bouncing back.
            // The handler is bound to the PWVData instance read here, so one assigned later
            // through the PWVData setter is not watched.
            PWVData.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(PWVData.Height))
                {
                    if (!(PWVData.Height == Patient.Height))
                    {
                        Patient.Height = PWVData.Height;
                    }
                }
            };

            // Age from DateOfBirth feeds both brushes and gender feeds only BrushSPamp, so each
            // change notifies just the brushes that read it. Bound to the PatientData created
            // above; a PatientData assigned later through the Patient setter has no such handler.
            Patient.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Patient.DateOfBirth))
                {
                    NotifyPropertyChanged(nameof(BrushSPamp));
                    NotifyPropertyChanged(nameof(BrushcfPWV));
                }
                if (e.PropertyName == nameof(Patient.Gender))
                {
                    NotifyPropertyChanged(nameof(BrushSPamp));
                }
                if (e.PropertyName == nameof(Patient.Height))
                {
                    if (!(PWVData.Height == Patient.Height))
                    {
                        PWVData.Height = Patient.Height;
                    }
                }
            };
        }

        /// <summary>
        /// Constructor for converting a measurement buffer to an equivalent MeasurementData object.
        /// </summary>
        /// <param name="measurementBuffer">The full object containing all measurement data obtained from the hardware.</param>
        public MeasurementData(MeasurementBufferModel measurementBuffer)
        {
            // Maps the buffer's numeric PatientGender to a Gender entry; any value other than 0, 1
            // or 2 leaves Patient.Gender null, which BrushSPamp treats like any non-female value.
            List<Gender> genders = new List<Gender>() {
                new Gender() { Value = 0, Description = "Male"},
                new Gender() { Value = 1, Description = "Female"},
                new Gender() { Value = 2, Description = "Undefined"},
            };

            // Id goes through the setter here, but nothing is subscribed yet, so the notice
            // reaches no one.
            Id = Guid.NewGuid();

            MeasurementPoints = new BindingList<MeasurementSample>();
            // Builds one sample for each arm waveform entry; a null arm list gives none. A null or
            // empty leg waveform list contributes 0. Otherwise each leg list is read at the same
            // index, so it needs at least as many entries as ArmWaveforms.
            for (int i = 0; i < (measurementBuffer.ArmWaveforms?.Count() ?? 0); i++)
            {
                var tmpSample = new MeasurementSample
                {
                    BrachialPressure = measurementBuffer.ArmWaveforms == null || !measurementBuffer.ArmWaveforms.Any() ? 0 : measurementBuffer.ArmWaveforms[i],
                    LeftAnklePressure = measurementBuffer.LeftLegWaveforms == null || !measurementBuffer.LeftLegWaveforms.Any() ? 0 : measurementBuffer.LeftLegWaveforms[i],
                    RightAnklePressure = measurementBuffer.RightLegWaveforms == null || !measurementBuffer.RightLegWaveforms.Any() ? 0 : measurementBuffer.RightLegWaveforms[i],
                };

                MeasurementPoints.Add(tmpSample);
            }

            // Each end pressure is set only when its result block exists; a missing one stays
            // null, unlike the parameterless constructor, which creates empty BloodPressure
            // objects.
            if (measurementBuffer.ArmResults != null)
            {
                EndBrachialPressure = new BloodPressure(measurementBuffer.ArmResults);
            }

            if (measurementBuffer.LeftLegResults != null)
            {
                EndLeftAnklePressure = new BloodPressure(measurementBuffer.LeftLegResults);
            }

            if (measurementBuffer.RightLegResults != null)
            {
                EndRightAnklePressure = new BloodPressure(measurementBuffer.RightLegResults);
            }

            // Left and right smart-arm results are independent; one side may be present alone,
            // which SmartArmCuffs reports as a three-cuff selection.
            if (measurementBuffer.SmartArmLeftResults != null)
            {
                LeftSmartArmBrachialPressure = new BloodPressure(measurementBuffer.SmartArmLeftResults);
            }

            if (measurementBuffer.SmartArmRightResults != null)
            {
                RightSmartArmBrachialPressure = new BloodPressure(measurementBuffer.SmartArmRightResults);
            }

            // Heart rate comes from the arm results only; without them it is 0.
            HeartRate = measurementBuffer.ArmResults?.HR ?? 0;
            // Only MeasurementType.BP counts as brachial-only, which blanks the ABPI brushes and
            // makes CanCalculatePWV false.
            IsBrachialOnly = measurementBuffer.MeasurementType == MeasurementType.BP;
            // True when either side has results, whereas HasSmartArmData needs both sides with
            // non-zero values.
            IsSmartArm = LeftSmartArmBrachialPressure != null || RightSmartArmBrachialPressure != null;
            // The buffer carries no SPAMP, so it is marked absent as in the parameterless constructor.
            SPAMP = -200;
            // The buffer carries a single date, so start and end are the same instant.
            MeasureStart = measurementBuffer.MeasurementDate;
            MeasureEnd = measurementBuffer.MeasurementDate;
            // A missing result block gives error 0, the same as a site measured without error.
            MeasurementErrors = new ErrorData
            {
                BrachialError = measurementBuffer.ArmResults?.Error ?? 0,
                LeftAnkleError = measurementBuffer.LeftLegResults?.Error ?? 0,
                RightAnkleError = measurementBuffer.RightLegResults?.Error ?? 0,
                LeftSmartArmError = measurementBuffer.SmartArmLeftResults?.Error ?? 0,
                RightSmartArmError = measurementBuffer.SmartArmRightResults?.Error ?? 0,
            };

            // Replaces the Patient instance before any handler is attached, so the handler below
            // is bound to this one.
            Patient = new PatientData()
            {
                IdNumber = measurementBuffer.PatientUID,
                FirstName = measurementBuffer.PatientFirstName,
                LastName = measurementBuffer.PatientLastName,
                DateOfBirth = measurementBuffer.PatientBirthDate,
                Gender = genders.FirstOrDefault(x => x.Value == measurementBuffer.PatientGender),
            };

            // Same relay as in the parameterless constructor. No handler is attached to PWVData in
            // this constructor, so a height change made on PWVData is not copied to Patient.
            Patient.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Patient.DateOfBirth))
                {
                    NotifyPropertyChanged(nameof(BrushSPamp));
                    NotifyPropertyChanged(nameof(BrushcfPWV));
                }
                if (e.PropertyName == nameof(Patient.Gender))
                {
                    NotifyPropertyChanged(nameof(BrushSPamp));
                }
                if (e.PropertyName == nameof(Patient.Height))
                {
                    if (!(PWVData.Height == Patient.Height))
                    {
                        PWVData.Height = Patient.Height;
                    }
                }
            };
        }

        /// <summary>
        /// True only when both smart-arm pressures exist and each has non-zero systolic, diastolic
        /// and mean values; a zero anywhere, for example a left diastolic of 0, gives false.
        /// </summary>
        public bool HasSmartArmData
        {
            get
            {
                if (LeftSmartArmBrachialPressure == null || RightSmartArmBrachialPressure == null)
                    return false;

                if (LeftSmartArmBrachialPressure.DiastolicPressure != 0 && LeftSmartArmBrachialPressure.SystolicPressure != 0 && LeftSmartArmBrachialPressure.MeanPressure != 0)
                    if (RightSmartArmBrachialPressure.DiastolicPressure != 0 && RightSmartArmBrachialPressure.SystolicPressure != 0 && RightSmartArmBrachialPressure.MeanPressure != 0)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Both sides present gives the four-cuff text, only left gives the left three-cuff text,
        /// and every other case, right only or neither, gives the right three-cuff text. No setter
        /// raises a notice for this property.
        /// </summary>
        public string SmartArmCuffs
        {
            get
            {
                if (leftSmartArmBrachialPressure != null && rightSmartArmBrachialPressure != null)
                {
                    return Localization.Get("FourCuffArmSmartSelection");
                }
                else if (leftSmartArmBrachialPressure != null && rightSmartArmBrachialPressure == null)
                {
                    return Localization.Get("ThreeCuffLeftArmSmartSelection");
                }
                else
                {
                    return Localization.Get("ThreeCuffRightArmSmartSelection");
                }
            }
        }

        /// <summary>
        /// field: NonSerialized keeps subscriber delegates out of [Serializable] serialization, so
        /// subscribers have to attach again to a deserialized object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Date & time when measurement started.
        /// </summary>
        [ProtoMember(1)]
        public DateTime MeasureStart { get; set; }

        /// <summary>
        /// Date & time when measurement ended.
        /// </summary>
        [ProtoMember(2)]
        public DateTime MeasureEnd { get; set; }

        /// <summary>
        /// Object holding all raw measurement data obtained by the hardware.
        /// </summary>
        [ProtoMember(3)]
        public BindingList<MeasurementSample> MeasurementPoints { get; set; }

        /// <summary>
        /// Each read copies MeasurementPoints into a new list, so a caller holding the list keeps a
        /// snapshot that later samples do not change; the copy holds every point unchanged. The
        /// setter rebuilds the same copy from MeasurementPoints and then raises a CanCalculatePWV
        /// notice.
        /// </summary>
        public List<MeasurementSample> FilteredPoints
        {
            get
            {
                filteredPoints = MeasurementPoints.ToList();
                return filteredPoints;
            }

            set
            {
                filteredPoints = MeasurementPoints.ToList();
                NotifyPropertyChanged(nameof(CanCalculatePWV));
            }
        }

        /// <summary>
        /// Serial number of  hardware device used when making the measurement.
        /// </summary>
        [ProtoMember(4)]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Indicates that this measurement has been uploaded to the cloud.
        /// </summary>
        [ProtoMember(5)]
        public bool UploadedToCloud { get; set; }

        /// <summary>
        /// Systolic, Diastolic and Mean blood pressure at brachial site.
        /// </summary>
        [ProtoMember(6)]
        public BloodPressure EndBrachialPressure
        {
            get { return endBrachialPressure; }
            set { endBrachialPressure = value; NotifyPropertyChanged("EndBrachialPressure"); }
        }

        /// <summary>
        /// Systolic, Diastolic and Mean blood pressure at site of left ankle.
        /// </summary>
        [ProtoMember(7)]
        public BloodPressure EndLeftAnklePressure
        {
            get { return endLeftAnklePressure; }
            set { endLeftAnklePressure = value; NotifyPropertyChanged("EndLeftAnklePressure"); }
        }

        /// <summary>
        /// Systolic, Diastolic and Mean blood pressure at site of right ankle.
        /// </summary>
        [ProtoMember(8)]
        public BloodPressure EndRightAnklePressure
        {
            get { return endRightAnklePressure; }
            set { endRightAnklePressure = value; NotifyPropertyChanged("EndRightAnklePressure"); }
        }

        /// <summary>
        /// Heart rate measured at the brachial site.
        /// </summary>
        [ProtoMember(9)]
        public int HeartRate
        {
            get { return heartRate; }
            set { heartRate = value; NotifyPropertyChanged("HeartRate"); }
        }

        /// <summary>
        /// Ankle-brachial pressure index of the left side.
        /// </summary>
        [ProtoMember(10)]
        public float LeftAbpi
        {
            get { return leftAbpi; }
            // Also notifies BrushLeftAbpi so a bound colour follows the new value.
            set { leftAbpi = value; NotifyPropertyChanged("LeftAbpi"); NotifyPropertyChanged("BrushLeftAbpi"); }
        }

        /// <summary>
        /// Ankle-brachial pressure index of the right side.
        /// </summary>
        [ProtoMember(11)]
        public float RightAbpi
        {
            get { return rightAbpi; }
            // Notifies BrushRightAbpi as well, mirroring LeftAbpi.
            set { rightAbpi = value; NotifyPropertyChanged("RightAbpi"); NotifyPropertyChanged("BrushRightAbpi"); }
        }

        /// <summary>
        /// Index of the first recorded sample of cuff deflation.
        /// </summary>
        [ProtoMember(12)]
        public int DeflationStartSample { get; set; }

        /// <summary>
        /// Index of the last recorded sample of cuff deflation.
        /// </summary>
        [ProtoMember(13)]
        public int DeflationEndSample { get; set; }

        /// <summary>
        /// Person to whom the measurement's data belongs.
        /// </summary>
        [ProtoMember(14)]
        public PatientData Patient
        {
            get
            {
                // Creates a PatientData on first read when none is held, so this getter never
                // returns null.
                if (patient == null)
                {
                    patient = new PatientData();
                }
                return patient;
            }
            set { patient = value; NotifyPropertyChanged("Patient"); }
        }

        /// <summary>
        /// The most recent measurement sample.
        /// </summary>
        [ProtoMember(15)]
        public MeasurementSample CurrentSample
        {
            // Last appended sample, or null when MeasurementPoints is empty; AddMeasurementSample
            // raises its notice because there is no setter to do so.
            get { return MeasurementPoints.LastOrDefault(); }
        }

        /// <summary>
        /// Indicates wether or not the measurement has been synchronized.
        /// </summary>
        [ProtoMember(16)]
        public bool Synchronized { get; set; }

        /// <summary>
        /// Indicates whether the reporting object should display no charts.
        /// </summary>
        [ProtoMember(17)]
        public bool DisplayNoCharts { get; set; }

        [ProtoMember(18)]
        public ErrorData MeasurementErrors
        {
            get { return measurementErrors; }
            set { measurementErrors = value; NotifyPropertyChanged("MeasurementErrors"); }
        }

        [ProtoMember(19)]
        public bool IsBrachialOnly
        {
            get { return isBrachialOnly; }
            set { isBrachialOnly = value; NotifyPropertyChanged("IsBrachialOnly"); }
        }

        [ProtoMember(20)]
        public string Description
        {
            get { return description; }
            set { description = value; NotifyPropertyChanged("Description"); }
        }

        [ProtoMember(21)]
        public string Physician
        {
            get { return physician; }
            set { physician = value; NotifyPropertyChanged("Physician"); }
        }

        [ProtoMember(22, IsRequired = false)]
        public NewTestRequestObject InputRequest
        {
            get { return inputRequest; }
            set { inputRequest = value; NotifyPropertyChanged("InputRequest"); }
        }

        [ProtoMember(23, IsRequired = false)]
        public bool HasBeenGDTSynced
        {
            get { return hasBeenGDTSynced; }
            // Raises both notices, since HasNotBeenGDTSynced is derived from the same field and
            // has no setter of its own.
            set { hasBeenGDTSynced = value; NotifyPropertyChanged(nameof(HasBeenGDTSynced)); NotifyPropertyChanged(nameof(HasNotBeenGDTSynced)); }
        }

        /// <summary>
        /// Negated HasBeenGDTSynced, for bindings that need the inverse value.
        /// </summary>
        public bool HasNotBeenGDTSynced
        {
            get { return !hasBeenGDTSynced; }
        }

        [ProtoMember(24, IsRequired = false)]
        public bool UploadedTomRECORDS
        {
            get { return uploadedTomRECORDS; }
            set { uploadedTomRECORDS = value; NotifyPropertyChanged("UploadedTomRECORDS"); }
        }

        [ProtoMember(25, IsRequired = false)]
        public Guid? OwnerId
        {
            get { return ownerId; }
            set { ownerId = value; NotifyPropertyChanged("OwnerId"); }
        }

        [ProtoMember(26, IsRequired = false)]
        public Guid? Id
        {
            get { return id; }
            set { id = value; NotifyPropertyChanged("Id"); }
        }

        public string FileName { get; set; }

        /// <summary>
        /// Builds the name afresh on each read: the start date as yyyy-MM-dd, then an underscore
        /// and first and last name joined without a separator when both are non-blank, then an
        /// underscore and the ID number when non-blank. With only a first name, no name part is
        /// added and the result is the date plus any ID part.
        /// </summary>
        public string ReportFileName
        {
            get
            {
                reportFileName = $"{MeasureStart:yyyy-MM-dd}";

                // Patient never returns null because its getter creates one, so this check always
                // passes.
                if (Patient != null)
                {
                    if (!string.IsNullOrWhiteSpace(Patient.FirstName) && !string.IsNullOrWhiteSpace(Patient.LastName))
                    {
                        reportFileName += "_" + Patient.FirstName + Patient.LastName;
                    }
                    if (!string.IsNullOrWhiteSpace(Patient.IdNumber))
                    {
                        reportFileName += "_" + Patient.IdNumber;
                    }
                }

                return reportFileName;
            }
        }

        /// <summary>
        /// Stored data is keyed by tag 227, so the number must stay unchanged. Written even when
        /// zero, so that a stored 0 is not replaced on load by the Int32.MaxValue the field starts with.
        /// </summary>
        [ProtoMember(227, IsRequired = true)]
        public int Index
        {
            get { return index; }
            set { index = value; NotifyPropertyChanged("Index"); }
        }

        /// <summary>
        /// Lazily created like Patient, so callers and the constructor's handler can use it without
        /// a null check.
        /// </summary>
        [ProtoMember(27, IsRequired = false)]
        public PWVData PWVData
        {
            get
            {
                if (_PWVData == null)
                {
                    _PWVData = new PWVData();
                }
                return _PWVData;
            }
            set { _PWVData = value; NotifyPropertyChanged("PWVData"); }
        }

        [ProtoMember(28)]
        public bool IsSmartArm
        {
            get { return isSmartArm; }
            set { isSmartArm = value; NotifyPropertyChanged("IsSmartArm"); }
        }

        [ProtoMember(29)]
        public float? LeftSmartArm
        {
            get { return leftSmartArm; }
            set { leftSmartArm = value; NotifyPropertyChanged("LeftSmartArm"); }
        }
        [ProtoMember(30)]
        public float? RightSmartArm
        {
            get { return rightSmartArm; }
            set { rightSmartArm = value; NotifyPropertyChanged("RightSmartArm"); }
        }

        /// <summary>
        /// False when brachial-only, when fewer than 410 samples exist, when both ABPI values are
        /// below 0.9, or when any of the brachial, left ankle or right ankle errors is non-zero;
        /// smart-arm errors are not checked. One side at 0.9 or above is enough: left 0.85 with
        /// right 0.95 passes that test.
        /// </summary>
        public bool CanCalculatePWV
        {
            get
            {
                if (IsBrachialOnly)
                {
                    return false;
                }
                // 410 samples is the smallest count accepted; 409 samples give false.
                if (FilteredPoints.Count < 410)
                {
                    return false;
                }
                if (LeftAbpi < 0.9 && RightAbpi < 0.9)
                {
                    return false;
                }
                if (MeasurementErrors.BrachialError != 0)
                {
                    return false;
                }
                if (MeasurementErrors.LeftAnkleError != 0)
                {
                    return false;
                }
                if (MeasurementErrors.RightAnkleError != 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Runs the PWV calculation only when the PWV_USB lock check passes; whether it passes or
        /// not, the brushes are notified and the object is saved. Setting Patient.Height lets the
        /// Patient handler copy the value to PWVData, and PWVData.Height is also set directly so
        /// both hold it even where no handler links them.
        /// </summary>
        public void CalculatePWV(double Height)
        {
            if (Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
            {
                Patient.Height = Height;
                PWVData.Height = Height;

                // Delays are taken from the brachial and both ankle waveforms in sample order,
                // with one entry per point in each of the three arrays.
                var ret = PWVMath.GetMinMedianDelays(
                    FilteredPoints.Select(f => f.BrachialPressure).ToArray(),
                    FilteredPoints.Select(f => f.LeftAnklePressure).ToArray(),
                    FilteredPoints.Select(f => f.RightAnklePressure).ToArray()
                    );

                // PWVValue must be set before ArterialAge, which is derived from it; baPWV uses
                // only the MinMeanMedian part of the delay result.
                PWVData.PWVValue = PWVMath.GetFenleNex(ret, (double)(Patient.Height));
                PWVData.baPWVValue = PWVMath.GetbaPWV(ret.MinMeanMedian, (double)Patient.Height);
                PWVData.ArterialAge = PWVMath.GetArterialAge(PWVData.PWVValue);
            }


            // BrushcfPWV reads ArterialAge and PWVValue set above and has no setter, so it is
            // notified here; BrushSPamp is refreshed alongside it.
            NotifyPropertyChanged(nameof(BrushcfPWV));
            NotifyPropertyChanged(nameof(BrushSPamp));

            // Persists the object keyed by Id after every call, including when the lock check
            // failed and nothing was recalculated.
            DataSerializer.SaveObject<MeasurementData>(this, this.Id, "", null);
        }

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; NotifyPropertyChanged(nameof(IsNew)); }
        }
        public bool IsGDT
        {
            get { return isGDT; }
            set { isGDT = value; NotifyPropertyChanged(nameof(IsGDT)); }
        }

        private int spamp;

        /// <summary>
        /// IsRequired makes protobuf-net write SPAMP even when it is 0; otherwise a stored 0 would
        /// be skipped, and the -200 set by the constructor would remain after loading and mark a
        /// real reading as absent.
        /// </summary>
        [ProtoMember(101, IsRequired = true)]
        public int SPAMP
        {
            get { return spamp; }
            set
            {
                spamp = value;
                NotifyPropertyChanged(nameof(SPAMP));
            }
        }
        [ProtoMember(102)]
        public int MeasureStartUnix { get; set; }
        [ProtoMember(103)]
        public string ArmUsed { get; set; }
        [ProtoMember(104)]
        public MeasuredArm ArmUsedEnum { get; set; }

        /// <summary>
        /// Derived from ArmUsedEnum only; the ArmUsed string is not consulted.
        /// </summary>
        public bool LeftArmUsed
        {
            get
            {
                return ArmUsedEnum == MeasuredArm.Left;
            }
        }
        public bool RightArmUsed
        {
            get
            {
                return ArmUsedEnum == MeasuredArm.Right;
            }
        }

        [ProtoMember(105)]
        public BloodPressure LeftSmartArmBrachialPressure
        {
            get { return leftSmartArmBrachialPressure; }
            set { leftSmartArmBrachialPressure = value; NotifyPropertyChanged(nameof(LeftSmartArmBrachialPressure)); }
        }
        [ProtoMember(106)]
        public BloodPressure RightSmartArmBrachialPressure
        {
            get { return rightSmartArmBrachialPressure; }
            set { rightSmartArmBrachialPressure = value; NotifyPropertyChanged(nameof(RightSmartArmBrachialPressure)); }
        }

        /// <summary>
        /// Add a measurement sample to the MeasurementData object.
        /// </summary>
        /// <param name="sample"><see cref="MeasurementSample"/> object to add.</param>
        public void AddMeasurementSample(MeasurementSample sample)
        {
            // Appending changes both the last sample and the sample count that CanCalculatePWV
            // tests, so both notices follow; the BindingList itself raises its own list-change
            // events.
            MeasurementPoints.Add(sample);
            NotifyPropertyChanged(nameof(CurrentSample));
            NotifyPropertyChanged(nameof(CanCalculatePWV));
        }

        /// <summary>
        /// Public so that the constructors' handlers and other callers can raise notices for
        /// derived properties such as the brushes; with no subscribers nothing happens.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Retrieve only the raw pressure values during the cuff deflation stage.
        /// </summary>
        /// <returns><see cref="Array"/> of float values.</returns>
        public float[] GetArmDeflationRawValues()
        {
            // Takes DeflationEndSample minus DeflationStartSample samples starting at
            // DeflationStartSample, for example start 100 and end 400 gives the 300 raw brachial
            // values at indices 100 to 399. The end index itself is excluded; an end at or before
            // the start, or a start past the list, gives an empty array.
            return MeasurementPoints
                .Skip(DeflationStartSample)
                .Take(DeflationEndSample - DeflationStartSample)
                .Select(e => (float)e.RawBrachialPressure)
                .ToArray();
        }

        /// <summary>
        /// With a date of birth, colours the difference between arterial age and age: below age
        /// plus 5 is green, from age plus 5 to below age plus 10 yellow, and age plus 10 or more
        /// red, while a missing or NaN arterial age gives Transparent. Without a date of birth, a
        /// PWVValue of 10 or less is green, above 10 red, and no value gives Transparent.
        /// </summary>
        public SolidColorBrush BrushcfPWV
        {
            get
            {
                if (patient.DateOfBirth.HasValue)
                {
                    // Age in whole years is the number of days since birth divided by 365.25 and
                    // truncated, so 18,263 days gives 50.003 and thus 50. With age 50, an arterial
                    // age of 54.9 is green, 55 to 59.9 yellow and 60 or more red.
                    int age = (int)((DateTime.UtcNow - patient.DateOfBirth.Value).TotalDays / 365.25);
                    if (PWVData.ArterialAge != null && !double.IsNaN(PWVData.ArterialAge.Value))
                    {
                        // The three tests below cover every non-NaN value, so Transparent is only
                        // a starting value that one of them replaces.
                        SolidColorBrush brush = Colors.Transparent;
                        if (PWVData.ArterialAge < age + 5)
                        {
                            brush = Colors.InterfaceOkGreen;
                        }
                        if (age + 5 <= PWVData.ArterialAge && PWVData.ArterialAge < age + 10)
                        {
                            brush = Colors.InterfaceWarningYellow;
                        }
                        if (age + 10 <= PWVData.ArterialAge)
                        {
                            brush = Colors.InterfaceErrorRed;
                        }
                        return brush;
                    }
                    else
                    {
                        return Colors.Transparent;
                    }
                }
                else
                {
                    if (this.PWVData.PWVValue != null)
                    {
                        if (PWVData.PWVValue <= 10)
                        {
                            return Colors.InterfaceOkGreen;
                        }
                        else
                        {
                            return Colors.InterfaceErrorRed;
                        }
                    }
                    else
                    {
                        return Colors.Transparent;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds to two places before testing, so 0.996 becomes 1.0 and shows green. 1.00 to 1.40
        /// is green, above 0.90 and below 1.00 yellow; a brachial or left ankle error, or a value
        /// above 0 up to 0.90, is red; anything else, such as 0, a negative value or a value above
        /// 1.40 with no error, is black. The range tests come before the error test, so 1.20 with a
        /// brachial error still shows green.
        /// </summary>
        public SolidColorBrush BrushLeftAbpi
        {
            get
            {
                if (IsBrachialOnly)
                {
                    return Colors.Transparent;
                }

                double tmpLeftAbpiRounded = Math.Round(LeftAbpi, 2);
                if (tmpLeftAbpiRounded <= 1.4 && tmpLeftAbpiRounded >= 1)
                {
                    return Colors.InterfaceOkGreen;
                }
                else if (tmpLeftAbpiRounded < 1 && tmpLeftAbpiRounded > 0.9)
                {
                    return Colors.InterfaceWarningYellow;
                }
                else if (MeasurementErrors.LeftAnkleError != 0 ||
                    MeasurementErrors.BrachialError != 0 ||
                    (tmpLeftAbpiRounded <= 0.9 && tmpLeftAbpiRounded > 0))
                {
                    return Colors.InterfaceErrorRed;
                }
                else
                {
                    return Colors.InterfaceErrorBlack;
                }
            }
        }

        /// <summary>
        /// Same rules as BrushLeftAbpi, using RightAbpi and the right ankle error.
        /// </summary>
        public SolidColorBrush BrushRightAbpi
        {
            get
            {
                if (IsBrachialOnly)
                {
                    return Colors.Transparent;
                }

                double tmpRightAbpiRounded = Math.Round(RightAbpi, 2);
                if (tmpRightAbpiRounded <= 1.4 && tmpRightAbpiRounded >= 1)
                {
                    return Colors.InterfaceOkGreen;
                }
                else if (tmpRightAbpiRounded < 1 && tmpRightAbpiRounded > 0.9)
                {
                    return Colors.InterfaceWarningYellow;
                }
                else if (MeasurementErrors.RightAnkleError != 0 ||
                    MeasurementErrors.BrachialError != 0 ||
                    (tmpRightAbpiRounded <= 0.9 && tmpRightAbpiRounded > 0))
                {
                    return Colors.InterfaceErrorRed;
                }
                else
                {
                    return Colors.InterfaceErrorBlack;
                }
            }
        }

        /// <summary>
        /// With a date of birth, a female patient (Gender value 1) needs an SPAMP of at least
        /// ceil(17.445 minus 0.307 times age) up to age 45 and at least 4 after that. Any other or
        /// missing gender needs ceil(19.457 minus 0.221 times age) up to 55 and at least 6 after.
        /// Below the limit is red, at or above it green.
        /// </summary>
        public SolidColorBrush BrushSPamp
        {
            get
            {
                if (patient.DateOfBirth.HasValue)
                {
                    int presAge = (int)((DateTime.UtcNow - patient.DateOfBirth.Value).TotalDays / 365.25);
                    if (SPAMP >= 0)
                    {
                        if (Patient?.Gender?.Value == 1)
                        {
                            if (presAge <= 45)
                            {
                                // For age 30 the limit is 17.445 minus 9.21, which is 8.235,
                                // rounded up to 9, so SPAMP 8 is red and 9 green. At 45 it is
                                // ceil(3.63) = 4, the same as the fixed limit used above 45.
                                if (SPAMP < Math.Ceiling((-0.307 * presAge) + 17.445))
                                {
                                    return Colors.InterfaceErrorRed;
                                }
                                else
                                {
                                    return Colors.InterfaceOkGreen;
                                }
                            }
                            else
                            {
                                if (SPAMP < 4)
                                {
                                    return Colors.InterfaceErrorRed;
                                }
                                else
                                {
                                    return Colors.InterfaceOkGreen;
                                }
                            }
                        }
                        else
                        {
                            if (presAge <= 55)
                            {
                                // For age 40 the limit is 19.457 minus 8.84, which is 10.617,
                                // rounded up to 11. At 55 it is ceil(7.302) = 8, while from 56 on
                                // the fixed limit of 6 applies.
                                if (SPAMP < Math.Ceiling((-0.221 * presAge) + 19.457))
                                {
                                    return Colors.InterfaceErrorRed;
                                }
                                else
                                {
                                    return Colors.InterfaceOkGreen;
                                }
                            }
                            else
                            {
                                if (SPAMP < 6)
                                {
                                    return Colors.InterfaceErrorRed;
                                }
                                else
                                {
                                    return Colors.InterfaceOkGreen;
                                }
                            }
                        }
                    }
                    else
                    {
                        return Colors.Transparent;
                    }
                }
                else
                {
                    // Without a date of birth, fixed limits apply: 6 for a female patient and 8
                    // otherwise. In both branches a negative SPAMP, such as the -200 set by the
                    // constructors, shows Transparent.
                    if (spamp >= 0)
                    {
                        if (patient?.Gender?.Value == 1)
                        {
                            if (spamp < 6)
                            {
                                return Colors.InterfaceErrorRed;
                            }
                            else
                            {
                                return Colors.InterfaceOkGreen;
                            }
                        }
                        else
                        {
                            if (spamp < 8)
                            {
                                return Colors.InterfaceErrorRed;
                            }
                            else
                            {
                                return Colors.InterfaceOkGreen;
                            }
                        }
                    }
                    else
                    {
                        return Colors.Transparent;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Object that holds measured blood pressure data.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class BloodPressure
    {
        /// <summary>
        /// Systolic pressure value.
        /// </summary>
        [ProtoMember(1)]
        public float SystolicPressure { get; set; }
        /// <summary>
        /// Diastolic pressure value.
        /// </summary>
        [ProtoMember(2)]
        public float DiastolicPressure { get; set; }
        /// <summary>
        /// Mean pressure value.
        /// </summary>
        [ProtoMember(3)]
        public float MeanPressure { get; set; }

        /// <summary>
        /// All values start at 0, which HasSmartArmData treats as a missing reading.
        /// </summary>
        public BloodPressure()
        {
        }

        /// <summary>
        /// Rounds each value to a whole number with the default round-half-to-even rule, so 120.5
        /// gives 120 and 121.5 gives 122; the mean uses 0 digits explicitly, which rounds the same
        /// way.
        /// </summary>
        public BloodPressure(MeasurementResults results)
        {
            SystolicPressure = (float)Math.Round(results.Sys);
            DiastolicPressure = (float)Math.Round(results.Dia);
            MeanPressure = (float)Math.Round(results.Map, 0);
        }
    }

    /// <summary>
    /// Object that holds all measurement errors.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ErrorData
    {
        /// <summary>
        /// Each field holds one site's error number, with 0 meaning no error; the static methods
        /// below read such a number bit by bit.
        /// </summary>
        [ProtoMember(1)]
        public int BrachialError { get; set; }
        [ProtoMember(2)]
        public int LeftAnkleError { get; set; }
        [ProtoMember(3)]
        public int RightAnkleError { get; set; }
        [ProtoMember(4)]
        public int LeftSmartArmError { get; set; }
        [ProtoMember(5)]
        public int RightSmartArmError { get; set; }

        /// <summary>
        /// Splits the number into binary digits, least significant first, and appends the code text
        /// for each set bit, taken as the MeasurementErrors value 2 to the power of its position,
        /// joined by comma and space. For example, 5 is binary 101 and gives the codes for flags 1
        /// and 4 in that order. Zero or a negative number gives an empty string.
        /// </summary>
        public static string ErrorNumberToErrorString(int ErrorNumber)
        {
            var tmpErrorNumbers = string.Empty;
            var tmpCoefficients = new List<bool>();

            // Repeated halving records one bit per pass and stops at 0, so a positive int yields
            // at most 31 entries.
            while (ErrorNumber >= 1)
            {
                tmpCoefficients.Add(ErrorNumber % 2 == 1);
                ErrorNumber /= 2;
            }

            for (int i = 0; i < tmpCoefficients.Count; i++)
            {
                if (tmpCoefficients[i])
                {
                    // The first code starts the string, and each later one is prefixed with the
                    // separator.
                    if (string.IsNullOrEmpty(tmpErrorNumbers))
                    {
                        // Math.Pow returns a double; the cast gives the enum member whose value is
                        // that power of two.
                        tmpErrorNumbers = MeasurementErrorHelper.GetErrorCode((MeasurementErrors)Math.Pow(2, i));
                    }
                    else
                    {
                        tmpErrorNumbers += ", " + MeasurementErrorHelper.GetErrorCode((MeasurementErrors)Math.Pow(2, i));
                    }
                }
            }

            return tmpErrorNumbers;
        }

        /// <summary>
        /// Same bit split as ErrorNumberToErrorString, but returns the flags themselves, lowest
        /// first: 6 gives the flags 2 and 4, and 0 or a negative number gives an empty list.
        /// </summary>
        public static List<MeasurementErrors> ErrorNumberToErrorList(int ErrorNumber)
        {
            var tmpErrorNumbers = new List<MeasurementErrors>();
            var tmpCoefficients = new List<bool>();

            while (ErrorNumber >= 1)
            {
                tmpCoefficients.Add(ErrorNumber % 2 == 1);
                ErrorNumber /= 2;
            }

            for (int i = 0; i < tmpCoefficients.Count; i++)
            {
                if (tmpCoefficients[i])
                {
                    tmpErrorNumbers.Add((MeasurementErrors)Math.Pow(2,i));
                }
            }

            return tmpErrorNumbers;
        }
    }
}
