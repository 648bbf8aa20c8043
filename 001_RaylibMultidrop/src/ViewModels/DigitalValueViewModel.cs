/*
 * Shows one numeric reading from a connected device as formatted text, with a unit label, font and
 * colours that are written back into a DigitalValueConfig. The constructor makes sure the
 * configuration has a first sensor entry and track. StartParser then finds the data sessions whose
 * physical interface matches that entry's device, picks an active track and builds a
 * ResponseParser that reads the session's data store through a response pipeline. Parser updates
 * go into DoubleValue and on into the formatted ViewValue, and pipeline errors replace ViewValue
 * with their text until the next update. Workspace events for data session changes, polling and
 * alarms are hooked in the constructor and unhooked again in Dispose.
 */
using Raylib.Multidrop.model;
using NReco.VideoConverter;
using System;
using System.Timers;
using System.Linq;
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine;
using System.Windows.Media;
using Raylib.Multidrop.ViewModels.viewdatafilters;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.events;
using Drawing = System.Drawing;
using Raylib.Multidrop.components.datasession;
using System.Collections.Specialized;
using Raylib.Multidrop.components.protocol;

namespace Raylib.Multidrop.ViewModels
{
    class DigitalValueViewModel : DeviceConnectedViewModel, ISettingsWindow, IErrorReceiver<ResponsePipelineData>   {

        /// <summary>
        /// The parser that feeds DoubleValue. StartParser replaces it each time it finds an active
        /// track, and disposeParser releases it.
        /// </summary>
        private ResponseParser _parser;
        /// <summary>
        /// Response pipeline handed to the parser. StartParser registers this view model as its
        /// error receiver.
        /// </summary>
        private ChainOfResponsibility<ResponsePipelineData> pipeline;
        /// <summary>
        /// Fixed-point with one decimal, so 3.14159 is shown as "3.1".
        /// </summary>
        private static String DEFAULT_DOUBLE_TOSTRING_FORMAT = "F1";
        /// <summary>
        /// adjustValueFormatting sets this from the command's declared fixed length and falls back
        /// to the default otherwise.
        /// </summary>
        private String doubleFormatString = DEFAULT_DOUBLE_TOSTRING_FORMAT;
        /// <summary>
        /// Only written through the ViewUpdateInterval setter, which keeps it at 250 or more.
        /// StartParser copies it into each new parser.
        /// </summary>
        private int _viewUpdateIntervall;
        private DigitalValueConfig _configuration;
        private double doubleValue;
        /// <summary>
        /// Placeholder shown until a value or error arrives. It is also shown again when no command
        /// is selected.
        /// </summary>
        private String _viewValue = "---";
        private string _unitLabel;
        private System.Windows.Media.FontFamily _selectedFont;
        private System.Windows.Media.SolidColorBrush _SelectedFontColor;
        private System.Windows.Media.SolidColorBrush _SelectedBackgroundColor;
        private int _FontSize;
        private bool _unitVisible;
        /// <summary>
        /// Error text last received from the pipeline. Empty means the shown text is a formatted
        /// number.
        /// </summary>
        private String lastError = String.Empty;
        /// <summary>
        /// Only the two-argument constructor sets this. While it is null, StartParser asks the
        /// Workspace for the pipeline instead.
        /// </summary>
        private IPipelineProvider pipeProvider;

        /// <summary>
        /// Exposes the configuration through the graph configuration interface. Validation indexes
        /// it to start its temperature poll.
        /// </summary>
        public IDGraphConfiguration GraphConfiguration {
            get {
                return _configuration;
            }
        }

        public int ViewUpdateInterval {
            get {
                // The getter clamps too, so a stored value below the minimum, such as 100, is
                // raised to 250 when read.
                if (_viewUpdateIntervall < 250) {
                    _viewUpdateIntervall = 250;
                }
                return _viewUpdateIntervall;
            }
            set {
                // The clamped value goes both into the configuration and into the field. A running
                // parser keeps its old interval until StartParser builds a new one.
                if (value < 250) {
                    value = 250;
                }
                this._configuration.ViewUpdateInterval = value;
                this._viewUpdateIntervall = value;
            }
        }

