/*
 * Runs the main window's workspace as one shared instance that view models reach through
 * Workspace.S. When the window loads, it builds the tool panes and loads a configuration into
 * DataModel.S, opening one document pane per view configuration and recording it in
 * paneConfigurations. Polling groups the devices of all active tracks by physical interface,
 * identifies each device through establish (cached in establishedDevices), runs one PollTask per
 * link and publishes its DataSession, while graphTimer posts the graph ticks to the UI context.
 * Dialogs that talk to a device pause that link's poll or open a link of their own, and resume the
 * poll afterwards. Closing stops recording, then polling, before the configuration is stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.events;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.ViewModels.fieldcalibration;
using Raylib.Multidrop.Views;
using Xceed.Wpf.AvalonDock;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// The program's centre: the panes of the main window, polling of the configured devices into
    /// DataModel.S.DataSessions, the established-device cache, the response pipelines, alarms and
    /// the data recorder. Window objects are held as object, so the class also loads where WPF is
    /// missing.
    /// </summary>
    internal class Workspace : INotifyPropertyChanged, IGlobalEvents, IPipelineProvider
    {
        public const string assemblyName = "Raylib.Multidrop";
        /// <summary>
        /// Name of the folder under the user's roaming application data; ConfigurationFolder joins
        /// the two, and the stored configurations are listed from it.
        /// </summary>
        public const string appSpecialFolder = "Raylib Multidrop";
        /// <summary>
        /// Extension of stored configurations: RecentConfigurations lists "*" plus this, and the
        /// default ConfigurationFile is "Configuration" plus this.
        /// </summary>
        public const string dataModelTypeAppendix = ".mdconfig";
        /// <summary>
        /// The configuration a desktop shortcut starts with is a stored data model.
        /// </summary>
        public const string configurationTypeAppendix = dataModelTypeAppendix;

        /// <summary>
        /// Period in milliseconds of graphTimer, used both as first delay and as repeat; 33 ms
        /// gives about 30 ticks a second (1000 / 33 ≈ 30.3).
        /// </summary>
        private const int GRAPH_TICK_INTERVAL = 33;
        /// <summary>
        /// Milliseconds PauseCommunication waits for the poll loop to report Paused before it gives
        /// up and returns false.
        /// </summary>
        private const int PAUSE_TIMEOUT = 5000;

        /// <summary>
        /// Has a single value; it only selects the GetTemperatureUnitLabel overload that returns
        /// the abbreviation.
        /// </summary>
        public enum UnitLabel { UNITLABEL }

        /// <summary>
        /// A link that is being polled, with the session its replies go into.
        /// </summary>
        public class ActiveInterface
        {
            /// <summary>
            /// com is the opened link; Session.Task is its poll loop, which PauseCommunication
            /// holds and stopPollingAndRecording cancels.
            /// </summary>
            public ICommunication com;
            internal DataSession<CommunicationData> Session;
        }

        /// <summary>
        /// Made by the static initializer; with a private constructor, S is the only way to reach
        /// it.
        /// </summary>
        private static readonly Workspace instance = new Workspace();
        public static Workspace S { get { return instance; } }

        private static ICommand documentPaneSettings;
        /// <summary>
        /// Opens the settings window for the object given as parameter.
        /// </summary>
        public static ICommand DocumentPaneSettings
        {
            get
            {
                // init decides from p whether a dialog is shown at all. ShowDialog blocks until
                // the window closes, so callers such as ShowAnalogOutputCalibration can dispose
                // the content right after Execute returns.
                return documentPaneSettings ?? (documentPaneSettings = new RelayCommand(
                    p => { SettingsWindow w = new SettingsWindow { Owner = S.MainWindow }; if (w.init(p)) w.ShowDialog(); },
                    p => p != null));
            }
        }

        /// <summary>
        /// The argument is not read; the result is the abbreviation of the application-wide
        /// temperature unit.
        /// </summary>
        public static string GetTemperatureUnitLabel(UnitLabel label)
        {
            return DataModel.S.ApplicationTemperatureUnit.Abbreviation;
        }

        /// <summary>
        /// True gives name and abbreviation, as axis titles show it; false the abbreviation only.
        /// </summary>
        public static string GetTemperatureUnitLabel(bool withName)
        {
            // ToString of the unit is taken as the name-and-abbreviation form.
            Unit unit = DataModel.S.ApplicationTemperatureUnit;
            return withName ? unit.ToString() : unit.Abbreviation;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ActiveViewChanged;
        public event DataRecordingEventHandler DataRecorderEvent;
        public event DeviceEvent DeviceChanged;
        public event PollEventHandler PollingEvent;
        public event EventHandler UpdateGraphDataTick;
        public event EventHandler UpdateGraphViewTick;
        public event EventHandler DataSessionsChanged;

        private object mainWindow;
        private object dockManager;
        /// <summary>
        /// The state one HelpOverlayController hands on to the next through GetHelpOverlay; null
        /// until the first controller is made.
        /// </summary>
        private object helpOverlayState;
        /// <summary>
        /// Captured when MainWindow is set; while null, post runs actions on the calling thread.
        /// </summary>
        private SynchronizationContext uiContext;
        private Timer graphTimer;
        /// <summary>
        /// Every access locks the list itself; CurrentlyActiveInterfaces hands out copies so
        /// callers can iterate while polling starts or stops.
        /// </summary>
        private readonly List<ActiveInterface> activeInterfaces = new List<ActiveInterface>();
        /// <summary>
        /// One AlarmAndErrorMessageRelay per polled CommunicationData; they are disposed and the
        /// list emptied when polling stops.
        /// </summary>
        private readonly List<IDisposable> relays = new List<IDisposable>();
        /// <summary>
        /// Keyed by connection name and locked on each access; establish and GetEstablishedDevice
        /// fill it, LoadConfiguration and ClearEstablishedDeviceCache empty it.
        /// </summary>
        private readonly Dictionary<string, EstablishedDevice> establishedDevices = new Dictionary<string, EstablishedDevice>();
        /// <summary>
        /// Maps each open view pane to the view configuration it shows, so CloseView can drop that
        /// configuration and openConfigurationFile can close exactly these panes; tool panes are
        /// not in it.
        /// </summary>
        private readonly Dictionary<ViewModelCommons, IDGraphConfiguration> paneConfigurations = new Dictionary<ViewModelCommons, IDGraphConfiguration>();
        private RecordingThread recorder;
        private IDataWizard activeWizard;
        private DevicesListViewModel devicesViewModel;
        private ViewModelCommons loggingViewModel;
        private readonly ObservableCollection<LogEntry> logEntries = new ObservableCollection<LogEntry>();
        private ViewModelCommons activeDocument;
        private bool isPolling, isRecording, uiPasswordUnLocked, lockButtonActive, busyIndicator;
        private string busyContent;
        private ObservableCollection<SensorToGraphConfiguration> currentSensorToGraphConfigs;
        private SensorToGraphConfiguration currentlySelectedSensorToGraphConfiguration;
        private ICommand startPolling, stopPolling, restartPolling, startRecording, stopRecording, openConfiguration, addDevice, addSimulator, editDevice, showDeviceConfiguration;
        private ICommand showFieldCalibration, showAnalogOutputCalibration, showFiberChange;

        /// <summary>
        /// Runs once, from the static initializer. DataSessionsChanged is relayed from the model's
        /// collection so listeners need not subscribe to DataModel.S. ConfigurationFile starts as
        /// Configuration.mdconfig inside ConfigurationFolder until a file is loaded or named.
        /// </summary>
        private Workspace()
        {
            AlarmsSubsystem = new Alarms(DataModel.S);
            DataModel.S.DataSessions.CollectionChanged += (s, e) => DataSessionsChanged?.Invoke(this, EventArgs.Empty);
            ConfigurationFile = Path.Combine(ConfigurationFolder, "Configuration" + dataModelTypeAppendix);
        }

        #region window and panes

        public Window MainWindow
        {
            get { return mainWindow as Window; }
            // Setting the window also captures SynchronizationContext.Current, so it must be set
            // on the UI thread for post to reach that thread.
            set { mainWindow = value; uiContext = SynchronizationContext.Current; }
        }

        public DockingManager DockManager
        {
            get { return dockManager as DockingManager; }
            set { dockManager = value; }
        }

        /// <summary>
        /// Documents (graphs, values, video, reviews, device parameters, welcome page) and tool panes
        /// (devices, track list, application log) for the docking manager.
        /// </summary>
        public ObservableCollection<ViewModelCommons> Documents { get; } = new ObservableCollection<ViewModelCommons>();
        public ObservableCollection<ViewModelCommons> Anchorables { get; } = new ObservableCollection<ViewModelCommons>();

        public ViewModelCommons ActiveDocument
        {
            get { return activeDocument; }
            set
            {
                // Skipping an unchanged value avoids raising ActiveViewChanged again and resetting
                // the track list's selected sensor.
                if (activeDocument == value) return;
                activeDocument = value;
                TriggerPropertyChanged(nameof(ActiveDocument));
                // Only a graph pane retargets the track list; activating any other pane keeps the
                // sensors of the graph shown before.
                if (value is GraphPlotViewModel)
                    CurrentSensorToGraphConfigs = (value as GraphPlotViewModel).GraphConfiguration;
                ActiveViewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DevicesListViewModel DevicesViewModel
        {
            get { return devicesViewModel; }
        }

        /// <summary>
        /// The file the configuration is stored to when the main window closes.
        /// </summary>
        public string ConfigurationFile { get; private set; }

        internal static string ConfigurationFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appSpecialFolder); }
        }

        public bool UIPasswordUnLocked
        {
            get { return uiPasswordUnLocked; }
            set { uiPasswordUnLocked = value; TriggerPropertyChanged(nameof(UIPasswordUnLocked)); }
        }

        /// <summary>
        /// Set once an admin password exists, so the lock button is shown and the interface locked;
        /// without one it is unlocked. Locked, the Settings menu and the device changes are disabled.
        /// </summary>
        public bool LockButtonActive
        {
            get { return lockButtonActive; }
            // The unlock state always follows as the inverse: an active lock button (a password
            // exists) locks, an inactive one unlocks.
            set { lockButtonActive = value; TriggerPropertyChanged(nameof(LockButtonActive)); UIPasswordUnLocked = !value; }
        }

        public bool BusyIndicator
        {
            get { return busyIndicator; }
            set { busyIndicator = value; TriggerPropertyChanged(nameof(BusyIndicator)); }
        }

        public string BusyContent
        {
            get { return busyContent; }
            set { busyContent = value; TriggerPropertyChanged(nameof(BusyContent)); }
        }

        /// <summary>
        /// Opens the stored configuration, or the one the program was started with ("-c"), and its
        /// panes.
        /// </summary>
        public async void HandleMainWindowLoaded()
        {
            // The logger posts to the thread it is made on, so it is made here, on the UI thread.
            new ListLogEntryLogger(logEntries);
            DockManager.LayoutUpdateStrategy = new InitialLayout();
            // An empty or missing admin password leaves the lock inactive, and so the interface
            // unlocked.
            LockButtonActive = !string.IsNullOrEmpty(Properties.Settings.Default.AdminPassword);
            // DevicesViewModel stays null until this point; the two tool panes are added before
            // any document.
            devicesViewModel = new DevicesListViewModel();
            Anchorables.Add(devicesViewModel);
            Anchorables.Add(new GraphPlotControlsViewModel());
            List<FileInfo> recent = RecentConfigurations();
            // A "-c" file wins; otherwise the newest stored configuration is taken, e.g. of
            // A.mdconfig and B.mdconfig, the one written last. With neither, file stays null.
            string file = App.ConfigurationFile ?? recent.Select(o => o.FullName).FirstOrDefault();
            if (file != null && File.Exists(file))
                await openConfigurationFile(file);
            else
            {
                // A "-c" file that does not exist yet is a new configuration, stored under that name.
                ConfigurationFile = file ?? ConfigurationFile;
                openPanes();
            }
            // The welcome page is added after the configuration's panes and lists the files found
            // before loading, so it is not closed with the view panes.
            Documents.Add(new RecentlyUsedConfigurationsViewModel(recent));
            // Autostart waits for the configuration, since polling takes its devices and tracks
            // from DataModel.S.
            if (DataModel.S.ApplicationSettings.AutostartAfterAppStart)
                await StartPollingAsync();
        }

        /// <summary>
        /// Stops polling and recording and stores the configuration.
        /// </summary>
        public async void HandleMainWindowClosing(CancelEventArgs e)
        {
            if (IsPolling || IsRecording)
            {
                // The window closes again once polling and recording have ended.
                e.Cancel = true;
                await stopPollingAndRecording();
                MainWindow.Close();
                return;
            }
            // Reached only when nothing runs; the model goes to ConfigurationFile, which a loaded
            // or "-c" file has replaced.
            DataModel.S.Store(ConfigurationFile);
        }

        /// <summary>
        /// The stored configurations, newest first.
        /// </summary>
        internal static List<FileInfo> RecentConfigurations()
        {
            DirectoryInfo d = new DirectoryInfo(ConfigurationFolder);
            // A missing folder gives an empty list, so a first start opens no file and keeps the
            // default name.
            if (!d.Exists) return new List<FileInfo>();
            return d.GetFiles("*" + dataModelTypeAppendix).OrderByDescending(o => o.LastWriteTime).ToList();
        }

        /// <summary>
        /// Opens a configuration file (parameter FileInfo or path), as the welcome page lists them;
        /// the one left is stored first, as on closing.
        /// </summary>
        public ICommand OpenConfiguration
        {
            get
            {
                // The current model is stored before the switch, so the panes closed next have
                // already been written out with it; a FileInfo is reduced to its full path.
                return openConfiguration ?? (openConfiguration = new RelayCommand(
                    async p => { DataModel.S.Store(ConfigurationFile); await openConfigurationFile(p is FileInfo ? (p as FileInfo).FullName : p as string); },
                    p => p is FileInfo || p is string));
            }
        }

        private async Task openConfigurationFile(string file)
        {
            // ToList copies the keys because CloseView removes entries from paneConfigurations
            // while the loop runs; it also removes each view from the outgoing model, after that
            // model was stored.
            foreach (ViewModelCommons pane in paneConfigurations.Keys.ToList())
                CloseView(pane);
            await LoadConfiguration(file);
            openPanes();
        }

        /// <summary>
        /// Stops polling, loads the file into DataModel.S and forgets the devices of the old one.
        /// </summary>
        internal async Task LoadConfiguration(string file)
        {
            // Polling and recording stop before the model is replaced, because running sessions
            // hold the old file's devices.
            await stopPollingAndRecording();
            DataModel.S.Load(file);
            ConfigurationFile = file;
            // Emptying the cache makes the new file's devices be identified again rather than
            // matched by name to old ones.
            establishedDevices.Clear();
            // The track list starts on the first graph view; digital value, camera and review
            // views are skipped, and the result is null when the file has no graph.
            CurrentSensorToGraphConfigs = DataModel.S.ViewConfigurations.FirstOrDefault(o => !(o is DigitalValueConfig || o is VideoViewConfig || o is VideoReviewConfiguration));
        }

        private void openPanes()
        {
            foreach (IDGraphConfiguration config in DataModel.S.ViewConfigurations)
                openPane(config);
        }

        private void openPane(IDGraphConfiguration config)
        {
            ViewModelCommons pane;
            // The configuration's runtime type picks the pane, and for reviews its type field
            // picks log or video review; anything else becomes a graph pane.
            if (config is DigitalValueConfig)
                pane = new DigitalValueViewModel(config as DigitalValueConfig, this);
            else if (config is VideoViewConfig)
                pane = new VideoViewModel(config as VideoViewConfig);
            else if (config is VideoReviewConfiguration)
                pane = config.type == typeof(LogReviewViewModel) ? new LogReviewViewModel(config as VideoReviewConfiguration) : new VideoReviewViewModel(config as VideoReviewConfiguration);
            else
                pane = new GraphPlotViewModel(config);
            // Registering the pane lets CloseView remove its configuration together with it.
            paneConfigurations.Add(pane, config);
            Documents.Add(pane);
        }

        private ICommand addView, addTrack;

        /// <summary>
        /// Adds a view to the configuration and opens its pane: a digital value for the parameter
        /// "digital", a camera for "video", a video or log review for "videoreview" or "logreview",
        /// else a graph. Its device and value are picked in its settings.
        /// </summary>
        public ICommand AddView
        {
            get
            {
                return addView ?? (addView = new RelayCommand(p =>
                {
                    // The parameter is compared with Equals against the literals, so null or any
                    // other value yields a graph.
                    IDGraphConfiguration config = "digital".Equals(p) ? new DigitalValueConfig { Title = Properties.Strings.MenuItemDigitalValue }
                        : "video".Equals(p) ? new VideoViewConfig { Title = Properties.Strings.VideoViewTitle }
                        : "videoreview".Equals(p) ? new VideoReviewConfiguration()
                        : "logreview".Equals(p) ? new VideoReviewConfiguration { type = typeof(LogReviewViewModel) }
                        : new IDGraphConfiguration(typeof(GraphPlotViewModel)) { Title = Properties.Strings.GraphPlotTitle };
                    // Added to the model before the pane opens, so the view is stored with the
                    // file even if it is never set up.
                    DataModel.S.ViewConfigurations.Add(config);
                    openPane(config);
                }));
            }
        }

        /// <summary>
        /// The track wizard adds a track to the device picked in the track list.
        /// </summary>
        public ICommand AddTrack
        {
            get
            {
                return addTrack ?? (addTrack = new RelayCommand(p =>
                {
                    // BeginWizard registers the wizard so FinishWizard can read it once the dialog
                    // returns.
                    var wizard = new GraphTrackWizardViewModel();
                    BeginWizard(wizard);
                    if (new GraphTrackWizard { Owner = MainWindow, DataContext = wizard }.ShowDialog() == true)
                    {
                        FinishWizard(activeWizard);
                        // As after graph settings, a running poll restarts to take in the track.
                        if (IsPolling)
                            RestartPolling.Execute(null);
                    }
                    // Cleared whatever the dialog result, so a cancelled wizard is not applied
                    // later.
                    activeWizard = null;
                }, p => CurrentlySelectedSensorToGraphConfiguration != null));
            }
        }

        /// <summary>
        /// Removes the pane and, for a pane that shows a configured view, that view from the
        /// configuration.
        /// </summary>
        public void CloseView(ViewModelCommons view)
        {
            // Removing from both collections is harmless when the view is in only one of them.
            Documents.Remove(view);
            Anchorables.Remove(view);
            IDGraphConfiguration config;
            if (paneConfigurations.TryGetValue(view, out config))
            {
                paneConfigurations.Remove(view);
                DataModel.S.ViewConfigurations.Remove(config);
            }
            // Disposed last, once the pane is out of the layout and its configuration gone.
            view.Dispose();
        }

        /// <summary>
        /// Opens the parameter pane of the device given as parameter, which writes through the
        /// paused poll.
        /// </summary>
        public ICommand ShowDeviceConfiguration
        {
            get
            {
                return showDeviceConfiguration ?? (showDeviceConfiguration = new RelayCommand(p =>
                {
                    var config = p as IConnectionConfiguration;
                    // Found by ContentId, device name plus IDENTIFIER, so a second request for the
                    // same device activates the open pane rather than adding another.
                    ViewModelCommons pane = Documents.FirstOrDefault(o => o is DeviceConfigurationViewModel && o.ContentId == config.Name + DeviceConfigurationViewModel.IDENTIFIER);
                    if (pane == null)
                        Documents.Add(pane = new DeviceConfigurationViewModel(config, new IParamWriterImplementation(this)));
                    ActiveDocument = pane;
                }, p => p is IConnectionConfiguration && UIPasswordUnLocked));
            }
        }

        /// <summary>
        /// The one and two point temperature field calibration of the device given as parameter.
        /// </summary>
        public ICommand ShowFieldCalibration
        {
            get { return showFieldCalibration ?? (showFieldCalibration = deviceDialog(com => new FieldCalibration(MainWindow, com, this).ShowDialog())); }
        }

        public ICommand ShowAnalogOutputCalibration
        {
            get
            {
                return showAnalogOutputCalibration ?? (showAnalogOutputCalibration = deviceDialog(com =>
                {
                    // Device values are read first; on failure ExceptionHappens reports it and no
                    // window opens.
                    var calibration = new FieldCalibrationAnalog(MainWindow, com, this);
                    try { calibration.LoadDeviceValues(); }
                    catch (Exception) { calibration.ExceptionHappens(); return; }
                    DocumentPaneSettings.Execute(calibration);
                    // Execute returns only after the modal settings window closes, so the
                    // calibration is disposed after use.
                    calibration.Dispose();
                }));
            }
        }

        public ICommand ShowFiberChange
        {
            get { return showFiberChange ?? (showFiberChange = deviceDialog(com => DocumentPaneSettings.Execute(new FiberChange(MainWindow, com)))); }
        }

        /// <summary>
        /// Shows a dialog that talks to the device given as parameter over its link, polling paused
        /// meanwhile.
        /// </summary>
        private ICommand deviceDialog(Action<GenericDeviceInterface> show)
        {
            // The dialogs are modal and run synchronously, so a completed null task is returned
            // and the poll resumes once the dialog closes; a device that cannot be identified on a
            // new link gets no dialog.
            return new RelayCommand(async p => await TryToStopPollAndInvokeFunction(p as IConnectionConfiguration, (com, device) =>
            {
                show(new GenericDeviceInterface(com, device));
                return Task.FromResult<object>(null);
            }), p => p is IConnectionConfiguration && UIPasswordUnLocked);
        }

        public void ShowApplicationLogView()
        {
            // Made once and reused: re-added if the user closed the pane, and made visible if it
            // was hidden.
            if (loggingViewModel == null)
                loggingViewModel = new LoggingViewModel(logEntries);
            if (!Anchorables.Contains(loggingViewModel))
                Anchorables.Add(loggingViewModel);
            loggingViewModel.IsVisible = true;
        }

        public void ShowInformationDialog(string title, string message)
        {
            // Without a main window the box has no owner.
            if (MainWindow != null)
                MessageBox.Show(MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// One controller state is shared by all overlays, so disabling one type of overlay holds
        /// for every view showing it.
        /// </summary>
        public HelpOverlayController GetHelpOverlay(IHelpOverlay viewModel, UIElement view)
        {
            // Each new controller starts from the state the previous one returned, and its own
            // state is kept for the next.
            var controller = new HelpOverlayController(view, viewModel, helpOverlayState as HelpOverlayController.ShareableHelpOverlayControllerState);
            helpOverlayState = controller.getObjectState();
            return controller;
        }

        /// <summary>
        /// A wizard registers here when it is made; AddDevice applies its result once its window
        /// closes with success.
        /// </summary>
        public void BeginWizard(IDataWizard wizard)
        {
            activeWizard = wizard;
        }

        /// <summary>
        /// Adds the built-in simulator, numbered as the wizard names a device whose name is taken.
        /// </summary>
        public ICommand AddSimulator
        {
            get
            {
                return addSimulator ?? (addSimulator = new RelayCommand(p =>
                {
                    // No dialog is shown; the wizard only turns the default simulator name into a
                    // free one through setDeviceName and Name.
                    var wizard = new AddDeviceWizardViewModel();
                    activeWizard = null;
                    SimulatorConfiguration simulator = SimulatorConfiguration.DefaultConfiguration();
                    wizard.setDeviceName(simulator.Name);
                    simulator.Name = wizard.Name;
                    DataModel.S.ConnectionConfigurations.Add(simulator);
                }, p => UIPasswordUnLocked));
            }
        }

        public ICommand AddDevice
        {
            get
            {
                return addDevice ?? (addDevice = new RelayCommand(p =>
                {
                    var wizard = new AddDeviceWizardViewModel();
                    // For EditDevice the form is preloaded from the existing connection; a new
                    // device has none.
                    if (p is IConnectionConfiguration)
                        wizard.ReadyForEdit((IConnectionConfiguration)p);
                    var window = new AdvancedDeviceConnection { Owner = MainWindow, DataContext = wizard };
                    if (window.ShowDialog() == true)
                        FinishWizard(activeWizard);
                    activeWizard = null;
                }, p => UIPasswordUnLocked));
            }
        }

        /// <summary>
        /// Edits the connection given as parameter in the wizard, from its configuration page.
        /// </summary>
        public ICommand EditDevice
        {
            get { return editDevice ?? (editDevice = new RelayCommand(p => AddDevice.Execute(p), p => p is IConnectionConfiguration && UIPasswordUnLocked)); }
        }

        /// <summary>
        /// Adds what a finished wizard describes: the device connections, or a graph track for the
        /// selected device.
        /// </summary>
        internal void FinishWizard(IDataWizard wizard)
        {
            object data = wizard.GetWizardData();
            if (data is AddDeviceWizardViewModel)
            {
                var edited = (data as AddDeviceWizardViewModel).ConnectionConfiguration as IConnectionConfiguration;
                // The old name is read before configurationsOf runs, because that writes the
                // form's name into the edited connection object itself.
                string oldName = edited?.Name;
                // The edited object is already in the list and is not added twice; only new
                // connections are appended.
                foreach (IConnectionConfiguration config in configurationsOf(data as AddDeviceWizardViewModel))
                    if (!DataModel.S.ConnectionConfigurations.Contains(config))
                        DataModel.S.ConnectionConfigurations.Add(config);
                // E.g. renaming "A" to "B": every track, camera choice and alarm naming "A" is
                // pointed at "B".
                if (edited != null && edited.Name != oldName)
                    renameDevice(oldName, edited.Name);
            }
            else if (data is GraphTrackWizardViewModel && CurrentlySelectedSensorToGraphConfiguration != null)
            {
                var track = data as GraphTrackWizardViewModel;
                // The wizard's head choice is copied after creation, since New takes only command,
                // colour and name.
                GraphTrackConfig config = GraphTrackConfig.New(track.TrackCommandAssociation, track.SelectedColor, track.TrackConfigurationName);
                config.HeadIDEnabled = track.HeadIDEnabled;
                config.HeadID = track.HeadID;
                CurrentlySelectedSensorToGraphConfiguration.AddGraphTrackConfig(config);
            }
        }

        /// <summary>
        /// Tracks, digital values, the camera choice and alarm settings hold their device by name.
        /// </summary>
        private static void renameDevice(string oldName, string newName)
        {
            // SelectMany flattens every view configuration into its sensors, including camera
            // views; cameras and alarms also keep a name in their own fields.
            foreach (SensorToGraphConfiguration sensor in DataModel.S.ViewConfigurations.SelectMany(o => o).Where(o => o.DeviceIdentification == oldName))
                sensor.DeviceIdentification = newName;
            foreach (VideoViewConfig video in DataModel.S.ViewConfigurations.OfType<VideoViewConfig>().Where(o => o.SelectedDeviceName == oldName))
                video.SelectedDeviceName = newName;
            foreach (AlarmSetting alarm in DataModel.S.AlarmConfiguration.Where(o => o.DeviceName == oldName))
                alarm.DeviceName = newName;
        }

        private static IEnumerable<IConnectionConfiguration> configurationsOf(AddDeviceWizardViewModel wizard)
        {
            var configs = new List<IConnectionConfiguration>();
            // The first branch takes any non-Ethernet wizard that holds a connection object, so
            // the multidrop branch is reached only when the wizard holds none.
            if (wizard.ConnectionConfiguration != null && wizard.Mode != AddDeviceWizardViewModel.ConnectionTypes.ETHERNET)
                configs.Add(wizard.ConnectionConfiguration as IConnectionConfiguration);
            else if (wizard.Mode == AddDeviceWizardViewModel.ConnectionTypes.ETHERNET)
            {
                // An edited connection takes the address, port and protocol of the form.
                EthernetConfiguration ethernet = wizard.ConnectionConfiguration as EthernetConfiguration ?? EthernetConfiguration.DefaultConfiguration();
                ethernet.IPv4Address = wizard.IPAddress;
                // The port arrives as text; text that is not an integer makes int.Parse throw
                // FormatException.
                ethernet.Port = int.Parse(wizard.Port);
                ethernet.UDP = wizard.UDP;
                configs.Add(ethernet);
            }
            else if (wizard.Mode == AddDeviceWizardViewModel.ConnectionTypes.MULTIDROP && wizard.SelectedMultidropDevices.Count > 0)
            {
                foreach (var device in wizard.SelectedMultidropDevices)
                {
                    // A fresh configuration per address, so the devices share port and baud rate
                    // but no object.
                    SerialPortConfiguration serial = serialConfigurationOf(wizard);
                    serial.MultidropEnabled = true;
                    // The dictionary key is the multidrop address; each entry brings its own name
                    // and poll interval.
                    serial.MultidropAddress = device.Key;
                    serial.Name = device.Value.Name;
                    serial.PollInterval = device.Value.PollInterval;
                    serial.MonitorDeviceStatus = wizard.MonitorDeviceStatus;
                    configs.Add(serial);
                }
                // Returns early so the shared naming below does not overwrite the first device's
                // own name and interval.
                return configs;
            }
            else
                configs.Add(serialConfigurationOf(wizard));
            // Only one configuration exists on this path, e.g. an edited serial connection renamed
            // from "A" to "B" gets Name "B" here.
            configs[0].Name = wizard.Name;
            configs[0].PollInterval = wizard.PollInterval;
            configs[0].MonitorDeviceStatus = wizard.MonitorDeviceStatus;
            return configs;
        }

        private static SerialPortConfiguration serialConfigurationOf(AddDeviceWizardViewModel wizard)
        {
            // HART mode gives a HartPortConfiguration, every other mode reaching here a plain
            // serial one, both filled from the same form fields.
            SerialPortConfiguration serial = wizard.Mode == AddDeviceWizardViewModel.ConnectionTypes.HART ? HartPortConfiguration.DefaultConfiguration() : SerialPortConfiguration.DefaultConfiguration();
            serial.PortName = wizard.SelectedComPort;
            serial.BaudRate = wizard.SelectedBaudRate;
            serial.MultidropEnabled = wizard.MultidropEnabled;
            serial.MultidropAddress = wizard.MultidropAddress;
            return serial;
        }

        #endregion

        #region graph and video configuration

        /// <summary>
        /// The devices of the graph shown in the track list: the active graph pane's, or the first
        /// graph of the configuration.
        /// </summary>
        public ObservableCollection<SensorToGraphConfiguration> CurrentSensorToGraphConfigs
        {
            get { return currentSensorToGraphConfigs; }
            set
            {
                currentSensorToGraphConfigs = value;
                // Also selects the first sensor, or null for an empty or null list, which disables
                // AddTrack.
                CurrentlySelectedSensorToGraphConfiguration = value == null ? null : value.FirstOrDefault();
                TriggerPropertyChanged(nameof(CurrentSensorToGraphConfigs));
            }
        }

        public SensorToGraphConfiguration CurrentlySelectedSensorToGraphConfiguration
        {
            get { return currentlySelectedSensorToGraphConfiguration; }
            set { currentlySelectedSensorToGraphConfiguration = value; TriggerPropertyChanged(nameof(CurrentlySelectedSensorToGraphConfiguration)); }
        }

        /// <summary>
        /// The video view shows the camera device; it gets a target temperature track so the
        /// device is polled for the overlay.
        /// </summary>
        public void UpdateVideoViewConfigWithDeviceSpecificData(EthernetConfiguration device, VideoViewConfig config)
        {
            // Only the first sensor of the video configuration gets the target temperature track,
            // and only once; repeated calls leave it unchanged.
            if (!config[0].TrackConfigurations.Any(o => o.CommandName == CommandName.Targettemperature))
                config[0].AddSeriesConfiguration(device.Name, CommandName.Targettemperature, System.Drawing.Color.Red);
        }

        #endregion

        #region polling

        public bool IsPolling
        {
            get { return isPolling; }
            private set { isPolling = value; TriggerPropertyChanged(nameof(IsPolling)); }
        }

        public IEnumerable<ActiveInterface> CurrentlyActiveInterfaces
        {
            // A copy taken under the lock, so callers can iterate while the list changes.
            get { lock (activeInterfaces) return activeInterfaces.ToList(); }
        }

        public ICommand StartPolling
        {
            get { return startPolling ?? (startPolling = new RelayCommand(async p => await StartPollingAsync(), p => !IsPolling)); }
        }

        public ICommand StopPolling
        {
            get { return stopPolling ?? (stopPolling = new RelayCommand(async p => await stopPollingAndRecording(), p => IsPolling)); }
        }

        public ICommand RestartPolling
        {
            get
            {
                return restartPolling ?? (restartPolling = new RelayCommand(async p =>
                {
                    // Noted first because stopPollingAndRecording also stops the recorder; it is
                    // restarted only if StartPollingAsync did not already autostart it.
                    bool recording = IsRecording;
                    await stopPollingAndRecording(false);
                    await StartPollingAsync(false);
                    if (recording && !IsRecording)
                        startRecordingNow();
                    // Start and stop events are suppressed above, so listeners see one Restart
                    // event.
                    raisePollingEvent(new PollEventArgs { Restart = true });
                }));
            }
        }

        /// <summary>
        /// One session per physical interface, holding the active graph tracks of every configured
        /// device on it; the devices are identified first and cached.
        /// </summary>
        internal async Task StartPollingAsync(bool raiseEvent = true)
        {
            if (IsPolling) return;
            // Set before the awaits below, so a second start during device identification returns
            // at once.
            IsPolling = true;
            // The timer fires on a pool thread every 33 ms; post moves both ticks to the UI
            // context, data tick before view tick.
            graphTimer = new Timer(o => post(() => { UpdateGraphDataTick?.Invoke(this, EventArgs.Empty); UpdateGraphViewTick?.Invoke(this, EventArgs.Empty); }),
                null, GRAPH_TICK_INTERVAL, GRAPH_TICK_INTERVAL);
            var tracks = polledTracks();
            // Devices sharing a PhysicalInterfaceKey, e.g. two multidrop addresses on one serial
            // port, share one link and session; the link is made from the first device's
            // configuration.
            foreach (var link in tracks.Keys.GroupBy(o => o.PhysicalInterfaceKey))
            {
                ICommunication com = SessionFactory.This.FabCommunication(link.First());
                var session = new DataSession<CommunicationData> { PhysicalInterfaceKey = com.PhysicalInterfaceKey };
                foreach (IConnectionConfiguration device in link)
                {
                    // The link is switched to each device's configuration before that device is
                    // identified.
                    com.UpdateConfiguration(device);
                    EstablishedDevice established = await establish(device, com);
                    // A device that fails identification adds no commands; the others on the link
                    // still poll.
                    if (established != null)
                        SessionFactory.This.TranslateTrackConfigurationForPolling(tracks[device], com, established, session);
                }
                // A link without commands, because all its devices failed or have no active track,
                // is disposed and gets no session.
                if (session.Count == 0)
                {
                    com.Dispose();
                    continue;
                }
                PollTask task = SessionFactory.This.CreateTaskObject(session.Commands, com,
                    new UserOperation { OpType = UserOperation.ExclusiveOperations.POLL, PollDelay = true }, new AsciiProtocol());
                // The relays and the active-interface entry exist before Run, so a stop can find
                // the task; the session is published last, which raises DataSessionsChanged.
                task.DataStore = session.DataStore;
                session.Task = task;
                foreach (CommunicationData data in session)
                    relays.Add(new AlarmAndErrorMessageRelay(data, data.ConnectionConfig));
                lock (activeInterfaces)
                    activeInterfaces.Add(new ActiveInterface { com = com, Session = session });
                task.Run();
                DataModel.S.DataSessions.Add(session);
            }
            if (raiseEvent)
                raisePollingEvent(new PollEventArgs { Start = true });
            // Recording autostarts after all sessions are published, since it records
            // DataModel.S.DataSessions as it starts.
            if (DataModel.S.DataRecorderConfiguration.AutoStart)
                startRecordingNow();
        }

        private Dictionary<IConnectionConfiguration, List<GraphTrackConfig>> polledTracks()
        {
            // Every device named by a sensor gets an entry, even one without active tracks; a
            // device in two graphs gets both track lists appended, duplicates included. Unknown
            // names are skipped.
            var tracks = new Dictionary<IConnectionConfiguration, List<GraphTrackConfig>>();
            foreach (SensorToGraphConfiguration sensor in DataModel.S.ViewConfigurations.SelectMany(o => o))
            {
                IConnectionConfiguration device = DataModel.S.FindDeviceConfigurationByName(sensor.DeviceIdentification);
                if (device == null) continue;
                if (!tracks.ContainsKey(device))
                    tracks.Add(device, new List<GraphTrackConfig>());
                tracks[device].AddRange(sensor.TrackConfigurations.Where(o => o.IsActive));
            }
            return tracks;
        }

        private async Task stopPollingAndRecording(bool raiseEvent = true)
        {
            // Recording stops first, even when not polling, so the recorder ends before its
            // sessions are removed.
            if (recorder != null)
                await stopRecordingNow();
            if (!IsPolling) return;
            graphTimer.Dispose();
            foreach (IDisposable relay in relays)
                relay.Dispose();
            relays.Clear();
            foreach (ActiveInterface active in CurrentlyActiveInterfaces)
            {
                // Cancel and Finish ask the loop to end; WhenAny waits for the task without
                // rethrowing its fault or cancellation, then the session is withdrawn and the link
                // closed.
                active.Session.Task.Cancel();
                active.Session.Task.Finish();
                await Task.WhenAny(active.Session.Task.TaskObject);
                DataModel.S.DataSessions.Remove(active.Session);
                active.com.CloseConnection();
                active.com.Dispose();
            }
            lock (activeInterfaces)
                activeInterfaces.Clear();
            // Cleared only after every link is closed, so IsPolling false means no poll task
            // remains.
            IsPolling = false;
            if (raiseEvent)
                raisePollingEvent(new PollEventArgs { Stop = true });
        }

        private void raisePollingEvent(PollEventArgs e)
        {
            PollingEvent?.Invoke(this, e);
        }

        private ActiveInterface activeInterfaceFor(IConnectionConfiguration config)
        {
            // Matched by physical interface, so any device on a polled port finds that port's
            // session, even one not polled itself.
            return CurrentlyActiveInterfaces.FirstOrDefault(o => o.com.PhysicalInterfaceKey == config.PhysicalInterfaceKey);
        }

        /// <summary>
        /// Holds the poll of the link the device is on; true once the poll loop has stopped.
        /// </summary>
        public bool PauseCommunication(IConnectionConfiguration config)
        {
            ActiveInterface active = activeInterfaceFor(config);
            if (active == null) return false;
            // Pause is the gate the loop waits at; Reset closes it, and the loop signals Paused
            // when it halts. The link then takes this device's configuration, whether or not the
            // pause succeeded.
            active.Session.Task.Pause.Reset();
            bool paused = active.Session.Task.Paused.Wait(PAUSE_TIMEOUT);
            active.com.UpdateConfiguration(config);
            return paused;
        }

        public void ResumeCommunication(IConnectionConfiguration config)
        {
            ActiveInterface active = activeInterfaceFor(config);
            if (active == null) return;
            // Paused is reset before the gate opens, so the next PauseCommunication waits for a
            // new halt rather than the old signal.
            active.Session.Task.Paused.Reset();
            active.Session.Task.Pause.Set();
        }

        /// <summary>
        /// Runs the function on the device's link: the polled one, paused meanwhile, or a new one.
        /// </summary>
        public async Task<object> TryToStopPollAndInvokeFunction(IConnectionConfiguration config, Func<ICommunication, EstablishedDevice, Task<object>> function)
        {
            ActiveInterface active = activeInterfaceFor(config);
            if (active != null)
            {
                try
                {
                    // The function runs once the pause returns, after at most 5000 ms; finally
                    // resumes the poll even if identification or the function throws.
                    PauseCommunication(config);
                    return await function(active.com, await establish(config, active.com));
                }
                finally
                {
                    ResumeCommunication(config);
                }
            }
            // Without a polled link a temporary one is made and disposed afterwards; a device that
            // cannot be identified gives null without calling the function.
            using (ICommunication com = SessionFactory.This.FabCommunication(config))
            {
                EstablishedDevice established = await establish(config, com);
                return established == null ? null : await function(com, established);
            }
        }

        /// <summary>
        /// Reads the whole parameter set of the device; the result is the DeviceConfiguration.
        /// </summary>
        public async Task<object> LoadDeviceConfig(ICommunication com, EstablishedDevice device)
        {
            // Its signature matches the function of TryToStopPollAndInvokeFunction, so it can be
            // passed to it directly.
            var configuration = new DeviceConfiguration(com, device);
            await configuration.ReadDeviceConfiguration();
            return configuration;
        }

        #endregion

        #region established devices

        private async Task<EstablishedDevice> establish(IConnectionConfiguration config, ICommunication com)
        {
            // A dialog's new link is opened here too, also for a device already identified.
            if (!com.IsOpen())
                com.OpenConnection();
            // A cached identified device is reused; a PreviouslyEstablishedDevice, rebuilt from
            // stored data, is replaced by a fresh identification over the link.
            EstablishedDevice device = GetEstablishedDeviceFromCache(config.Name);
            if (device != null && !(device is PreviouslyEstablishedDevice))
                return device;
            device = new EstablishedDevice();
            // ConfigureAwait(false) lets the rest run off the UI thread, so the cache is locked
            // and DeviceChanged may fire on a pool thread.
            if (!await device.EstablishConnection(com).ConfigureAwait(false))
                return null;
            lock (establishedDevices)
                establishedDevices[config.Name] = device;
            DeviceChanged?.Invoke(this, new DeviceEventArgs(config));
            return device;
        }

        public EstablishedDevice GetEstablishedDeviceFromCache(string name)
        {
            EstablishedDevice device;
            lock (establishedDevices)
                return establishedDevices.TryGetValue(name, out device) ? device : null;
        }

        /// <summary>
        /// The cached device, or one rebuilt from the identification stored with the connection;
        /// null for a device never identified.
        /// </summary>
        public EstablishedDevice GetEstablishedDevice(string name)
        {
            EstablishedDevice device = GetEstablishedDeviceFromCache(name);
            IConnectionConfiguration config = DataModel.S.FindDeviceConfigurationByName(name);
            // A cache hit returns first; without a stored DeviceUID there is nothing to rebuild
            // and null results.
            if (device != null || config == null || string.IsNullOrEmpty(config.DeviceUID))
                return device;
            // Head fingerprints are passed only when at least one is stored.
            if (config.ConnectedHeadFingerPrints != null && config.ConnectedHeadFingerPrints.Count > 0)
                device = new PreviouslyEstablishedDevice(config.DeviceUID, string.Empty, SessionFactory.GetProtocolType(config), config.ConnectedHeadFingerPrints);
            else
                device = new PreviouslyEstablishedDevice(config.DeviceUID, string.Empty, SessionFactory.GetProtocolType(config));
            lock (establishedDevices)
                establishedDevices[name] = device;
            return device;
        }

        public bool GetEstablishedDevice(IConnectionConfiguration config, out EstablishedDevice estDev)
        {
            return GetEstablishedDevice(config, null, out estDev);
        }

        /// <summary>
        /// With a link given, a device not yet identified is identified over it.
        /// </summary>
        public bool GetEstablishedDevice(IConnectionConfiguration config, ICommunication com, out EstablishedDevice estDev)
        {
            // With a link, identification is awaited by blocking on Result; without one only the
            // cache or stored identification is used, with no traffic.
            estDev = com != null ? establish(config, com).Result : GetEstablishedDevice(config.Name);
            return estDev != null;
        }

        public void ClearEstablishedDeviceCache(IConnectionConfiguration config)
        {
            lock (establishedDevices)
                establishedDevices.Remove(config.Name);
            // Listeners are told of a forgotten device in the same way as of a new identification.
            DeviceChanged?.Invoke(this, new DeviceEventArgs(config));
        }

        #endregion

        #region pipelines, errors, alarms

        internal Alarms AlarmsSubsystem { get; private set; }

        /// <summary>
        /// Parsed, unit-converted and, where a correction table is loaded for the device and
        /// command, corrected. The table of the lowest head is taken, as the declaration names no
        /// head.
        /// </summary>
        public ChainOfResponsibility<ResponsePipelineData> GetPipelineFor(IConnectionConfiguration config, CommandDeclaration commandDeclaration, PipelineFlags flags = PipelineFlags.NONE)
        {
            // Flags go into the static factory before creation, so they apply to the pipeline this
            // call makes.
            ResponsePipelineFactory.PipelineFlags = flags;
            EstablishedDevice device = GetEstablishedDevice(config.Name);
            if (device != null)
            {
                // E.g. with box ID "B", serial "7" and command "T", keys "B7T0" and "B7T1" both
                // match and the sort takes "B7T0".
                string key = device.BoxID + device.BoxSerialnumber + commandDeclaration.cmd_id;
                var table = DataModel.S.CorrectionTables.Where(o => o.Key.StartsWith(key)).OrderBy(o => o.Key).Select(o => o.Value).FirstOrDefault();
                if (table != null)
                    return ResponsePipelineFactory.CreateUnitCorrectedPipelineWithCorrectionTable(new CorrectionTable { CorrectionData = table });
            }
            return GetNoTempCompensatedPipelineFor(config, commandDeclaration, flags);
        }

        public ChainOfResponsibility<ResponsePipelineData> GetNoTempCompensatedPipelineFor(IConnectionConfiguration config, CommandDeclaration commandDeclaration, PipelineFlags flags = PipelineFlags.NONE)
        {
            ResponsePipelineFactory.PipelineFlags = flags;
            // Only commands whose physical return type is temperature get unit conversion; all
            // others are only parsed.
            return commandDeclaration.ascii_cmd.return_type_physical == type_physical.Temperature
                ? ResponsePipelineFactory.CreateUnitCorrectedPipeline()
                : ResponsePipelineFactory.CreateSimpleParserPipeline();
        }

        private class CorrectionTable : IPyrometerCorrectionDataProvider
        {
            public List<CorrectionDataPoint> CorrectionData { get; set; }
        }

        public void HandleErrorMessage(ResponseErrorType errorType, string deviceName, CommandDeclaration cmd)
        {
            // Logged as device name, colon, command ID and error type.
            Log.Error(string.Format("{0}: {1} {2}", deviceName, cmd.cmd_id, errorType));
        }

        /// <summary>
        /// Replies that no longer match their commands mean the link lost step; polling starts
        /// over.
        /// </summary>
        public void HandleMessagesOutOfOrder()
        {
            Log.Error(ResponseErrorType.DEVICE_RESPONSES_OUT_OF_ORDER.ToString());
            // Posted to the UI context, so the restart runs after this call returns rather than
            // inside it.
            post(() => RestartPolling.Execute(null));
        }

        #endregion

        #region recording

        public bool IsRecording
        {
            get { return isRecording; }
            private set { isRecording = value; TriggerPropertyChanged(nameof(IsRecording)); }
        }

        public ICommand StartRecording
        {
            // Recording needs a running poll, since it records the polled sessions.
            get { return startRecording ?? (startRecording = new RelayCommand(p => startRecordingNow(), p => IsPolling && !IsRecording)); }
        }

        public ICommand StopRecording
        {
            get { return stopRecording ?? (stopRecording = new RelayCommand(async p => await stopRecordingNow(), p => IsRecording)); }
        }

        /// <summary>
        /// Records the polled sessions to DataModel.S.DataRecorderConfiguration's file.
        /// </summary>
        private void startRecordingNow()
        {
            // recorder is set before IsRecording, so stopRecordingNow finds it once the flag is
            // seen.
            recorder = RecordingThread.New(DataModel.S.DataRecorderConfiguration, this).Start(DataModel.S.DataSessions);
            IsRecording = true;
            DataRecorderEvent?.Invoke(this, new DataRecordingEventArgs { Start = true });
        }

        private async Task stopRecordingNow()
        {
            RecordingThread stopping = recorder;
            // Cleared before the await, so a stop entered meanwhile does not stop the same
            // recorder twice.
            recorder = null;
            await stopping.Stop();
            stopping.Dispose();
            IsRecording = false;
            DataRecorderEvent?.Invoke(this, new DataRecordingEventArgs { Start = false });
        }

        #endregion

        private void post(Action action)
        {
            // Without a UI context, e.g. before MainWindow is set, the action runs on the caller's
            // thread, such as the timer's.
            if (uiContext != null)
                uiContext.Post(o => action(), null);
            else
                action();
        }

        private void TriggerPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
