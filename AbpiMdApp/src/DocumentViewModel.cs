/*
 * Holds what the quick document shows and raises PropertyChanged on each change, so bound views
 * refresh. Institution, Patient and MeasurementData also forward changes of the objects they hold,
 * under the names "InstitutionData", "PatientData" and "IsNew". Physician and Description read and
 * write through to the held MeasurementData, while Measurement carries results that are already
 * formatted as text, which DrawPage prints as they are.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace AbpiMdApp
{
    /// <summary>
    /// The quick document of an ABI measurement: institution, patient, physician, description and the results as text.
    /// Physician and Description are the measurement's own, so saving the measurement keeps them.
    /// </summary>
    public class DocumentViewModel : INotifyPropertyChanged
    {
        private InstitutionData institution;
        private PatientData patient;
        /// <summary>
        /// Starts non-null so that the Physician and Description setters have a measurement to
        /// write into before one is assigned.
        /// </summary>
        private MeasurementData measurementData = new MeasurementData();
        private double? baPWVValue;
        private double? cfPWVValue;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Plain formatted strings; nothing here parses or checks them, and DrawPage concatenates
        /// them directly into its lines.
        /// </summary>
        public class MeasurementDataViewModel
        {
            public bool Synchronized { get; set; }
            public bool IsNew { get; set; }
            public bool DisplayNoCharts { get; set; }
            public string BracialPressure { get; set; }
            public string HeartRate { get; set; }
            public string LeftABPI { get; set; }
            public string RightABPI { get; set; }
            /// <summary>
            /// Brachial, left ankle and right ankle, in that order, as are the chart images.
            /// </summary>
            public string[] DiaPressureMeasurement { get; set; } = new string[3];
            /// <summary>
            /// Like the diastolic array, it defaults to three null entries, which print as blanks.
            /// </summary>
            public string[] SysPressureMeasurement { get; set; } = new string[3];
            public string[] MeanPressureMeasurement { get; set; } = new string[3];
            public DateTime Timestamp { get; set; }
            public int SPAMP { get; set; }
            /// <summary>
            /// Empty rather than null, so DrawPage finds no images instead of failing.
            /// </summary>
            public string[] ChartImages { get; set; } = new string[0];
        }

        public InstitutionData Institution
        {
            get { return institution; }
            set
            {
                institution = value;
                if (institution != null)
                {
                    // Any property change on the institution is reported under the single name
                    // "InstitutionData", not under the name of the changed property.
                    institution.PropertyChanged += (s, e) => NotifyPropertyChanged("InstitutionData");
                }
                NotifyPropertyChanged(nameof(Institution));
            }
        }

        public PatientData Patient
        {
            get { return patient; }
            set
            {
                patient = value;
                if (patient != null)
                {
                    // The patient's changes are likewise collapsed into the name "PatientData".
                    patient.PropertyChanged += (s, e) => NotifyPropertyChanged("PatientData");
                }
                NotifyPropertyChanged(nameof(Patient));
            }
        }

        public MeasurementData MeasurementData
        {
            get { return measurementData; }
            set
            {
                measurementData = value;
                if (measurementData != null)
                {
                    measurementData.PropertyChanged += (s, e) =>
                    {
                        // Only IsNew is forwarded, and only while the sender is still the held
                        // measurement; after a replacement, the handler left on the old object is
                        // filtered out by this identity check.
                        if (e.PropertyName == nameof(MeasurementData.IsNew) && s == this.measurementData)
                        {
                            NotifyPropertyChanged("IsNew");
                        }
                    };
                }
                NotifyPropertyChanged(nameof(MeasurementData));
            }
        }

        public MeasurementDataViewModel Measurement { get; set; } = new MeasurementDataViewModel();

        public string Physician
        {
            get { return MeasurementData?.Physician; }
            // The setter dereferences MeasurementData, so it needs a measurement to be held; the
            // getter returns null when none is.
            set { MeasurementData.Physician = value; NotifyPropertyChanged(nameof(Physician)); }
        }

        public string Description
        {
            get { return MeasurementData?.Description; }
            set { MeasurementData.Description = value; NotifyPropertyChanged(nameof(Description)); }
        }

        /// <summary>
        /// The program's own logo, shown when the institution has none.
        /// </summary>
        public string LogoAbpi { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SampleImages", "logoABPI.png");

        /// <summary>
        /// The value is stored only here; the ABI layout in DrawPage prints it when it has a value.
        /// </summary>
        public double? baPWV
        {
            get { return baPWVValue; }
            set { baPWVValue = value; NotifyPropertyChanged(nameof(baPWV)); }
        }

        public double? cfPWV
        {
            get { return cfPWVValue; }
            set { cfPWVValue = value; NotifyPropertyChanged(nameof(cfPWV)); }
        }

        /// <summary>
        /// A document with demonstration values, for the settings' preview.
        /// </summary>
        public static DocumentViewModel GetSampleModel()
        {
            // The preview reuses one sample chart for all three sites, so the three-column image
            // row fills.
            string chart = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SampleImages", "chartArm.png");
            return new DocumentViewModel
            {
                Institution = new InstitutionData { Title = Localization.Get("InstitutionName"), Address1 = Localization.Get("Address") },
                Patient = new PatientData { FirstName = "Kemo", LastName = "Demo", Address1 = "Slovenska cesta", Address3 = "1000 Ljubljana" },
                Physician = "Gregory House",
                Measurement = new MeasurementDataViewModel
                {
                    BracialPressure = "120/80",
                    HeartRate = "67",
                    LeftABPI = "1.05",
                    RightABPI = "0.98",
                    SysPressureMeasurement = new[] { "120", "126", "118" },
                    DiaPressureMeasurement = new[] { "80", "82", "79" },
                    MeanPressureMeasurement = new[] { "93", "97", "92" },
                    Timestamp = DateTime.Now,
                    ChartImages = new[] { chart, chart, chart }
                }
            };
        }

        public void NotifyPropertyChanged(string property)
        {
            // Handlers run synchronously on the calling thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
