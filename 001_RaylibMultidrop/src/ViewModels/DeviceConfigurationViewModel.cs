/*
 * Backs the settings table for one connected device. It asks the workspace to pause polling and
 * read the device configuration, turns the parameters that pass its filters into typed row view
 * models, and sorts and groups them for display. Row edits report back through events: most rerun
 * the binding resolver, some commands schedule a full reload, and a temperature unit change
 * reloads the list and restarts polling once that row's save ends. The same parameter list is used
 * to save settings to a file and to restore them from an ASCII command list, a zipped .mdd archive
 * or a saved parameter file through one batch write. It also attaches temperature correction
 * tables to, or removes them from, the shared data model, keyed by box ID, serial number, command
 * ID and head ID, while one lock flag keeps loads from overlapping and disables most commands
 * while set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using OxyPlot.Annotations;
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Title, ContentId, TriggerPropertyChanged, GetPropertyName and the overridden Dispose are not
    /// declared in this non-partial class, so they come from ViewModelCommons; every property
    /// setter below raises change notification through them.
    /// </summary>
    class DeviceConfigurationViewModel : ViewModelCommons
    {
        #region Statics

        /// <summary>
        /// Appended to the connection name to form ContentId, so each connection's settings view
        /// gets its own ID; for a connection named Box1 the ID is Box1ParameterSettingsView.
        /// </summary>
        public static string IDENTIFIER = "ParameterSettingsView";

        #endregion

        #region Ivars

        /// <summary>
        /// Connection whose device this view edits. Its name builds the title and ID, and it is the
        /// key passed to the workspace for polling, device lookup and cache clearing. It stays null
        /// when the designer constructor is used.
        /// </summary>
        private IConnectionConfiguration config;

        /// <summary>
        /// Determines, if correction table be loaded.
        /// </summary>
        private bool _CorrectionTableLoaded;

        /// <summary>
        /// Holds every entry from the last device read, including those that got no row, because
        /// saving, restoring and the unit identification lookup search this list rather than the
        /// rows.
        /// </summary>
        private List<CommunicationData> _communicationData;
        /// <summary>
        /// Rows shown in the table. The list is set to null at the start of each load, so commands
        /// that need a non-empty list are disabled until the new rows arrive.
        /// </summary>
        private List<ConfigurableParameterViewModel> _configParamsViewModels;

        /// <summary>
        /// Set by the ValueChanged handler of reload-triggering rows and cleared in
        /// parameter_DoSaveEnd, which then reloads the whole list.
        /// </summary>
        private bool scheduleReloadList;
        /// <summary>
        /// Set by the TemperatureUnit row's ValueChanged handler and cleared in
        /// parameter_DoSaveEnd, which then clears the device cache, reloads and restarts polling.
        /// </summary>
        private bool temperatureUnitChanged;

        /// <summary>
        /// Shared by the save and restore dialogs. Restore branches on the chosen extension: .txt
        /// is read as commands, .mdd as a zip of command files, and anything else, such as
        /// .endurance, goes to the saved parameter file loader.
        /// </summary>
        private static string DEVICE_FILETYPE_CONFIGURATION_FILTER =
            "Multidrop Device(*.mdd)|*.mdd|Endurance(*.endurance)|*.endurance|ASCII Commands(*.txt)|*.txt";

        /// <summary>
        /// Used only by the correction table dialog, which expects an XML file for the correction
        /// data provider.
        /// </summary>
        private static string DEVICE_FILETYPE_CONFIGURATION_FILTER_XML = "(*.xml)|*.xml";

        /// <summary>
        /// Writer handed to every settable row and used for the batch restore; status rows are
        /// built without it.
        /// </summary>
        private IParameterWrite pWrite;

        /// <summary>
        /// Set while a device read, a restore or a dependency resolution runs. doLoadDeviceSetup
        /// returns at once while it is set, and canDoLoadDeviceSetup and canDoLoadCorrectionTable
        /// return false.
        /// </summary>
        private bool loadDeviceConfigLocked;

        /// <summary>
        /// Backing field for SelectedItem; the correction table commands read it through the
        /// property.
        /// </summary>
        private object selectedItem;

        #endregion

        #region const

        /// <summary>
        /// Needs a non-null config, since its Name is read straight away for the title and the
        /// content ID.
        /// </summary>
        public DeviceConfigurationViewModel(IConnectionConfiguration config, IParameterWrite pWrite)
        {
            this.config = config;
            Title = config.Name + " " + Strings.SettingsTitle;
            this.pWrite = pWrite;
            ContentId = config.Name + IDENTIFIER;
        }

        /// <summary>
        /// empty ctor for designer
        /// </summary>
        public DeviceConfigurationViewModel()
        {
            // Gives the designer one demo row and one row of each typed kind to render; config and
            // pWrite stay null, so commands that touch the device can't be used from this
            // instance.
            ConfigurableParameterViewModels = new List<ConfigurableParameterViewModel>
            {
                new ConfigurableParameterDemoViewModel(),
                new ConfigurableFloatParameterViewModel(),
                new ConfigurableStringParameterViewModel(),
                new ConfigurableIntegerParameterViewModel()
            };
        }

        #endregion

        #region Properties

        public IConnectionConfiguration Config
        {
            get { return config; }
        }

        /// <summary>  
        /// Determines, if correction table be loaded. 
        /// </summary>  
        public bool CorrectionTableLoaded
        {
            // Read by the RemoveCorrectionTable command as its only CanExecute condition.
            get { return _CorrectionTableLoaded; }
            set
            {
                // Notification is raised on every assignment, even when the value does not change.
                _CorrectionTableLoaded = value;
                TriggerPropertyChanged(GetPropertyName(() => CorrectionTableLoaded));
            }
        }

        /// <summary>
        /// <code>CommunicationData</code> primary keeps data of a DeviceConfiguration in frame of
        /// loading a device config. The receive data are configured on CommandDeclaration, so that these
        /// can be stored in the table of configurations.
        /// </summary>
        public List<CommunicationData> CommunicationData
        {
            get { return _communicationData; }
            set
            {
                _communicationData = value;
                TriggerPropertyChanged(GetPropertyName(() => CommunicationData));
            }
        }

        /// <summary>
        /// CommunicationDatas are mapped to corresponding viewmodels to render a configuration table
        /// acording the device config.
        /// </summary>
        public List<ConfigurableParameterViewModel> ConfigurableParameterViewModels
        {
            get { return _configParamsViewModels; }
            set
            {
                _configParamsViewModels = value;
                TriggerPropertyChanged(GetPropertyName(() => ConfigurableParameterViewModels));
            }
        }

        /// <summary>
        /// Binds the table's current selection. Setting it refreshes CorrectionTableLoaded for the
        /// chosen row; when the selection is not a parameter row or no established device is found,
        /// the flag keeps its previous value.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                EstablishedDevice estDevice = null;
                // The device lookup runs before the type check, so it happens for any selection,
                // including null.
                Workspace.S.GetEstablishedDevice(config, out estDevice);

                if (selectedItem != null && SelectedItem is ConfigurableParameterViewModel)
                {
                    var selectedParameter = SelectedItem as ConfigurableParameterViewModel;
                    try
                    {
                        // The key is built from box ID, box serial number, command ID text and
                        // head ID, in that order. The load and remove commands and
                        // doLoadDeviceSetup build it the same way, so a change to the order must
                        // be made in all of them. Any exception while building it, such as a row
                        // without a command declaration, is caught and the flag is left unchanged.
                        if (estDevice != null)
                            CorrectionTableLoaded =
                                DataModel.S.CorrectionTables.ContainsKey(estDevice.BoxID +
                                                                         estDevice.BoxSerialnumber +
                                                                         selectedParameter.CommunicationData.CommandDeclaration
                                                                             .cmd_id.ToString() +
                                                                         selectedParameter.CommunicationData
                                                                             .HeadID);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        #endregion

        #region Commands

        private RelayCommand _loadDeviceSetup;

        public ICommand LoadDeviceSetup
        {
            get
            {
                // Created on first access and then reused. The Task from doLoadDeviceSetup is
                // discarded here, so Execute returns before the device read finishes.
                return _loadDeviceSetup ?? (_loadDeviceSetup = new RelayCommand(

                                                p => { doLoadDeviceSetup(); },

                                                p => { return canDoLoadDeviceSetup(p, null); }));
            }
            // The setter is empty, so assigning the property has no effect and the cached command
            // stays in place.
            private set
            {
            }
        }

        private RelayCommand _saveDeviceConfiguration;

        public ICommand SaveDeviceConfiguration
        {
            get
            {
                // The command parameter is not used by either delegate. Save is enabled exactly
                // when restore is, which means only when no load is running and the table has
                // rows.
                return _saveDeviceConfiguration ?? (_saveDeviceConfiguration = new RelayCommand(

                                                p => { doSaveDeviceConfiguration(p, null); },

                                                p => { return canSaveDeviceConfiguration(p, null); }));
            }
            private set
            {
            }
        }

        private RelayCommand _loadDeviceConfiguration;

        public ICommand LoadDeviceConfiguration
        {
            get
            {
                // Enabled only when no load is running and at least one row is shown, because a
                // restore needs the current device entries to map saved commands onto.
                return _loadDeviceConfiguration ?? (_loadDeviceConfiguration = new RelayCommand(

                                                p => { doLoadDeviceConfiguration(p, null); },

                                                p => { return canLoadDeviceConfiguration(p, null); }));
            }
            private set
            {
            }
        }

        private RelayCommand _loadCorrectionTable;

        public ICommand LoadCorrectionTable
        {
            get
            {
                // Enabled under the same conditions as restore; the handler itself checks the
                // selection and its return type.
                return _loadCorrectionTable ?? (_loadCorrectionTable = new RelayCommand(

                                                p => { doLoadCorrectionTable(p, null); },

                                                p => { return canDoLoadCorrectionTable(p, null); }));
            }
            private set
            {
            }
        }

        private RelayCommand _RemoveCorrectionTable;

        public ICommand RemoveCorrectionTable
        {
            get
            {
                // Enabled only while CorrectionTableLoaded is true, which the SelectedItem setter
                // keeps in step with the current selection.
                return _RemoveCorrectionTable ?? (_RemoveCorrectionTable = new RelayCommand(

                                                p => { doRemoveCorrectionTable(p, null); },

                                                p => { return canDoRemoveCorrectionTable(p, null); }));
            }
            private set
            {
            }
        }

        #endregion

        #region Command Implementations

        /// <summary>
        /// Reads the device with polling paused and rebuilds all rows. Callers that need the fresh
        /// rows must await it, as doSaveDeviceConfiguration and handleTemperatureUnitChange do. A
        /// call made while the lock is held returns without doing anything, including calls from
        /// inside a restore.
        /// </summary>
        private async Task doLoadDeviceSetup()
        {
            //Prevent concurrent execution
            if (loadDeviceConfigLocked)
                return;
            try
            {
                // Taken before the view is emptied, so neither the commands nor a second call can
                // act on the half-built state.
                loadDeviceConfigLocked = true;
                //remove older Viewmodels from view
                ConfigurableParameterViewModels = null;
                // TryToStopPollAndInvokeFunction runs LoadDeviceConfig for this connection. The
                // result is cast with as, so anything other than a DeviceConfiguration, including
                // null, ends the load with a log line. The rows stay null, and CommunicationData
                // keeps its previous list.
                var result = await Workspace.S.TryToStopPollAndInvokeFunction(config, Workspace.S.LoadDeviceConfig);
                var deviceConfig = result as DeviceConfiguration;
                if (deviceConfig == null)
                {
                    Log.Info(Strings.FirmwareUpdateLogLineNoCommunication);
                    return;
                }
                // Assigned before the rows are built, so save and restore see exactly the entries
                // this read returned.
                CommunicationData = deviceConfig.DeviceData;
                List<ConfigurableParameterViewModel> vms = new List<ConfigurableParameterViewModel>();
                EstablishedDevice estDevice = null;
                // The cached established device is preferred, and the one carried by the fresh
                // read is the fallback. Its TemperatureUnit is handed to every row.
                Workspace.S.GetEstablishedDevice(this.config, out estDevice);
                if (estDevice == null)
                    estDevice = deviceConfig.EstablishedDevice;
                // Becomes true once any included row has a head ID other than -1. Only then are
                // rows grouped by head as well as by request type.
                bool anyMultidropData = false;
                foreach (CommunicationData data in CommunicationData)
                {
                    // Developer-mode commands are shown only while the data model is in developer
                    // mode.
                    if (!data.CommandDeclaration.dev_mode || DataModel.S.DevMode)
                    {
                        // A settable parameter that is not polled always gets a row. Its stream is
                        // replaced by one empty response, so the row starts without a stale
                        // reading.
                        if (!data.CommandDeclaration.poll && data.CommandDeclaration.set)
                        {
                            data.DataStream.Clear();
                            data.DataStream.Add(new ResponseData(string.Empty, 0));
                            vms.Add(fabViewModel(data, pWrite, estDevice.TemperatureUnit));

                            if (data.HeadID != -1)
                            {
                                anyMultidropData = true;
                            }
                        }
                        else
                        {
                            // Every other entry gets a row unless the filter rejects it. Each
                            // accepted entry also recomputes CorrectionTableLoaded, so after the
                            // loop the flag reflects the last accepted entry rather than the
                            // current selection.
                            if (filterUnWantedCommunicationData(data))
                            {
                                var querrySet = data.DataStream.GetEnumerator();
                                querrySet.MoveNext();
                            }
                            else
                            {
                                try
                                {
                                    // The key ends with HeadID, as SelectedItem and the
                                    // correction-table commands build it.
                                    if (estDevice != null)
                                        CorrectionTableLoaded =
                                            DataModel.S.CorrectionTables.ContainsKey(estDevice.BoxID +
                                                                                     estDevice.BoxSerialnumber +
                                                                                     data.CommandDeclaration.cmd_id.ToString() +
                                                                                     data.HeadID);
                                }
                                catch (Exception ex)
                                {
                                }
                                vms.Add(fabViewModel(data, pWrite, estDevice.TemperatureUnit));

                                if (data.HeadID != -1)
                                {
                                    anyMultidropData = true;
                                }
                            }
                        }
                    }
                }

                //Set Binding conditions for hidden items
                ParameterBindingResolver.Run(vms);

                // Head is added first and SortID second, so SortID only orders rows within one
                // head. For example, rows with head 1 and sort 5 come before rows with head 2 and
                // sort 1.
                SortDescription sortBySortId = new SortDescription("SortID", ListSortDirection.Ascending);
                SortDescription sortByHead = new SortDescription("HeadID", ListSortDirection.Ascending);

                ConfigurableParameterViewModels = vms;

                // The default view belongs to this particular list instance, so it is fetched
                // after the new list is assigned. Sorting and grouping are then set up again on
                // that view for every load.
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(ConfigurableParameterViewModels);
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(sortByHead);
                view.SortDescriptions.Add(sortBySortId);
                view.GroupDescriptions.Clear();

                if (anyMultidropData)
                {
                    // When both groupings exist, RequestType groups are nested inside head groups,
                    // because they are added in that order.
                    view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("HeadID"));
                }
                view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("RequestType"));
            }
            finally
            {
                // Runs on every exit, including the early return when no configuration arrived.
                // InvalidateRequerySuggested makes WPF query CanExecute again, so the buttons that
                // were disabled by the lock become enabled.
                loadDeviceConfigLocked = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// True only when poll and set are both specified and both true. Only such parameters are
        /// written to a save file, so settable parameters that are not polled, which the load
        /// always shows, never reach the file.
        /// </summary>
        private bool isConfigurationParameter(CommunicationData data)
        {
            return data.CommandDeclaration.pollSpecified && data.CommandDeclaration.poll &&
                   data.CommandDeclaration.setSpecified && data.CommandDeclaration.set;
        }

        /// <summary>
        /// The stream is walked to its end, keeping the last reply. Returns true,
        /// meaning the parameter is excluded, when that reply is an error or contains the timeout
        /// marker, or when it is a relative crosshair or spot size command. For an empty stream
        /// only the command check applies.
        /// </summary>
        private static bool filterUnWantedCommunicationData(CommunicationData data)
        {
            var querrySet = data.DataStream.GetEnumerator();
            string response = string.Empty;
            while (querrySet.MoveNext())
            {
                response = querrySet.Current.Response;
            }
            // Example: a stream whose replies are a valid value followed by a timeout reply leaves
            // the timeout reply in response, so the entry is excluded even though an earlier reply
            // was valid.
            if (data.DataStream.Count > 0 &&
                (data.Protocol.IsError(response) ||
                 response.Contains(PollTask.RESPONSE_TIMEOUT)))
            {
                return true;
            }

            if (data.CommandDeclaration.cmd_id != CommandName.RelativeCrosshairCenterX &&
                data.CommandDeclaration.cmd_id != CommandName.RelativeCrosshairCenterY &&
                data.CommandDeclaration.cmd_id != CommandName.RelativeMeasurementSpotSize)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Used when building a save file. Here a reply only excludes the entry when it is both an
        /// error and contains the timeout marker. Eight command IDs are excluded whatever their
        /// replies, including the factory restore commands and sensor offset and gain.
        /// </summary>
        private static bool filterUnWantedCommunicationDataSaveMode(CommunicationData data)
        {
            var querrySet = data.DataStream.GetEnumerator();
            string response = string.Empty;
            while (querrySet.MoveNext())
            {
                response = querrySet.Current.Response;
            }
            // A plain error reply without the timeout marker passes this check. Such an entry can
            // still be dropped later, when ExtractResult fails on it.
            if (data.DataStream.Count > 0 &&
                (data.Protocol.IsError(response) &&
                 response.Contains(PollTask.RESPONSE_TIMEOUT)))
            {
                return true;
            }
            if (data.CommandDeclaration.cmd_id != CommandName.RelativeCrosshairCenterX &&
                data.CommandDeclaration.cmd_id != CommandName.RelativeCrosshairCenterY &&
                data.CommandDeclaration.cmd_id != CommandName.RelativeMeasurementSpotSize &&
                data.CommandDeclaration.cmd_id != CommandName.SensorOffset &&
                data.CommandDeclaration.cmd_id != CommandName.SensorGain &&
                data.CommandDeclaration.cmd_id != CommandName.RestoreBoxFactorydefaults &&
                data.CommandDeclaration.cmd_id != CommandName.RestoreFactoryDefaults &&
                data.CommandDeclaration.cmd_id != CommandName.RestoreHeadFactorydefaults)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Picks the row type from the command declaration, and the first match wins. Without a
        /// specified set flag, ErrorCode gets a bitfield status row and any other command a plain
        /// status row; neither is given the writer. Settable commands get an integer, float or
        /// string row by return type, and any other return type also gets a string row.
        /// </summary>
        private ConfigurableParameterViewModel fabViewModel(CommunicationData communicationData, IParameterWrite pWrite,
            Unit deviceTemperatureUnit)
        {
            ConfigurableParameterViewModel viewModelFab = null;
            if (communicationData.CommandDeclaration.setSpecified == false &&
                communicationData.CommandDeclaration.cmd_id == CommandName.ErrorCode)
            {
                viewModelFab = new StatusValueBitfieldViewModel(communicationData, deviceTemperatureUnit);
            }
            else if (communicationData.CommandDeclaration.setSpecified == false)
            {
                viewModelFab = new StatusValueViewModel(communicationData, deviceTemperatureUnit);
            }
            else if (communicationData.CommandDeclaration.ascii_cmd.return_type == type_list.integer)
            {
                viewModelFab = new ConfigurableIntegerParameterViewModel(communicationData, pWrite,
                    deviceTemperatureUnit);
            }
            else if (communicationData.CommandDeclaration.ascii_cmd.return_type == type_list.@float)
            {
                viewModelFab = new ConfigurableFloatParameterViewModel(communicationData, pWrite,
                    deviceTemperatureUnit);
            }
            else if (communicationData.CommandDeclaration.ascii_cmd.return_type == type_list.@string)
            {
                viewModelFab = new ConfigurableStringParameterViewModel(communicationData, pWrite,
                    deviceTemperatureUnit);
            }
            else
            {
                viewModelFab = new ConfigurableStringParameterViewModel(communicationData, pWrite,
                    deviceTemperatureUnit);
            }


            //Ensure UpdateRequest if emissivity source changes
            //non presetted UIs do not have specified presets, therefore already updated on selectionChanged 
            if (communicationData.CommandDeclaration.cmd_id == CommandName.PreselEmissivityPointer ||
                communicationData.CommandDeclaration.cmd_id == CommandName.RestoreFactoryDefaults ||
                communicationData.CommandDeclaration.cmd_id == CommandName.RestoreBoxFactorydefaults ||
                communicationData.CommandDeclaration.cmd_id == CommandName.RestoreHeadFactorydefaults ||
                communicationData.CommandDeclaration.cmd_id == CommandName.SetTargetTemperature ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Averagetime ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Peakholdtime ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Valleyholdtime ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Burststringformat ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Advancedholdhysterese ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Advancedholdwithaverage ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Advancedholdtreshold ||
                communicationData.CommandDeclaration.cmd_id == CommandName.Emissivity ||
                communicationData.CommandDeclaration.cmd_id == CommandName.EmissivitySource ||
                communicationData.CommandDeclaration.cmd_id == CommandName.SlopeSource)
            {
                // Changing one of these values only sets a flag. The whole list is read again when
                // that row's save ends, so rows whose values or visibility depend on it are
                // rebuilt from the device.
                viewModelFab.ValueChanged += delegate(object sender, EventArgs e)
                {
                    scheduleReloadList = true;
                };
            }
            else if (communicationData.CommandDeclaration.cmd_id == CommandName.TemperatureUnit)
            {
                // A unit change is also handled only when the row's save ends, because the reload
                // has to read values in the new unit.
                viewModelFab.ValueChanged += delegate(object sender, EventArgs e)
                {
                    temperatureUnitChanged = true;
                };
            }

            else
            {
                // Every other row reruns the binding resolver on each change, straight away and
                // without waiting for a save.
                viewModelFab.ValueChanged += reRunParameterBindingResolver;
            }

            if (communicationData.CommandDeclaration.dependencies != null)
            {
                // Only rows that declare dependencies ask for resolution, and they handle it
                // through askForDependencyResolution.
                viewModelFab.SettingDependencyResolver += askForDependencyResolution;
            }

            // Every row reports the start and end of its save. The end event is where the pending
            // reload and unit flags are acted on.
            viewModelFab.DoSaveStart += parameter_DoSaveStart;
            viewModelFab.DoSaveEnd += parameter_DoSaveEnd;
            return viewModelFab;
        }

        private void parameter_DoSaveStart(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each flag is cleared as it is acted on, so only the save that set it reloads or handles
        /// the unit.
        /// </summary>
        private void parameter_DoSaveEnd(object sender, EventArgs e)
        {
            // A unit change takes precedence. If both flags are set, the reload flag stays set and
            // is acted on at the next save end of any row.
            if (temperatureUnitChanged)
            {
                temperatureUnitChanged = false;
                handleTemperatureUnitChange(null, null);
            }
            else if (scheduleReloadList)
            {
                scheduleReloadList = false;
                reloadList(null, null);
            }
        }

        /// <summary>
        /// <code>doReconnectEthernet</code> marks that an ethernet reconnection is needed (as the port address is about to change).
        /// </summary>
        private bool doReconnectEthernet;

        /// <summary>
        /// Offers each declared dependency of the sending row to the user in turn. It holds the
        /// load lock meanwhile, so no reload can rebuild the rows during the prompts. The sender
        /// must be a row view model. An exception from one dependency, for example a target command
        /// that has no row, stops the remaining ones and is caught here.
        /// </summary>
        private void askForDependencyResolution(object sender, EventArgs e)
        {
            try
            {
                loadDeviceConfigLocked = true;
                ConfigurableParameterViewModel configurableParameterViewModel =
                    sender as ConfigurableParameterViewModel;
                if (configurableParameterViewModel.CommunicationData.CommandDeclaration.dependencies != null)
                {
                    foreach (
                        commandDependency item in
                            configurableParameterViewModel.CommunicationData.CommandDeclaration.dependencies)
                    {
                        resolveAndUpdate(item);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                loadDeviceConfigLocked = false;
            }
        }

        /// <summary>
        /// Finds the target row by command ID, and prompts only when the target's pending value
        /// differs from the required one. Because the condition short-circuits, no box appears when
        /// the value is already set. On Yes the required value is set as the target's new value and
        /// saved, provided its Save command allows it.
        /// </summary>
        private void resolveAndUpdate(commandDependency item)
        {
            ConfigurableParameterViewModel commandTarget = getCommandTarget(item);

            if (dependencyValueIsValid(commandTarget, item.Item) && dependencyNotSet(commandTarget, item.Item) &&
                MessageBox.Show(
                    string.Format(
                        Strings.SettingsDependencyExplained, commandTarget.Name, getPresetText(item.Item, commandTarget),
                        "\n"), Strings.SettingsDependency, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                MessageBoxResult.Yes)
            {
                commandTarget.NewValue = item.Item;
                if (commandTarget.Save.CanExecute(null))
                    commandTarget.DoSave();
            }
        }

        /// <summary>
        /// Turns a raw dependency value into a preset label taken from the first default choice.
        /// The value's runtime type picks the list searched: string values use presets, float
        /// values presets_f and int values presets_i. Example: int 2 with an int preset whose Value
        /// is 2 returns the text of a LocItem built from that preset's id. With no match, no
        /// defaults or another type, the raw value is returned unchanged.
        /// </summary>
        private object getPresetText(object p, ConfigurableParameterViewModel commandTarget)
        {
            if (commandTarget.CommunicationData.CommandDeclaration.@default != null &&
                commandTarget.CommunicationData.CommandDeclaration.@default.Length > 0)
            {
                default_value_choice option = commandTarget.CommunicationData.CommandDeclaration.@default[0];
                if (p is string && option.presets != null)
                {
                    presetsPreset preset =
                        option.presets.FirstOrDefault(o => (o.Value.Equals(p as string)));
                    if (preset != null)
                        return new LocItem<object>(preset.id, preset).ToString();
                }
                else if (p is float && option.presets_f != null)
                {
                    presets_fPreset preset =
                        option.presets_f.FirstOrDefault(o => (o.Value == ((float)p)));
                    if (preset != null)
                        return new LocItem<object>(preset.id, preset).ToString();
                }
                else if (p is int && option.presets_i != null)
                {
                    presets_iPreset preset =
                        option.presets_i.FirstOrDefault(o => (o.Value == ((int)p)));
                    if (preset != null)
                        return new LocItem<object>(preset.id, preset).ToString();
                }
            }
            return p;
        }

        /// <summary>
        /// Compares string forms, so the int 1 and the string "1" count as equal. A null on either
        /// side counts as not set, which leads to the prompt.
        /// </summary>
        private bool dependencyNotSet(ConfigurableParameterViewModel commandTarget, object p)
        {
            return commandTarget.NewValue == null || p == null || !commandTarget.NewValue.ToString().Equals(p.ToString());
        }

        private bool dependencyValueIsValid(ConfigurableParameterViewModel configurableParameterViewModel, object p)
        {
            return true;
        }

        private ConfigurableParameterViewModel getCommandTarget(commandDependency item)
        {
            // Searches only the shown rows, so entries hidden by the load filters can't be
            // targets. First throws when no row matches.
            return ConfigurableParameterViewModels.First(o => o.CommunicationData.CommandDeclaration.cmd_id == item.cmd_id);
        }

        private void reRunParameterBindingResolver(object sender, EventArgs e)
        {
            // Resets the resolver and runs it again over the current rows, so visibility and
            // binding conditions follow the value that just changed.
            ParameterBindingResolver.Reset(ConfigurableParameterViewModels);
            ParameterBindingResolver.Run(ConfigurableParameterViewModels);
        }

        /// <summary>
        /// Clearing the cached established device first makes doLoadDeviceSetup fall back to the
        /// device that comes with the fresh read. That device carries the new temperature unit,
        /// which is then handed to the rows. This method is async void, so callers such as the
        /// restore do not wait for it.
        /// </summary>
        private async void handleTemperatureUnitChange(object sender, EventArgs e)
        {
            Workspace.S.ClearEstablishedDeviceCache(config);

            // Skipped while the lock is held, in which case only the polling restart below runs.
            if (LoadDeviceSetup.CanExecute(null))
            {
                await doLoadDeviceSetup();
            }

            // A restart: StopPolling returns before polling has stopped, so StartPolling would
            // still be refused.
            if (Workspace.S.StopPolling.CanExecute(null))
                Workspace.S.RestartPolling.Execute(null);

            // Forces the arrow cursor once the reload and the polling restart have been started.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void reloadList(object sender, EventArgs e)
        {
            // Execute is not awaited, so the cursor is reset while the reload may still be
            // running.
            if (LoadDeviceSetup.CanExecute(null))
            {
                LoadDeviceSetup.Execute(null);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private bool canDoLoadDeviceSetup(object p1, object p2)
        {
            return !loadDeviceConfigLocked;
        }

        /// <summary>
        /// Suggests the localized device configuration name with spaces removed as the file name.
        /// After the user confirms, the device is read again so the file holds current values. If
        /// that read yields no configuration, the previous CommunicationData list is saved instead.
        /// The parameters go to the chosen path, and a description goes to the same path with .txt
        /// appended.
        /// </summary>
        private async void doSaveDeviceConfiguration(object p1, object p2)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = Strings.FileTypeDescriptorDeviceConfig.Replace(" ", string.Empty); // Default file name
            dialog.DefaultExt = Workspace.configurationTypeAppendix; // Default file extension
            dialog.Filter =
                DEVICE_FILETYPE_CONFIGURATION_FILTER; // Filter files by extension
            // Show save file dialog box
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                await doLoadDeviceSetup();
                DeviceParameterSaveFile saveFile = new DeviceParameterSaveFile();
                saveFile.DeviceParameters = getSaveableDeviceParameterList();
                saveFile.SaveData(dialog.FileName);
                saveFile.SaveDescriptionData(dialog.FileName + ".txt");
                Log.Info(Strings.LogLineSavedDeviceConfiguration + " " + dialog.FileName);
            }
        }

        /// <summary>
        /// Produces command ID and value pairs from the last reply of each saveable entry. Entries
        /// whose reply can't be parsed by ExtractResult against the ASCII command are dropped
        /// without notice.
        /// </summary>
        private List<Tuple<CommandName, string>> getSaveableDeviceParameterList()
        {
            List<Tuple<CommandName, string>> list = new List<Tuple<CommandName, string>>();
            foreach (CommunicationData commDat in CommunicationData)
            {
                if (filterUnWantedCommunicationDataSaveMode(commDat) ||
                    isConfigurationParameter(commDat) == false)
                {
                    var skippedSet = commDat.DataStream.GetEnumerator();
                    skippedSet.MoveNext();
                }
                else
                {
                    var querrySet = commDat.DataStream.GetEnumerator();
                    string response = string.Empty;
                    while (querrySet.MoveNext())
                    {
                        response = querrySet.Current.Response;
                    }

                    // ExtractResult rewrites response in place through ref, so the tuple stores
                    // the extracted value rather than the raw reply.
                    if (commDat.Protocol.ExtractResult(ref response,
                        commDat.CommandDeclaration.ascii_cmd.Value))
                    {
                        Tuple<CommandName, string> tuple = Tuple.Create(commDat.CommandDeclaration.cmd_id, response);
                        if (commDat.CommandDeclaration.cmd_id == CommandName.TemperatureUnit)
                            list.Insert(0, tuple); //TemperatureUnit needs to be first parameter to be configured
                        else
                            list.Add(tuple);
                    }
                }
            }
            return list;
        }

        private bool canSaveDeviceConfiguration(object p1, object p2)
        {
            return LoadDeviceConfiguration.CanExecute(null);
        }

        /// <summary>
        /// Restores settings from a chosen file. The lock is held for the whole run, including the
        /// dialog, so a reload can't start in between. Whatever happens, the finally block releases
        /// the lock.
        /// </summary>
        private async void doLoadDeviceConfiguration(object p1, object p2)
        {
            try
            {
                //Prevent concurrent execution
                loadDeviceConfigLocked = true;
                String errorMessage = String.Empty;
                bool operationSuccess = false;
                // The dialog shows the same filter as save, so the same three kinds of file can be
                // picked here.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter =
                    DEVICE_FILETYPE_CONFIGURATION_FILTER; // Filter files by extension
                dialog.Multiselect = false;
                bool? result = dialog.ShowDialog();

                List<Tuple<CommunicationData, string>> parametersToWrite = new List
                    <Tuple<
                        CommunicationData,
                        string>>();
                // Show open file dialog box
                if (result == true)
                {
                    // Open document
                    LoadDeviceSetup.Execute(null);

                    // Extensions are compared with case-sensitive Equals, so ".TXT" or ".MDD" does
                    // not take these branches and falls through to the saved parameter loader
                    // below.
                    FileInfo fi = new FileInfo(dialog.FileName);
                    // A command list becomes entries with no declaration, one per line. Those
                    // entries then go through removeProblematicEntries and setupComData before the
                    // batch write.
                    if (fi.Extension.Equals(".txt"))
                    {
                        convertTo(parametersToWrite, loadASCIICommandList(fi));
                        removeProblematicEntries(parametersToWrite, Config);
                        setupComData(parametersToWrite, CommunicationData);
                    }
                    else
                    {
                        if (fi.Extension.Equals(".mdd"))
                        {
                            string tempFolder = string.Empty;
                            try
                            {
                                // The archive is extracted into a folder under local application
                                // data, named after the file without its extension. If that folder
                                // already exists, its files are deleted first; DeleteFilesInFolder
                                // removes files only, not subfolders.
                                tempFolder = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length));
                                if (!(Directory.Exists(tempFolder)))
                                {
                                    Directory.CreateDirectory(tempFolder);
                                }
                                else
                                {
                                    DeleteFilesInFolder(tempFolder);
                                }

                                // ExtractToDirectory fails on files that already exist, which is
                                // why the folder is emptied or created first.
                                ZipFile.ExtractToDirectory(fi.FullName, tempFolder);
                                DirectoryInfo di = new DirectoryInfo(tempFolder);
                                bool anyMatchingCommandFileFound = false;
                                // Only .txt files at the top level of the extracted folder are
                                // considered, in the order GetFiles returns them.
                                var listOfConfigFiles = di.GetFiles("*.txt");
                                foreach (FileInfo txtFile in listOfConfigFiles)
                                {
                                    //first detect correct command filte, by comparing devicetype value with filename
                                    string deviceType = txtFile.Name.Split('.')[0];
                                    // A file matches when the device's unit identification value
                                    // contains the part of its name before the first dot. For
                                    // example, X1.cfg.txt matches a value containing X1. Every
                                    // matching file appends to the same write list.
                                    if (getCommandValue(CommunicationData, CommandName.Unitidentification).Contains(deviceType))
                                    {
                                        anyMatchingCommandFileFound = true;
                                        convertTo(parametersToWrite, loadASCIICommandList(txtFile));
                                        removeProblematicEntries(parametersToWrite, Config);
                                        setupComData(parametersToWrite, CommunicationData);
                                    }
                                }
                                // The list stays empty when no file matches, so the saved
                                // parameter loader below still gets a try with the .mdd file. This
                                // message is reported only if that also fails.
                                if (!(anyMatchingCommandFileFound))
                                {
                                    errorMessage = Strings.CommandFileWriter_NoDeviceFileFound;
                                }
                            }
                            catch (Exception ex)
                            {
                                // On any extraction or parsing error the extracted files are
                                // deleted and the error goes unreported here. After a successful
                                // extraction the files stay in the folder.
                                if (Directory.Exists(tempFolder))
                                {
                                    DeleteFilesInFolder(tempFolder);
                                }
                            }
                        }
                    }

                    // Also reached for .txt and .mdd files that produced nothing; LoadData decides
                    // whether the file is a saved parameter file. Saved command IDs that have no
                    // entry in the current device read are skipped.
                    if (parametersToWrite.Count == 0)
                    {
                        DeviceParameterSaveFile saveData = new DeviceParameterSaveFile();
                        if (saveData.LoadData(fi.FullName))
                        {
                            foreach (Tuple<CommandName, string> item in saveData.DeviceParameters)
                            {
                                CommunicationData fetchedData = CommunicationData.FirstOrDefault(o => o.CommandDeclaration.cmd_id == item.Item1);
                                if (fetchedData != null)
                                {
                                    // These tuples point at the device's own entries, unlike the
                                    // command list paths, which create new objects.
                                    parametersToWrite.Add(Tuple.Create(fetchedData, item.Item2));
                                }
                            }
                            removeProblematicEntries(parametersToWrite, Config);
                        }
                    }

                    if (parametersToWrite.Count > 0)
                    {
                        // Every remaining parameter goes to the device in one batch write. The
                        // restore counts as successful once this returns without throwing.
                        await pWrite.BatchWriteParameter(parametersToWrite);
                        operationSuccess = true;
                    }

                    if (operationSuccess)
                    {
                        Log.Info(Strings.LogLineDeviceConfigurationRestored);
                    }
                    else
                    {
                        // The .mdd no-match message, when set, is logged instead of the generic
                        // failure text.
                        if (errorMessage == string.Empty)
                        {
                            errorMessage = Strings.LogLineFailedToRestoreDeviceConfiguration;
                        }
                        Log.Error(errorMessage);
                    }

                    // This always runs after a file was chosen, whether or not the restore
                    // succeeded, so the list and polling are refreshed. The lock is released first,
                    // as the reload is refused while it is held.
                    loadDeviceConfigLocked = false;
                    // The lock was released just before this call, so the reload inside it is
                    // allowed to run.
                    handleTemperatureUnitChange(null, null);
                }
            }
            finally
            {
                // Also runs when the dialog is cancelled or an exception escapes the .mdd
                // handling.
                loadDeviceConfigLocked = false;
            }
        }

        /// <summary>
        /// Workaround to convince devicdes an ethernet reconnection with new parameters should occur
        /// </summary>
        /// <param name="parametersToWrite"></param>
        /// <param name="connectionConfig"></param>
        private void removeProblematicEntries(List<Tuple<CommunicationData, string>> parametersToWrite, IConnectionConfiguration connectionConfig)
        {
            // Applies only to Ethernet connections whose serial number has at least six characters
            // with '0' at index 5.
            if (connectionConfig.Serialnumber.Length > 5 && connectionConfig.Serialnumber.ToCharArray()[5] == '0' &&
                connectionConfig is EthernetConfiguration)
            {
                foreach (
                    Tuple<CommunicationData, string> data in
                        parametersToWrite)
                {
                    // Entries from command lists have no declaration and are never matched here.
                    // The check only finds entries that point at the device's own PORTaddress
                    // entry.
                    if (data.Item1.CommandDeclaration != null &&
                        data.Item1.CommandDeclaration.cmd_id == CommandName.PORTaddress)
                    {
                        try
                        {
                            // The requested value is checked as a substring of the last reply. For
                            // example, a requested value of 502 matches a reply ending in 502, and
                            // the write is dropped. The loop stops right after removing the entry,
                            // because changing a List while it is being enumerated makes the next
                            // MoveNext throw. An entry with an empty stream throws in Last, and
                            // that exception is caught.
                            if (data.Item1.DataStream.Last(e => true).Response.Contains(data.Item2))
                            {
                                parametersToWrite.Remove(data);
                                break;
                            }
                            else
                            {
                                doReconnectEthernet = true;
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each entry to be written the first device entry's connection, head ID, multidrop
        /// ID and protocol, clears its declaration and gives it a new empty reply stream. In the
        /// calls shown, the entries are the new objects made by convertTo, so the device's own list
        /// is left unchanged. An empty device list leaves the entries as they are.
        /// </summary>
        private void setupComData(List<Tuple<CommunicationData, string>> parametersToWrite, List<CommunicationData> list)
        {
            if (list.Count > 0)
            {
                foreach (Tuple<CommunicationData, string> writeData in parametersToWrite)
                {
                    writeData.Item1.CommandDeclaration = null;
                    writeData.Item1.ConnectionConfig = list[0].ConnectionConfig;
                    writeData.Item1.DataStream = new List<ResponseData>();
                    writeData.Item1.HeadID = list[0].HeadID;
                    writeData.Item1.MultidropID = list[0].MultidropID;
                    writeData.Item1.Protocol = list[0].Protocol;
                }
            }
        }

        /// <summary>
        /// The first pass stops at the first line that contains '%'. When such a line exists, a
        /// fixed command is placed first and "%PS" last. The second pass reads from the start
        /// again, dropping empty lines and lines that are exactly "%". Example: lines "A=1", "%",
        /// "B=2" give the fixed command, then "A=1", "B=2" and "%PS".
        /// </summary>
        private List<string> loadASCIICommandList(FileInfo fi)
        {
            StreamReader reader = new StreamReader(File.OpenRead(fi.FullName));
            bool foundPrintScale = false;
            while (!reader.EndOfStream && foundPrintScale == false)
            {
                string line = reader.ReadLine();
                foundPrintScale = line.Contains('%');
            }
            List<string> commands = new List<string>();
            if (foundPrintScale == true)
            {
                commands.Add("CC=berlin");
            }
            // The stream is rewound and wrapped in a new reader because the first reader has
            // already buffered text. Reading on with it after the seek would return that buffered
            // text instead of starting from the beginning.
            reader.BaseStream.Position = 0;
            reader = new StreamReader(reader.BaseStream);
            while (!reader.EndOfStream)
            {
                String line = reader.ReadLine();
                if (line.Length > 0)
                {
                    if (!(line.Equals("%")))
                    {
                        commands.Add(line);
                    }
                }
            }
            if (foundPrintScale == true)
            {
                commands.Add("%PS");
            }
            return commands;
        }

        /// <summary>
        /// Returns the value extracted from the last reply of the first entry with that command ID,
        /// or an empty string when there is none. The success flag from ExtractResult is not
        /// checked, so the string is returned in whatever state the extraction left it.
        /// </summary>
        private string getCommandValue(List<CommunicationData> list, CommandName commandName)
        {
            foreach (CommunicationData com in list)
            {
                if (com.CommandDeclaration.cmd_id == commandName)
                {
                    var querrySet = com.DataStream.GetEnumerator();
                    string response = string.Empty;
                    while (querrySet.MoveNext())
                    {
                        response = querrySet.Current.Response;
                    }
                    com.Protocol.ExtractResult(ref response, com.CommandString);
                    return response;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Splits each line at '='. The text before the first '=' becomes the command string and
        /// the second part, if any, the value. So "A=1=2" yields the value "1", and a line without
        /// '=' yields an empty value.
        /// </summary>
        private void convertTo(List<Tuple<CommunicationData, string>> parametersToWrite, List<string> list)
        {
            foreach (String s in list)
            {
                String[] parts = s.Split('=');
                CommunicationData commDat = new CommunicationData
                {
                    CommandDeclaration = null,
                    CommandString = parts[0],
                    DataStream = new List<ResponseData>()
                };
                parametersToWrite.Add(Tuple.Create(commDat, parts.Length > 1 ? parts[1] : string.Empty));
            }
        }

        private void DeleteFilesInFolder(string dir)
        {
            foreach (string f in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(f))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(f);
                        // Attributes.ToString() lists all set flags, such as "ReadOnly, Archive",
                        // so the substring test finds ReadOnly among the other flags. Clearing it
                        // lets File.Delete remove the file. A file that still can't be deleted is
                        // skipped.
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = FileAttributes.Normal;
                        File.Delete(f);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private bool canLoadDeviceConfiguration(object p1, object p2)
        {
            // Needs a finished load with at least one row, because restore maps file contents onto
            // the current device entries and rows.
            return LoadDeviceSetup.CanExecute(null) && ConfigurableParameterViewModels != null
                   && ConfigurableParameterViewModels.Count > 0;
        }

        /// <summary>
        /// Only a selected row whose command returns a temperature can take a table; otherwise an
        /// information dialog explains that. The chosen XML file is parsed by the data provider and
        /// stored under the shared key, replacing any table already stored for that key.
        /// Exceptions, including those from parsing, are caught and nothing is stored.
        /// </summary>
        private void doLoadCorrectionTable(object p1, object p2)
        {
            try
            {
                if (SelectedItem == null)
                {
                    Workspace.S.ShowInformationDialog(Strings.MessagePointer,
                        Strings.Message_SelectTemperatureReturningCommand);
                    return;
                }
                // A selection that is not a parameter row turns into null here, and the next
                // line's exception ends up in the catch below.
                var selectedParameter = SelectedItem as ConfigurableParameterViewModel;
                if (selectedParameter.CommunicationData.CommandDeclaration.ascii_cmd.return_type_physical !=
                    type_physical.Temperature)
                {
                    Workspace.S.ShowInformationDialog(Strings.MessagePointer,
                        Strings.Message_SelectTemperatureReturningCommand);
                    return;
                }
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = DEVICE_FILETYPE_CONFIGURATION_FILTER_XML; // Filter files by extension
                dialog.Multiselect = false;
                bool? result = dialog.ShowDialog();
                // Show open file dialog box
                if (result == true)
                {
                    FileInfo fi = new FileInfo(dialog.FileName);
                    if (fi.Exists)
                    {
                        //Open Document
                        TemperatureCorrectionDataProviderImp dataProvider =
                            new TemperatureCorrectionDataProviderImp(fi);
                        dataProvider.LoadData();
                        EstablishedDevice estDevice = null;
                        Workspace.S.GetEstablishedDevice(config: this.config, com: null, estDev: out estDevice);
                        // Without an established device the file is still parsed but not stored,
                        // and CorrectionTableLoaded keeps its previous value.
                        if (estDevice != null)
                        {
                            string key = estDevice.BoxID +
                                         estDevice.BoxSerialnumber +
                                         selectedParameter.CommunicationData.CommandDeclaration.cmd_id.ToString() +
                                         selectedParameter.CommunicationData.HeadID;
                            if (DataModel.S.CorrectionTables.ContainsKey(key))
                            {
                                DataModel.S.CorrectionTables[key] = dataProvider.CorrectionData;
                            }
                            else
                            {
                                DataModel.S.CorrectionTables.Add(key, dataProvider.CorrectionData);
                            }
                            CorrectionTableLoaded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private bool canDoLoadCorrectionTable(object p1, object p2)
        {
            return !loadDeviceConfigLocked
                   && ConfigurableParameterViewModels != null
                   && ConfigurableParameterViewModels.Count > 0;
        }

        private void doRemoveCorrectionTable(object p1, object p2)
        {
            try
            {
                if (SelectedItem == null)
                {
                    Workspace.S.ShowInformationDialog(Strings.MessagePointer,
                        Strings.Message_SelectTemperatureReturningCommand);
                    return;
                }
                // Unlike the load command, a non-parameter selection is ignored quietly here
                // instead of throwing.
                if (SelectedItem is ConfigurableParameterViewModel)
                {
                    var selectedParameter = SelectedItem as ConfigurableParameterViewModel;
                    if (selectedParameter.CommunicationData.CommandDeclaration.ascii_cmd.return_type_physical !=
                        type_physical.Temperature)
                    {
                        Workspace.S.ShowInformationDialog(Strings.MessagePointer,
                            Strings.Message_SelectTemperatureReturningCommand);
                        return;
                    }

                    EstablishedDevice estDevice = null;
                    Workspace.S.GetEstablishedDevice(config: this.config, com: null, estDev: out estDevice);
                    if (estDevice != null)
                    {
                        if (DataModel.S.CorrectionTables.ContainsKey(estDevice.BoxID +
                                                                     estDevice.BoxSerialnumber +
                                                                     selectedParameter.CommunicationData.CommandDeclaration.cmd_id.ToString() +
                                                                     selectedParameter.CommunicationData.HeadID))
                        {
                            // The key is rebuilt in the same order as in doLoadCorrectionTable, so
                            // removal finds exactly the table that was stored for this row, head
                            // and device.
                            DataModel.S.CorrectionTables.Remove(
                                estDevice.BoxID +
                                estDevice.BoxSerialnumber +
                                selectedParameter.CommunicationData.CommandDeclaration.cmd_id.ToString() +
                                selectedParameter.CommunicationData.HeadID);

                            // Recomputed from the dictionary after removal, so the flag reads
                            // false and the remove command becomes disabled for this row.
                            CorrectionTableLoaded =
                                DataModel.S.CorrectionTables.ContainsKey(estDevice.BoxID +
                                                                         estDevice.BoxSerialnumber +
                                                                         selectedParameter.CommunicationData.CommandDeclaration.cmd_id.ToString() +
                                                                         selectedParameter.CommunicationData.HeadID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private bool canDoRemoveCorrectionTable(object p1, object p2)
        {
            // Depends only on the flag, so the handler repeats the selection and temperature
            // checks itself.
            return CorrectionTableLoaded;
        }

        #endregion

        #region ViewModelCommons Members

        public override void Dispose()
        {
        }

        #endregion
    }
}
