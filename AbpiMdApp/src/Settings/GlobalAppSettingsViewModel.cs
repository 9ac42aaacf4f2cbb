/*
 * Exposes GlobalAppSettings as instance properties for the settings tab and for protobuf storage;
 * the properties hold nothing themselves and read or write the static values directly. The
 * constructor relays every static change under the same name, so the tab also sees changes made
 * elsewhere. Choosing a folder through TempMeasurementsFolderPath moves the measurement files,
 * then switches MeasurementsFolderPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using AbpiMdApp.Report.Interfaces;
using ProtoBuf;

namespace AbpiMdApp.Settings
{
    /// <summary>
    /// The settings tab's view of GlobalAppSettings; it is what DataSerializer stores.
    /// </summary>
    [ProtoContract]
    public class GlobalAppSettingsViewModel : INotifyPropertyChanged
    {
        private string tempMeasurementsFolderPath;

        public GlobalAppSettingsViewModel()
        {
            // The relayed name is the static property's, which matches this class's property of
            // the same name.
            GlobalAppSettings.PropertyChanged += (s, e) => NotifyPropertyChanged(e.PropertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler MeasurementFilesTransfered;

        /// <summary>
        /// A deserialized instance writes each stored value straight into GlobalAppSettings through
        /// these setters.
        /// </summary>
        [ProtoMember(1)]
        public string MeasurementsFolderPath
        {
            get { return GlobalAppSettings.MeasurementsFolderPath; }
            set { GlobalAppSettings.MeasurementsFolderPath = value; }
        }

        [ProtoMember(2)]
        public bool PWVEnabled
        {
            get { return GlobalAppSettings.PWVEnabled; }
            set { GlobalAppSettings.PWVEnabled = value; }
        }

        [ProtoMember(3)]
        public bool DisableCloudSync
        {
            get { return GlobalAppSettings.DisableCloudSync; }
            set { GlobalAppSettings.DisableCloudSync = value; }
        }

        [ProtoMember(4)]
        public bool PrintBlackAndWhiteOnly
        {
            get { return GlobalAppSettings.PrintBlackAndWhiteOnly; }
            set { GlobalAppSettings.PrintBlackAndWhiteOnly = value; }
        }

        [ProtoMember(5)]
        public ReportType DefaultReportType
        {
            get { return GlobalAppSettings.DefaultReportType; }
            set { GlobalAppSettings.DefaultReportType = value; }
        }

        /// <summary>
        /// Only types 0 and 1 can be picked as the default, unlike the three offered per report.
        /// </summary>
        public IEnumerable<ReportType> ReportTypes { get; } = new[] { new ReportType() { Value = 0 }, new ReportType() { Value = 1 } };

        /// <summary>
        /// The folder chosen for the measurements: the files are moved there from the current folder, which it then
        /// becomes, and MeasurementFilesTransfered is raised.
        /// </summary>
        public string TempMeasurementsFolderPath
        {
            get { return tempMeasurementsFolderPath; }
            set
            {
                // Stored and announced before the transfer, so the value stays even when the move
                // is skipped or fails; null or empty moves nothing.
                tempMeasurementsFolderPath = value;
                NotifyPropertyChanged(nameof(TempMeasurementsFolderPath));
                if (!string.IsNullOrEmpty(value))
                {
                    TransferMeasurementFiles(value);
                }
            }
        }

        private void TransferMeasurementFiles(string newFolder)
        {
            var oldFolder = new DirectoryInfo(MeasurementsFolderPath);
            var target = new DirectoryInfo(newFolder);
            // Full paths are compared without a trailing separator and ignoring case, so C:\Data\
            // and c:\data count as one folder and nothing is moved or raised.
            if (string.Equals(oldFolder.FullName.TrimEnd(Path.DirectorySeparatorChar), target.FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try
            {
                // A missing old folder moves nothing, yet the path still switches and the event is
                // raised.
                if (oldFolder.Exists)
                {
                    foreach (FileInfo file in oldFolder.GetFiles("*", SearchOption.AllDirectories))
                    {
                        // Keeps each file's place below the folder: with old folder C:\M,
                        // C:\M\a\b.dat goes to the new folder's a\b.dat; Directory.Create makes
                        // missing folders, and MoveTo overwrites a file of the same name.
                        var moved = new FileInfo(Path.Combine(target.FullName, Path.GetRelativePath(oldFolder.FullName, file.FullName)));
                        moved.Directory.Create();
                        file.MoveTo(moved.FullName, true);
                    }
                }
                // Switched only after every file has moved; an exception part-way leaves the moved
                // files in the new folder while the path stays on the old one.
                MeasurementsFolderPath = target.FullName;
                MeasurementFilesTransfered?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                App.Log.Error("The measurements transfer failed.", ex);
                System.Windows.MessageBox.Show(Localization.Get("MeasurementsTransferFailed"));
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
