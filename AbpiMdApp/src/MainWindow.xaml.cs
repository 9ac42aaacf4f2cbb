/*
 * Drives the application's main window: it connects a measuring device over USB, keeps the local
 * measurement history, draws the pressure waveforms, builds PDF and printed reports, uploads
 * measurements with the login's token, and answers test requests from another program through GDT
 * files. The constructor loads settings, language and offline state, then creates Model and the
 * GDT file watchers. The heavier set-up of plots, document models and the report archive waits for
 * the first UserLoggedIn event. Device arrival and removal come in as window messages through
 * HwndHandler. Received measurements pass through Model_MeasurementReceived, where a one-second
 * timer declares history sync finished after 5 quiet seconds and then starts the upload. GDT
 * requests are picked up by GDTInputWatcher_Created, and results leave one at a time through
 * UploadToGDT: while the output file is occupied a result waits, and TrySync sends it once that
 * file is deleted.
 */
using AbpiMdApp.Connectivity;
using AbpiMdApp.Converters;
using AbpiMdApp.GDT;
using AbpiMdApp.Measurement;
using AbpiMdApp.mRECORDS;
using AbpiMdApp.Report;
using AbpiMdApp.Report.Interfaces;
using AbpiMdApp.Report.Models;
using AbpiMdApp.Settings;
using AutoUpdaterDotNET;
using GDTParser.V21;
using GDTParser.V21.Enums;
using log4net;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using LineSeries = OxyPlot.Series.LineSeries;

