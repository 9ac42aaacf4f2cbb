/*
 * Holds one protobuf-serialized measurement: raw brachial and both ankle pressure samples, end
 * pressures, ABPI values, patient data and bookkeeping fields, with backing-field properties
 * raising PropertyChanged on set for data bindings. Samples arrive through AddMeasurementSample.
 * DeflationStartSample and DeflationEndSample mark the deflation window that both FilteredPoints
 * and GetArmDeflationRawValues cut from MeasurementPoints. FilteredPoints detrends each channel of
 * that window and caches the result. The cache is not stored, so it is rebuilt from the saved
 * samples after loading. Protobuf tags identify stored fields, so existing tags must keep their
 * numbers and types.
 */
using AbpiMdApp.Report;
using GDTParser.V21;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AbpiMdApp
{
    /// <summary>
    /// Stores the result data from an ABPI-MD measurement.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class USMeasurementData : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the USMeasurementData class.
        /// </summary>
        public USMeasurementData()
        {
            // Gives every new instance a sample list, end pressures, patient, zeroed error counts,
            // empty texts and a fresh Id. InputRequest, OwnerId and the filtered cache stay null.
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
        /// Only a null cache is computed. Once built, even as an empty list, it is returned
        /// unchanged until the setter runs, so samples added later are not included.
        /// </summary>
        public List<MeasurementSample> FilteredPoints
        {
            get
            {
                if (filteredPoints == null)
                {
                    // Skips 300 samples past deflation start and takes End - Start - 100. For
                    // example, start 500 and end 2500 skip 800 and take up to 1900, which are
                    // indices 800 to 2699. An end no more than 100 past the start gives an empty
                    // window.
                    List<MeasurementSample> deflationPoints = MeasurementPoints.Skip(DeflationStartSample + 300).Take(DeflationEndSample - DeflationStartSample - 100).ToList();

                    // Each channel is detrended on its own, then the three are recombined by index
                    // below.
                    List<double> bra = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.BrachialPressure).ToList());
                    List<double> left = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.LeftAnklePressure).ToList());
                    List<double> right = TrendRemover.RemoveTrend(deflationPoints.Select(e => e.RightAnklePressure).ToList());

                    List<MeasurementSample> newPoints = new();
                    // The brachial count drives the loop and indexes left and right too, so the
                    // three detrended lists must be equally long. Only the three pressures are set
                    // on each new sample.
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
                // The assigned value is not read. Any assignment recomputes the window from the
                // current samples and bounds, and no change notification is raised.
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
        /// Index in MeasurementPoints where arm deflation starts. Both windows are measured from
        /// it.
        /// </summary>
        [ProtoMember(12)]
        public int DeflationStartSample { get; set; }

        /// <summary>
        /// End of the deflation window. The raw window is empty when this is at or before the
        /// start.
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
        /// Last collected sample, or null while MeasurementPoints is empty.
        /// </summary>
        [ProtoMember(15)]
        public MeasurementSample? CurrentSample => MeasurementPoints.LastOrDefault();

        [ProtoMember(16)]
        public bool Synchronized { get; set; }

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

        /// <summary>
        /// Backed by a nullable field with no default, so this returns null until assigned, even
        /// though the property type is declared non-nullable.
        /// </summary>
        [ProtoMember(22, IsRequired = false)]
        public NewTestRequestObject InputRequest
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
                // Both names are raised because HasNotBeenGDTSynced is derived from the same field
                // and has no setter of its own.
                NotifyPropertyChanged("HasBeenGDTSynced");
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

        #endregion Properties

        /// <summary>
        /// Adds a MeasurementSample to the measurement.
        /// </summary>
        /// <param name="sample">The sample to add.</param>
        public void AddMeasurementSample(MeasurementSample sample)
        {
            // Only CurrentSample is announced. An existing FilteredPoints cache keeps its old
            // contents.
            MeasurementPoints.Add(sample);
            NotifyPropertyChanged("CurrentSample");
        }

        /// <summary>
        /// Returns the raw brachial pressure values during the arm deflation phase.
        /// </summary>
        /// <returns>An array of float containing the raw brachial values between the deflation start and end samples.</returns>
        public float[] GetArmDeflationRawValues()
        {
            // Uses the exact window with no offsets and no detrending. Start 500 and end 2500 give
            // 2000 raw values, indices 500 to 2499.
            return MeasurementPoints
                .Skip(DeflationStartSample)
                .Take(DeflationEndSample - DeflationStartSample)
                .Select(e => (float)e.RawBrachialPressure)
                .ToArray();
        }

        /// <summary>
        /// Public, so code outside the class can raise a change for any property name.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's hidden delegate field, which keeps
        /// subscribers out of [Serializable] runtime serialization.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;

        #region fields

        private BloodPressure endBrachialPressure;
        private BloodPressure endLeftAnklePressure;
        private BloodPressure endRightAnklePressure;

        private int heartRate;

        private float leftAbpi;
        private float rightAbpi;

        private PatientData patient;

        private ErrorData measurementErrors;

        private bool isBrachialOnly;

        /// <summary>
        /// Null until FilteredPoints is first read or assigned. An empty list is kept as a valid
        /// cache and is not computed again.
        /// </summary>
        private List<MeasurementSample>? filteredPoints;

        private string description;
        private string physician;

        private NewTestRequestObject? inputRequest;
        private bool hasBeenGDTSynced;
        private bool uploadedTomRECORDS;

        private Guid? ownerId;
        private Guid? id;
        #endregion fields
    }
}
