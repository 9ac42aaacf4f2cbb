/*
 * A report document model for a brachial blood pressure measurement, built on DocumentViewModel,
 * with the measurement values held as display strings in a nested class. The parameterless
 * constructor fills the inherited institution, patient and measurement data with new empty objects
 * and sets physician and description to empty strings. A static factory builds a fully populated
 * sample document. Its institution, patient, physician and description are placeholders, and its
 * images are resolved from a SampleImages folder beside the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using OxyPlot;

namespace AbpiMdApp
{
    public class DocumentBrachialViewModel : DocumentViewModel, INotifyPropertyChanged
    {
        #region Brachial

        public MeasurementDataBrachialViewModel Measurement { get; set; }

        /// <summary>
        /// An alias over Measurement: both names read and write the same instance.
        /// </summary>
        public MeasurementDataBrachialViewModel BrachialMeasurement { get { return this.Measurement; } set { this.Measurement = value; } }

        private readonly PatientData patient;

        /// <summary>
        /// Holds the values printed on a brachial report; pressures and heart rate are kept as
        /// strings, not numbers.
        /// </summary>
        public class MeasurementDataBrachialViewModel
        {


            /// <summary>
            /// The three pressure strings and the chart image path start empty rather than null,
            /// while BracialPressure and HeartRate are left null.
            /// </summary>
            public MeasurementDataBrachialViewModel()
            {
                SysPressureMeasurement = string.Empty;
                DiaPressureMeasurement = string.Empty;
                MeanPressureMeasurement = string.Empty;
                ChartImages = string.Empty;
            }

            /// <summary>
            /// Combined reading as text, given in the sample as systolic/diastolic, e.g. "120/80".
            /// </summary>
            public string BracialPressure { get; set; }

            public string HeartRate { get; set; }

            public DateTime Timestamp { get; set; }

            public bool Synchronized { get; set; }

            public bool IsNew { get; set; }

            public bool DisplayNoCharts { get; set; }

            public int SPAMP { get; set; }

            #region DataMesurement

            public string SysPressureMeasurement { get; set; }

            public string DiaPressureMeasurement { get; set; }

            public string MeanPressureMeasurement { get; set; }

            public string ChartImages { get; set; }

            #endregion



        }
        #endregion
        /// <summary>
        /// Built by joining the assembly's directory with a backslash-separated relative path, so
        /// it points into the SampleImages folder next to the assembly file.
        /// </summary>
        private readonly String logoAbpi = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SampleImages\\logoABPI.png";

        public DocumentBrachialViewModel()
        {
            Institution = new InstitutionData();
            // The patient gets a back-reference to this document through Parent.
            Patient = new PatientData { Parent = this };
            Measurement = new MeasurementDataBrachialViewModel();
            MeasurementData = new MeasurementData();
            Physician = "";
            Description = "";

        }

        /// <summary>
        /// Each call returns a new instance with Timestamp set to the current time. The
        /// object-initializer values overwrite those set by the constructor, so the sample's
        /// Patient is a new PatientData without the Parent link.
        /// </summary>
        public static DocumentBrachialViewModel GetSampleBrachialModel()
        {
            return new DocumentBrachialViewModel
            {
                LogoAbpi = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SampleImages\\logoABPI.png",

                Measurement = new MeasurementDataBrachialViewModel
                {

                    BracialPressure = "120/80",

                    HeartRate = "67",

                    Timestamp = DateTime.Now,
                    SysPressureMeasurement = "120",
                    DiaPressureMeasurement = "80",
                    MeanPressureMeasurement = "105",
                    ChartImages = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SampleImages\\chartArm.png",
                    SPAMP = 8,


                },



                Institution = new InstitutionData
                {

                    Title = Localization.Get("InstitutionName"),
                    Address1 = Localization.Get("Address"),
                    Address2 = "",
                    Address3 = "1000 City",
                    Email = "your@address.com",
                    Web = "http://www.website.com",
                    Phone = "080 1234",
                    Fax = "080 1234",
                    Logo = String.Empty

                },
                Patient = new PatientData
                {
                    FirstName = "Kemo",
                    LastName = "Demo",
                    Address1 = "Slovenska cesta",
                    Address2 = "Za blokom 10",
                    Address3 = "1000 Ljubljana"
                },
                MeasurementData = new MeasurementData(),
                Physician = "Gregory House",
                Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Vivamus semper nulla id nibh scelerisque non  " +
                "sagittis nibh tempus. \nVestibulum rhoncus pretium semper. Nunc dapibus neque ut erat elementum ullamcorper. " +
                "Vivamus elit nunc, molestie id placerat in, vehicula nec felis. Nunc rutrum, nunc at condimentum ullamcorper"



            };
        }
    }

}
