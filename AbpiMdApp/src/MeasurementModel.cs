/*
 * Holds what the main window binds to: the measurement on show, the stored history with a filtered
 * view of it, the current error text and four pressure charts. Measurements reach it through the
 * connector's event. The handler works out the ankle indices and then, on the UI dispatcher, skips
 * duplicates, saves the measurement, puts it first in the history and raises MeasurementReceived.
 * A list assigned through MeasurementList refilters on every change, and every setter raises
 * PropertyChanged for the bindings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AbpiMdApp.Connectivity;
using AbpiMdApp.Measurement;
using OxyPlot;
using OxyPlot.Series;

namespace AbpiMdApp
{
    /// <summary>
    /// The main window's model: the device connector, the measurement history and the measurement on show.
    /// </summary>
    public class MeasurementModel : INotifyPropertyChanged
    {
        private MeasurementData measurement;
        /// <summary>
        /// When a received measurement is a GDT request, its InputRequest is copied from this one.
        /// </summary>
        private MeasurementData gdtMeasurement;
        /// <summary>
        /// Only a list assigned through the MeasurementList setter gets the ListChanged handler
        /// that refilters, so changes to this initial instance do not rebuild the filtered list.
        /// </summary>
        private BindingList<MeasurementData> measurementList = new BindingList<MeasurementData>();
        private BindingList<MeasurementData> filteredMeasurementList = new BindingList<MeasurementData>();
        private string measurementListFilter;
        private string lastSynchronizationTime;
        private bool displayMeasurement;
        private bool displayMeasurementList;
        private MeasurementErrors measurementError;
        private string measurementErrorDisplayValue;
        private AbpiMdConnector connector;

        public MeasurementModel()
        {
            Measurement = new MeasurementData();
            Connector = new AbpiMdConnector();
            Connector.MeasurementReceived += Connector_MeasurementReceived;
            // A null load, when no sync time has been saved yet, falls back to the localized text.
            // The handler saves the time under the same "SyncTime" name.
            LastSynchronizationTime = DataSerializer.LoadFileOrDefault<string>("SyncTime") ?? Localization.Get("NotSynchronized");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<MeasurementEventArgs> MeasurementReceived;

        public MeasurementData Measurement
        {
            get { return measurement; }
            set { measurement = value; NotifyPropertyChanged(nameof(Measurement)); }
        }

        /// <summary>
        /// The measurement that a pending GDT request waits for.
        /// </summary>
        public MeasurementData GdtMeasurement
        {
            get { return gdtMeasurement; }
            set { gdtMeasurement = value; NotifyPropertyChanged(nameof(GdtMeasurement)); }
        }

        public BindingList<MeasurementData> MeasurementList
        {
            get { return measurementList; }
            set
            {
                measurementList = value;
                // Every later insert or edit of this list rebuilds FilteredMeasurementList. The
                // handler is attached to the new list only.
                measurementList.ListChanged += (s, e) => FilterMeasurementList();
                NotifyPropertyChanged(nameof(MeasurementList));
                // Assigning a list raises no ListChanged, so the filtered view is rebuilt here
                // directly.
                FilterMeasurementList();
            }
        }

        /// <summary>
        /// The measurements whose patient, id, date or device match MeasurementListFilter.
        /// </summary>
        public BindingList<MeasurementData> FilteredMeasurementList
        {
            get { return filteredMeasurementList; }
            set { filteredMeasurementList = value; NotifyPropertyChanged(nameof(FilteredMeasurementList)); }
        }

        public string MeasurementListFilter
        {
            get { return measurementListFilter; }
            // The field is stored before filtering, so FilterMeasurementList sees the new text.
            set { measurementListFilter = value; NotifyPropertyChanged(nameof(MeasurementListFilter)); FilterMeasurementList(); }
        }

        public string LastSynchronizationTime
        {
            get { return lastSynchronizationTime; }
            set { lastSynchronizationTime = value; NotifyPropertyChanged(nameof(LastSynchronizationTime)); }
        }

        public bool DisplayMeasurement
        {
            get { return displayMeasurement; }
            set { displayMeasurement = value; NotifyPropertyChanged(nameof(DisplayMeasurement)); }
        }

        public bool DisplayMeasurementList
        {
            get { return displayMeasurementList; }
            set { displayMeasurementList = value; NotifyPropertyChanged(nameof(DisplayMeasurementList)); }
        }

        public MeasurementErrors MeasurementError
        {
            get { return measurementError; }
            set
            {
                measurementError = value;
                // The error number is split into its individual errors and only the first one is
                // described. When there are none, FirstOrDefault passes the default value on. The
                // display text's notification is raised before MeasurementError's.
                MeasurementErrorDisplayValue = MeasurementErrorHelper.GetErrorDescription(ErrorData.ErrorNumberToErrorList((int)value).FirstOrDefault());
                NotifyPropertyChanged(nameof(MeasurementError));
            }
        }

        public string MeasurementErrorDisplayValue
        {
            get { return measurementErrorDisplayValue; }
            set { measurementErrorDisplayValue = value; NotifyPropertyChanged(nameof(MeasurementErrorDisplayValue)); }
        }

        public AbpiMdConnector Connector
        {
            get { return connector; }
            set { connector = value; NotifyPropertyChanged(nameof(Connector)); }
        }

        public PlotModel PlotModelArm { get; set; } = new PlotModel();
        public PlotModel PlotModelBrachial { get; set; } = new PlotModel();
        public PlotModel PlotModelLeftAnkle { get; set; } = new PlotModel();
        public PlotModel PlotModelRightAnkle { get; set; } = new PlotModel();

        /// <summary>
        /// Makes the measurement the one on show, with its points and its four charts; false when its data is missing.
        /// </summary>
        public bool LoadMeasurement(MeasurementData measurement)
        {
            if (measurement == null)
            {
                return false;
            }
            // History entries can be loaded without their points, so the points are read back from
            // the stored copy of the measurement.
            if (!measurement.MeasurementPoints.Any())
            {
                var stored = ReloadMeasurementPoints(measurement);
                if (stored == null || !stored.MeasurementPoints.Any())
                {
                    return false;
                }
                // The points are put onto the passed object, so a later load of the same entry
                // skips the reload.
                measurement.MeasurementPoints = stored.MeasurementPoints;
            }
            Measurement = measurement;
            // The three site error numbers are OR-ed together, so if the brachial and left ankle
            // errors each set a different bit, both bits are set in the result.
            MeasurementError = (MeasurementErrors)(measurement.MeasurementErrors.BrachialError | measurement.MeasurementErrors.LeftAnkleError | measurement.MeasurementErrors.RightAnkleError);

            var points = measurement.FilteredPoints;
            // Each chart uses the point's index as x and one pressure as y. The arm chart and the
            // brachial chart both get the brachial pressure.
            ShowPoints(PlotModelArm, points.Select((p, i) => new DataPoint(i, p.BrachialPressure)));
            ShowPoints(PlotModelBrachial, points.Select((p, i) => new DataPoint(i, p.BrachialPressure)));
            ShowPoints(PlotModelLeftAnkle, points.Select((p, i) => new DataPoint(i, p.LeftAnklePressure)));
            ShowPoints(PlotModelRightAnkle, points.Select((p, i) => new DataPoint(i, p.RightAnklePressure)));
            return true;
        }

        /// <summary>
        /// The user's stored measurements, newest first.
        /// </summary>
        public void LoadMeasurementHistory()
        {
            // The user name is null when there are no login settings. The list goes through the
            // setter, which hooks the filtering and builds the filtered view.
            MeasurementList = new BindingList<MeasurementData>(DataSerializer.LoadFiles<MeasurementData>(ownerId: MainWindow.LoginSettings?.UserName)
                .OrderByDescending(m => m.MeasureStart).ToList());
        }

        /// <summary>
        /// The stored copy of the measurement, with its points; null when there is none.
        /// </summary>
        public MeasurementData ReloadMeasurementPoints(MeasurementData measurement)
        {
            // The file name is the measurement's Id plus the serializer's extension, which is the
            // name the handler saves it under.
            return DataSerializer.LoadRelativeFileOrDefault<MeasurementData>(measurement.Id + DataSerializer.Extension, MainWindow.LoginSettings?.UserName);
        }

        /// <summary>
        /// Asks the device for its stored measurements; they arrive through the connector's MeasurementReceived.
        /// </summary>
        public void SynchronizeHistory()
        {
            // The call runs on a pool thread, so the caller does not wait for the device exchange.
            Task.Run(() => Connector.SynchronizeHistory());
        }

        /// <summary>
        /// Drops the measurement packets received so far.
        /// </summary>
        public void ClearHistoryBuffer()
        {
            // A fresh buffer replaces the partly received packets, and the two flags record the
            // reset and the end of history synchronization.
            Connector.MeasurementBuffer = new MeasurementBufferModel();
            Connector.MeasurementBufferReseted = true;
            Connector.SynchronisingHistory = false;
        }

        /// <summary>
        /// Clears the error shown for the last result.
        /// </summary>
        public void ClearResultBuffer()
        {
            MeasurementError = MeasurementErrors.None;
        }

        private void Connector_MeasurementReceived(object sender, MeasurementBufferEventArgs e)
        {
            var buffer = e.Measurement;
            var received = new MeasurementData(buffer)
            {
                ArmUsedEnum = buffer.ArmUsed,
                ArmUsed = buffer.ArmUsed.ToString(),
                DeviceSerial = Connector.Device?.SerialNumber,
                Description = buffer.Comment ?? "",
                IsGDT = buffer.IsGdtRequest,
                OwnerId = MainWindow.LoginSettings?.WorkingGroupViewModel?.SelectedWorkingGroup?.OwnerId,
                IsNew = true
            };
            // A brachial-only measurement has no ankle pressures, so no ankle index is computed
            // for it.
            if (!received.IsBrachialOnly)
            {
                // The lower of the arms' pressures is no measure of the central pressure, so the higher one divides.
                float brachial = new[] { received.EndBrachialPressure, received.LeftSmartArmBrachialPressure, received.RightSmartArmBrachialPressure }
                    .Where(p => p != null).Max(p => p.SystolicPressure);
                // This guards the division. For an ankle systolic pressure of 120 and a highest
                // brachial pressure of 130, the index is 120 / 130 ≈ 0.92. A missing ankle
                // pressure gives 0.
                if (brachial > 0)
                {
                    received.LeftAbpi = (received.EndLeftAnklePressure?.SystolicPressure ?? 0) / brachial;
                    received.RightAbpi = (received.EndRightAnklePressure?.SystolicPressure ?? 0) / brachial;
                }
            }
            if (received.IsGDT)
            {
                received.InputRequest = GdtMeasurement?.InputRequest;
            }

            // Invoke blocks the connector's thread until this work finishes on the UI thread,
            // where the bound list and properties must be changed.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A measurement with the same start time and device serial is already in the
                // history, for example one sent again by a history sync, so it is neither saved
                // nor announced.
                if (MeasurementList.Any(m => m.MeasureStart == received.MeasureStart && m.DeviceSerial == received.DeviceSerial))
                {
                    return;
                }
                // It is saved under its Id, which is how ReloadMeasurementPoints finds it later.
                DataSerializer.SaveObject(received, received.Id, MainWindow.LoginSettings?.UserName);
                // Inserting at index 0 keeps the list newest first, and the ListChanged handler
                // refilters.
                MeasurementList.Insert(0, received);
                LastSynchronizationTime = DateTime.Now.ToString("g", CultureInfo.CurrentCulture);
                // The sync time is saved with an empty owner rather than the user name, and the
                // constructor reads it back.
                DataSerializer.SaveObject(LastSynchronizationTime, "SyncTime", "");
                MeasurementReceived?.Invoke(this, new MeasurementEventArgs() { Measurement = received });
            });
        }

        private void FilterMeasurementList()
        {
            // A null or blank filter, once trimmed, lets every measurement through.
            string filter = MeasurementListFilter?.Trim();
            // The match is a case-insensitive substring test over the patient's names and id
            // number, the serial and the start time formatted with "g", so "mül" matches "Müller".
            FilteredMeasurementList = new BindingList<MeasurementData>(MeasurementList.Where(m => string.IsNullOrEmpty(filter)
                || new[] { m.Patient?.FirstName, m.Patient?.LastName, m.Patient?.IdNumber, m.DeviceSerial, m.MeasureStart.ToString("g", CultureInfo.CurrentCulture) }
                    .Any(text => text != null && text.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList());
        }

        private static void ShowPoints(PlotModel model, System.Collections.Generic.IEnumerable<DataPoint> points)
        {
            // The first line series is reused, so loading again replaces the points instead of
            // adding another series.
            var series = model.Series.OfType<LineSeries>().FirstOrDefault();
            if (series == null)
            {
                series = new LineSeries();
                model.Series.Add(series);
            }
            series.Points.Clear();
            series.Points.AddRange(points);
            // Passing true makes the plot take in the changed data, not just redraw.
            model.InvalidatePlot(true);
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