        /// <summary>
        /// Always reports that settings are available. Assignments to the setter are ignored.
        /// </summary>
        public override bool HasSettings {
            get { return true; }
            protected set { }
        }

        /// <summary>
        /// ViewValue is reformatted when the number changes; after an error text, the next data
        /// update reformats it too.
        /// </summary>
        public double DoubleValue {
            get {
                return doubleValue;
            }
            set {
                // An unchanged number raises no notification and does not reformat the text, so
                // _parser_DataUpdated reformats on its own after an error.
                if (doubleValue != value) {
                    doubleValue = value;
                    TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => DoubleValue));
                    // Formats with the current format string; for example, with "F2" the value 7.5
                    // becomes "7.50".
                    ViewValue = doubleValue.ToString(doubleFormatString);
                }
            }
        }

        public String ViewValue {
            get {
                return _viewValue;
            }
            set {
                if (_viewValue != value) {
                    _viewValue = value;
                    TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => ViewValue));
                }
            }
        }

        public string UnitLabel {
            get {
                return _unitLabel;
            }
            set {
                this._unitLabel = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => UnitLabel));
            }
        }

        public System.Windows.Media.FontFamily SelectedFont { 
            get { return _selectedFont; } 
            set {
                // Only the family's Source string is stored in the configuration, and the
                // constructor rebuilds the FontFamily from it.
                if (this._selectedFont != value) {
                    this._selectedFont = value;
                    this._configuration.SelectedFont = value.Source;
                    TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => SelectedFont));
                }
            }
        }

        public System.Windows.Media.SolidColorBrush SelectedFontColor { 
            get { return _SelectedFontColor; }
            set {
                if (this._SelectedFontColor != value) {
                    this._SelectedFontColor = value;
                    // The WPF colour is copied channel by channel, alpha included, into a
                    // System.Drawing colour for the configuration.
                    this._configuration.SelectedFontColor = Drawing.Color.FromArgb(value.Color.A, value.Color.R, value.Color.G, value.Color.B);
                    TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => SelectedFontColor));
                }
            }
        }
        public System.Windows.Media.SolidColorBrush SelectedBackgroundColor { 
            get { return _SelectedBackgroundColor; }
            set {
                if (this._SelectedBackgroundColor != value) {
                    this._SelectedBackgroundColor = value;
                    // The background stored here is what the alarm handler, the polling start and
                    // deviceChanged restore.
                    _configuration.SelectedBackgroundColor = Drawing.Color.FromArgb(value.Color.A, value.Color.R, value.Color.G, value.Color.B);
                    TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => SelectedBackgroundColor));
                }
            }
        }
        public int FontSize {
            get { return _FontSize; }
            set {
                if (this._FontSize != value) {
                    _FontSize = value;
                    _configuration.FontSize = value;
                    TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => FontSize));
                }
            }
        }

        /// <summary>
        /// Unlike the font and colour settings, this is not stored in the configuration.
        /// checkForUnitLabel sets it from the command.
        /// </summary>
        public bool UnitVisible {
            get {
                return _unitVisible;
            }
            set {
                _unitVisible = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => UnitVisible));
            }
        }

        public string DeviceName {
            // Device identification of the first sensor entry. StartParser uses it to find
            // matching data sessions.
            get { return _configuration[0].DeviceIdentification; }
            set { _configuration[0].DeviceIdentification = value; }
        }

        public string FinishButtonText { get; set; }

        /// <summary>
        /// getFirstTrackConfig runs before the base constructor. It can add an empty sensor entry
        /// and track to the passed configuration, so index 0 is valid from here on.
        /// </summary>
        public DigitalValueViewModel (DigitalValueConfig configuration) : base(getFirstTrackConfig(configuration), configuration[0]) {
            FinishButtonText = Properties.Strings.FinishButton;
            this.Title = configuration.Title;
            // ContentId first gets a fresh GUID in "N" form (32 hex digits, no hyphens), then is
            // overwritten with the configured ContentID two lines later.
            this.ContentId = Guid.NewGuid().ToString("N");
            this._configuration = configuration;
            ContentId = configuration.ContentID;
            // Records the view model type in the configuration.
            this._configuration.type = typeof(DigitalValueViewModel);

            // Goes through the setter, so an interval below 250 is clamped and the clamped value
            // is written back to the configuration.
            this.ViewUpdateInterval = configuration.ViewUpdateInterval;

            Workspace.S.DataSessionsChanged += DataSessions_CollectionChanged;
            // At this point pipeProvider is still null, so any pipeline built here comes from the
            // Workspace.
            StartParser();
            this.UnitVisible = true;
            // Font, size and colours go through their setters. The backing fields start unset, so
            // the change checks pass and each value is notified and written back to the
            // configuration.
            this.SelectedFont = new System.Windows.Media.FontFamily(configuration.SelectedFont);
            this.FontSize = configuration.FontSize;
            this.SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(configuration.SelectedBackgroundColor.A, configuration.SelectedBackgroundColor.R, configuration.SelectedBackgroundColor.G, configuration.SelectedBackgroundColor.B));
            this.SelectedFontColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(configuration.SelectedFontColor.A, configuration.SelectedFontColor.R, configuration.SelectedFontColor.G, configuration.SelectedFontColor.B));
            // The command filter is set before the unit label and number format are derived from
            // the current Command.
            CommandFilter = new DigitalViewCommandFilter(this);
            checkForUnitLabel(Command);
            adjustValueFormatting(Command);
            // These subscriptions, together with the two above, are removed in Dispose.
            Workspace.S.PollingEvent += This_PollingEvent;
            Workspace.S.AlarmsSubsystem.Alarm += AlarmsSubsystem_Alarm;
            configuration.CollectionChanged += configuration_CollectionChanged;
        }

        public DigitalValueViewModel(DigitalValueConfig config, IPipelineProvider pipeProvider) : this(config) {
            this.pipeProvider = pipeProvider;
            // The chained constructor built the parser before the provider was known.
            StartParser();
        }

        /// <summary>
        /// Any change that leaves the configuration with no sensor entries closes this view through
        /// the Workspace.
        /// </summary>
        private void configuration_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (_configuration.Count == 0) {
                Workspace.S.CloseView(this);
            }
        }

        private void AlarmsSubsystem_Alarm(object sender, AlarmEventArgs e) {
            // Alarms are ignored until both a command and a device are set.
            if (Command == null || Device == null) {
                return;
            }
            // An alarm applies only if its command id and device name match this view.
            if (e.Alarm.CmdId == Command.Content.cmd_id && e.Alarm.DeviceName == Device.Name) {
                // The head is compared only when the alarm has head IDs enabled.
                if (!e.Alarm.HeadIDEnabled || e.Alarm.HeadID == SelectedHead) {
                    // The multidrop address is compared only when the device implements IMultidrop
                    // and has multidrop enabled. Otherwise, every alarm that passed the earlier
                    // checks applies.
                    if (!(Device is IMultidrop) || !(Device as IMultidrop).MultidropEnabled || ((Device as IMultidrop).MultidropEnabled && e.Alarm.MultidropID == (Device as IMultidrop).MultidropAddress)) {
                        switch (e.AlarmState) {
                            case AlarmState.LOWERWARNING:
                                // Writes the backing field directly rather than the setter, so
                                // alarm colours are never stored in the configuration as the
                                // user's background.
                                _SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                    DataModel.S.DefaultAlarmSetting.LowerWarningColor.A,
                                    DataModel.S.DefaultAlarmSetting.LowerWarningColor.R,
                                    DataModel.S.DefaultAlarmSetting.LowerWarningColor.G,
                                    DataModel.S.DefaultAlarmSetting.LowerWarningColor.B));
                                break;
                            case AlarmState.LOWERALARM:
                                _SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                    DataModel.S.DefaultAlarmSetting.LowerAlarmColor.A,
                                    DataModel.S.DefaultAlarmSetting.LowerAlarmColor.R,
                                    DataModel.S.DefaultAlarmSetting.LowerAlarmColor.G,
                                    DataModel.S.DefaultAlarmSetting.LowerAlarmColor.B));
                                break;
                            case AlarmState.UPPERWARNING:
                                _SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                    DataModel.S.DefaultAlarmSetting.UpperWarningColor.A,
                                    DataModel.S.DefaultAlarmSetting.UpperWarningColor.R,
                                    DataModel.S.DefaultAlarmSetting.UpperWarningColor.G,
                                    DataModel.S.DefaultAlarmSetting.UpperWarningColor.B));
                                break;
                            case AlarmState.UPPERALARM:
                                _SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                    DataModel.S.DefaultAlarmSetting.UpperAlarmColor.A,
                                    DataModel.S.DefaultAlarmSetting.UpperAlarmColor.R,
                                    DataModel.S.DefaultAlarmSetting.UpperAlarmColor.G,
                                    DataModel.S.DefaultAlarmSetting.UpperAlarmColor.B));
                                break;
                            // No alarm, and any state not listed, brings back the background
                            // stored in the configuration.
                            case AlarmState.NOALARMORWARNING:
                                _SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                    _configuration.SelectedBackgroundColor.A,
                                    _configuration.SelectedBackgroundColor.R,
                                    _configuration.SelectedBackgroundColor.G,
                                    _configuration.SelectedBackgroundColor.B));
                                break;
                            default:
                                this._SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                                    _configuration.SelectedBackgroundColor.A,
                                    _configuration.SelectedBackgroundColor.R,
                                    _configuration.SelectedBackgroundColor.G,
                                    _configuration.SelectedBackgroundColor.B));
                                break;
                        }
                        // One notification after the switch covers every branch, because each case
                        // only changed the backing field.
                        TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => SelectedBackgroundColor));
                    }
                }
            }
        }

        void This_PollingEvent(object o, PollEventArgs e) {
            // Polling start restores the configured background and clears any alarm colour. A new
            // brush always differs from the old one, so the setter always notifies.
            if (e.Start) {
                SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                    _configuration.SelectedBackgroundColor.A,
                    _configuration.SelectedBackgroundColor.R,
                    _configuration.SelectedBackgroundColor.G,
                    _configuration.SelectedBackgroundColor.B));
            }
            else if (e.Restart) {
            }
            else if (e.Stop) {
                // Polling stop releases the parser and pipeline. The next data session change or
                // Enter call builds them again.
                disposeParser();
            }
        }

        /// <summary>
        /// Static because it runs as a base constructor argument, before any instance field is set.
        /// </summary>
        private static GraphTrackConfig getFirstTrackConfig(DigitalValueConfig configuration) {
            if (configuration.Count == 0) {
                configuration.Add(new SensorToGraphConfiguration());
            }
            if (configuration[0].TrackConfigurations.Count == 0) {
                configuration[0].AddGraphTrackConfig(new GraphTrackConfig());
            }
            return configuration[0].TrackConfigurations[0];
        }

        /// <summary>
        /// Any change to the data sessions rebuilds the parser from scratch.
        /// </summary>
        private void DataSessions_CollectionChanged(object sender, EventArgs e) {
            StartParser();
        }

        protected void StartParser () {
            // Needs at least one data session and a first sensor entry with at least one track;
            // otherwise it does nothing and the current parser stays.
            if (DataModel.S.DataSessions.Count > 0 && _configuration.Count > 0 && _configuration[0].TrackConfigurations.Count > 0) {
                var firstConfiguration = _configuration[0];
                // Keeps only the sessions whose physical interface key equals the key derived from
                // the first entry's device identification.
                var matchingSessions = from o in DataModel.S.DataSessions
                         where o.PhysicalInterfaceKey.Equals(DataModel.S.GetPhysicalInterfaceKeyFromDevice(firstConfiguration.DeviceIdentification))
                         select o;
                foreach (DataSession<CommunicationData> session in matchingSessions) {
                    TrackSearch ts = new TrackSearch();
                    foreach (GraphTrackConfig gtc in firstConfiguration.TrackConfigurations) {
                        // Every track of every matching session is checked, and each active match
                        // replaces the previous parser, so the last match found is the one that
                        // stays.
                        if (ts.IsTrackActive(new DataSession<CommunicationData>[] { session },
                            firstConfiguration.DeviceIdentification, gtc) && ts.DeclarationIndex >= 0) {
                                // The old parser and pipeline are released before a new pair is
                                // built, so only one parser raises DataUpdated at a time.
                                disposeParser();
                                pipeline = null;
                                // The injected provider takes precedence over the Workspace. Both
                                // need the session to have an entry at the declaration index.
                                if (pipeProvider != null && session.Count > ts.DeclarationIndex) {
                                    pipeline = pipeProvider.GetPipelineFor(session[ts.DeclarationIndex].ConnectionConfig, ts.Match.CommandDeclaration,
                                        PipelineFlags.NONE);
                                }
                                else if (session.Count > ts.DeclarationIndex) {
                                    pipeline = Workspace.S.GetPipelineFor(session[ts.DeclarationIndex].ConnectionConfig, ts.Match.CommandDeclaration,
                                        PipelineFlags.NONE);
                                }
                                else {
                                    // A session too short for the declaration index skips this
                                    // track, with the previous parser already released.
                                    continue;
                                }
                            // The parser reads the data store and protocol at the same declaration
                            // index, and is given the command's ascii_cmd value and the new
                            // pipeline.
                            _parser = new ResponseParser(session.DataStore[ts.DeclarationIndex].GetEnumerator(), ts.Match.CommandDeclaration.ascii_cmd.Value, pipeline, session.Protocols[ts.DeclarationIndex]);
                            _parser.ViewUpdateInterval = this._viewUpdateIntervall;
                            // This registration is what routes pipeline errors to MessageError.
                            ResponsePipelineFactory.AddErrorReceiver(pipeline, this);
                            _parser.DataUpdated += _parser_DataUpdated;
                            if (Device != null) {
                                // The title becomes the localised command text, followed by " - "
                                // and the device name when a device is set.
                                Title = new LocItem<CommandDeclaration>(ts.Match.CommandDeclaration.cmd_id.ToString(), ts.Match.CommandDeclaration).LocText + " - " + Device.Name;
                            }
                            else {
                                Title = new LocItem<CommandDeclaration>(ts.Match.CommandDeclaration.cmd_id.ToString(), ts.Match.CommandDeclaration).LocText;
                            }
                        }
                    }
                }
            }
        }

        private void disposeParser() {
            // Unsubscribes before disposing, so a parser that is being torn down no longer calls
            // back into this view. Neither field is cleared here.
            if (_parser) {
                _parser.DataUpdated -= _parser_DataUpdated;
                _parser.Dispose();
            }
            if (pipeline != null) {
                pipeline.Dispose();
            }
        }

        /// <summary>
        /// A successful data update replaces a shown error text and clears it.
        /// </summary>
        void _parser_DataUpdated(object sender, ResponseDataEventArgs e)
        {
            // Reads the latest point from the parser field, not from the event arguments.
            DoubleValue = _parser.LastestDataPoint;
            // lastError is checked before it is cleared, so the reformat happens only on the first
            // update after an error.
            if (lastError != String.Empty)
                ViewValue = doubleValue.ToString(doubleFormatString);
            lastError = String.Empty;
        }

        protected override void commandChanged(LocItem<CommandDeclaration> value) {
            // The base class handles the change first. The unit label and number format are then
            // derived from the new command.
            base.commandChanged(value);
            checkForUnitLabel(value);
            adjustValueFormatting(Command);
        }

        /// <summary>
        /// No command shows the placeholder. An unspecified physical type hides the unit. A
        /// temperature gets the workspace's temperature label, and any other type keeps the unit
        /// visible with an empty label.
        /// </summary>
        private void checkForUnitLabel(LocItem<CommandDeclaration> value) {
            if (value == null) {
                ViewValue = "---";
                return;
            }
            if (value.Content.ascii_cmd.return_type_physical == type_physical.not_specified) {
                this.UnitVisible = false;
                return;
            }
            if (value.Content.ascii_cmd.return_type_physical == type_physical.Temperature) {
                UnitLabel = Workspace.GetTemperatureUnitLabel(Workspace.UnitLabel.UNITLABEL);
            }
            else {
                UnitLabel = String.Empty;
            }
            this.UnitVisible = true;
        }

        private void adjustValueFormatting(LocItem<CommandDeclaration> value) {
            if (value == null) {
                ViewValue = "---";
                return;
            }
            // A float return with a specified fixed length n gives "F" followed by n; for example,
            // fixed_length 3 gives "F3", so 2.5 shows as "2.500". The new format only applies from
            // the next DoubleValue change.
            if (value.Content.ascii_cmd.fixed_lengthSpecified && value.Content.ascii_cmd.return_type == type_list.@float) {
                doubleFormatString = String.Format("F{0}", value.Content.ascii_cmd.fixed_length);
            }
            else {
                doubleFormatString = DEFAULT_DOUBLE_TOSTRING_FORMAT;
            }
        }

        internal void Update () {
            EstablishedDevice estDevice;
            // The head ID list is refreshed only when the Workspace reports the device as
            // established.
            if (Device != null && Workspace.S.GetEstablishedDevice(Device, out estDevice)) {
                setHeadIDList(estDevice);
            }
        }

        public void MessageError(ResponsePipelineData error, ResponseErrorType errorType) {
            // Records the error text so that the next successful data update knows to reformat the
            // number.
            if (lastError != error.SResult) {
                lastError = error.SResult;
            }
            ViewValue = error.SResult;
        }

        /// <summary>
        /// Unhooks the configuration, data session, polling and alarm events and releases the
        /// parser before the base class cleans up.
        /// </summary>
        public override void Dispose() {
            _configuration.CollectionChanged -= configuration_CollectionChanged;
            Workspace.S.DataSessionsChanged -= DataSessions_CollectionChanged;
            disposeParser();
            Workspace.S.PollingEvent -= This_PollingEvent;
            Workspace.S.AlarmsSubsystem.Alarm -= AlarmsSubsystem_Alarm;
            base.Dispose();
        }

        protected override bool deviceChanged(IConnectionConfiguration value,
        bool restoreDeviceIdentificationFromConfig, int headID) {
            // _configuration is assigned only in the constructor body, after the base constructor,
            // so this check guards any call that arrives before then.
            if (_configuration != null) {
                this.SelectedBackgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(
                    _configuration.SelectedBackgroundColor.A,
                    _configuration.SelectedBackgroundColor.R,
                    _configuration.SelectedBackgroundColor.G,
                    _configuration.SelectedBackgroundColor.B));
            }
            // The configured background is restored first, clearing any alarm colour, and then the
            // base class handles the device change.
            return base.deviceChanged(value, restoreDeviceIdentificationFromConfig, headID);
        }
    }
}