namespace AbpiMdApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Windows device-change message and the two wParam event codes that HwndHandler acts on;
        /// every other device-change event code falls through without action.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// Backing field for the selected tab of the measurement detail view;
        /// HistoryDetailsButton_MouseUp resets it to 0 each time a history entry is opened.
        /// </summary>
        private int _measurementTabIndex;

        public int MeasurementTabIndex
        {
            get
            {
                return _measurementTabIndex;
            }
            set
            {
                _measurementTabIndex = value;
                NotifyPropertyChanged(nameof(MeasurementTabIndex));
            }
        }

        /// <summary>
        /// Backing field holding the short language code; it stays null until the constructor
        /// assigns SelectedLanguage from the stored setting.
        /// </summary>
        private string selectedLanguage;

        /// <summary>
        /// Built anew on every read from SelectedLanguage, e.g. "sk" gives sk-SK; a code missing
        /// from ShortToValidLanguageList makes this indexer throw, whereas LocalizeInterface
        /// catches that case and falls back to en-GB.
        /// </summary>
        public CultureInfo mCurrentCulture => new CultureInfo(MainWindow.ShortToValidLanguageList[this.SelectedLanguage]);
        /// <summary>
        /// Fixed Slovenian culture that does not follow the selected language.
        /// </summary>
        public CultureInfo sloCulture => new CultureInfo("sl-SI");
        /// <summary>
        /// Language list 
        /// </summary>
        public Dictionary<string, string> LanguageList => languageList;

        /// <summary>
        /// Keys are the short codes kept in SelectedLanguage and the stored language file; values
        /// are native display names for the picker. The 15 keys must match those of
        /// ShortToValidLanguageList: a code added to one but not the other makes mCurrentCulture
        /// throw and LocalizeInterface fall back to en-GB.
        /// </summary>
        public static readonly Dictionary<string, string> languageList = new Dictionary<string, string>()
        {
            {"cs", "Čeština" },
            {"de", "Deutsch" },
            {"enus", "English (US)" },
            {"engb", "English (GB)" },
            {"enaus", "English (AU)" },
            {"es", "Español" },
            {"fr", "Français" },
            {"it", "Italiano" },
            {"hu", "Magyar" },
            {"pl", "Polski" },
            {"ro", "Română" },
            {"sk", "Slovenčina" },
            {"sl", "Slovenski" },
            {"fi", "Suomi" },
            {"sv", "Svenska" }
        };

        /// <summary>
        /// Maps each short code to a .NET culture name; the three English entries differ only by
        /// their suffix, e.g. "enaus" gives en-AU and "engb" gives en-GB.
        /// </summary>
        public static readonly Dictionary<string, string> ShortToValidLanguageList = new Dictionary<string, string>()
        {
            { "cs","cs-CZ" },
            { "de","de-DE" },
            { "enus","en-US" },
            { "engb","en-GB" },
            { "enaus","en-AU" },
            { "es","es-ES" },
            { "fr","fr-FR" },
            { "it","it-IT" },
            { "hu","hu-HU" },
            { "pl","pl-PL" },
            { "ro","ro-RO" },
            { "sk","sk-SK" },
            { "sl","sl-SI" },
            { "fi","fi-FI" },
            { "sv","sv-SE" }
        };

        /// <summary>
        /// Selected language
        /// </summary>
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            // Setting the language applies and saves it at once: LocalizeInterface runs before
            // PropertyChanged, so bindings notified afterwards already see the new culture.
            set
            {
                selectedLanguage = value;
                LocalizeInterface(selectedLanguage);
                NotifyPropertyChanged(nameof(SelectedLanguage));
            }
        }

        /// <summary>
        /// Applies the culture for SelectedLanguage, which the setter has already assigned, to the
        /// localization engine and the updater, stores the Language argument as the saved setting,
        /// then re-raises notifications on the report and measurement view models so
        /// culture-dependent text is evaluated again.
        /// </summary>
        public void LocalizeInterface(string Language)
        {
            CultureInfo Culture;
            try
            {
                // An unknown code makes the dictionary indexer throw KeyNotFoundException, which
                // the catch turns into en-GB; for example "xx" is shown in English (GB), while
                // "xx" itself is still what gets saved below.
                Culture = CultureInfo.GetCultureInfo(MainWindow.ShortToValidLanguageList[SelectedLanguage]);
                if (Culture == null)
                {
                    Culture = CultureInfo.GetCultureInfo("en-GB");
                }
            }
            catch
            {
                Culture = CultureInfo.GetCultureInfo("en-GB");
            }

            //Set culture, save to settings file and refreash window
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = Culture;
            // Keeps the update dialogs in the same language as the window.
            AutoUpdater.CurrentCulture = Culture;

            // Because saving happens here, every SelectedLanguage assignment rewrites the language
            // file, including the one at start-up that only restores the stored value.
            this.SaveLanguageSettings(Language);
            this.InvalidateVisual();

            // A null property name tells WPF bindings that every property of the report view model
            // changed, so all of its bindings are read again.
            ReportUserInterfaceViewModel.NotifyPropertyChanged(null);

            // Refresh the data context
            if (this.Model != null)
            {
                if (Model.Measurement != null)
                {
                    // The self-assignments run these setters again, so any change notification
                    // they raise fires and text formatted with the old culture can be rebuilt.
                    Model.Measurement.LeftAbpi = Model.Measurement.LeftAbpi;
                    Model.Measurement.RightAbpi = Model.Measurement.RightAbpi;
                    Model.Measurement.PWVData = Model.Measurement.PWVData;
                }
                Model.Measurement.Patient.Gender = Model.Measurement.Patient.Gender;
                // A stored synchronization time is shown unchanged; only when none is stored does
                // the localized "not synchronized" text appear, and it now comes from the new
                // culture.
                Model.LastSynchronizationTime = DataSerializer.LoadFileOrDefault<string>("SyncTime") ?? Localization.Get("NotSynchronized");
                // The bitwise OR is non-zero when any of the three error codes is set, e.g. 0 | 2
                // | 0 = 2, and the measurement is then reloaded through LoadMeasurement. Through
                // null-propagation a missing Measurement or MeasurementErrors makes the result
                // null, which also compares unequal to 0.
                if ((Model?.Measurement?.MeasurementErrors?.BrachialError
                    | Model?.Measurement?.MeasurementErrors?.LeftAnkleError
                    | Model?.Measurement?.MeasurementErrors?.RightAnkleError) != 0)
                {
                    Model?.LoadMeasurement(Model?.Measurement);
                }

            }

        }

        /// <summary>
        /// Returns the stored short code; when the file is missing or blank it writes and returns
        /// "engb", which ShortToValidLanguageList turns into en-GB.
        /// </summary>
        public string GetLanguageSettings()
        {
            var result = DataSerializer.LoadFileOrDefault<string>("language");
            if (string.IsNullOrWhiteSpace(result))
            {
                result = "engb";
                SaveLanguageSettings(result);
            }
            return result;
        }

        public void SaveLanguageSettings(string Language)
        {
            // Stored under the name "language" with an empty string where the measurement saves in
            // this window pass LoginSettings.UserName.
            DataSerializer.SaveObject(Language, "language", "");
        }

        /// <summary>
        /// Restores the offline state written by GoOfflineButton_Click and
        /// ConfirmWorkingGroupButton_Click into LoginSettings, so LoginSettings must exist first.
        /// When nothing is stored, a default with HasBeenPutOffline false is created and saved, so
        /// later reads find a file.
        /// </summary>
        public void GetOnlineState()
        {
            var result = DataSerializer.ConvertOnlineSettings() ?? DataSerializer.LoadFileOrDefault<OnlineSettingsModel>();
            var random = new Random();
            if (result == null)
            {
                result = new OnlineSettingsModel()
                {
                    HasBeenPutOffline = false,
                };
                // Fills Garbage with 30 characters, each drawn at random from the 36 uppercase
                // letters and digits.
                result.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30).Select(s => s[random.Next(s.Length)]).ToArray());
                DataSerializer.SaveObject(result);
            }
            // The connection check comes before the offline decision below, which reads
            // HasInternet.
            LoginSettings.CheckInternet();
            // A user name already set on LoginSettings wins, then the stored one, then an empty
            // string, so UserName is never null after this line.
            LoginSettings.UserName = LoginSettings.UserName ?? result.UserName ?? "";
            LoginSettings.HasBeenPutOffline = result.HasBeenPutOffline;
            // Offline mode is offered only when there is no connection and this machine had been
            // put offline earlier; the going-offline form is then pre-filled with the known user
            // name.
            if (!LoginSettings.HasInternet && LoginSettings.HasBeenPutOffline)
            {
                LoginSettings.GoingOfflineViewModel.UserName = LoginSettings.UserName;
                LoginSettings.CanBePutOffline = true;
            }
        }

        /// <summary>
        /// Stored with protobuf: the ProtoMember numbers identify the fields in saved files, so
        /// changing or reusing a number stops existing files from being read correctly.
        /// </summary>
        [ProtoContract]
        public class OnlineSettingsModel
        {
            [ProtoMember(1)]
            public string Garbage { get; set; }
            [ProtoMember(2)]
            public bool HasBeenPutOffline { get; set; }
            [ProtoMember(3)]
            public string UserName { get; set; }
        }

        private void GridSplitter_ManipulationCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Filled at login from stored report files and extended by PrintReport_Click and
        /// PrintPDF_Click, which insert newly saved reports at the top.
        /// </summary>
        private ReportsArchiveViewModel _reportsArchive = new ReportsArchiveViewModel();

        public ReportsArchiveViewModel ReportsArchive
        {
            get { return _reportsArchive; }
            set
            {
                _reportsArchive = value;
                NotifyPropertyChanged(nameof(ReportsArchive));
            }
        }

        /// <summary>
        /// Created in the constructor after InitializeComponent and set as DataContext at the first
        /// login; most handlers here assume it is non-null.
        /// </summary>
        public MeasurementModel Model { get; set; }
        public DocumentViewModel DocumentSampleModel { get; set; }
        public ReportData ReportData { get; set; } = new ReportData();
        public DocumentViewModel DocumentModel { get; set; }
        /// <summary>
        /// Chooses the document for the loaded measurement: brachial-only measurements use
        /// DocumentBrachialModel, all others DocumentModel. It is null while Model is null, and
        /// both document models stay null until the first login creates them.
        /// </summary>
        public DocumentViewModel CurrentDocumentModel
        {
            get
            {
                if (this.Model == null)
                {
                    return null;
                }
                else if (this.Model.Measurement.IsBrachialOnly)
                {
                    return this.DocumentBrachialModel;
                }
                else
                {
                    return this.DocumentModel;
                }
            }
            set
            {
                // The assigned value is ignored; the setter only raises PropertyChanged so that
                // bindings read the getter again, which UpdateDocumentViewModel relies on after
                // refreshing the documents.
                NotifyPropertyChanged(nameof(CurrentDocumentModel));
            }
        }

        public DocumentBrachialViewModel DocumentBrachialModel { get; set; }
        /// <summary>
        /// Static, so one login state serves the whole process; it is created in the constructor,
        /// and its UserName is passed as owner whenever measurements and reports are saved here.
        /// </summary>
        public static mRECORDSLoginViewModel LoginSettings { get; set; }
        public GlobalAppSettingsViewModel Settings { get; set; } = new GlobalAppSettingsViewModel();

        public bool Exporting
        {
            get { return exporting; }
            // Raises PropertyChanged only when the value really changes.
            set
            {
                if (value != exporting)
                {
                    exporting = value;
                    NotifyPropertyChanged(nameof(Exporting));
                }
            }
        }

        /// <summary>
        /// A plain property without notification, so bindings do not see later changes. It is set
        /// at login from NotConnectedYet and cleared once the measurement tab is visited.
        /// </summary>
        public bool ShowInitialScreen { get; set; }

        /// <summary>
        /// Gates the one-time set-up in UserLoggedIn; cleared once a login with a user name or
        /// offline mode has connected, and set again by UserLoggedOut.
        /// </summary>
        public bool FirstConnect = true;

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread; this one runs only while device history
        /// is being received and decides when that transfer has gone quiet.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer historySyncTimer = new System.Windows.Threading.DispatcherTimer();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region [Constructors]

        /// <summary>
        /// Start-up order matters here: stored settings and language come first, then LoginSettings
        /// and the stored offline state, then the XAML controls, then Model, the updater and the
        /// GDT watchers. Plots, document models and the report archive are set up only in
        /// UserLoggedIn.
        /// </summary>
        public MainWindow()
        {
            App.Log.Info("Process starting.");

            // The stored values are copied into the Settings instance created by its initializer
            // instead of replacing it; a missing file copies the defaults of a new instance.
            Extensions.EntityHelper<GlobalAppSettingsViewModel, GlobalAppSettingsViewModel>.Copy(DataSerializer.LoadFileOrDefault<GlobalAppSettingsViewModel>() ?? new GlobalAppSettingsViewModel(), Settings);
            // Any GlobalAppSettings change rewrites the whole Settings object to disk.
            GlobalAppSettings.PropertyChanged += (s, e) => DataSerializer.SaveObject(Settings);
            // Runs before language and login are set up; it can switch PWVEnabled off when the
            // PWV_USB lock check fails.
            this.CheckUsbModules();

            // Assigning through the property runs LocalizeInterface; Model is still null at this
            // point, so only the culture is applied and saved.
            this.SelectedLanguage = GetLanguageSettings();
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.IncludeInvariantCulture = false;

            // LoginSettings has to exist before GetOnlineState and the password-box handlers
            // below, which both use it.
            LoginSettings = new mRECORDSLoginViewModel();
            LoginSettings.UserLoggedIn += UserLoggedIn;
            LoginSettings.UserLoggedOut += UserLoggedOut;

            this.DocumentSampleModel = DocumentViewModel.GetSampleModel();
            // The institution comes from the first source that yields one: ConvertInstitution,
            // then the stored file, then an empty InstitutionData; the document models built at
            // login take this same instance.
            this.DocumentSampleModel.Institution = DataSerializer.ConvertInstitution() ?? DataSerializer.LoadFileOrDefault<InstitutionData>() ?? new InstitutionData();

            GetOnlineState();

            // Named controls such as plot1 and the password boxes exist only after
            // InitializeComponent, so every line that touches them comes after it.
            InitializeComponent();

            this.Model = new MeasurementModel();
            // Model is created before the stored token is loaded, and the UserLoggedIn handler
            // hooked above reads Model.
            LoginSettings.LoadTokenData();

            // One-second tick; dispatcherTimer_Tick ends the history transfer once more than 5
            // seconds pass without a received measurement.
            historySyncTimer.Interval = new TimeSpan(0, 0, 1);
            historySyncTimer.Tick += new EventHandler(dispatcherTimer_Tick);

            this.Model.MeasurementReceived += Model_MeasurementReceived;

            // Loads the history once now; UserLoggedIn loads it again for the user who logs in.
            this.Model.LoadMeasurementHistory();

            // When Settings raises MeasurementFilesTransfered only UploadUnsyncedMeasurements
            // runs; the history itself is not reloaded in this handler.
            this.Settings.MeasurementFilesTransfered += (s, e) =>
            {
                App.Log.Debug("Reloading measurement history.");
                this.UploadUnsyncedMeasurements();
            };

            // PasswordBox.Password is not a dependency property and cannot be bound, so each
            // change is copied into LoginSettings by hand; the subscription at the end of the
            // constructor covers the opposite direction.
            mRECORDSPasswordBox.PasswordChanged += (s, e) => LoginSettings.Password = mRECORDSPasswordBox.Password;
            mRECORDSSMSBox.PasswordChanged += (s, e) => LoginSettings.SmsCode = mRECORDSSMSBox.Password;

            // Starts the update check against the server address kept in the application settings.
            AutoUpdater.Start(Properties.Settings.Default.mrecords_update_server);
            AutoUpdater.ShowRemindLaterButton = true;
            AutoUpdater.ShowSkipButton = false;

            // The first non-null source wins: ConvertGDTSettings, then the stored file, then
            // defaults.
            this.GDTSettings = DataSerializer.ConvertGDTSettings() ?? DataSerializer.LoadFileOrDefault<GDTSettingsViewModel>() ?? new GDTSettingsViewModel();
            // Throttle waits for one second without further changes, so a burst of edits such as
            // typing a path produces a single save. Throttle emits on its own timer scheduler, so
            // the save runs off the UI thread; SubscribeOnDispatcher only decides where the
            // subscription itself is made.
            Observable.FromEventPattern<PropertyChangedEventArgs>(GDTSettings, "PropertyChanged").Throttle(TimeSpan.FromSeconds(1)).SubscribeOnDispatcher().Subscribe(e => DataSerializer.SaveObject(this.GDTSettings));
            // Reacts to GDTEnabled without throttling: switching it on starts watching the input
            // and output files, switching it off disposes the watchers.
            Observable.FromEventPattern<PropertyChangedEventArgs>(GDTSettings, "PropertyChanged").SubscribeOnDispatcher().Subscribe(e =>
            {
                if (e.EventArgs.PropertyName == "GDTEnabled")
                {
                    if (this.GDTSettings.GDTEnabled)
                    {
                        // The null check keeps a second watcher from being created if GDTEnabled
                        // is raised again while watching is already running.
                        if (GDTInputWatcher == null)
                        {
                            var fi = new FileInfo(GDTSettings.InputFilePath);
                            // The watcher filters on the input file's exact name within its
                            // folder, so only that file raises events.
                            GDTInputWatcher = new FileSystemWatcher(fi.DirectoryName, fi.Name)
                            {
                                EnableRaisingEvents = true
                            };
                            // This path subscribes to Created only; the start-up path below also
                            // sends Renamed to the same handler.
                            GDTInputWatcher.Created += GDTInputWatcher_Created;
                            App.Log.Info("GDT Watcher started");

                            // A request written before watching began raises no Created event, so
                            // an existing input file is handled at once on a background task, as
                            // if it had just appeared.
                            if (fi.Exists)
                            {
                                new Task(() => GDTInputWatcher_Created(null, new FileSystemEventArgs(WatcherChangeTypes.Created, fi.DirectoryName, fi.Name))).Start();
                            }

                            // The output watcher serves only to notice deletion of the result
                            // file: when the receiving program removes it, TrySync writes the next
                            // pending result.
                            var fo = new FileInfo(GDTSettings.OutputFilePath);



                            GDTOutputWatcher = new FileSystemWatcher(fo.DirectoryName, fo.Name)
                            {
                                EnableRaisingEvents = true
                            };
                            GDTOutputWatcher.Deleted += (a, o) => TrySync();
                        }
                    }
                    else
                    {
                        // If no input watcher exists, the Dispose call throws and the catch only
                        // logs the exception.
                        try
                        {
                            GDTInputWatcher.Dispose();
                            GDTInputWatcher = null;
                            GDTOutputWatcher?.Dispose();
                            App.Log.Info("GDT Watcher stopped");
                        }
                        catch (Exception ex)
                        {
                            App.Log.Info("GDT Watcher not found.", ex);
                        }
                    }
                }
            });

            // The same set-up as in the GDTEnabled handler, for the case where GDT is already
            // enabled at start-up, since that handler runs only on later changes.
            if (GDTSettings.GDTEnabled && GDTInputWatcher == null)
            {
                var fi = new FileInfo(GDTSettings.InputFilePath);
                GDTInputWatcher = new FileSystemWatcher(fi.DirectoryName, fi.Name)
                {
                    EnableRaisingEvents = true
                };
                GDTInputWatcher.Created += GDTInputWatcher_Created;
                // Renamed events go to the same handler, which reads e.FullPath; RenamedEventArgs
                // derives from FileSystemEventArgs and FullPath is the new name, so a request
                // renamed into place is handled too.
                GDTInputWatcher.Renamed += GDTInputWatcher_Created;
                App.Log.Info("GDT Watcher started");

                var fo = new FileInfo(GDTSettings.OutputFilePath);

                GDTOutputWatcher = new FileSystemWatcher(fo.DirectoryName, fo.Name)
                {
                    EnableRaisingEvents = true
                };
                GDTOutputWatcher.Deleted += (a, o) => TrySync();
                if (fi.Exists)
                {
                    new Task(() => GDTInputWatcher_Created(null, new FileSystemEventArgs(WatcherChangeTypes.Created, fi.DirectoryName, fi.Name))).Start();
                }
                // Called synchronously on the UI thread, but DocumentModel is still null before
                // login, so nothing is sent here; UserLoggedIn calls TrySync again once the
                // documents exist.
                TrySync(true);
            }

            // Opposite direction to the PasswordChanged handlers: when the view model clears
            // Password or SmsCode, the box is emptied too; non-empty values are never pushed back
            // into the boxes.
            Observable.FromEventPattern<PropertyChangedEventArgs>(LoginSettings, "PropertyChanged").ObserveOnDispatcher().Subscribe(e =>
            {
                if (e.EventArgs.PropertyName == "Password")
                {
                    if (string.IsNullOrEmpty(LoginSettings.Password))
                    {
                        mRECORDSPasswordBox.Password = LoginSettings.Password;
                    }
                }
                else if (e.EventArgs.PropertyName == "SmsCode")
                {
                    if (string.IsNullOrEmpty(LoginSettings.SmsCode))
                    {
                        mRECORDSSMSBox.Password = LoginSettings.SmsCode;
                    }
                }
            });
        }

        #endregion

        /// <summary>
        /// Each received measurement re-sorts the list newest first and restarts the quiet-period
        /// timer; only measurements flagged IsGDT go on to the GDT result path.
        /// </summary>
        private void Model_MeasurementReceived(object sender, MeasurementEventArgs e)
        {
            // Invoke is needed because the list and the timer belong to the UI thread; each
            // arrival moves _lastReceivedMeasurementDate forward and so extends the transfer
            // window.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A new BindingList replaces the old one, so bindings see the whole re-ordered
                // list at once.
                this.Model.MeasurementList = new BindingList<MeasurementData>(this.Model.MeasurementList.OrderByDescending(m => m.MeasureStart).ToList());
                this.Model.Connector.SynchronisingHistory = true;
                _lastReceivedMeasurementDate = DateTime.Now;
                historySyncTimer.Start();
            });

            var measurement = e.Measurement;
            if (!measurement.IsGDT)
            {
                return;
            }
            // A GDT measurement that answers a request consumes it: the pending GdtMeasurement is
            // cleared and GDTClearButton_Click deletes the input file so the next request can
            // arrive.
            if (measurement.InputRequest != null && measurement.IsGDT)
            {
                this.Model.GdtMeasurement = null;
                GDTClearButton_Click(null, null);
            }
            // silent is true, so an IOException while writing the result shows no message box
            // here.
            UploadToGDT(measurement, true);
        }

        /// <summary>
        /// Ends the history transfer once the device goes quiet: with measurements at 10:00:00 and
        /// 10:00:02 and none after, the tick near 10:00:08 sees 6 s &gt; 5 s. Only then are the
        /// buffer reset, the timer stopped and unsynced measurements uploaded.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // UtcNow.ToLocalTime gives local time, matching the DateTime.Now stored on
                // arrival, so the difference carries no time-zone offset.
                var currentTime = DateTime.UtcNow.ToLocalTime();
                var lastTime = this._lastReceivedMeasurementDate;
                var diff = (currentTime - lastTime);
                if (diff.TotalSeconds > 5)
                {
                    this.Model.Connector.SynchronisingHistory = false;
                    this.Model.Connector.MeasurementBuffer = new AbpiMdApp.Measurement.MeasurementBufferModel();
                    this.Model.Connector.MeasurementBufferReseted = true;
                    historySyncTimer.Stop();
                    this.UploadUnsyncedMeasurements();
                }
            });
        }

        #region mRECORDS 

        /// <summary>
        /// Runs on every login event; the history reload always happens, the rest only for the
        /// first login after start or after a logout, as tracked by FirstConnect.
        /// </summary>
        private void UserLoggedIn(object sender, EventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The history is the logged-in user's: read it before anything of it is uploaded.
                    this.Model.LoadMeasurementHistory();
                    if (!this.FirstConnect)
                    {
                        return;
                    }
                    // Bindings to Model go live only here, so the main view shows no measurement
                    // data before the first login.
                    this.DataContext = this.Model;
                    this.Model.Connector.PropertyChanged += Connector_PropertyChanged;

                    // The plots start with the left-arm colours; HistoryDetailsButton_MouseUp runs
                    // setupPlot again with the arm of the opened measurement.
                    this.setupPlot(this.plot1, Model.PlotModelArm);
                    this.setupPlot(this.plotBrachial, Model.PlotModelBrachial);
                    this.setupPlot(this.plot2, Model.PlotModelLeftAnkle);
                    this.setupPlot(this.plot3, Model.PlotModelRightAnkle);

                    this.Model.Connector.DeviceConnected += Connector_DeviceConnected;

                    // Connecting and uploading need a user name or offline mode; otherwise
                    // FirstConnect stays true and the next login event repeats this whole set-up.
                    if (!string.IsNullOrWhiteSpace(LoginSettings.UserName) || LoginSettings.IsOffline)
                    {
                        // Treats a device that is already attached as just arrived, so it connects
                        // without waiting for a new arrival message.
                        this.Dispatcher.Invoke(new Action(this.Usb_DeviceAdded));
                        this.UploadUnsyncedMeasurements();
                        this.FirstConnect = false;
                    }

                    this.ShowInitialScreen = Model.Connector.NotConnectedYet;

                    this.DocumentModel = new DocumentViewModel()
                    {
                        Institution = DocumentSampleModel.Institution,
                        Patient = Model.Measurement.Patient
                    };

                    this.DocumentBrachialModel = new DocumentBrachialViewModel()
                    {
                        Institution = DocumentSampleModel.Institution,
                        Patient = Model.Measurement.Patient
                    };

                    // Saves the measurement behind the document whenever patient data, physician,
                    // description or the IsNew flag change; an institution edit saves the
                    // institution file instead. ObserveOnDispatcher runs these saves on the UI
                    // thread.
                    Observable.FromEventPattern<PropertyChangedEventArgs>(DocumentModel, nameof(PropertyChanged))
                        .ObserveOnDispatcher().Subscribe(ev =>
                        {
                            if (ev.EventArgs.PropertyName == "PatientData"
                            || ev.EventArgs.PropertyName == "Physician"
                            || ev.EventArgs.PropertyName == "Description"
                            || ev.EventArgs.PropertyName == "IsNew")
                            {
                                DataSerializer.SaveObject(DocumentModel.MeasurementData, DocumentModel.MeasurementData.Id, LoginSettings.UserName);
                            }
                            if (ev.EventArgs.PropertyName == "InstitutionData")
                            {
                                DataSerializer.SaveObject(DocumentModel.Institution);
                            }
                        });

                    // The same persistence for the brachial-only document, which does not react to
                    // IsNew.
                    Observable.FromEventPattern<PropertyChangedEventArgs>(DocumentBrachialModel, nameof(PropertyChanged))
                        .ObserveOnDispatcher().Subscribe(ev =>
                        {
                            if (ev.EventArgs.PropertyName == "PatientData"
                            || ev.EventArgs.PropertyName == "Physician"
                            || ev.EventArgs.PropertyName == "Description")
                            {
                                DataSerializer.SaveObject(DocumentBrachialModel.MeasurementData, DocumentBrachialModel.MeasurementData.Id, LoginSettings.UserName);
                            }
                            if (ev.EventArgs.PropertyName == "InstitutionData")
                            {
                                DataSerializer.SaveObject(DocumentModel.Institution);
                            }
                        });

                    // The sample report shown in the settings is built once per process; later
                    // logins keep the existing one.
                    if (!_sampleModelInitialized)
                    {
                        var defaultModel = new ReportMetadataViewModel()
                        {
                            ICDDiagnoses = new ICDDiagnosesViewModel(true),
                            ReportSymptoms = new ReportSymptomsViewModel(true),
                            RiskFactors = new RiskFactorsViewModel(new RiskFactorsModel()),
                        };
                        // Skip(3).First() takes the fourth diagnosis of the list and
                        // Skip(5).First() the sixth, so the list needs at least six entries or
                        // First throws.
                        defaultModel.ICDDiagnoses.First = defaultModel.ICDDiagnoses.List.Skip(3).First();
                        defaultModel.ICDDiagnoses.Second = defaultModel.ICDDiagnoses.List.Skip(5).First();
                        defaultModel.MeasurementDescription = "Lorem ipsum dolor sit amet.";
                        // Report type 1 is the one SetDefaultOptions fills with every section and
                        // the one PrintReport_Click prints as two advanced pages.
                        defaultModel.ReportType = defaultModel.ReportTypes.FirstOrDefault(rt => rt.Value == 1);

                        SetDefaultOptions(defaultModel);
                        // The sample measurement is read from a data file located relative to the
                        // application.
                        defaultModel.LeftArmMeasurement = new ReportMeasurementData(DataSerializer.LoadRelativeFileOrDefault<MeasurementData>(@"SampleData\ABISampleMeasurement.garridor", null, true)) { IsLeftArmMeasurement = true };

                        // Passes the charts of the current PrintoutFormViewModel, or null when
                        // none exists yet.
                        SampleDocumentViewModel = new PrintoutFormViewModel(defaultModel, DocumentModel.Institution, Guid.NewGuid(), PrintoutFormViewModel?.MeasurementCharts);

                        SampleDocumentViewModel.MeasurementCharts.IsLeftArm = defaultModel.LeftArmMeasurement.ArmUsedEnum is MeasuredArm.Left;
                        SampleDocumentViewModel.MeasurementCharts.IsRightArm = defaultModel.LeftArmMeasurement.ArmUsedEnum is MeasuredArm.Right;
                        SampleDocumentViewModel.MeasurementCharts.ArmColor = "#FDDA0A";
                        // Each waveform is cut to its first 800 points; a shorter series keeps all
                        // of its points.
                        SampleDocumentViewModel.MeasurementCharts.ArmWaveforms = new PointCollection(SampleDocumentViewModel.MeasurementCharts.ArmWaveforms.Take(800));
                        SampleDocumentViewModel.MeasurementCharts.LeftLegWaveforms = new PointCollection(SampleDocumentViewModel.MeasurementCharts.LeftLegWaveforms.Take(800));
                        SampleDocumentViewModel.MeasurementCharts.RightLegWaveforms = new PointCollection(SampleDocumentViewModel.MeasurementCharts.RightLegWaveforms.Take(800));

                        _sampleModelInitialized = true;
                    }

                    // The archive starts with the reports LoadFiles returns without an ownerId,
                    // newest first; the logged-in user's own reports are then appended, and each
                    // call passes count: 30.
                    ReportsArchive.List = new ObservableCollection<ReportMetadataViewModel>(DataSerializer.LoadFiles<ReportMetadataViewModel>(path: Path.Combine(this.Settings.MeasurementsFolderPath, "Data"), count: 30)?.OrderByDescending(r => r.CreatedAt));

                    if (!string.IsNullOrWhiteSpace(LoginSettings.UserName))
                    {
                        foreach (var report in DataSerializer.LoadFiles<ReportMetadataViewModel>(path: Path.Combine(this.Settings.MeasurementsFolderPath, "Data"), ownerId: LoginSettings.UserName, count: 30)?.OrderByDescending(r => r.CreatedAt))
                        {
                            ReportsArchive.List.Add(report);
                        }
                    }

                    // A GDT result that waited for the documents (no one was logged in at start) is sent now.
                    if (GDTSettings?.GDTEnabled == true)
                    {
                        // Runs after the document models above exist, which TrySync requires
                        // before it sends anything.
                        TrySync();
                    }

                    this.InvalidateVisual();
                });
            }
            catch (Exception ex)
            {
                App.Log.Warn("Error loading login settings.", ex);
            }
        }

        /// <summary>
        /// Upload unsynced measurements to mRECORDS. 
        /// </summary>
        private void UploadUnsyncedMeasurements()
        {
            // Uploads need an online session with a token and a non-empty history;
            // DisableCloudSync then stops them before any work starts.
            if (!LoginSettings.IsOffline && !string.IsNullOrEmpty(LoginSettings.UserToken) && Model.MeasurementList != null && Model.MeasurementList.Any())
            {
                if (this.Settings.DisableCloudSync)
                {
                    return;
                }
                // Runs on a thread-pool thread so the window stays responsive while measurements
                // are uploaded one after another.
                Task.Factory.StartNew(() =>
                {
                    // Sends only measurements that are not yet marked uploaded and whose OwnerId
                    // matches the selected working group; SelectedWorkingGroup must be set for
                    // this filter to run.
                    foreach (var measurement in Model.MeasurementList.Where(f => !f.UploadedTomRECORDS && f.OwnerId == LoginSettings.WorkingGroupViewModel.SelectedWorkingGroup.OwnerId))
                    {
                        try
                        {
                            // Points are reloaded through ReloadMeasurementPoints before the
                            // upload; a null result skips the measurement without saving it.
                            var loadMeasurement = Model.ReloadMeasurementPoints(measurement);
                            if (loadMeasurement == null)
                            {
                                continue;
                            }
                            measurement.MeasurementPoints = loadMeasurement.MeasurementPoints;
                            var success = mCLOUDUploader.TryUploadMeasurement(LoginSettings, measurement);
                            App.Log.DebugFormat("Upload successful: {0}", success.ToString());
                            // The flag takes the upload result, so a failed upload leaves it false
                            // and the measurement is tried again on the next call.
                            measurement.UploadedTomRECORDS = success;
                        }
                        catch
                        {
                        }
                        // Saved after each attempt, also when the try threw, in which case the
                        // uploaded flag keeps its earlier value.
                        DataSerializer.SaveObject(measurement, measurement.Id, LoginSettings.UserName);
                    }
                }, CancellationToken.None, TaskCreationOptions.RunContinuationsAsynchronously, TaskScheduler.Default);
            }
        }

        private void UserLoggedOut(object sender, EventArgs e)
        {
            // Logout re-arms the one-time set-up in UserLoggedIn and clears every IsNew mark in
            // the history.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.FirstConnect = true;
                this.RemoveNewIcons();
            });
        }

        /// <summary>
        /// On connection the window switches to tab index 2 and resets the list view, then starts
        /// pulling the device's stored history; dispatcherTimer_Tick ends that transfer once it
        /// goes quiet.
        /// </summary>
        private void Connector_DeviceConnected(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Change navigation tab to Measurements
                if (NavigationControl.SelectedIndex != 2 || NavigationControl.SelectedIndex > 2)
                {
                    NavigationControl.SelectedIndex = 2;
                    this.Model.MeasurementListFilter = null;
                    this.Model.DisplayMeasurement = false;
                    // If the start screen was showing, the list stays hidden this one time and the
                    // start-screen flag is cleared.
                    this.Model.DisplayMeasurementList = !ShowInitialScreen;
                    this.ShowInitialScreen = false;
                    this.Exporting = false;
                }

                this.Model.Connector.SynchronisingHistory = true;
                _lastReceivedMeasurementDate = DateTime.Now;
                historySyncTimer.Start();
                this.Model.SynchronizeHistory();
            });
        }
        #endregion

        #region GDT
        /// <summary>
        /// Turns a measurement that answers a GDT request into a PDF report plus a GDT result file:
        /// patient fields come from the request, the measurement is loaded into Model, the
        /// documents are refreshed, the PDF is placed beside the output file, and the result is
        /// written only if the output slot is free. The closing save runs also when GDT is off or
        /// there is no request.
        /// </summary>
        private void UploadToGDT(MeasurementData Measurement, bool silent = false)
        {
            if (GDTSettings.GDTEnabled && Measurement.InputRequest != null)
            {

                Measurement.Patient.FirstName = Measurement.InputRequest.PatientFirstName;
                Measurement.Patient.LastName = Measurement.InputRequest.PatientName;
                Measurement.Patient.Address1 = Measurement.InputRequest.PatientResidence;
                Measurement.Patient.Address2 = Measurement.InputRequest.PatientStreet;
                // Marked unsynced and saved before any file work, so a failure at a later step
                // leaves the measurement for TrySync to retry.
                Measurement.HasBeenGDTSynced = false;
                DataSerializer.SaveObject(Measurement, Measurement.Id, LoginSettings.UserName);

                // Copies each request property to the transfer-object property with the same name
                // and type, skipping SentenceName; properties without a counterpart are left out,
                // and the fields assigned explicitly below override copied values.
                var transferObject = new TestDataTransferObject();
                PropertyInfo[] copyFromProps = Measurement.InputRequest.GetType().GetProperties();
                PropertyInfo[] copyToProps = transferObject.GetType().GetProperties();
                foreach (PropertyInfo prop in copyFromProps)
                {
                    if (prop.Name != "SentenceName")
                    {
                        PropertyInfo prop1 = copyToProps.FirstOrDefault(f => f.Name == prop.Name && f.PropertyType == prop.PropertyType);
                        if (prop1 != null)
                        {
                            prop1.SetValue(transferObject, prop.GetValue(Measurement.InputRequest, null), null);
                        }
                    }
                }
                // Loading changes what the main window displays; if it fails, the method returns
                // before the PDF and without the closing save.
                this.Model.LoadMeasurement(Measurement);

                if (this.Model.Measurement == null)
                {
                    return;
                }

                // Renders the plot bitmaps and fills the document models from Model.Measurement;
                // the PDF below is generated from them.
                UpdateDocumentViewModel();

                // GetTempFileName creates an empty .tmp file; the PDF is written there first and
                // copied afterwards.
                var tmpResult = Path.GetTempFileName();
                if (!this.Model.Measurement.IsBrachialOnly)
                {
                    DocumentGenerator.SavePdf(DocumentModel, tmpResult);
                }
                else
                {
                    DocumentGenerator.SavePdf(DocumentBrachialModel, tmpResult);
                }

                var tmpFile = new FileInfo(tmpResult);
                // The PDF goes into the output file's folder under the temp file's name: e.g.
                // tmpA1B2.tmp becomes tmpA1B2.pdf there. CopyTo without overwrite throws if a file
                // of that name already exists.
                var outputFileInfo = new FileInfo(new FileInfo(GDTSettings.OutputFilePath).DirectoryName + "\\" + tmpFile.Name.Replace(tmpFile.Extension, "") + ".pdf");
                tmpFile.CopyTo(outputFileInfo.FullName);

                // Sender and receiver are swapped relative to the request: this side is named by
                // the device serial with hyphens removed (e.g. "12-345" gives "12345"), and the
                // receiver is the request's sender.
                transferObject.GDTSender = Model.Measurement.DeviceSerial.Replace("-", "");
                transferObject.GDTReceiver = Model.Measurement.InputRequest.GDTSender;
                transferObject.GDTVersion = Model.Measurement.InputRequest.GDTVersion;
                transferObject.ReadingDate = Model.Measurement.MeasureStart;
                transferObject.ReadingTime = Model.Measurement.MeasureStart;
                transferObject.SetTypeUsed = SetType.Sex0103;
                transferObject.SoftwareEntityResponsible = "GARRIDOR d.o.o.";
                transferObject.SoftwareName = "GARRIDORResults";
                // Version of the running assembly, written as the software release.
                transferObject.SoftwareReleaseState = $"{Assembly.GetExecutingAssembly().GetName().Version}";
                transferObject.TestName = Model.Measurement.InputRequest.TestId;
                transferObject.TestStatus = "Final";
                transferObject.TreatmentDataDaySaved = Model.Measurement.MeasureStart;
                transferObject.TreatmentDataTimeSaved = Model.Measurement.MeasureStart;
                // Each result carries a fresh GUID as file attribute and refers to the PDF by its
                // full path.
                transferObject.FileAttributeList.Add(Guid.NewGuid().ToString());
                transferObject.FileFormat = "PDF";
                transferObject.FileContent = "Measurement results with basic patient data.";
                transferObject.FileReference = outputFileInfo.FullName;

                try
                {

                    FileInfo fi = new FileInfo(GDTSettings.OutputFilePath);
                    // The output file is a single slot: a non-empty file means the previous result
                    // has not been collected, so nothing is written and the measurement stays
                    // unsynced until GDTOutputWatcher's Deleted event calls TrySync. An existing
                    // empty file is reused.
                    if (fi.Exists && fi.Length > 0)
                    {
                        Measurement.HasBeenGDTSynced = false;
                        MessageBox.Show(Localization.Get("GDTOutputExistsError"));
                    }
                    else
                    {
                        // OpenWrite opens the existing file or creates it and writes from the
                        // start; the message is encoded as Windows-1252, the same code page
                        // GDTInputWatcher_Created reads requests with.
                        using (var stream = fi.OpenWrite())
                        {
                            var bytes = Encoding.GetEncoding("Windows-1252").GetBytes(transferObject.ToMessage());
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        Measurement.HasBeenGDTSynced = true;
                    }

                }
                catch (IOException)
                {
                    // An IOException, such as a file held open by the reading program, shows a
                    // message only when not silent; the measurement stays marked unsynced.
                    if (!silent)
                    {
                        MessageBox.Show(Localization.Get("GDTOutputExistsError"));
                    }
                }
                catch (Exception ex)
                {
                    App.Log.Error("Could not write the GDT result file.", ex);
                }
            }

            // Persists HasBeenGDTSynced and the patient fields taken from the request.
            DataSerializer.SaveObject(Measurement, Measurement.Id, LoginSettings.UserName);
        }

        #endregion

        private void CheckUsbModules()
        {
            // At start-up an enabled PWV option is checked again against the PWV_USB lock and
            // switched off if the check fails; a disabled option is left alone.
            if (this.Settings.PWVEnabled)
            {
                this.Settings.PWVEnabled = Locks.CheckCredentials(Locks.LockType.PWV_USB);
            }
        }

        #region gdt 
        /// <summary>
        /// The parsed GDT request waiting for a measurement; null when no request is pending,
        /// parsing failed, or the request was cleared.
        /// </summary>
        private NewTestRequestObjectViewModel _inputRequest;
        public NewTestRequestObjectViewModel InputRequest
        {
            get => _inputRequest; set
            {
                _inputRequest = value;
                NotifyPropertyChanged(nameof(InputRequest));
            }
        }

        /// <summary>
        /// Set to true before the clean-up and delete pop-ups are shown modally.
        /// </summary>
        private bool _showBackground;

        public bool ShowBackground
        {
            get => _showBackground; set
            {
                _showBackground = value;
                NotifyPropertyChanged(nameof(ShowBackground));
            }
        }

        /// <summary>
        /// Called by the watcher on a thread-pool thread, or on a Task for a file found at start;
        /// any file other than the configured input file, including the output file, is ignored.
        /// </summary>
        private void GDTInputWatcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                var file = new FileInfo(e.FullPath);
                if (file.FullName.Equals(new FileInfo(GDTSettings.OutputFilePath).FullName))
                {
                    return;
                }
                if (file.FullName.Equals(new FileInfo(GDTSettings.InputFilePath).FullName))
                {
                    // Created fires as soon as the file appears, which can be before the writer
                    // has finished, so the read waits 500 ms.
                    Thread.Sleep(500);
                    var newInput = new NewTestRequestObject();
                    // A file that does not parse clears InputRequest, so no stale request stays
                    // pending.
                    if (newInput.TryParse(File.ReadAllText(e.FullPath, Encoding.GetEncoding("Windows-1252"))))
                    {
                        // The InputRequest setter raises PropertyChanged on this background
                        // thread, while GdtMeasurement is updated through the dispatcher.
                        this.InputRequest = new NewTestRequestObjectViewModel() { InputRequest = newInput };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Model.GdtMeasurement = new MeasurementData();
                            Model.GdtMeasurement.InputRequest = InputRequest?.InputRequest;
                        });
                        // OpenGDTPopUp uses Dispatcher.Invoke with a modal dialog, so this watcher
                        // thread waits until the pop-up closes.
                        OpenGDTPopUp();
                    }
                    else
                    {
                        this.InputRequest = null;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Creating new GDT test request failed.", ex);
                this.InputRequest = null;
            }
        }

        private void OpenGDTPopUp()
        {
            // A fixed 500×400 borderless dialog in the bottom-right corner of the work area: with
            // a 1920×1040 work area, Left is 1420 and Top is 640.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var popUpWindow = new PopUpGDT();
                popUpWindow.Content = new GDTPopUp();
                popUpWindow.Width = 500;
                popUpWindow.Height = 400;
                popUpWindow.ResizeMode = ResizeMode.NoResize;
                popUpWindow.WindowStyle = WindowStyle.None;
                popUpWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                popUpWindow.Top = SystemParameters.WorkArea.Height - 400;
                popUpWindow.Left = SystemParameters.WorkArea.Width - 500;
                popUpWindow.ShowDialog();
            }));
        }
        #endregion

        /// <summary>
        /// Null while GDT watching is off; the GDTEnabled handler uses null to tell whether
        /// watching is running.
        /// </summary>
        private FileSystemWatcher GDTInputWatcher;
        // Kept here so that it is not collected: it sends a pending result when the output file is deleted.
        private FileSystemWatcher GDTOutputWatcher;
        private GDTSettingsViewModel _GDTSettings;

        public GDTSettingsViewModel GDTSettings
        {
            get => _GDTSettings; set
            {
                _GDTSettings = value;
                NotifyPropertyChanged(nameof(GDTSettings));
            }
        }


        /// <summary>
        /// Rendering model of the current report pages; GenerateNewReport and ViewReport_MouseUp
        /// replace it through the PrintoutFormViewModel property.
        /// </summary>
        private PrintoutFormViewModel printoutFormViewModel;
        private PrintoutFormViewModel sampleDocumentViewModel;
        /// <summary>
        /// Set once the sample report has been built, so later logins skip that step.
        /// </summary>
        private bool _sampleModelInitialized;
        /// <summary>
        /// Local time of the latest received measurement or device connection; dispatcherTimer_Tick
        /// measures the quiet period from it.
        /// </summary>
        private DateTime _lastReceivedMeasurementDate;
        private ReportMetadataViewModel reportUserInterfaceViewModel = new ReportMetadataViewModel();
        private bool exporting;
        /// <summary>
        /// Window handle registered with UsbNotification in OnSourceInitialized.
        /// </summary>
        private nint windowHandle;

        private void Connector_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When the connector reports that it is no longer connected, the partly received
            // history is discarded.
            if (e.PropertyName == "Connected" && !this.Model.Connector.Connected)
            {
                this.Model.ClearHistoryBuffer();
            }
        }


        /// <summary>
        /// The window handle exists only once the source is initialized, so the message hook and
        /// the USB notification registration happen here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var result = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (result != null)
            {
                this.windowHandle = result.Handle;
                result.AddHook(HwndHandler);
                UsbNotification.RegisterUsbDeviceNotification(windowHandle);
            }
        }


        /// <summary>
        /// Resets a waveform plot with fresh axes and, for each of the four plots, one empty line
        /// series in that plot's colour. right only changes the colour of plot1 and plotBrachial,
        /// red instead of yellow; the ankle plots ignore it.
        /// </summary>
        private void setupPlot(Plot plot, PlotModel model, bool right = false)
        {
            // The y axis spans 0–300 with a minor tick every 50, giving 7 ticks (0, 50, …, 300);
            // MajorStep 5000 exceeds the range, and StringFormat " " blanks the labels.
            var yAxis = new LinearAxis()
            {
                Position = AxisPosition.Left,
                Minimum = 0,
                Maximum = 300,
                TicklineColor = OxyColor.FromUInt32(0xFFB3B2B2),
                TickStyle = TickStyle.Outside,
                MajorTickSize = 0,
                MajorGridlineThickness = 0,
                MinorTickSize = 15,
                AxisTickToLabelDistance = 0,
                MajorStep = 5000,
                MinorGridlineThickness = 0,
                MinorStep = 50,
                MinimumPadding = 0,
                MaximumPadding = 0,
                StringFormat = " ",
            };
            // The x axis spans 0–10000 with a minor tick every 1500 (0, 1500, …, 9000) and a major
            // step of 5000; its labels are blanked the same way.
            var xAxis = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                Minimum = 0,
                Maximum = 10000,
                TicklineColor = OxyColor.FromUInt32(0xFFB3B2B2),
                TickStyle = TickStyle.Outside,
                MajorTickSize = 0,
                MajorGridlineThickness = 0,
                MinorTickSize = 15,
                AxisTickToLabelDistance = 0,
                MajorStep = 50 * 100,
                MinorGridlineThickness = 0,
                MinorStep = 50 * 30,
                MinimumPadding = 0,
                MaximumPadding = 0,
                StringFormat = " ",
            };

            model.PlotAreaBorderThickness = new OxyThickness(3);
            // The alpha byte of this ARGB value is 0, so the 3-unit border takes space but stays
            // invisible.
            model.PlotAreaBorderColor = OxyColor.FromUInt32(0x00FFFFFF);
            model.PlotMargins = new OxyThickness(0, 50, 0, 30);
            plot.Margin = new Thickness(0, 0, 0, -10);

            // Set up again at each login and arm change: the axes of the last set-up go first.
            model.Axes.Clear();
            model.Axes.Add(yAxis);
            model.Axes.Add(xAxis);

            if (plot == this.plot1)
            {
                model.Series.Clear();
                if (right)
                {
                    model.Series.Add(new LineSeries()
                    {
                        StrokeThickness = 1.5,
                        Color = OxyColor.FromRgb(220, 35, 35)
                    });
                }
                else
                {
                    model.Series.Add(new LineSeries()
                    {
                        StrokeThickness = 1.5,
                        Color = OxyColor.FromRgb(250, 220, 40)
                    });
                }
            }
            if (plot == this.plotBrachial)
            {
                model.Series.Clear();
                if (right)
                {
                    model.Series.Add(new LineSeries()
                    {
                        StrokeThickness = 1.5,
                        Color = OxyColor.FromRgb(220, 35, 35)
                    });
                }
                else
                {
                    model.Series.Add(new LineSeries()
                    {
                        StrokeThickness = 1.5,
                        Color = OxyColor.FromRgb(250, 220, 40)
                    });
                }
            }
            if (plot == this.plot2)
            {
                model.Series.Clear();
                model.Series.Add(new LineSeries()
                {
                    StrokeThickness = 1.5,
                    Color = OxyColor.FromRgb(30, 170, 30)
                });

            }
            if (plot == this.plot3)
            {
                model.Series.Clear();
                model.Series.Add(new LineSeries()
                {
                    StrokeThickness = 1.5,
                    Color = OxyColor.FromRgb(57, 57, 57)
                });
            }
            // Assigning Model after axes and series are in place makes the plot show the new
            // set-up.
            plot.Model = model;
        }

        private nint HwndHandler(nint hwnd, int msg, nint wparam, nint lparam, ref bool handled)
        {
            // Translates device-change messages into connect and disconnect calls on the UI
            // thread.
            if (msg == WM_DEVICECHANGE)
            {
                int Type = (int)wparam;
                if (Type == DBT_DEVICEARRIVAL)
                {
                    this.Dispatcher.Invoke(new Action(this.Usb_DeviceAdded));
                }
                else if (Type == DBT_DEVICEREMOVECOMPLETE)
                {
                    this.Dispatcher.Invoke(new Action(this.Usb_DeviceRemoved));
                }
            }
            // handled stays false and zero is returned, so other hooks and default processing
            // still receive every message.
            handled = false;
            return IntPtr.Zero;
        }

        private void Usb_DeviceAdded()
        {
            // Connects only with a login token or in offline mode, and only when not already
            // connected; clearing FirstConnect keeps UserLoggedIn from repeating its set-up.
            if (!string.IsNullOrWhiteSpace(LoginSettings.UserToken) || LoginSettings.IsOffline)
            {
                if (!this.Model.Connector.Connected)
                {
                    this.Model.Connector.Connect();
                    this.FirstConnect = false;
                }
            }
        }

        private void Usb_DeviceRemoved()
        {
            // Removal of any USB device ends up here, so the connector is torn down only when
            // DetectConnectedDevice finds no measuring device still attached; the second branch
            // covers a connection still being established.
            if (AbpiMdConnector.DetectConnectedDevice() == null)
            {
                if (this.Model.Connector.Connected)
                {
                    this.Model.Connector.Disconnect();
                    this.Model.Connector.SynchronisingHistory = false;
                    historySyncTimer.Stop();
                    App.Log.Info("Device disconnected");
                    this.Model.ClearResultBuffer();
                    this.Model.ClearHistoryBuffer();
                }
                else if (this.Model.Connector.IsConnecting)
                {
                    this.Model.Connector.Disconnect();
                    App.Log.Info("Device disconnected");
                    this.Model.ClearResultBuffer();
                    this.Model.ClearHistoryBuffer();
                    this.Model.Connector.SynchronisingHistory = false;
                    historySyncTimer.Stop();
                }
            }
        }

        private void ErrorMessage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the error while keeping the shown value: it is captured first and written
            // back after MeasurementError is reset, so the text remains even if that setter
            // changes it.
            var temp = Model.MeasurementErrorDisplayValue;
            Model.MeasurementError = MeasurementErrors.None;
            Model.MeasurementErrorDisplayValue = temp;
        }

        private void HistoryDetailsButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A sender without a MeasurementData tag goes straight to TryLoadHistoryMeasurement,
            // which then reports the failed load.
            var measurementData = (sender as ContentControl)?.Tag as MeasurementData;
            if (measurementData == null)
            {
                this.TryLoadHistoryMeasurement(sender);
                return;
            }
            // The plots are set up for the arm of the entry before it is loaded, so the arm plots
            // take its colour.
            if (measurementData.RightArmUsed)
            {
                this.setupPlot(this.plot1, Model.PlotModelArm, true);
                this.setupPlot(this.plotBrachial, Model.PlotModelBrachial, true);
            }
            else
            {
                this.setupPlot(this.plot1, Model.PlotModelArm);
                this.setupPlot(this.plotBrachial, Model.PlotModelBrachial);
            }
            if (!measurementData.IsBrachialOnly)
            {
                // An ankle plot is reset only for a non-brachial measurement whose end systolic
                // pressure and error code for that ankle are both 0; the true argument has no
                // effect on the ankle plots.
                if (measurementData.EndLeftAnklePressure.SystolicPressure == 0 && measurementData.EndLeftAnklePressure.SystolicPressure == 0 && measurementData.MeasurementErrors.LeftAnkleError == 0)
                {
                    this.setupPlot(this.plot2, Model.PlotModelLeftAnkle, true);
                }
                if (measurementData.EndRightAnklePressure.SystolicPressure == 0 && measurementData.EndRightAnklePressure.SystolicPressure == 0 && measurementData.MeasurementErrors.RightAnkleError == 0)
                {
                    this.setupPlot(this.plot3, Model.PlotModelRightAnkle, true);
                }
            }
            // If loading fails, the plots keep the set-up just made and the view does not change.
            if (!this.TryLoadHistoryMeasurement(sender))
            {
                return;
            }

            // After the documents are refreshed, the detail view opens on its first tab and any
            // export state is cleared.
            UpdateDocumentViewModel();
            this.MeasurementTabIndex = 0;
            this.Model.DisplayMeasurementList = false;
            this.Model.DisplayMeasurement = true;
            this.Exporting = false;
        }

        /// <param name="sender"></param>
        /// <returns>True if load success</returns>
        private bool TryLoadHistoryMeasurement(object sender)
        {
            // Loads the measurement from the sender's Tag into Model; a missing tag or a failed
            // load is logged with the Id, empty when there is no tag, and shown in an English
            // message box.
            var measurementData = (sender as ContentControl)?.Tag as MeasurementData;
            if (this.Model.LoadMeasurement(measurementData))
            {
                return true;
            }
            App.Log.Warn($"Cannot load measurement '{measurementData?.Id}'. The measurement data may be missing, corrupt, or incomplete.");
            MessageBox.Show("The measurement could not be loaded. Its data may be missing, corrupt, or incomplete.", "Measurement could not be loaded", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Copies the chosen image into a fixed folder under the user's application data and points
        /// the institution logo at the copy.
        /// </summary>
        private void BrowseLogoButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog()
                {
                    Title = Localization.Get("ChooseLogoFile"),
                    Filter = "Image Files (*.bmp, *.jpg, *.png)|*.bmp;*.jpg;*.png"
                };
                if (dialog.ShowDialog() == true)
                {
                    var orgFileFullPath = dialog.FileName;
                    var orgFileName = System.IO.Path.GetFileName(orgFileFullPath);
                    var orgFileDirectory = new DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "GarridorMedical", "RalviNex"));
                    if (!orgFileDirectory.Exists)
                    {
                        orgFileDirectory.Create();
                    }
                    var newFileFullPath = System.IO.Path.Combine(orgFileDirectory.FullName, orgFileName);
                    // A file of the same name already in that folder is never replaced: choosing a
                    // different logo.png keeps the earlier copy, and the overwrite flag on Copy
                    // never takes effect.
                    if (!File.Exists(newFileFullPath))
                    {
                        File.Copy(orgFileFullPath, newFileFullPath,true);
                    }

                    DocumentSampleModel.Institution.Logo = newFileFullPath;
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Error loading logo file.", ex);
            }
        }

        private void BrowseMeasurementsFolderBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stores the chosen folder only in TempMeasurementsFolderPath; MeasurementsFolderPath
            // is not changed here, and a dialog failure is shown and logged.
            try
            {
                var dialog = new CommonOpenFileDialog() { IsFolderPicker = true };
                dialog.Title = Localization.Get("ChooseMeasurementsFolder");
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    this.Settings.TempMeasurementsFolderPath = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Localization.Get("MeasurementFolderBrowseError"));
                App.Log.Error("Error selecting measurements folder.", ex);
            }
        }

        /// <summary>
        /// Only the setting changes; a running input watcher keeps watching its earlier path until
        /// GDT is switched off and on again.
        /// </summary>
        private void BrowseInputFile(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog()
            {
                DefaultExt = ".gdt",
                Filter = "GDT Files (*.gdt)|*.gdt"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                GDTSettings.InputFilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Only the setting changes; UploadToGDT and GDTInputWatcher_Created read OutputFilePath
        /// afresh on each call, while GDTOutputWatcher keeps its earlier path.
        /// </summary>
        private void BrowseOutputFile(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog()
            {
                DefaultExt = ".gdt",
                Filter = "GDT Files (*.gdt)|*.gdt"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                GDTSettings.OutputFilePath = openFileDialog.FileName;
            }
        }

        private void NavigationControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != NavigationControl)
            {
                return; // ignore descendant selection change bubbles
            }
            // Selecting tab index 2 clears the filter and shows the list, except on the first
            // visit after the start screen, which only clears ShowInitialScreen.
            if (this.NavigationControl.SelectedIndex == 2)
            {
                this.Model.MeasurementListFilter = null;
                this.Model.DisplayMeasurement = false;
                this.Model.DisplayMeasurementList = !ShowInitialScreen;
                this.ShowInitialScreen = false;
                this.Exporting = false;
            }
        }

        #region Exports
        /// <summary>
        /// Copies the loaded measurement into the document used for PDF and print: DocumentModel
        /// for arm-and-ankle measurements, DocumentBrachialModel for brachial-only ones. Both
        /// document models must exist, which holds after the first login.
        /// </summary>
        private void UpdateDocumentViewModel()
        {
            if (this.Model == null || this.Model.Measurement == null)
            {
                App.Log.Warn("Cannot update document view model because no measurement is loaded.");
                return;
            }

            // forces invariant formatting of measurement values in document pdf files
            CultureInfo documentCulture = CultureInfo.InvariantCulture;

            if (!this.Model.Measurement.IsBrachialOnly)
            {
                this.DocumentModel.MeasurementData = this.Model.Measurement;
                this.DocumentModel.Patient = this.Model.Measurement.Patient;
                this.DocumentModel.Measurement.Synchronized = this.Model.Measurement.Synchronized;
                this.DocumentModel.Measurement.IsNew = this.Model.Measurement.IsNew;
                this.DocumentModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;
                // IfMeasurementErrorConverter receives the value, the brachial error code and a
                // format parameter, under the current UI culture; its result is used as text.
                var BrachialPressureSys = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.SystolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Systolic", System.Globalization.CultureInfo.CurrentCulture);
                var BrachialPressureDia = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.DiastolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Diastolic", System.Globalization.CultureInfo.CurrentCulture);
                var HeartRate = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.HeartRate, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/HeartRate", System.Globalization.CultureInfo.CurrentCulture);

                // The f0 specifiers do not apply to string arguments, so the result is the two
                // converter outputs joined by a slash.
                this.DocumentModel.Measurement.BracialPressure = string.Format("{0:f0}/{1:f0}", BrachialPressureSys, BrachialPressureDia);

                this.DocumentModel.Measurement.HeartRate = HeartRate;
                this.DocumentModel.Measurement.LeftABPI = this.Model.Measurement.LeftAbpi.ToString("f2", documentCulture);
                this.DocumentModel.Measurement.RightABPI = this.Model.Measurement.RightAbpi.ToString("f2", documentCulture);
                // Three-element arrays in the order brachial, left ankle, right ankle; the
                // document reads them by position.
                this.DocumentModel.Measurement.DiaPressureMeasurement = new[]
                {
                        this.Model.Measurement.EndBrachialPressure.DiastolicPressure.ToString("f0", documentCulture),
                        this.Model.Measurement.EndLeftAnklePressure.DiastolicPressure.ToString("f0", documentCulture),
                        this.Model.Measurement.EndRightAnklePressure.DiastolicPressure.ToString("f0", documentCulture)
                    };
                this.DocumentModel.Measurement.SysPressureMeasurement = new[]
                {
                        this.Model.Measurement.EndBrachialPressure.SystolicPressure.ToString("f0", documentCulture),
                        this.Model.Measurement.EndLeftAnklePressure.SystolicPressure.ToString("f0", documentCulture),
                        this.Model.Measurement.EndRightAnklePressure.SystolicPressure.ToString("f0", documentCulture)
                    };
                this.DocumentModel.Measurement.MeanPressureMeasurement = new[]
                {
                        this.Model.Measurement.EndBrachialPressure.MeanPressure.ToString("f0", documentCulture),
                        this.Model.Measurement.EndLeftAnklePressure.MeanPressure.ToString("f0", documentCulture),
                        this.Model.Measurement.EndRightAnklePressure.MeanPressure.ToString("f0", documentCulture)
                    };
                this.DocumentModel.Measurement.Timestamp = this.Model.Measurement.MeasureStart;

                this.DocumentModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;

                this.DocumentModel.Measurement.SPAMP = Model.Measurement.SPAMP;
                //Image charts
                var tFile = Path.GetTempFileName();
                var tFile1 = Path.GetTempFileName();
                var tFile2 = Path.GetTempFileName();
                // Each plot is saved as an 800×800 bitmap on white through the dispatcher, since
                // the plot controls belong to the UI thread: plot1 for the arm, plot2 and plot3
                // for the left and right ankle.
                var maxSize = 800;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.plot1.SaveBitmap(tFile, maxSize, maxSize, OxyColor.FromRgb(255, 255, 255));
                    this.plot2.SaveBitmap(tFile1, maxSize, maxSize, OxyColor.FromRgb(255, 255, 255));
                    this.plot3.SaveBitmap(tFile2, maxSize, maxSize, OxyColor.FromRgb(255, 255, 255));
                });

                // The image paths follow the same order as the pressure arrays: arm, left ankle,
                // right ankle.
                this.DocumentModel.Measurement.ChartImages = new[]
                {
                        tFile,
                        tFile1,
                        tFile2
                    };
                //Image charts
            }
            else
            {
                this.DocumentBrachialModel.MeasurementData = this.Model.Measurement;
                this.DocumentBrachialModel.Patient = this.Model.Measurement.Patient;
                this.DocumentBrachialModel.Measurement.Synchronized = this.Model.Measurement.Synchronized;
                this.DocumentBrachialModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;
                this.DocumentBrachialModel.Measurement.IsNew = this.Model.Measurement.IsNew;
                var BrachialPressureSys = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.SystolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Systolic", System.Globalization.CultureInfo.CurrentCulture);
                var BrachialPressureDia = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.DiastolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Diastolic", System.Globalization.CultureInfo.CurrentCulture);
                this.DocumentBrachialModel.Measurement.BracialPressure = string.Format("{0:f0}/{1:f0}", BrachialPressureSys, BrachialPressureDia);
                var HeartRate = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.HeartRate, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/HeartRate", System.Globalization.CultureInfo.CurrentCulture);
                this.DocumentBrachialModel.Measurement.HeartRate = HeartRate;
                // The brachial document takes single values instead of the three-element arrays.
                this.DocumentBrachialModel.Measurement.DiaPressureMeasurement = this.Model.Measurement.EndBrachialPressure.DiastolicPressure.ToString("f0", documentCulture);
                this.DocumentBrachialModel.Measurement.SysPressureMeasurement = this.Model.Measurement.EndBrachialPressure.SystolicPressure.ToString("f0", documentCulture);
                this.DocumentBrachialModel.Measurement.MeanPressureMeasurement = this.Model.Measurement.EndBrachialPressure.MeanPressure.ToString("f0", documentCulture);
                this.DocumentBrachialModel.Measurement.Timestamp = this.Model.Measurement.MeasureStart;

                this.DocumentBrachialModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;

                this.DocumentBrachialModel.Measurement.SPAMP = Model.Measurement.SPAMP;
                //Image charts
                var tFile = Path.GetTempFileName();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.plotBrachial.SaveBitmap(tFile, 800, 800, OxyColor.FromRgb(255, 255, 255));
                });
                this.DocumentBrachialModel.Measurement.ChartImages = tFile;
                //Image charts
            }

            // The PWV values go to DocumentModel in both branches, also for brachial-only
            // measurements.
            this.DocumentModel.baPWV = this.Model.Measurement.PWVData.baPWVValue;
            this.DocumentModel.cfPWV = this.Model.Measurement.PWVData.PWVValue;

            // Assigning the property raises PropertyChanged, so bindings read CurrentDocumentModel
            // again and pick the document that fits the measurement.
            this.CurrentDocumentModel = this.DocumentModel;
        }

        private void BrowseLogo(object sender, RoutedEventArgs e)
        {
            // Same copy rules as BrowseLogoButton_MouseUp, reached through a routed event instead
            // of a mouse event.
            try
            {
                var dialog = new OpenFileDialog()
                {
                    Title = Localization.Get("ChooseLogoFile"),
                    Filter = "Image Files (*.bmp, *.jpg, *.png)|*.bmp;*.jpg;*.png"
                };
                if (dialog.ShowDialog() == true)
                {
                    var orgFileFullPath = dialog.FileName;
                    var orgFileName = System.IO.Path.GetFileName(orgFileFullPath);
                    var orgFileDirectory = new DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "GarridorMedical", "RalviNex"));
                    if (!orgFileDirectory.Exists)
                    {
                        orgFileDirectory.Create();
                    }
                    var newFileFullPath = System.IO.Path.Combine(orgFileDirectory.FullName, orgFileName);
                    if (!File.Exists(newFileFullPath))
                    {
                        File.Copy(orgFileFullPath, newFileFullPath, true);
                    }

                    DocumentSampleModel.Institution.Logo = newFileFullPath;
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Error loading logo file.", ex);
            }
        }

        private void BrowseMeasurementFolder(object sender, RoutedEventArgs e)
        {
            // Same as BrowseMeasurementsFolderBtn_MouseUp: the choice lands in
            // TempMeasurementsFolderPath only.
            try
            {
                var dialog = new CommonOpenFileDialog() { IsFolderPicker = true };
                dialog.Title = Localization.Get("ChooseMeasurementsFolder");
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    this.Settings.TempMeasurementsFolderPath = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Localization.Get("MeasurementFolderBrowseError"));
                App.Log.Error("Error selecting measurements folder.", ex);
            }
        }

        private void ExportPdfButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The documents are refreshed before switching to tab index 3, where GenerateNewReport
            // starts a report for the loaded measurement.
            this.UpdateDocumentViewModel();

            this.NavigationControl.SelectedIndex = 3;
            this.GenerateNewReport(Model.Measurement);
        }

        private void ExportXls_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var dialog = new SaveFileDialog()
            {
                Title = Localization.Get("ChooseReportFileName"),
                Filter = "Excel Workbook (*.xls)|*.xls"
            };

            if (dialog.ShowDialog() == true)
            {
                // Exports the whole MeasurementList, not only the filtered or selected entries.
                AbpiMdApp.Export.ExcelGenerator.Export(this.Model.MeasurementList, dialog.FileName);
            }
        }
        #endregion

        #region History

        private void ClearHistory_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var popUpWindow = new Window();
            popUpWindow.Width = 393;
            popUpWindow.Height = 400;
            popUpWindow.ResizeMode = ResizeMode.NoResize;
            popUpWindow.WindowStyle = WindowStyle.None;
            popUpWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The clean-up dialog receives Model to act on and is shown modally after
            // ShowBackground is set.
            popUpWindow.Content = new PopUpCleanUpStorage(this.Model);
            ShowBackground = true;
            popUpWindow.ShowDialog();
        }
        #endregion

        private void PrintButtonReport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The Windows Forms print dialog supplies the printer settings; the document printed
            // follows the loaded measurement in the same way as CurrentDocumentModel.
            using (var dialog = new System.Windows.Forms.PrintDialog { UseEXDialog = true })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (!this.Model.Measurement.IsBrachialOnly)
                    {
                        DocumentGenerator.PrintDocument(DocumentModel, dialog.PrinterSettings);
                    }
                    else
                    {
                        DocumentGenerator.PrintDocument(DocumentBrachialModel, dialog.PrinterSettings);
                    }
                }
            }
        }

        private void ExportPdfReport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var dialog = new SaveFileDialog()
            {
                Title = Localization.Get("ChooseReportFileName"),
                Filter = "PDF File (*.pdf)|*.pdf"
            };
            // Saves the same document the print button would print; Exporting is cleared only
            // after a file was chosen.
            if (dialog.ShowDialog() == true)
            {
                if (!this.Model.Measurement.IsBrachialOnly)
                {
                    DocumentGenerator.SavePdf(DocumentModel, dialog.FileName);
                }
                else
                {
                    DocumentGenerator.SavePdf(DocumentBrachialModel, dialog.FileName);
                }
                this.Exporting = false;
            }
        }

        private void HistoryExportButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Loads the entry and forces a layout pass on every plot, so the bitmaps taken in
            // UpdateDocumentViewModel show the new data, then continues as the export button.
            if (!this.TryLoadHistoryMeasurement(sender))
            {
                return;
            }
            this.plotBrachial.UpdateLayout();
            this.plot1.UpdateLayout();
            this.plot2.UpdateLayout();
            this.plot3.UpdateLayout();
            ExportPdfButton_MouseUp(sender, e);
        }

        private void DeleteEntry_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var measurementViewModelAsObject = ((ContentControl)sender).DataContext;
            // The DataContext must be exactly MeasurementData; any other type, including a
            // subclass, returns without showing the dialog.
            if (measurementViewModelAsObject.GetType() != typeof(MeasurementData)) return;
            var measurementData = (MeasurementData)measurementViewModelAsObject;
            var popUpWindow = new Window();
            popUpWindow.Width = 393;
            popUpWindow.Height = 400;
            popUpWindow.ResizeMode = ResizeMode.NoResize;
            popUpWindow.WindowStyle = WindowStyle.None;
            popUpWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            popUpWindow.Content = new PopUpDeleteMeasurement(measurementData, measurementData);
            ShowBackground = true;
            popUpWindow.ShowDialog();
        }

        private void RecalculateAllEntries_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void RecalculateEntry_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void GDTClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the pending request file and forgets the request, so the watcher can take
            // the next one; file and access errors show a message, and other exceptions, such as
            // from an empty path, are ignored.
            try
            {
                var fi = new System.IO.FileInfo(GDTSettings.InputFilePath);
                if (fi.Exists)
                {
                    fi.Delete();
                }
                this.InputRequest = null;
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
                this.InputRequest = null;
                MessageBox.Show(Localization.Get("GDTInputFileError"));
            }
            catch
            {
            }
        }

        #region Diagnoses

        private void TryGDTUpload_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void GDTStatusBarItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens navigation tab index 4 with its inner settings tab 1.
            this.NavigationControl.SelectedIndex = 4;
            this.SettingsNavigationControl.SelectedIndex = 1;
        }

        public void GDTStartButton_Click(object sender, RoutedEventArgs e)
        {
            this.StartGDTMeasurement();
        }

        private void TrySync(bool Synchronous = false)
        {
            // Sends at most one measurement per call: once it is written the output file is
            // occupied, and the next waiting one follows when that file is deleted again.
            var measurementsToSync = Model.MeasurementList.FirstOrDefault(e => e.HasNotBeenGDTSynced && e.InputRequest != null);
            // The result's document needs the document models, which the login creates.
            if (measurementsToSync != null && DocumentModel != null)
            {
                // The asynchronous form starts a thread that marshals UploadToGDT onto the
                // dispatcher and discards its exceptions; the synchronous form invokes directly,
                // which runs inline when already on the UI thread.
                if (!Synchronous)
                {
                    var startThread = new Thread(() =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                UploadToGDT(measurementsToSync, true);
                            });
                        }
                        catch (Exception)
                        {
                        }
                    });
                    startThread.Start();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UploadToGDT(measurementsToSync, true);
                    });
                }
            }
        }

        #endregion

        #region mRECORDS login and offline login.
        private void StartGDTMeasurement()
        {
            // Asks the connector to start a measurement; nothing happens while Model or its
            // connector are missing.
            if (Model != null && Model.Connector != null)
            {
                Model.Connector.GDT_StartMeasurement();
            }
        }

        private void StartGDTButton_Click(object sender, RoutedEventArgs e)
        {
            StartGDTMeasurement();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Login runs on a thread-pool thread, so the window stays responsive; the login
            // handlers here marshal their work onto the dispatcher.
            Task.Factory.StartNew(() => LoginSettings.Login());
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            LoginSettings.Logout();
        }

        private void RequestOfflineTab_Click(object sender, RoutedEventArgs e)
        {
            // A machine put offline earlier logs straight in with a local token; otherwise, or
            // with no stored settings, the login view switches to page 2.
            var tempSettings = DataSerializer.ConvertOnlineSettings() ?? DataSerializer.LoadFileOrDefault<OnlineSettingsModel>();
            if (tempSettings != null)
            {
                if (tempSettings.HasBeenPutOffline)
                {
                    LoginSettings.CanBePutOffline = true;
                    LoginSettings.HasBeenPutOffline = tempSettings.HasBeenPutOffline;
                    // The token is a new GUID with its four hyphens removed, 32 hex characters,
                    // valid for 7 days from now in local time.
                    var token = Guid.NewGuid().ToString().Replace("-", "");
                    var expirationTime = DateTime.Now.AddDays(7);
                    LoginSettings.AddUserToken(tempSettings.UserName, token, expirationTime, true);
                    LoginSettings.OnUserLoggedIn();
                }
                else
                {
                    LoginSettings.SelectedIndex = 2;
                }
            }
            else
            {
                LoginSettings.SelectedIndex = 2;
            }

        }

        private void GoOfflineButton_Click(object sender, RoutedEventArgs e)
        {
            // With a valid offline code, logs in locally under the entered user name and stores
            // the offline state, so GetOnlineState and RequestOfflineTab_Click find it later; the
            // login event fires before that state is saved.
            if (LoginSettings.GoingOfflineViewModel.OfflineCodeValid)
            {
                var result = new OnlineSettingsModel();
                var random = new Random();
                result.HasBeenPutOffline = true;
                result.UserName = LoginSettings.GoingOfflineViewModel.UserName;
                LoginSettings.UserName = LoginSettings.GoingOfflineViewModel.UserName;
                var token = Guid.NewGuid().ToString().Replace("-", "");
                var expirationTime = DateTime.Now.AddDays(7);
                LoginSettings.AddUserToken(LoginSettings.UserName, token, expirationTime, true);
                LoginSettings.OnUserLoggedIn();
                result.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30).Select(s => s[random.Next(s.Length)]).ToArray());
                DataSerializer.SaveObject(result);
                LoginSettings.HasBeenPutOffline = true;
                LoginSettings.CanBePutOffline = true;
            }
        }

        private void RegisterFormOpen_Click(object sender, RoutedEventArgs e)
        {
            LoginSettings.SelectedIndex = 3;
        }

        private void CancelRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            LoginSettings.Logout();
            LoginSettings.SelectedIndex = 0;
        }

        private void CancelAction_Click(object sender, RoutedEventArgs e)
        {
            LoginSettings.Logout();
            LoginSettings.SelectedIndex = 0;
        }

        private void RegistrationBackButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps back one registration page; on the first page it logs out instead.
            if (LoginSettings.RegistrationViewModel.SelectedIndex > 0)
            {
                LoginSettings.RegistrationViewModel.SelectedIndex--;
            }
            else
            {
                LoginSettings.Logout();
            }
        }

        private void RegistrationCancelButton_Click(object sender, RoutedEventArgs e)
        {
            LoginSettings.Logout();
            LoginSettings.SelectedIndex = 0;
        }

        private void ConfirmWorkingGroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Once a working group is chosen and GetUnknownPatient succeeds, the stored state is
            // reset to online with HasBeenPutOffline false and the login view moves to page 1.
            if (LoginSettings.WorkingGroupViewModel.SelectedWorkingGroup != null)
            {
                if (LoginSettings.GetUnknownPatient())
                {
                    var result = new OnlineSettingsModel();
                    var random = new Random();
                    result.HasBeenPutOffline = false;
                    result.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30).Select(s => s[random.Next(s.Length)]).ToArray());
                    DataSerializer.SaveObject(result);
                    LoginSettings.SelectedIndex = 1;
                    LoginSettings.HasBeenPutOffline = false;
                    LoginSettings.CanBePutOffline = true;
                }
            }
        }

        private void WorkingGroupSelectBackButton_Click(object sender, RoutedEventArgs e)
        {
            this.LogoutButton_Click(sender, e);
        }

        private void openmRECORDS(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute is needed to open a URL in the default browser on .NET Core and
            // later, where it defaults to false; Handled stops the hyperlink from navigating by
            // itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void StatusBarLogin_Click(object sender, MouseButtonEventArgs e)
        {

            // Both StatusBarLogin_Click overloads return to the first login page with a fresh
            // offline form; the offline flag is cleared only while a connection exists.
            LoginSettings.SelectedIndex = 0;
            LoginSettings.GoingOfflineViewModel = new GoingOfflineViewModel();
            if (LoginSettings.HasInternet)
            {

                LoginSettings.HasBeenPutOffline = false;
            }
        }
        private void StatusBarLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginSettings.SelectedIndex = 0;
            LoginSettings.GoingOfflineViewModel = new GoingOfflineViewModel();
            if (LoginSettings.HasInternet)
            {

                LoginSettings.HasBeenPutOffline = false;
            }
        }
        #endregion

        #region Show PWV Calculation Modal

        private void CalculatePWV_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the PWV dialog for the measurement in the sender's Tag, only after the PWV_USB
            // lock check passes.
            if (!Locks.CheckCredentials(Locks.LockType.PWV_USB))
            {
                MessageBox.Show(Localization.Get("PWVUsbRequired"));
                return;
            }
            var data = (MeasurementData)((ContentControl)sender).Tag;

            // While the dialog is open, every PWVData change saves the measurement; the
            // subscription is disposed on both exits below.
            var dataSaveSubscription = Observable.FromEventPattern<PropertyChangedEventArgs>(data.PWVData, "PropertyChanged").SubscribeOnDispatcher().Subscribe(f =>
            {
                DataSerializer.SaveObject(data, data.Id, LoginSettings.UserName);
            });
            var recalculationError = string.Empty;
            if (!data.CanCalculatePWV)
            {
                // The extra English sentence is added only when both ABI values are below 0.9:
                // 0.85 and 0.70 add it, 0.85 and 0.95 do not.
                if (data.LeftAbpi < 0.9 && data.RightAbpi < 0.9)
                {
                    recalculationError = Environment.NewLine + "As both ABI values are lower than 0.9 or missing, a dependable result PWV value cannot be calculated.";
                }
                MessageBox.Show(Localization.Get("PWVInsufficientData") + recalculationError);
                dataSaveSubscription.Dispose();
                return;
            }
            var modal = new Dialogs.PWVDialog(data);
            modal.ShowDialog();

            if (modal.DialogResult == true)
            {
                // Both values are shown with N2 in the current culture, e.g. 8.456 becomes 8.46
                // under en-GB or 8,46 under de-DE; both must be set after a successful dialog,
                // since .Value on an empty nullable throws.
                MessageBox.Show(String.Concat(Localization.Get("PWVCalculationSuccessful"), " ", Environment.NewLine, Environment.NewLine,
                $"{Localization.Get("PWVEstimatedcfPWV")}: {data.PWVData.PWVValue.Value.ToString("N2")}. ", Environment.NewLine,
                $"{Localization.Get("PWVbaPWV")}: {data.PWVData.baPWVValue.Value.ToString("N2")}."));
            }
            dataSaveSubscription.Dispose();
        }

        private void SetFirstRightAbi_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Export PDF = > print

        #region Print Properties

        /// <summary>
        /// The report being edited; GenerateNewReport and ViewReport_MouseUp replace it, and each
        /// replacement raises PropertyChanged.
        /// </summary>
        public ReportMetadataViewModel ReportUserInterfaceViewModel
        {
            get => reportUserInterfaceViewModel;
            set
            {
                reportUserInterfaceViewModel = value;
                NotifyPropertyChanged(nameof(ReportUserInterfaceViewModel));
            }
        }



        /// <summary>
        /// Rendering model of the printed report pages, rebuilt from ReportUserInterfaceViewModel;
        /// each rebuild passes the previous MeasurementCharts on.
        /// </summary>
        public PrintoutFormViewModel PrintoutFormViewModel
        {
            get => printoutFormViewModel;
            set
            {
                printoutFormViewModel = value;
                NotifyPropertyChanged(nameof(PrintoutFormViewModel));
            }
        }

        public PrintoutFormViewModel SampleDocumentViewModel
        {
            get => sampleDocumentViewModel;
            set
            {
                sampleDocumentViewModel = value;
                NotifyPropertyChanged(nameof(SampleDocumentViewModel));
            }
        }

        private void GenerateNewReport(MeasurementData Measurement)
        {
            // With null, an empty report is built from the description and physician of
            // Model.Measurement, which must be loaded; only non-brachial measurements are offered
            // in the measurement list in both cases.
            if (Measurement == null)
            {
                this.ReportUserInterfaceViewModel = new ReportMetadataViewModel()
                {
                    MeasurementDescription = Model.Measurement.Description,
                    MeasurementList = new ReportMeasurementDataSelectionViewModel(Model.MeasurementList.Where(f => !f.IsBrachialOnly).Select(f => new ReportMeasurementData(f))),
                    ICDDiagnoses = new ICDDiagnosesViewModel(true),
                    OperatorName = Model.Measurement.Physician,
                    ReportSymptoms = new ReportSymptomsViewModel(true),
                    RiskFactors = new RiskFactorsViewModel(new RiskFactorsModel())
                };
            }
            else
            {
                this.ReportUserInterfaceViewModel = new ReportMetadataViewModel()
                {
                    MeasurementDescription = Measurement.Description,
                    MeasurementList = new ReportMeasurementDataSelectionViewModel(Model.MeasurementList.Where(f => !f.IsBrachialOnly).Select(f => new ReportMeasurementData(f))),
                    ICDDiagnoses = new ICDDiagnosesViewModel(true),
                    OperatorName = Measurement.Physician,
                    ReportSymptoms = new ReportSymptomsViewModel(true),
                    RiskFactors = new RiskFactorsViewModel(new RiskFactorsModel())
                };
                ReportUserInterfaceViewModel.LeftArmUsed = Measurement.LeftArmUsed;
                // A brachial-only measurement is not in the list, so it gets its own
                // ReportMeasurementData; any other measurement must be in MeasurementList, or
                // First throws.
                ReportUserInterfaceViewModel.LeftArmMeasurement = Measurement.IsBrachialOnly ? new ReportMeasurementData(Measurement) { IsLeftArmMeasurement = Measurement.LeftArmUsed, IsRightArmMeasurement = !Measurement.LeftArmUsed } : ReportUserInterfaceViewModel.MeasurementList.List.First(f => f.Id == Measurement.Id);

                if (!Measurement.IsBrachialOnly)
                {
                    ReportUserInterfaceViewModel.MeasurementList.List.First(f => f.Id == Measurement.Id).IsLeftArmMeasurement = Measurement.LeftArmUsed;
                    ReportUserInterfaceViewModel.MeasurementList.List.First(f => f.Id == Measurement.Id).IsRightArmMeasurement = !Measurement.LeftArmUsed;
                }
                ReportUserInterfaceViewModel.ReportId = Guid.NewGuid();
                if (Measurement.IsBrachialOnly)
                {
                    // Brachial-only measurements always get report type 2, and SetDefaultOptions
                    // is not applied to them here.
                    ReportUserInterfaceViewModel.ReportType = new ReportType() { Value = 2 };
                }
                else
                {

                    ReportUserInterfaceViewModel.ReportType = GlobalAppSettings.DefaultReportType;
                    SetDefaultOptions(ReportUserInterfaceViewModel);
                }
                // IsInitialized must be true before the handler below rebuilds the printout.
                ReportUserInterfaceViewModel.IsInitialized = true;
                PrintoutFormViewModel = new PrintoutFormViewModel(ReportUserInterfaceViewModel, DocumentModel.Institution, ReportUserInterfaceViewModel?.ReportId, PrintoutFormViewModel?.MeasurementCharts);
                // Any later property change rebuilds PrintoutFormViewModel and hands it to both
                // advanced pages, keeping the report id and charts; a ReportType change first
                // reapplies the default options, and nothing is rebuilt while the archive is
                // showing.
                ReportUserInterfaceViewModel.PropertyChanged += (s, par) =>
                {

                    if (par.PropertyName == nameof(ReportUserInterfaceViewModel.ReportType))
                    {
                        SetDefaultOptions(ReportUserInterfaceViewModel);
                    }
                    if (ReportUserInterfaceViewModel.IsInitialized && !ReportUserInterfaceViewModel.ShowArchive)
                    {
                        PrintoutFormViewModel = new PrintoutFormViewModel(ReportUserInterfaceViewModel, DocumentModel.Institution, PrintoutFormViewModel?.ReportMetadata?.ReportId, PrintoutFormViewModel?.MeasurementCharts);
                        AdvancedReport_Page1.Model = PrintoutFormViewModel;
                        AdvancedReport_Page2.Model = PrintoutFormViewModel;
                    }
                };
            }
        }

        private void SetDefaultOptions(ReportMetadataViewModel report)
        {
            // Sets the printed sections by report type: 0 prints graphs and the reference scale; 1
            // adds ICD diagnoses, risk factors and symptoms; 2 prints graphs and PWV only. Any
            // other value leaves every option unchanged.
            switch (report.ReportType.Value)
            {
                case 0:
                    report.PrintGraphs = true;
                    report.PrintICDDiagnosis = false;
                    report.PrintPWV = false;
                    report.PrintReferenceScale = true;
                    report.PrintRiskFactors = false;
                    report.PrintSymptoms = false;
                    break;
                case 1:
                    report.PrintGraphs = true;
                    report.PrintICDDiagnosis = true;
                    // With GlobalAppSettings.PWVEnabled false, PrintPWV is false for any
                    // measurement; with it true and no DominantArmMeasurement, the
                    // null-conditional yields null, which is not true, so PrintPWV is false too.
                    report.PrintPWV = GlobalAppSettings.PWVEnabled ? report?.DominantArmMeasurement?.CanCalculatePWV == true : false;
                    report.PrintReferenceScale = true;
                    report.PrintRiskFactors = true;
                    report.PrintSymptoms = true;
                    break;
                case 2:
                    report.PrintGraphs = true;
                    report.PrintICDDiagnosis = false;
                    report.PrintPWV = true;
                    report.PrintReferenceScale = false;
                    report.PrintRiskFactors = false;
                    report.PrintSymptoms = false;
                    break;
            }
        }
        #endregion


        private void RemoveNewIcons()
        {
            // Clears the IsNew mark on every measurement in the history list.
            foreach (var measurement in this.Model.MeasurementList)
            {
                measurement.IsNew = false;
            }
            foreach (var document in this.Model.MeasurementList)
            {
                document.IsNew = false;
            }
        }

        private void PrintReport_Click(object sender, RoutedEventArgs e)
        {
            // A missing id or creation time is filled once and kept on later prints, so printing
            // the same report again updates one stored file and one archive entry.
            this.ReportUserInterfaceViewModel.ReportId = this.ReportUserInterfaceViewModel.ReportId ?? Guid.NewGuid();

            this.ReportUserInterfaceViewModel.CreatedAt = this.ReportUserInterfaceViewModel.CreatedAt ?? DateTime.Now;
            this.ReportUserInterfaceViewModel.HasBeenSaved = true;
            DataSerializer.SaveObject(this.ReportUserInterfaceViewModel, this.ReportUserInterfaceViewModel.ReportId, LoginSettings.UserName);

            ReportsArchiveColumn.Width = new GridLength(1, GridUnitType.Auto);
            // The report is added at the top of the archive unless an entry with the same ReportId
            // is already there.
            if (!this.ReportsArchive.List.Any(f => f.ReportId == this.ReportUserInterfaceViewModel.ReportId))
            {
                this.ReportsArchive.List.Insert(0, this.ReportUserInterfaceViewModel);
            }

            // Type 0 prints the standard report, type 1 the two advanced pages, type 2 the BP
            // report.
            switch (this.ReportUserInterfaceViewModel.ReportType.Value)
            {
                case 0:
                    this.StandardReport.Print();
                    break;
                case 1:
                    // Whatever page 1's Print returns is passed to page 2's Print, and page 2 is
                    // printed only when that value is non-null.
                    var dialog = this.AdvancedReport_Page1.Print();
                    if (dialog != null)
                    {
                        this.AdvancedReport_Page2.Print(dialog);
                    }
                    break;
                case 2:
                    this.BpReport.Print();
                    break;
            }
        }

        private void PrintPDF_Click(object sender, MouseButtonEventArgs e)
        {
            this.ReportUserInterfaceViewModel.ReportId = this.ReportUserInterfaceViewModel.ReportId ?? Guid.NewGuid();

            this.ReportUserInterfaceViewModel.CreatedAt = this.ReportUserInterfaceViewModel.CreatedAt ?? DateTime.Now;
            this.ReportUserInterfaceViewModel.HasBeenSaved = true;
            DataSerializer.SaveObject(this.ReportUserInterfaceViewModel, this.ReportUserInterfaceViewModel.ReportId, LoginSettings.UserName);

            ReportsArchiveColumn.Width = new GridLength(1, GridUnitType.Auto);
            if (!this.ReportsArchive.List.Any(f => f.ReportId == this.ReportUserInterfaceViewModel.ReportId))
            {
                this.ReportsArchive.List.Insert(0, this.ReportUserInterfaceViewModel);
            }

            // Types 0 and 2 use their controls' own PDF export with the measurement's
            // ReportFileName; type 1 lays out both advanced pages off screen, writes them into an
            // in-memory XPS package and converts that with PdfSharp.Xps.
            switch (this.ReportUserInterfaceViewModel.ReportType.Value)
            {
                case 0:
                    this.StandardReport.PrintToPDF("", Model.Measurement?.ReportFileName);
                    break;
                case 1:
                    int width = PrintoutFormBase.PageWidth;
                    double height = PrintoutFormBase.PageHeight;
                    var dialog = new SaveFileDialog()
                    {
                        CheckPathExists = true,
                        DefaultExt = "*.pdf",
                        Filter = "Adobe Acrobat File|*.pdf",
                        FileName = Model.Measurement?.ReportFileName
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        try
                        {
                            MemoryStream packageStream = new MemoryStream();

                            Package package = Package.Open(packageStream, FileMode.Create);
                            FixedDocument fixedDocument = new FixedDocument();

                            XpsDocument doc = new XpsDocument(package);
                            XpsDocumentWriter xw = XpsDocument.CreateXpsDocumentWriter(doc);

                            // The page controls are created fresh and never shown, so Measure,
                            // Arrange and UpdateLayout at the page size are needed; without that
                            // layout pass they would render at zero size.
                            var temp = new PrintoutFormAdvanced_Page1() { Model = PrintoutFormViewModel };

                            temp.InvalidateVisual();
                            temp.NotifyPropertyChanged(null);

                            temp.Height = height;
                            temp.Width = width;
                            temp.Measure(new Size(width, height));
                            temp.Arrange(new Rect(0, 0, width, height));
                            temp.UpdateLayout();

                            PageContent page1 = new PageContent();
                            FixedPage fixedPage1 = new FixedPage();
                            // The fixed page is 40 units wider than the content, 20 on each side
                            // from the margin: for PageWidth W the page is W + 40.
                            fixedPage1.Width = width + 40;
                            fixedPage1.Height = height;
                            fixedPage1.Margin = new Thickness(20, 0, 20, 0);
                            fixedPage1.ClipToBounds = false;

                            fixedPage1.Children.Add(temp);
                            page1.Child = fixedPage1;
                            fixedDocument.Pages.Add(page1);


                            var temp2 = new PrintoutFormAdvanced_Page2() { Model = PrintoutFormViewModel };

                            temp2.InvalidateVisual();
                            temp2.NotifyPropertyChanged(null);

                            temp2.Height = height;
                            temp2.Width = width;
                            temp2.Measure(new Size(width, height));
                            temp2.Arrange(new Rect(0, 0, width, height));
                            temp2.UpdateLayout();

                            PageContent page2 = new PageContent();
                            FixedPage fixedPage2 = new FixedPage();
                            fixedPage2.Width = width + 40;
                            fixedPage2.Height = height;
                            fixedPage2.Margin = new Thickness(20, 0, 20, 0);
                            fixedPage2.ClipToBounds = false;

                            fixedPage2.Children.Add(temp2);
                            page2.Child = fixedPage2;
                            fixedDocument.Pages.Add(page2);
                            xw.Write(fixedDocument);

                            // Closing the document and the package flushes the XPS parts into
                            // packageStream; PdfSharp reads that stream afterwards, so this order
                            // is required.
                            doc.Close();
                            package.Close();

                            PdfSharp.Xps.XpsModel.XpsDocument xpsDocument = PdfSharp.Xps.XpsModel.XpsDocument.Open(packageStream);
                            PdfSharp.Xps.XpsConverter.Convert(xpsDocument, dialog.FileName, 0);
                        }
                        catch (Exception)
                        {
                            // Any failure while building or converting shows the same localized
                            // message.
                            System.Windows.MessageBox.Show(Localization.Get("CouldNotSaveFile"));
                        }
                    }

                    break;
                case 2:
                    this.BpReport.PrintToPDF("", Model.Measurement?.ReportFileName);
                    break;
            }
        }

        private void ViewReport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The archived values are copied into a new ReportMetadataViewModel, which becomes the
            // edited report; unlike GenerateNewReport, no previous charts are passed and no change
            // handler is attached.
            var contentControl = sender as ContentControl;
            var tagContent = contentControl.Tag as ReportMetadataViewModel;
            var temp = new ReportMetadataViewModel();
            Extensions.EntityHelper<ReportMetadataViewModel, ReportMetadataViewModel>.Copy(tagContent, temp);
            ReportUserInterfaceViewModel = temp;
            PrintoutFormViewModel = new PrintoutFormViewModel(ReportUserInterfaceViewModel, DocumentModel.Institution, ReportUserInterfaceViewModel?.ReportId);
            AdvancedReport_Page1.Model = PrintoutFormViewModel;
            AdvancedReport_Page2.Model = PrintoutFormViewModel;
            ReportsArchiveColumn.Width = new GridLength(1, GridUnitType.Auto);
        }


        private void DeleteReportEntry_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var reportViewModelAsObject = ((ContentControl)sender).DataContext;
            // The DataContext must be exactly ReportMetadataViewModel; the delete dialog receives
            // the current user name as owner.
            if (reportViewModelAsObject.GetType() != typeof(ReportMetadataViewModel)) return;
            var report = (ReportMetadataViewModel)reportViewModelAsObject;
            var popUpWindow = new Window();
            popUpWindow.Width = 393;
            popUpWindow.Height = 400;
            popUpWindow.ResizeMode = ResizeMode.NoResize;
            popUpWindow.WindowStyle = WindowStyle.None;
            popUpWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            popUpWindow.Content = new PopUpDeleterReport(report, report, LoginSettings.UserName);
            ShowBackground = true;
            popUpWindow.ShowDialog();
        }

        #endregion


        private void BackButton_Click(object sender, MouseButtonEventArgs e)
        {
            // Going back discards the current report and starts an empty one.
            GenerateNewReport(null);
        }

        private void PWVEnabled_Clicked(object sender, RoutedEventArgs e)
        {
            // Switching off always succeeds; switching on keeps the option only when the PWV_USB
            // lock check passes, otherwise it stays off and a message is shown.
            if (this.Settings.PWVEnabled)
            {
                this.Settings.PWVEnabled = false;
                return;
            }
            this.Settings.PWVEnabled = Locks.CheckCredentials(Locks.LockType.PWV_USB);
            if (!this.Settings.PWVEnabled)
            {
                MessageBox.Show(Localization.Get("PWVUsbRequired"));
            }
        }

        #region ABPMPrototype Sync

        private void CalculatePWV_MouseUp(object sender, RoutedEventArgs e)
        {
            // The as-cast gives the argument the static type MouseButtonEventArgs, so the other
            // overload is called rather than this one; the target never reads e, so a null from
            // the cast changes nothing.
            CalculatePWV_MouseUp(sender, e as MouseButtonEventArgs);
        }

        private void HistoryExportButton_MouseUp(object sender, RoutedEventArgs e)
        {
            // Same forwarding to the MouseButtonEventArgs overload; neither it nor
            // ExportPdfButton_MouseUp reads e.
            HistoryExportButton_MouseUp(sender, e as MouseButtonEventArgs);
        }

        private void HistoryDetailsButton_MouseUp(object sender, RoutedEventArgs e)
        {
            // Same forwarding; the target ignores e.
            HistoryDetailsButton_MouseUp(sender, e as MouseButtonEventArgs);
        }


        private void DeleteEntry_MouseUp(object sender, RoutedEventArgs e)
        {
            // Same forwarding; the target ignores e.
            DeleteEntry_MouseUp(sender, e as MouseButtonEventArgs);
        }

        private void RecalculatePWVValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Recalculates PWV for every entry of the filtered list that has a patient height; an
            // entry that throws is skipped without a message, and the completion message shows
            // regardless.
            foreach (var item in Model.FilteredMeasurementList)
            {
                if (item.Patient.Height.HasValue)
                {
                    try
                    {
                        item.CalculatePWV(item.Patient.Height.Value);
                    }
                    catch
                    {

                    }
                }
            }
            MessageBox.Show(Localization.Get("CalculationsDone"));
        }

        private void BackToHistoryBtn_Click(object sender, RoutedEventArgs e)
        {
            // Returns from the measurement detail to the history list.
            this.Model.DisplayMeasurementList = true;
            this.Model.DisplayMeasurement = false;
        }

        private void MeasurementPending_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Shows the GDT pop-up again for the pending request.
            OpenGDTPopUp();
        }

        #endregion

        #region NavigationControl
        private void NavigationControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SelectionChanged does not fire when the already selected tab is clicked again, so
            // this preview handler covers re-clicks: index 4 returns settings to their first inner
            // tab, index 3 starts a new report, and index 2 resets the list as a selection would.
            if (e.Source is TabItem tabItem)
            {
                if (this.NavigationControl.SelectedItem == tabItem)
                {
                    if (this.NavigationControl.SelectedIndex == 4)
                    {
                        SettingsNavigationControl.SelectedIndex = 0;
                    }
                    else if (this.NavigationControl.SelectedIndex == 3)
                    {
                        this.GenerateNewReport(null);
                    }
                    else if (this.NavigationControl.SelectedIndex == 2)
                    {
                        this.Model.MeasurementListFilter = null;
                        this.Model.DisplayMeasurement = false;
                        this.Model.DisplayMeasurementList = !ShowInitialScreen;
                        this.ShowInitialScreen = false;
                        this.Exporting = false;
                    }
                }
            }
        }
        #endregion
    }
}
