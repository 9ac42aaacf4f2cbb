/*
 * Holds one protobuf-serialized ABPI measurement: raw brachial and both ankle pressure samples,
 * end pressures, ABPI values, patient data and bookkeeping fields, with backing-field properties
 * raising PropertyChanged on set for data bindings. Samples arrive through AddMeasurementSample,
 * and DeflationStartSample and DeflationEndSample mark the window of MeasurementPoints that
 * FilteredPoints detrends and caches. CanCalculatePWV checks that cache and the ABPI values.
 * CalculatePWV sends the cached three channels to PWVMath and writes the results into PWVData.
 * Protobuf tags identify stored fields, so existing tags must keep their numbers and types.
 */
using AbpiMdApp.Report;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TALBEZA;
using GDTParser.V21;

namespace AbpiMdApp
{
    /// <summary>
    /// Stores the result data from an ABPI-MD measurement.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class PWVMeasurementData : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the PWVMeasurementData class.
        /// </summary>
        public PWVMeasurementData()
        {
            // Gives each new instance a sample list, end pressures, patient, zeroed error counts,
            // empty texts and a fresh Id. InputRequest, OwnerId, PWVData and the filtered cache
            // stay null here.
            MeasurementPoints = new BindingList<MeasurementSample>();
            EndBrachialPressure = new BloodPressure();
            EndLeftAnklePressure = new BloodPressure();
            EndRightAnklePressure = new BloodPressure();
            patient = new PatientData();
            MeasurementErrors = new()
            {
                BrachialError = 0,
                LeftAnkleError = 0,
                RightAnkleError = 0
            };
            IsBrachialOnly = false;
            Description = "";
            Physician = "";
            id = Guid.NewGuid();
        }

        #region Properties

        /// <summary>
        ///  Gets or sets the time at which measurement started.
        /// </summary>
        [ProtoMember(1)]
        public DateTime MeasureStart { get; set; }

        /// <summary>
        /// Gets or sets the time at which the measurement was completed.
        /// </summary>
        [ProtoMember(2)]
        public DateTime MeasureEnd { get; set; }

        /// <summary>
        /// A BindingList of MeasurementSample containing the individual data points of the measurement.
        /// </summary>
        [ProtoMember(3)]
        public BindingList<MeasurementSample> MeasurementPoints { get; set; }

