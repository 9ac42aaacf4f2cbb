/*
 * Finds an ABPI device among the enumerated COM ports, opens it at 115200 baud on a background
 * worker, and then runs a request/response protocol over it. Each request method writes a command
 * package and blocks on an AutoResetEvent until HandleReceivedPackage, the callback given to
 * SerialDataProcessor, stores a non-measurement reply and signals it. Measurement packages take a
 * separate path: they are assembled in MeasurementBuffer and raised through MeasurementReceived.
 * After connecting, FinishConnecting reads device details, sets the device clock and runs a
 * firmware/GUI update check, which can move the device into its bootloader and stream update
 * images in CRC-tagged chunks. Shared reply state is guarded by _responseLock, and a session
 * counter plus object-identity checks stop results from an earlier connection being applied to a
 * newer one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AbpiMdApp.Connectivity.Models;
using AbpiMdApp.Connectivity.Updates;
using AbpiMdApp;
using AbpiMdApp.Measurement;


namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// Each property below that has a backing field raises PropertyChanged under its own name when
    /// set, so bound UI can follow connection, sync and update state.
    /// </summary>
    public class AbpiMdConnector : INotifyPropertyChanged
    {
        private bool _firmwareUpdateAvailable;
        private bool _guiUpdateAvailable;
        private bool _firmwareUpgradeInProgress;
        /// <summary>
        /// Backing field for Device; writing it directly skips the "Device" notification that the
        /// property setter raises.
        /// </summary>
        public AbpiMdDevice device;

        public bool FirmwareUpdateAvailable
        {
            get { return _firmwareUpdateAvailable; }
            set { _firmwareUpdateAvailable = value; NotifyPropertyChanged("FirmwareUpdateAvailable"); }
        }

        public bool GuiUpdateAvailable
        {
            get { return _guiUpdateAvailable; }
            set { _guiUpdateAvailable = value; NotifyPropertyChanged("GuiUpdateAvailable"); }
        }

        public bool FirmwareUpgradeInProgress
        {
            get { return _firmwareUpgradeInProgress; }
            set { _firmwareUpgradeInProgress = value; NotifyPropertyChanged("FirmwareUpgradeInProgress"); }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        public virtual event EventHandler DeviceConnected;
        public virtual event EventHandler FirmwareUpdated;
        /// <summary>
        /// Raised from HandleReceivedPackage with the buffer object itself, which the connector
        /// then replaces with a new instance rather than clearing, so handlers may keep what they
        /// were given.
        /// </summary>
        public virtual event EventHandler<MeasurementBufferEventArgs> MeasurementReceived;
        public virtual event EventHandler Error;
        public MeasurementBufferModel MeasurementBuffer { get; set; }
        public virtual AbpiMdDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
                NotifyPropertyChanged("Device");
            }
        }

        private bool connected;
        private bool synchronisingHistory;
        private AbpiSerialPort _port;
        /// <summary>
        /// Guards connected, _lastReceivedPackage, resets of _packageReceived and
        /// _deviceWithValidDetails, so replies, disconnects and detail validation see one
        /// consistent state.
        /// </summary>
        private readonly object _responseLock = new object();
        /// <summary>
        /// Created on the first successful connection and reused afterwards through Reset with the
        /// new port.
        /// </summary>
        private SerialDataProcessor _dataProcessor;

        /// <summary>
        /// Stays true until ConnectAsync has opened a port for the first time.
        /// </summary>
        private bool _notConnectedYet = true;
        BackgroundWorker worker;
        public bool AcquisitionActive { get; set; }
        /// <summary>
        /// Starts true so the first measurement package numbered 0 opens a fresh buffer instead of
        /// emitting an empty one.
        /// </summary>
        public bool MeasurementBufferReseted { get; set; } = true;

        /// <summary>
        /// Auto-reset: one Set releases a single waiting request and clears itself. Together with
        /// _lastReceivedPackage it forms a single reply slot, so request methods expect one
        /// outstanding request at a time.
        /// </summary>
        private readonly AutoResetEvent _packageReceived;
        private byte[] _lastReceivedPackage;
        /// <summary>
        /// Set by UpdateDeviceInfo only when the details were read for the Device that is still
        /// current while connected; compared by reference in HasValidDeviceDetails.
        /// </summary>
        private AbpiMdDevice _deviceWithValidDetails;
        /// <summary>
        /// Default wait for a reply in milliseconds; WriteAndWaitForResponse accepts a longer
        /// value, used for update chunks.
        /// </summary>
        private static int _responseWaitTimeout = 2000;
        /// <summary>
        /// Used as a 0/1 flag through Interlocked so that concurrent calls cannot both run an
        /// update check.
        /// </summary>
        private int _firmwareUpdateCheckInProgress;
        /// <summary>
        /// Incremented each time Connect starts a worker; CheckForFirmwareUpdateAsync compares it
        /// before and after its awaits.
        /// </summary>
        private int _connectionSession;
        private bool isConnecting;
        private bool deviceUpdateAvailable;
        /// <summary>
        /// Buffer epoch recorded after each measurement package; the next package's completion test
        /// compares against it.
        /// </summary>
        private int lastEpoch;

        /// <summary>
        /// Drops any stored reply and unsignals the event, so the next WaitOne cannot be satisfied
        /// by a reply from before, and invalidates the validated-details marker. Called after
        /// connecting and from Disconnect.
        /// </summary>
        private void ResetResponseState()
        {
            lock (_responseLock)
            {
                _lastReceivedPackage = null;
                _packageReceived.Reset();
                _deviceWithValidDetails = null;
            }
        }

        /// <summary>
        /// True only when connected and the given device is both the current Device and the
        /// instance UpdateDeviceInfo validated. The checks are by reference, so a new AbpiMdDevice
        /// from a later detection fails even with equal contents.
        /// </summary>
        private bool HasValidDeviceDetails(AbpiMdDevice currentDevice)
        {
            lock (_responseLock)
            {
                return Connected
                    && currentDevice != null
                    && ReferenceEquals(currentDevice, Device)
                    && ReferenceEquals(currentDevice, _deviceWithValidDetails);
            }
        }

        /// <summary>
        /// The setter writes under _responseLock so HandleReceivedPackage, which checks the flag
        /// under the same lock, sees the change consistently; the notification is raised after the
        /// lock is released.
        /// </summary>
        public virtual bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                lock (_responseLock)
                {
                    connected = value;
                }
                NotifyPropertyChanged("Connected");
            }
        }

        public virtual bool NotConnectedYet
        {
            get
            {
                return _notConnectedYet;
            }
            set
            {
                _notConnectedYet = value;
                NotifyPropertyChanged("NotConnectedYet");
            }
        }

        public bool SynchronisingHistory
        {
            get
            {
                return synchronisingHistory;
            }
            set
            {
                synchronisingHistory = value;
                NotifyPropertyChanged("SynchronisingHistory");
            }
        }

        /// <summary>
        /// Returns the array stored by HandleReceivedPackage; request methods read it right after
        /// WaitOne succeeds.
        /// </summary>
        public byte[] LastReceivedPackage
        {
            get
            {
                lock (_responseLock)
                {
                    return _lastReceivedPackage;
                }
            }
        }

        /// <summary>
        /// Log counters start at 1 and are post-incremented inside log messages, so the first
        /// completed measurement is logged as number 1.
        /// </summary>
        private int measCounter = 1;
        private int measFailedcounter = 1;
        /// <summary>
        /// Set when a measurement package fails its CRC. While it is set, measurement packages are
        /// dropped until one numbered 0 arrives and starts the next measurement.
        /// </summary>
        private bool _discardingCorruptMeasurement;

        public AbpiMdConnector()
        {
            // Created unsignalled, so the first request waits for a real reply.
            _packageReceived = new AutoResetEvent(false);
        }

        /// <summary>
        /// Returns a new device bound to the first enumerated port flagged IsABPI, or null when
        /// there is none. A null result from GetComPorts is treated as an empty list. The port is
        /// not opened here.
        /// </summary>
        public static AbpiMdDevice DetectConnectedDevice()
        {
            App.Log.Info("ABPI device detection scan started.");
            ComList comList = new ComList();
            COMPort[] ports = comList.GetComPorts() ?? new COMPort[0];

            foreach (COMPort port in ports)
            {
                // Writes name, friendly name, instance ID, bus description and the ABPI flag of
                // every enumerated port to the console.
                Console.Write("{0} {1} {2} {3} {4}\n", port.PortName, port.PortFriendly, port.InstanceID, port.BusReportedDeviceDesc, port.IsABPI);

                if (port.IsABPI)
                {
                    App.Log.Info("ABPI-20 detected on " + port.PortName + ".");
                    AbpiMdDevice device = new AbpiMdDevice();
                    device.SerialPort = port.PortName;
                    return device;
                }
            }

            App.Log.Info("ABPI-20 not found in enumerated COM ports.");
            return null;
        }

        /// <summary>
        /// Ignored while a connection attempt is running. The session counter is bumped before the
        /// worker starts, so a firmware check belonging to the previous session sees a changed
        /// number. The work runs in ConnectAsync, and the completion handler is FinishConnecting,
        /// which BackgroundWorker raises on the synchronization context that called RunWorkerAsync
        /// when one exists.
        /// </summary>
        public virtual void Connect()
        {
            if (!IsConnecting)
            {
                Interlocked.Increment(ref _connectionSession);
                IsConnecting = true;
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(ConnectAsync);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FinishConnecting);
                worker.RunWorkerAsync();
            }
        }



        /// <summary>
        /// Runs on the worker thread and contains no await, so it runs straight through to its end.
        /// It sets the connected field, not the property, so no Connected notification is raised
        /// here; FinishConnecting reads the field and publishes the result through the property.
        /// </summary>
        public async void ConnectAsync(object sender, DoWorkEventArgs e)
        {
            connected = false;
            BackgroundWorker worker = sender as BackgroundWorker;

            /* If the serial port is not found in the first try, it might be too early for Windows to register it. */
            const int maximumDetectionAttempts = 5;
            // Up to five scans, sleeping 500 ms after each scan that finds nothing, so an absent
            // device costs about 2.5 s before giving up. A cancellation request ends the loop
            // without sleeping.
            for (int attempt = 0; attempt < maximumDetectionAttempts; attempt++)
            {
                // Each scan assigns Device, which raises "Device" even when the scan returns null.
                Device = DetectConnectedDevice();

                if (Device != null || worker?.CancellationPending == true)
                {
                    break;
                }

                Thread.Sleep(500);
            }

            /* If no ABPI device was found or the connection has been initiated, do nothing else */
            if (Device == null || Connected) return;

            // Opens at 115200 baud. If Open throws, the error is logged and connected stays false,
            // so FinishConnecting reports the connection as failed.
            _port = new AbpiSerialPort(Device.SerialPort, 115200);

            if (!_port.IsOpen)
            {
                try
                {
                    _port.Open();

                    GC.SuppressFinalize(_port.BaseStream);
                }
                catch (Exception ex)
                {
                    App.Log.Error("Serial connection could not be opened.", ex);
                    return;
                }
            }
            
                // NotConnectedYet is cleared only after a port has actually been opened.
                NotConnectedYet = false;
                connected = true;
            
        }

        /// <summary>
        /// An async void completion handler, so its own catch logs any failure, including those
        /// from awaited calls. The processor is set up and the reply state reset before the first
        /// request, because every request waits on replies that HandleReceivedPackage routes.
        /// </summary>
        public async void FinishConnecting(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                IsConnecting = false;
                // Success needs both a port object and the connected flag that ConnectAsync sets
                // after opening it.
                if (_port == null || !connected)
                {
                    Connected = false;

                }
                else
                {
                    Connected = true;
                    ClearSerialBuffer();
                    // A fresh buffer, so packages left over from an earlier session are not merged
                    // into a new measurement.
                    MeasurementBuffer = new MeasurementBufferModel();

                    if (_dataProcessor == null)
                    {
                        _dataProcessor = new SerialDataProcessor(_port, HandleReceivedPackage);
                    }
                    else
                    {
                        _dataProcessor.Reset(_port);
                    }

                    // Clears any reply or signal left from before, so UpdateDeviceInfo's first
                    // WaitOne waits for its own reply.
                    ResetResponseState();


                    if (Connected)
                    {
                        App.Log.Debug("Reconnected.");

                        // Must run before the update check, which needs HasValidDeviceDetails to
                        // be true unless the device is already in its bootloader.
                        UpdateDeviceInfo();
                        SetTime();

                        FirmwareUpdateCheckResult result = await CheckForFirmwareUpdateAsync();

                        // Only DeviceReady raises DeviceConnected; the other results are only
                        // logged.
                        switch (result)
                        {
                            case FirmwareUpdateCheckResult.DeviceReady:
                                App.Log.Debug("Firmware update check completed; device is ready.");
                                DeviceConnected?.Invoke(this, null);
                                break;

                            case FirmwareUpdateCheckResult.Bootloader:
                                App.Log.Debug("Device is in the bootloader or update process.");
                                break;

                            case FirmwareUpdateCheckResult.CheckAlreadyInProgress:
                                App.Log.Debug("Firmware update check is already in progress.");
                                break;

                            case FirmwareUpdateCheckResult.DeviceInfoUnavailable:
                                App.Log.Warn("Device initialization failed; firmware update checking and history synchronization were not started.");
                                break;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log.Warn("Connection to the device failed.", ex);
            }
        }

        /// <summary>
        /// Each loop pass reads a line and discards both buffers; a read exception is taken to mean
        /// the line is quiet and sets bufferClear to end the loop.
        /// </summary>
        public void ClearSerialBuffer()
        {
            DateTime startTime = DateTime.Now;
            const Int64 bufferWaitTime = 0;
            bool bufferClear = false;
            while ((DateTime.Now - startTime).TotalSeconds < bufferWaitTime && !bufferClear)
            {
                try
                {
                    _port.ReadLine();
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                    App.Log.Info("Waiting for false signal.");
                }
                catch
                {
                    App.Log.Info("No signal received, buffer clear.");
                    bufferClear = true;
                }
            }

            if (!bufferClear)
            {
                App.Log.Info("Could not free buffer in 70 seconds, aborting.");
                return;
            }

            App.Log.Info("Signal was clear, sending serial request.");
        }

        /// <summary>
        /// Device is captured first so the results are attached to that instance even if Device
        /// changes while the requests wait. Validity is cleared up front, so a failed or partial
        /// read leaves HasValidDeviceDetails false.
        /// </summary>
        public void UpdateDeviceInfo()
        {
            AbpiMdDevice deviceAtStart = Device;

            lock (_responseLock)
            {
                _deviceWithValidDetails = null;
            }

            try
            {
                DeviceStatus status = GetStatus();

                // Unknown means every status attempt failed, so the details are left untouched.
                if (status == DeviceStatus.Unknown)
                {
                    App.Log.Warn("Device info was not read because the device status is unknown.");
                    return;
                }

                // In either bootloader state the details are not requested and the device stays
                // unvalidated; CheckForFirmwareUpdateAsync handles that state without needing
                // them.
                if (status != DeviceStatus.BootloaderIdle && status != DeviceStatus.BootloaderUpdating)
                {
                    // Both calls return null on failure instead of throwing, and UpdateProperties
                    // receives those nulls.
                    DeviceDetailsPackage detailsPackage = GetDeviceDetails();
                    DeviceIDPackage deviceIDPackage = GetDeviceId();

                    deviceAtStart.UpdateProperties(detailsPackage, deviceIDPackage);

                    lock (_responseLock)
                    {
                        // Rechecked under the lock because Disconnect or a new connection may have
                        // happened while the requests waited. Both version strings must be present
                        // because the update check compares them.
                        if (connected &&
                            ReferenceEquals(deviceAtStart, Device) &&
                            detailsPackage?.FirmwareVersion != null &&
                            detailsPackage.GuiVersion != null)
                        {
                            _deviceWithValidDetails = deviceAtStart;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Couldn't update device info.", ex);
            }
        }

        /// <summary>
        /// Sends the local clock as Unix seconds and the UTC offset in minutes: at UTC+02:00 the
        /// offset is 120, at UTC−05:00 it is −300. TIMEINFO is read before and after only for the
        /// log; an unreadable one prints as "unavailable" and does not fail the call. Returns false
        /// on a non-OK reply or an exception.
        /// </summary>
        public bool SetTime()
        {
            try
            {
                DeviceTimeInfo before = GetTimeInfo();
                DateTimeOffset now = DateTimeOffset.Now;

                int timeZoneInMinutes = (int)now.Offset.TotalMinutes;
                long epochTime = now.ToUnixTimeSeconds();

                byte[] packageData = CommandPackage.Create(string.Format("{0} {1} {2}", AbpiCommand.SetTimeCmd, epochTime, timeZoneInMinutes));
                ResponsePackage rp = WriteAndWaitForResponse(packageData);

                if (!rp.StatusOK)
                {
                    App.Log.Warn("Could not set device time. Response: " + rp.ResponseMessage);
                    return false;
                }

                DeviceTimeInfo after = GetTimeInfo();

                App.Log.Info(
                    string.Format(
                        "Device time synchronized. Computer time: {0:yyyy-MM-dd HH:mm:ss zzz}; ",
                        now) +
                    "Before: " + FormatTimeInfo(before) + "; After: " + FormatTimeInfo(after) + ".");

                return true;
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not set device time.", ex);
                return false;
            }
        }

        /// <summary>
        /// Expects "TIMEINFO:" followed by exactly five space-separated invariant-culture integers:
        /// current local epoch, sync flag, sync reference epoch, offset in minutes and calibration
        /// steps. For example "TIMEINFO:100 1 90 60 0" gives 100, 1, 90, 60 and 0. Any other count
        /// or a non-number returns null, as does an exception.
        /// </summary>
        private DeviceTimeInfo GetTimeInfo()
        {
            try
            {
                byte[] packageData = CommandPackage.Create(AbpiCommand.TimeInfoCmd);
                ResponsePackage rp = WriteAndWaitForResponse(packageData);

                // Replace removes the prefix wherever it appears, and RemoveEmptyEntries tolerates
                // a space after the colon or repeated spaces.
                string responseMessage = rp.ResponseMessage.Replace("TIMEINFO:", string.Empty);
                string[] values = responseMessage.Split(
                    new[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries);

                if (values.Length != 5 ||
                    !long.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long currentLocalEpoch) ||
                    !int.TryParse(values[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int hasSyncReference) ||
                    !long.TryParse(values[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out long syncReferenceEpoch) ||
                    !int.TryParse(values[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int timeZoneOffsetMinutes) ||
                    !int.TryParse(values[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out int calibrationSteps))
                {
                    App.Log.Warn("Could not parse device time info. Response: " + rp.ResponseMessage);
                    return null;
                }

                return new DeviceTimeInfo
                {
                    CurrentLocalEpoch = currentLocalEpoch,
                    HasSyncReference = hasSyncReference,
                    SyncReferenceEpoch = syncReferenceEpoch,
                    TimeZoneOffsetMinutes = timeZoneOffsetMinutes,
                    CalibrationSteps = calibrationSteps
                };
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not get device time info.", ex);
                return null;
            }
        }

        /// <summary>
        /// Device epochs count local device time, so the seconds are turned into a calendar value
        /// with no zone shift: 3600 prints as 1970-01-01 01:00:00. The kind is set to Unspecified
        /// so the value is not labelled UTC.
        /// </summary>
        private static string FormatTimeInfo(DeviceTimeInfo timeInfo)
        {
            if (timeInfo == null)
            {
                return "unavailable";
            }

            DateTime currentLocalTime = DateTime.SpecifyKind(
                DateTimeOffset.FromUnixTimeSeconds(timeInfo.CurrentLocalEpoch).UtcDateTime,
                DateTimeKind.Unspecified);

            DateTime syncReferenceTime = DateTime.SpecifyKind(
                DateTimeOffset.FromUnixTimeSeconds(timeInfo.SyncReferenceEpoch).UtcDateTime,
                DateTimeKind.Unspecified);

            return
                $"current local epoch: {timeInfo.CurrentLocalEpoch} ({currentLocalTime:yyyy-MM-dd HH:mm:ss} local device time), " +
                $"has sync reference: {timeInfo.HasSyncReference}, " +
                $"sync reference epoch: {timeInfo.SyncReferenceEpoch} ({syncReferenceTime:yyyy-MM-dd HH:mm:ss} local device time), " +
                $"time zone offset: {timeInfo.TimeZoneOffsetMinutes} minutes, " +
                $"calibration steps: {timeInfo.CalibrationSteps}";
        }

        /// <summary>
        /// The session and device are captured before any await. Exchange returns the old value, so
        /// only the caller that changes the flag from 0 to 1 proceeds; others return
        /// CheckAlreadyInProgress without touching it. The finally block clears the flag on every
        /// exit path of the caller that set it.
        /// </summary>
        public async Task<FirmwareUpdateCheckResult> CheckForFirmwareUpdateAsync()
        {
            int startSession = Volatile.Read(ref _connectionSession);
            AbpiMdDevice startDevice = Device;

            if (Interlocked.Exchange(ref _firmwareUpdateCheckInProgress, 1) != 0)
            {
                return FirmwareUpdateCheckResult.CheckAlreadyInProgress;
            }

            try
            {
                bool sentToBootloader = false;

                /* Set update URLs */
                string urlPrefix = GetUpdateUrlPrefix();
                App.Log.Debug("Url prefix: " + urlPrefix);

                // The vendor prefix from GetUpdateUrlPrefix is passed to UpdateManager, which uses
                // it when checking for and downloading update files.
                UpdateManager updateManager = new UpdateManager(urlPrefix);

                /* Check the firmware */
                DeviceStatus status = GetStatus(true);
                App.Log.Debug(string.Format("Device status: {0}", status));

                // Either bootloader state counts as already updating. That state bypasses both the
                // validated-details requirement and the confirmation dialog.
                bool deviceIsAlreadyUpdating = status == DeviceStatus.BootloaderIdle || status == DeviceStatus.BootloaderUpdating;

                // Skips the check when disconnected, when no device was captured, when the status
                // cannot be read, or in normal mode without validated details. For example, a
                // device whose GuiVersion came back null fails HasValidDeviceDetails and ends
                // here.
                if (!Connected || startDevice == null || status == DeviceStatus.Unknown ||
                    (!deviceIsAlreadyUpdating && !HasValidDeviceDetails(startDevice)))
                {
                    App.Log.Warn("Firmware update check skipped because current device details or status are unavailable.");
                    return FirmwareUpdateCheckResult.DeviceInfoUnavailable;
                }

                // Both checks run even when the device is already updating; their results decide
                // which files are downloaded below.
                bool isFirmwareUpdateAvailable = await updateManager.IsFirmwareUpdateAvailable(startDevice.FirmwareVersion);
                bool isGuiUpdateAvailable = await updateManager.IsGuiUpdateAvailable(startDevice.GuiVersion);

                // During the network awaits the connection may have been dropped or
                // re-established. A different session number or Device instance means these
                // results belong to an earlier connection.
                if (!Connected || startSession != Volatile.Read(ref _connectionSession) || !ReferenceEquals(startDevice, Device))
                {
                    App.Log.Warn("Firmware update check discarded because the connection changed.");
                    return FirmwareUpdateCheckResult.DeviceInfoUnavailable;
                }

                string updateTitle = Localization.Get("FirmwareUpdateTitle");
                string updateDescription = Localization.Get("FirmwareUpdateDescription");

                // Reached in bootloader state or when any update is available; the user is asked
                // only in normal mode.
                if (deviceIsAlreadyUpdating || (isFirmwareUpdateAvailable || isGuiUpdateAvailable))
                {
                    if (deviceIsAlreadyUpdating || await ConfirmFirmwareUpdateAsync(updateDescription, updateTitle))
                    {
                        /* Download update files */
                        App.Log.Debug("Start downloading update files.");
                        // Firmware images are added first and the GUI image last, which fixes the
                        // index order SendUpdatePackages announces.
                        var updateFiles = new List<byte[]>();

                        if (isFirmwareUpdateAvailable)
                        {
                            updateFiles.AddRange(await updateManager.DownloadFirmwareUpdateFiles());
                        }

                        if (isGuiUpdateAvailable)
                        {
                            updateFiles.Add(await updateManager.DownloadGuiUpdateFile());
                        }

                        // When the device is already updating but nothing is available, the list
                        // is empty and nothing is sent, yet the result is still Bootloader.
                        // Otherwise the steps run in order: ResetVendor, GoToBootloader (which
                        // disconnects after writing its command), SendUpdatePackages, then
                        // UpdateDeviceInfo.
                        if (updateFiles.Any())
                        {
                            /* Update device info to load proper update files */
                            ResetVendor();

                            /* Go to bootloader */
                            sentToBootloader = GoToBootloader();

                            /* Send update packages */
                            SendUpdatePackages(updateFiles);

                            /* Set new info about updated device */
                            UpdateDeviceInfo();
                        }
                    }
                }

                // Bootloader when the device was already updating or the bootloader command was
                // written; DeviceReady otherwise, including when the user declined.
                return deviceIsAlreadyUpdating || sentToBootloader
                    ? FirmwareUpdateCheckResult.Bootloader
                    : FirmwareUpdateCheckResult.DeviceReady;
            }
            finally
            {
                Volatile.Write(ref _firmwareUpdateCheckInProgress, 0);
            }
        }

        /// <summary>
        /// Shows the dialog through the application dispatcher so it runs on the UI thread whatever
        /// thread awaits it. No is the default button, so only an explicit Yes returns true.
        /// </summary>
        private static async Task<bool> ConfirmFirmwareUpdateAsync(string description, string title)
        {
            Application application = Application.Current;

            return await application.Dispatcher.InvokeAsync(() =>
                MessageBox.Show(
                    application.MainWindow,
                    description,
                    title,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Closes and disposes the port without changing Connected or the reply state; Disconnect
        /// is the path that updates them.
        /// </summary>
        public virtual void CloseSerial()
        {
            _port.Close();
            _port.Dispose();
            App.Log.Debug("AbpiMdConnector.CloseSerial: Serial closed.");
        }

        /// <summary>
        /// The flag is read and cleared under the lock together with the reply reset, so
        /// HandleReceivedPackage drops any reply arriving after this point. Closing and
        /// notifications happen only if a connection was up, so a second call does nothing more.
        /// </summary>
        public virtual void Disconnect()
        {
            bool wasConnected;

            lock (_responseLock)
            {
                wasConnected = connected;
                connected = false;
                ResetResponseState();
            }

            if (wasConnected)
            {
                try
                {
                    // A failure to close is only logged; the connector still switches to the
                    // disconnected state below.
                    if (_port.IsOpen)
                    {
                        _port.Close();
                    }
                }
                catch (Exception ex)
                {
                    App.Log.Warn("Failed to close serial.", ex);
                }
                Connected = false;
                SynchronisingHistory = false;
                Device.SerialNumber = null;
            }
        }

        public virtual bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                isConnecting = value;
                NotifyPropertyChanged("IsConnecting");
            }
        }
        public virtual bool DeviceUpdateAvailable
        {
            get { return deviceUpdateAvailable; }
            set
            {
                deviceUpdateAvailable = value;
                NotifyPropertyChanged("DeviceUpdateAvailable");
            }
        }

        /// <summary>
        /// Writes directly instead of using WriteAndWaitForResponse because the reply is parsed as
        /// a DeviceIDPackage, not a ResponsePackage. It uses the same 2000 ms wait; a timeout or
        /// parse error is logged and null is returned.
        /// </summary>
        public DeviceIDPackage GetDeviceId()
        {
            try
            {
                byte[] packageData = CommandPackage.Create(AbpiCommand.DeviceIdCmd);
                _port.Write(packageData);

                if (!_packageReceived.WaitOne(_responseWaitTimeout))
                {
                    throw new TimeoutException("Timed out waiting for the device ID response.");
                }

                return new DeviceIDPackage(LastReceivedPackage);
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not get device id.", ex);
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GetDeviceId, with the reply parsed as a DeviceDetailsPackage and null
        /// returned on any failure.
        /// </summary>
        public DeviceDetailsPackage GetDeviceDetails()
        {
            try
            {
                byte[] packageData = CommandPackage.Create(AbpiCommand.DeviceDetailsCmd);
                _port.Write(packageData);

                if (!_packageReceived.WaitOne(_responseWaitTimeout))
                {
                    throw new TimeoutException("Timed out waiting for the device details response.");
                }

                return new DeviceDetailsPackage(LastReceivedPackage);
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not get device details.", ex);
            }

            return null;
        }

        /// <summary>
        /// True only when the reply reports an OK status; a timeout or other exception is logged
        /// and gives false.
        /// </summary>
        public bool GDT_StartMeasurement()
        {
            try
            {
                byte[] packageData = CommandPackage.Create(AbpiCommand.StartMeasurementCmd);
                ResponsePackage rp = WriteAndWaitForResponse(packageData);
                return rp.StatusOK;
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not start measurement.", ex);
            }

            return false;
        }

        /// <summary>
        /// StartWritingMeasurementBytes is switched on before the export command is sent, so
        /// measurement packages streamed in answer are captured; the flag stays on even if the
        /// command fails. The command text is the export command, a space, then "ALL".
        /// </summary>
        public bool SynchronizeHistory()
        {
            try
            {
                _dataProcessor.StartWritingMeasurementBytes = true;

                string getAllMeasurements = "ALL";
                byte[] packageData = CommandPackage.Create(AbpiCommand.DbExportCmd + " " + getAllMeasurements);
                // Logs the command bytes as hex without separators: bytes 0A 1B become "0A1B".
                String getmeasurements = BitConverter.ToString(packageData).Replace("-", "");
                App.Log.Debug("History sync command " + getmeasurements);
                ResponsePackage rp = WriteAndWaitForResponse(packageData);

                return rp.StatusOK;
            }
            catch (Exception ex)
            {
                App.Log.Error("Could not synchronize history.", ex);
            }

            return false;
        }

        /// <summary>
        /// With retry it makes up to five attempts, pausing 1 s after each failure except the last.
        /// The worst case is about 5 × 2 s of waiting plus 4 × 1 s of pauses, or 14 s; without
        /// retry it makes one attempt of about 2 s. When every attempt fails it returns Unknown
        /// instead of throwing.
        /// </summary>
        public virtual DeviceStatus GetStatus(bool retryOnException = false)
        {
            // Online update can temporarily disable the USB data endpoint while the vendor table changes.
            // During connection/reset, retrying avoids falsely classifying the ABPI as offline.
            int attemptsRemaining = retryOnException ? 5 : 1;

            while (attemptsRemaining > 0)
            {
                try
                {
                    byte[] packageData = CommandPackage.Create(AbpiCommand.StatusCmd);
                    _port.Write(packageData);

                    if (!_packageReceived.WaitOne(_responseWaitTimeout))
                    {
                        throw new TimeoutException("Timed out waiting for the device status response.");
                    }

                    StatusPackage sp = new StatusPackage(LastReceivedPackage);

                    return sp.Status;
                }
                catch (Exception ex)
                {
                    App.Log.Error("Could not get device status.", ex);

                    attemptsRemaining--;

                    if (attemptsRemaining > 0)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }

            return DeviceStatus.Unknown;
        }

        /// <summary>
        /// Any failure, including a timeout, returns the fallback vendor that GetUpdateUrlPrefix
        /// maps to an empty prefix, so an unreadable vendor leads to unprefixed update names.
        /// </summary>
        public virtual Vendor GetVendor()
        {
            try
            {
                byte[] packageData = CommandPackage.Create(AbpiCommand.GetVendor);
                _port.Write(packageData);

                if (!_packageReceived.WaitOne(_responseWaitTimeout))
                {
                    throw new TimeoutException("Timed out waiting for the device vendor response.");
                }

                VendorPackage vendorPackage = new VendorPackage(LastReceivedPackage);

                return vendorPackage.Vendor;
            }
            catch
            {
                return Vendor.Mesi;
            }
        }

        /// <summary>
        /// Waits for a reply but ignores its status; only exceptions, including timeouts, are
        /// logged.
        /// </summary>
        public virtual void ResetVendor()
        {
            try
            {
                byte[] packageData = CommandPackage.Create(AbpiCommand.ResetVendor);
                WriteAndWaitForResponse(packageData);
            }
            catch (Exception ex)
            {
                App.Log.Error("Failed reseting vendor.", ex);
            }
        }

        /// <summary>
        /// Checks the status first and returns false without sending if the device is already in
        /// either bootloader state. Otherwise it writes the command without waiting for a reply and
        /// disconnects at once; true means the command was written. An unreadable status also leads
        /// to sending.
        /// </summary>
        public bool GoToBootloader()
        {
            try
            {
                DeviceStatus status = GetStatus();

                if (status != DeviceStatus.BootloaderIdle && status != DeviceStatus.BootloaderUpdating)
                {
                    byte[] packageData = CommandPackage.Create(AbpiCommand.GoToBootCmd);
                    _port.Write(packageData);
                    Disconnect();

                    return true;
                }

            }
            catch (Exception ex)
            {
                App.Log.Error("Could not get to the device bootloader.", ex);
            }

            return false;
        }

        /// <summary>
        /// Announces the images as indices 0 to n−1 (three files send "0 1 2"), then sends each
        /// file as UpdateCmd, all of its chunks and UpdateEndCmd, and finally StartUpdatingCmd. A
        /// false return leaves the connection as it is; success ends with Disconnect.
        /// </summary>
        public bool SendUpdatePackages(List<byte[]> updateFiles)
        {
            try
            {
                App.Log.Debug(
                    string.Format("Starting device update process. {0} files", updateFiles.Count)
                    );
                byte[] packageData = CommandPackage.Create(
                    AbpiCommand.SetUpdateImagesCmd + " " + string.Join(" ", Enumerable.Range(0, updateFiles.Count))
                    );

                if (!WriteAndWaitForResponse(packageData).StatusOK)
                {
                    return false;
                }
                App.Log.Debug("Set update images command success.");


                List<int> transferedTimes = new List<int>();

                foreach (var f in updateFiles)
                {
                    Stopwatch watch = new Stopwatch();
                    watch.Start();

                    // Get the pieces of 248 bytes (lenght of the package)
                    int retry = 0;
                    // retry++ > 3 lets values 0 to 3 through, so each file gets four attempts at
                    // the Update, chunks, UpdateEnd sequence before the method returns false. A
                    // failed UpdateCmd or UpdateEndCmd restarts the file from its first chunk.
                    while (true)
                    {
                        if (retry++ > 3)
                        {
                            return false;
                        }

                        // Groups bytes by index / 248: a 1000-byte file gives four 248-byte chunks
                        // and a final 8-byte chunk holding bytes 992 to 999.
                        var fbytes = f.Select((s, i) => new { Value = s, Index = i })
                                      .GroupBy(x => x.Index / 248)
                                      .Select(grp => grp.Select(x => x.Value).ToArray())
                                      .ToList();

                        byte[] packageUpdateData = CommandPackage.Create(AbpiCommand.UpdateCmd);

                        if (!WriteAndWaitForResponse(packageUpdateData).StatusOK)
                        {
                            App.Log.Error("Update command not sent!");
                            continue;
                        }
                        App.Log.Debug("Update command sent.");

                        // Get response package on update command then send update packages
                        foreach (var b in fbytes)
                        {
                            // Each chunk also gets four attempts; a chunk failing all of them
                            // aborts the whole update with false, not just the current file.
                            int retries = 0;
                            while (true)
                            {
                                if (retries++ > 3)
                                {
                                    return false;
                                }

                                // The CRC is computed over the chunk's data bytes alone and
                                // appended after them in the package.
                                byte[] crc = CrcAlgorithm.Crc32Stm32(b);
                                byte[] packageUpdate = UpdateFilePackage.Create(b.Concat(crc).ToArray());

                                // Chunks wait up to 60 s instead of the 2 s default. The retries
                                // cover non-OK replies only; a timeout throws and ends the method
                                // through the outer catch with false.
                                if (WriteAndWaitForResponse(packageUpdate, 60000).StatusOK)
                                {
                                    break;
                                }
                                else
                                {
                                    App.Log.Error("Update package not sent.");
                                }
                            }
                        }

                        fbytes = null; //Free some memory
                        App.Log.Debug("Packages sent.");

                        byte[] packageUpdateEndData = CommandPackage.Create(AbpiCommand.UpdateEndCmd);

                        if (WriteAndWaitForResponse(packageUpdateEndData).StatusOK)
                        {
                            App.Log.Debug("Update end command success.");
                            break;
                        }
                        else
                        {
                            App.Log.Error("Update end command failed to send.");
                        }
                    }


                    watch.Stop();
                    var elapsed = watch.Elapsed;

                    // Elapsed time is cast to whole seconds, so 12.9 s is logged as 12.
                    transferedTimes.Add((int)elapsed.TotalSeconds);
                }

                var successString = "";

                for (var i = 0; i < transferedTimes.Count; ++i)
                {
                    successString += string.Format("File #{0} transfered in {1} seconds.\r\n", i, transferedTimes[i]);
                }

                App.Log.Debug(successString);

                // The final command is written without waiting for a reply, after which the
                // progress flag is cleared and the connection closed.
                byte[] sendStartUpdate = CommandPackage.Create(AbpiCommand.StartUpdatingCmd);
                _port.Write(sendStartUpdate);
                App.Log.Debug("Installing update files.");
            }
            catch (Exception ex)
            {
                App.Log.Error("Failed sending update files.", ex);
                return false;
            }

            // Reached only when all files and the final command were sent without an exception.
            FirmwareUpgradeInProgress = false;

            /* Disconnect after update */
            Disconnect();

            return true;
        }

        /// <summary>
        /// A vendor value named X gives "X_" because formatting an enum writes its name; the
        /// fallback vendor and None give "".
        /// </summary>
        public string GetUpdateUrlPrefix()
        {
            Vendor vendor = GetVendor();
            return vendor != Vendor.Mesi && vendor != Vendor.None ? string.Format("{0}_", vendor) : "";
        }

        /// <summary>
        /// Writes, waits up to the given timeout (2000 ms by default) and wraps the latest stored
        /// reply. It throws TimeoutException instead of returning null, so callers must catch it or
        /// let it propagate.
        /// </summary>
        public ResponsePackage WriteAndWaitForResponse(byte[] data, int? customTimeout = null)
        {
            int responseTimeout = customTimeout ?? _responseWaitTimeout;
            _port.Write(data);
            if (!_packageReceived.WaitOne(responseTimeout))
            {
                throw new TimeoutException("Timed out waiting for the device response.");
            }
            return new ResponsePackage(LastReceivedPackage);
        }

        /// <summary>
        /// Called for each package the processor delivers. Measurement packages are assembled into
        /// MeasurementBuffer; every other type becomes the reply for the request currently waiting.
        /// </summary>
        public void HandleReceivedPackage(byte[] packageBytes)
        {
            try
            {
                AbpiPackage package = new AbpiPackage(packageBytes);
                if (AbpiPackage.IsTypeOfMeasurementPackage(package.Type))
                {
                    // The packet number is read from bytes 7 to 10 in the machine's byte order; on
                    // a little-endian machine the bytes 01 00 00 00 give 1.
                    int packNo = BitConverter.ToInt32(packageBytes.Skip(7).Take(4).ToArray(), 0);

                    // Resynchronisation after a CRC failure: everything is skipped until package 0
                    // of a new measurement arrives.
                    if (_discardingCorruptMeasurement)
                    {
                        if (packNo != 0)
                        {
                            return;
                        }

                        _discardingCorruptMeasurement = false;
                    }

                    // A bad CRC discards the buffer being assembled, marks it reset and enters
                    // discard mode; this package itself is dropped as well.
                    if (!CrcAlgorithm.IsCrcValid(package.Data))
                    {
                        App.Log.Debug(string.Format("Discarding package with invalid CRC. Type: {0} | Packet number: {1}", package.Type, packNo));
                        MeasurementBuffer = new MeasurementBufferModel();
                        MeasurementBufferReseted = true;
                        _discardingCorruptMeasurement = true;
                        return;
                    }

                    // Package 0 with a buffer already reset starts a measurement. If the dropped
                    // buffer had fewer packages than expected, that is logged first.
                    if (packNo == 0 && MeasurementBufferReseted)
                    {
                        if (MeasurementBuffer.PackagesReceived < MeasurementBuffer.TotalPackages)
                        {
                            App.Log.Debug(string.Format("Package missing. Last package number: {0} | Epoch: {1} | Total packages: {2} | Current packet number: {3} | Packages received: {4}",
                                MeasurementBuffer.HexPackageNo,
                                MeasurementBuffer.HexEpoch,
                                MeasurementBuffer.TotalPackages,
                                MeasurementBuffer.CurrentPacketNo,
                                MeasurementBuffer.PackagesReceived));
                        }

                        MeasurementBuffer = new MeasurementBufferModel();
                        MeasurementBufferReseted = false;
                    }
                    else if (packNo == 0 && !MeasurementBufferReseted)
                    {
                        // Package 0 while a measurement is still being assembled: the previous
                        // buffer, complete or not, is handed to handlers and counted as failed,
                        // and a new buffer then receives this package.
                        try
                        {
                            MeasurementReceived?.Invoke(this, new MeasurementBufferEventArgs()
                            {
                                Measurement = MeasurementBuffer,
                            });
                        }
                        catch (Exception e)
                        {
                            App.Log.Error("Failed converting measurement buffer to measurement data object.", e);
                        }

                        App.Log.Debug(string.Format("Packet no. {0} / Packages received {1} / Total packages {2}. Measurement failed count: {3}", MeasurementBuffer.CurrentPacketNo, MeasurementBuffer.PackagesReceived, MeasurementBuffer.TotalPackages, measFailedcounter++));
                        MeasurementBuffer = new MeasurementBufferModel();
                        MeasurementBufferReseted = true;
                    }

                    // In all three branches for package 0, its data goes into the new buffer; any
                    // other package goes into the current one.
                    MeasurementBuffer.ProcessData(packageBytes);

                    // A measurement is complete when all expected packages have arrived and the
                    // epoch equals the value recorded after the previous package. With
                    // TotalPackages 3 and packages 0, 1 and 2 sharing one epoch, it is emitted
                    // after package 2.
                    if (MeasurementBuffer.PackagesReceived == MeasurementBuffer.TotalPackages && MeasurementBuffer.Epoch == lastEpoch)
                    {
                        App.Log.Debug(string.Format("Measurement date: {0:dd.MM.yyyy HH:mm}", MeasurementBuffer.MeasurementDate));
                        App.Log.Debug(string.Format("{0} measurements received. {1}/{2} packages.", measCounter++, MeasurementBuffer.PackagesReceived, MeasurementBuffer.TotalPackages));

                        try
                        {
                            MeasurementReceived?.Invoke(this, new MeasurementBufferEventArgs()
                            {
                                Measurement = MeasurementBuffer,
                            });
                        }
                        catch (Exception e)
                        {
                            App.Log.Error("Failed converting measurement buffer to measurement data object.", e);
                        }

                        MeasurementBuffer = new MeasurementBufferModel();
                        MeasurementBufferReseted = true;
                    }

                    // After an emit this records the epoch of the newly created buffer, not the
                    // one just handed out.
                    lastEpoch = MeasurementBuffer.Epoch;
                }
                else
                {
                    // Replies are stored only while connected, checked under the lock Disconnect
                    // uses, so late replies after a disconnect are dropped without signalling.
                    lock (_responseLock)
                    {
                        if (!connected)
                        {
                            return;
                        }

                        // Overwrites any earlier reply that was not read; Set then wakes one
                        // waiting request.
                        _lastReceivedPackage = packageBytes;
                        _packageReceived.Set();
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors are logged and never rethrown to the caller.
                App.Log.Error("Exception was thrown during processing ABPI packages.", ex);
            }
        }


        /// <summary>
        /// Raises the event synchronously on the calling thread, which may be the worker or the
        /// thread delivering packages rather than the UI thread.
        /// </summary>
        public virtual void NotifyPropertyChanged(String property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }


    }
}
