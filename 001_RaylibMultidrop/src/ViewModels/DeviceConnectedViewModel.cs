using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels.viewdatafilters;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Base of the view models bound to one device, command and head. The choice is read from the
    /// track configuration and the device name configuration and written back into them. Commands
    /// offers the commands of the established device for the selected head that CommandFilter
    /// keeps; HeadIDList offers NA (box commands only) and the connected heads.
    /// </summary>
    internal class DeviceConnectedViewModel : ViewModelCommons
    {
        private GraphTrackConfig trackConfiguration;
        private IDeviceNameConfiguration nameConfiguration;
        private IConnectionConfiguration _device;
        private EstablishedDevice establishedDevice;
        private LocItem<CommandDeclaration> _command;
        private int _selectedHead;
        private CommandFilter _commandFilter;
        private RelayCommand _openAlarmSettings;

        public ObservableCollection<LocItem<CommandDeclaration>> Commands { get; } = new ObservableCollection<LocItem<CommandDeclaration>>();

        public ObservableCollection<int> HeadIDList { get; } = new ObservableCollection<int>();

        public ObservableCollection<IConnectionConfiguration> Devices
        {
            get { return DataModel.S.ConnectionConfigurations; }
        }

        public IConnectionConfiguration Device
        {
            get { return _device; }
            set
            {
                if (_device != value)
                {
                    deviceChanged(value, false, SelectedHead);
                }
            }
        }

        public LocItem<CommandDeclaration> Command
        {
            get { return _command; }
            set
            {
                if (_command != value)
                {
                    commandChanged(value);
                }
            }
        }

        public int SelectedHead
        {
            get { return _selectedHead; }
            set
            {
                if (_selectedHead != value)
                {
                    setHead(value);
                    updateCommands();
                }
            }
        }

        /// <summary>
        /// A new filter is applied to the command list at once.
        /// </summary>
        public CommandFilter CommandFilter
        {
            get { return _commandFilter; }
            set
            {
                _commandFilter = value;
                updateCommands();
            }
        }

        /// <summary>
        /// Opens the alarm settings of the chosen device, command and head in a settings window.
        /// </summary>
        public ICommand OpenAlarmSettings
        {
            get
            {
                return _openAlarmSettings ?? (_openAlarmSettings = new RelayCommand(
                    p => Workspace.DocumentPaneSettings.Execute(new AlarmSettingsViewModel(Device, Command.Content.cmd_id, trackConfiguration.HeadIDEnabled, trackConfiguration.HeadID)),
                    p => Device != null && Command != null));
            }
        }

        /// <summary>
        /// The device is looked up by the configured name; its head and command are restored from
        /// the track configuration.
        /// </summary>
        public DeviceConnectedViewModel(GraphTrackConfig trackConfiguration, IDeviceNameConfiguration nameConfiguration)
        {
            this.trackConfiguration = trackConfiguration;
            this.nameConfiguration = nameConfiguration;
            _selectedHead = trackConfiguration.HeadIDEnabled ? trackConfiguration.HeadID : (int)HeadNumber.NA;
            IConnectionConfiguration device = DataModel.S.FindDeviceConfigurationByName(nameConfiguration.DeviceIdentification);
            if (device != null)
            {
                deviceChanged(device, true, _selectedHead);
            }
        }

        /// <summary>
        /// Only a restore keeps the configured device name and head untouched. Returns true when
        /// the workspace knows the device (identified, or rebuilt from its stored identification),
        /// so its heads and commands are known.
        /// </summary>
        protected virtual bool deviceChanged(IConnectionConfiguration value, bool restoreDeviceIdentificationFromConfig, int headID)
        {
            _device = value;
            if (!restoreDeviceIdentificationFromConfig && value != null)
            {
                nameConfiguration.DeviceIdentification = value.Name;
            }
            EstablishedDevice estDevice = null;
            if (value != null)
            {
                Workspace.S.GetEstablishedDevice(value, out estDevice);
            }
            setHeadIDList(estDevice);
            if (restoreDeviceIdentificationFromConfig)
            {
                _selectedHead = headID;
            }
            else
            {
                setHead(HeadIDList.Contains(headID) ? headID : (int)HeadNumber.NA);
            }
            TriggerPropertyChanged(GetPropertyName(() => Device));
            TriggerPropertyChanged(GetPropertyName(() => SelectedHead));
            updateCommands();
            return establishedDevice != null;
        }

        protected virtual void commandChanged(LocItem<CommandDeclaration> value)
        {
            _command = value;
            if (value != null)
            {
                trackConfiguration.CommandName = value.Content.cmd_id;
            }
            TriggerPropertyChanged(GetPropertyName(() => Command));
        }

        protected void setHeadIDList(EstablishedDevice estDevice)
        {
            establishedDevice = estDevice;
            HeadIDList.Clear();
            HeadIDList.Add((int)HeadNumber.NA);
            if (estDevice != null && estDevice.HeadData != null)
            {
                EstablishedDevice.HeadEnumerator heads = estDevice.GetHeadEnumerator();
                while (heads.MoveNext())
                {
                    HeadIDList.Add(heads.HeadPosition);
                }
            }
            updateCommands();
        }

        private void setHead(int headID)
        {
            _selectedHead = headID;
            trackConfiguration.HeadIDEnabled = headID != (int)HeadNumber.NA;
            if (trackConfiguration.HeadIDEnabled)
            {
                trackConfiguration.HeadID = headID;
            }
            TriggerPropertyChanged(GetPropertyName(() => SelectedHead));
        }

        /// <summary>
        /// Rebuilds the command list and selects the configured command in it. Command is announced
        /// only when the selected command changes, not for a rebuilt item of the same command.
        /// </summary>
        private void updateCommands()
        {
            Commands.Clear();
            if (establishedDevice != null)
            {
                IEnumerable<CommandDeclaration> declarations = trackConfiguration.HeadIDEnabled ?
                    establishedDevice.GetCommandListBoxAndHead(_selectedHead) : establishedDevice.GetCommandListBox();
                foreach (CommandDeclaration declaration in declarations ?? Enumerable.Empty<CommandDeclaration>())
                {
                    var item = new LocItem<CommandDeclaration>(declaration.cmd_id.ToString(), declaration);
                    if (_commandFilter == null || _commandFilter.Filter(item))
                    {
                        Commands.Add(item);
                    }
                }
            }
            LocItem<CommandDeclaration> previous = _command;
            _command = Commands.FirstOrDefault(o => o.Content.cmd_id == trackConfiguration.CommandName);
            if ((previous == null) != (_command == null) || (previous != null && previous.Content.cmd_id != _command.Content.cmd_id))
            {
                TriggerPropertyChanged(GetPropertyName(() => Command));
            }
        }
    }
}