        /// <summary>
        /// Cached, detrended copy of the deflation part of MeasurementPoints. It is not a
        /// ProtoMember, so it is rebuilt from the stored samples after loading. Nothing here clears
        /// the cache, so samples added after it is built are missing from it until the setter runs.
        /// </summary>
        public List<MeasurementSample> FilteredPoints
        {
            get
            {
                if (Synchronized)
                {
                    // For a synchronized measurement, a null or empty cache is filled with an
                    // unfiltered copy of every sample, with no window and no detrending. A
                    // non-empty cache falls through and is returned unchanged.
                    if (filteredPoints == null || filteredPoints?.Count == 0)
                    {
                        filteredPoints = MeasurementPoints.ToList();
                        return filteredPoints;
                    }
                }

                // An empty list counts as missing, so a window that yields no samples is computed
                // again on every read.
                if (filteredPoints == null || (filteredPoints?.Count ?? 0) == 0)
                {
                    // Skips 300 samples past deflation start and takes End - Start - 100. For
                    // example, start 1000 and end 3000 skip 1300 samples and take up to 1900,
                    // which are indices 1300 to 3199. A count of zero or less makes Take return
                    // nothing, and both Skip and Take stop at the end of the list.
                    List<MeasurementSample> deflationPoints = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();

                    // Each channel is detrended on its own, then the three are recombined by index
                    // below.
                    List<double> bra = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.BrachialPressure).ToList());
                    List<double> left = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.LeftAnklePressure).ToList());
                    List<double> right = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.RightAnklePressure).ToList());

                    List<MeasurementSample> newPoints = new();
                    // The loop runs on the brachial count and uses that index for left and right,
                    // so the three detrended lists must be equally long. New samples carry only
                    // the three pressures, and every other MeasurementSample member keeps its
                    // default.
                    for (int i = 0; i < bra.Count; i++)
                    {
                        newPoints.Add(new MeasurementSample()
                        {
                            BrachialPressure = bra[i],
                            LeftAnklePressure = left[i],
                            RightAnklePressure = right[i]
                        });
                    }

                    filteredPoints = newPoints;
                }
                return filteredPoints;
            }
            set
            {
                // The assigned value is never read. Any assignment rebuilds the cache from the
                // current samples and window bounds, so assigning is the way to refresh it after
                // those change.
                if (Synchronized)
                {
                    // Unlike the getter, only a null cache takes the unfiltered synchronized copy.
                    // An existing cache, even an empty one, is replaced by the detrended window
                    // below.
                    if (filteredPoints == null)
                    {
                        filteredPoints = MeasurementPoints.ToList();
                        // CanCalculatePWV depends on the cache size, so bindings are told to read
                        // it again.
                        NotifyPropertyChanged("CanCalculatePWV");
                        return;
                    }
                }

                List<MeasurementSample> deflationPoints = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();

                List<double> bra = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.BrachialPressure).ToList());
                List<double> left = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.LeftAnklePressure).ToList());
                List<double> right = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.RightAnklePressure).ToList());

                List<MeasurementSample> newPoints = new();
                for (int i = 0; i < bra.Count; i++)
                {
                    newPoints.Add(new MeasurementSample()
                    {
                        BrachialPressure = bra[i],
                        LeftAnklePressure = left[i],
                        RightAnklePressure = right[i]
                    });
                }

                filteredPoints = newPoints;
                NotifyPropertyChanged("CanCalculatePWV");
            }
        }

        /// <summary>
        /// Gets or sets the serial number of the measuring device.
        /// </summary>
        [ProtoMember(4)]
        public string? DeviceSerial { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this measurement has already been transfered to the cloud.
        /// </summary>
        [ProtoMember(5)]
        public bool UploadedToCloud { get; set; }

        /// <summary>
        /// The last BloodPressure measurement of the brachial artery.
        /// </summary>
        [ProtoMember(6)]
        public BloodPressure EndBrachialPressure
        {
            get 
            { 
                return endBrachialPressure; 
            }
            set 
            { 
                endBrachialPressure = value;
                NotifyPropertyChanged("EndBrachialPressure");
            }
        }

        /// <summary>
        /// The last BloodPressure measurement of the left ankle artery.
        /// </summary>
        [ProtoMember(7)]
        public BloodPressure EndLeftAnklePressure
        {
            get 
            { 
                return endLeftAnklePressure; 
            }
            set 
            { 
                endLeftAnklePressure = value;
                NotifyPropertyChanged("EndLeftAnklePressure");
            }
        }

        /// <summary>
        /// Gets the last BloodPressure measurement of the right ankle artery.
        /// </summary>
        [ProtoMember(8)]
        public BloodPressure EndRightAnklePressure
        {
            get 
            { 
                return endRightAnklePressure; 
            }
            set 
            { 
                endRightAnklePressure = value;
                NotifyPropertyChanged("EndRightAnklePressure");
            }
        }

        [ProtoMember(9)]
        public int HeartRate
        {
            get
            {
                return heartRate;
            }
            set
            {
                heartRate = value;
                NotifyPropertyChanged("HeartRate");
            }
        }

        /// <summary>
        /// Gets or sets the left ABPI of the measurement.
        /// </summary>
        [ProtoMember(10)]
        public float LeftAbpi
        {
            get
            {
                return leftAbpi;
            }
            set
            {
                leftAbpi = value;
                NotifyPropertyChanged("LeftAbpi");
            }
        }

        /// <summary>
        /// Gets or sets the right ABPI of the measurement.
        /// </summary>
        [ProtoMember(11)]
        public float RightAbpi
        {
            get
            {
                return rightAbpi;
            }
            set
            {
                rightAbpi = value;
                NotifyPropertyChanged("RightAbpi");
            }
        }

        /// <summary>
        /// Index in MeasurementPoints where arm deflation starts. Both FilteredPoints and
        /// GetArmDeflationRawValues measure their windows from it.
        /// </summary>
        [ProtoMember(12)]
        public int DeflationStartSample { get; set; }

        /// <summary>
        /// End of the deflation window. FilteredPoints is empty unless this exceeds the start by
        /// more than 100.
        /// </summary>
        [ProtoMember(13)]
        public int DeflationEndSample { get; set; }

        /// <summary>
        /// Gets or sets the information about the patient.
        /// </summary>
        [ProtoMember(14)]
        public PatientData Patient
        {
            get
            {
                // Recreated on demand so readers never get null, even when a setter or loaded data
                // left the field null.
                if (patient == null)
                {
                    patient = new PatientData();
                }
                return patient;
            }
            set
            {
                patient = value;
                NotifyPropertyChanged("Patient");
            }
        }

        /// <summary>
        /// Last collected sample, or null before any sample is added. AddMeasurementSample raises
        /// its change.
        /// </summary>
        [ProtoMember(15)]
        public MeasurementSample? CurrentSample => MeasurementPoints.LastOrDefault();

        /// <summary>
        /// When true, FilteredPoints can hold all raw samples unfiltered instead of the detrended
        /// window.
        /// </summary>
        [ProtoMember(16)]
        public bool Synchronized { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether no sample data has been collected and the measurement only contains the pressurevalues.
        /// The charts will not be displayed in the reports.
        /// </summary>
        [ProtoMember(17)]
        public bool DisplayNoCharts { get; set; }

        [ProtoMember(18)]
        public ErrorData MeasurementErrors
        {
            get
            {
                return measurementErrors; 
            }
            set
            {
                measurementErrors = value;
                NotifyPropertyChanged("MeasurementErrors");
            }
        }

        [ProtoMember(19)]
        public bool IsBrachialOnly
        {
            get
            {
                return isBrachialOnly;
            }
            set
            {
                isBrachialOnly = value;
                NotifyPropertyChanged("IsBrachialOnly");
            }
        }

        [ProtoMember(20)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        [ProtoMember(21)]
        public string Physician
        {
            get
            {
                return physician;
            }
            set
            {
                physician = value;
                NotifyPropertyChanged("Physician");
            }
        }

        [ProtoMember(22, IsRequired = false)]
        public NewTestRequestObject? InputRequest
        {
            get
            {
                return inputRequest;
            }
            set
            {
                inputRequest = value;
                NotifyPropertyChanged("InputRequest");
            }
        }

        [ProtoMember(23, IsRequired = false)]
        public bool HasBeenGDTSynced
        {
            get
            {
                return hasBeenGDTSynced;
            }
            set
            {
                hasBeenGDTSynced = value;
                NotifyPropertyChanged("HasBeenGDTSynced");
                // Both names are raised because HasNotBeenGDTSynced is derived from the same field
                // and has no setter of its own.
                NotifyPropertyChanged("HasNotBeenGDTSynced");
            }
        }

        // Just for bindings
        public bool HasNotBeenGDTSynced => !hasBeenGDTSynced;

        [ProtoMember(24, IsRequired = false)]
        public bool UploadedTomRECORDS
        {
            get
            {
                return uploadedTomRECORDS;
            }
            set
            {
                uploadedTomRECORDS = value;
                NotifyPropertyChanged("UploadedTomRECORDS");
            }
        }

        [ProtoMember(25, IsRequired = false)]
        public Guid? OwnerId
        {
            get
            {
                return ownerId;
            }
            set
            {
                ownerId = value;
                NotifyPropertyChanged("OwnerId");
            }
        }

        [ProtoMember(26, IsRequired = false)]
        public Guid? Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                NotifyPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Tag 227 is separate from 27, which PWVData uses. Stored records are read by tag, so
        /// neither may be renumbered. Written even when zero, so that a stored 0 is not replaced on
        /// load by the Int32.MaxValue the field starts with.
        /// </summary>
        [ProtoMember(227, IsRequired = true)]
        public int Index
        {
            get { return index; }
            set 
            { 
                index = value;
                NotifyPropertyChanged("Index");
            }
        }

        [ProtoMember(27, IsRequired = false)]
        public PWVData PWVData
        {
            get
            {
                // Created on first read, so CalculatePWV and bindings can write into it without a
                // null check.
                if (_PWVData == null)
                {
                    _PWVData = new();
                }
                return _PWVData;
            }
            set
            {
                _PWVData = value; 
                NotifyPropertyChanged("PWVData");
            }
        }
        #endregion Properties

        /// <summary>
        /// True only for a measurement with ankle channels, at least 410 filtered points and at
        /// least one ABPI not below 0.9. For example, left 0.85 with right 0.95 passes, while both
        /// at 0.8 fail. A NaN ABPI also passes, since NaN &lt; 0.9 is false. Reading this builds
        /// the FilteredPoints cache if it is missing.
        /// </summary>
        public bool CanCalculatePWV => !IsBrachialOnly && FilteredPoints.Count >= 410 && (!(LeftAbpi < 0.9) || !(RightAbpi < 0.9));

        /// <summary>
        /// Does nothing, and reports no error, unless Locks.CheckCredentials accepts the PWV_USB
        /// lock. Height is stored first because both formulas below read it back from PWVData.
        /// </summary>
        public void CalculatePWV(double Height)
        {
            if(Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
            {
                PWVData.Height = Height;
                // FilteredPoints is read three times, but each read returns the same cached list
                // (or an empty one), so the three arrays line up sample by sample.
                var results = PWVMath.GetMinMedianDelays(FilteredPoints.Select(f => f.BrachialPressure).ToArray(),
                    FilteredPoints.Select(f => f.LeftAnklePressure).ToArray(),
                    FilteredPoints.Select(f => f.RightAnklePressure).ToArray());

                PWVData.PWVValue = PWVMath.GetFenleNex(results, (double)PWVData.Height);

                // baPWV uses only the MinMeanMedian part of the delay results, while the first
                // formula gets the whole result.
                PWVData.baPWVValue = PWVMath.GetbaPWV(results.MinMeanMedian, (double)PWVData.Height);
            }
        }

        /// <summary>
        /// Adds a MeasurementSample to the measurement.
        /// </summary>
        /// <param name="sample">The sample to add.</param>
        public void AddMeasurementSample(MeasurementSample sample)
        {
            // Announcing CanCalculatePWV makes bindings read FilteredPoints. A non-empty cache is
            // not rebuilt, so the new sample only counts once the cache is refreshed.
            MeasurementPoints.Add(sample);
            NotifyPropertyChanged("CurrentSample");
            NotifyPropertyChanged("CanCalculatePWV");
        }

        /// <summary>
        /// Returns the raw brachial pressure values during the arm deflation phase.
        /// </summary>
        /// <returns>An array of float containing the raw brachial values between the deflation start and end samples.</returns>
        public float[] GetArmDeflationRawValues()
        {
            // Uses the exact window with no offsets and no detrending. Start 1000 and end 3000
            // give 2000 raw values, indices 1000 to 2999. An end at or before the start yields an
            // empty array.
            return MeasurementPoints
                .Skip(DeflationStartSample)
                .Take(DeflationEndSample - DeflationStartSample)
                .Select(e => (float)e.RawBrachialPressure) 
                .ToArray();
        }

        /// <summary>
        /// Public, so code outside the class can raise a change for any property name, including
        /// ones this class never announces itself.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's hidden delegate field, which keeps
        /// subscribers out of [Serializable] runtime serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Null until FilteredPoints is first read or assigned.
        /// </summary>
        private List<MeasurementSample>? filteredPoints;

        private string description;
        private string physician;

        private BloodPressure endBrachialPressure;
        private BloodPressure endLeftAnklePressure;
        private BloodPressure endRightAnklePressure;

        private int heartRate;

        private float leftAbpi;
        private float rightAbpi;

        private PatientData patient;

        private ErrorData measurementErrors;

        private bool isBrachialOnly;

        private NewTestRequestObject? inputRequest;
        private bool hasBeenGDTSynced;
        private bool uploadedTomRECORDS;

        private Guid? ownerId;
        private Guid? id;

        private PWVData _PWVData;

        // default value to stay alphabettically on top
        private int index = Int32.MaxValue;
    }
}
