/*
 * Keeps the program-wide settings in static fields with their defaults; each setter raises the
 * static PropertyChanged, even for an unchanged value, with a null sender since there is no
 * instance. GlobalAppSettingsViewModel relays these events, so bindings to it follow changes made
 * from anywhere.
 */
using System;
using System.ComponentModel;
using System.IO;
using AbpiMdApp.Report.Interfaces;

namespace AbpiMdApp.Settings
{
    /// <summary>
    /// The program-wide settings, read wherever they are needed; GlobalAppSettingsViewModel edits and stores them.
    /// </summary>
    public static class GlobalAppSettings
    {
        /// <summary>
        /// Defaults to a Measurements folder two levels below the user's Documents folder; setting
        /// it moves no files, GlobalAppSettingsViewModel moves them before it sets the new path.
        /// </summary>
        private static string measurementsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RalviNex", "Measurements");
        private static bool pwvEnabled;
        private static bool disableCloudSync;
        private static bool printBlackAndWhiteOnly;
        /// <summary>
        /// Starts as type 0, the standard report.
        /// </summary>
        private static ReportType defaultReportType = new ReportType() { Value = 0 };

        public static event PropertyChangedEventHandler PropertyChanged;

        public static string MeasurementsFolderPath
        {
            get { return measurementsFolderPath; }
            set { measurementsFolderPath = value; NotifyPropertyChanged(nameof(MeasurementsFolderPath)); }
        }

        public static bool PWVEnabled
        {
            get { return pwvEnabled; }
            set { pwvEnabled = value; NotifyPropertyChanged(nameof(PWVEnabled)); }
        }

        public static bool DisableCloudSync
        {
            get { return disableCloudSync; }
            set { disableCloudSync = value; NotifyPropertyChanged(nameof(DisableCloudSync)); }
        }

        public static bool PrintBlackAndWhiteOnly
        {
            get { return printBlackAndWhiteOnly; }
            set { printBlackAndWhiteOnly = value; NotifyPropertyChanged(nameof(PrintBlackAndWhiteOnly)); }
        }

        public static ReportType DefaultReportType
        {
            get { return defaultReportType; }
            set { defaultReportType = value; NotifyPropertyChanged(nameof(DefaultReportType)); }
        }

        private static void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(property));
        }
    }
}
