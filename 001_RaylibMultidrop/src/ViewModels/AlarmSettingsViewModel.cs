/*
 * Finds the alarm setting registered for one device, command, head and multidrop address, and lets
 * the view edit a separate Setting object instead. Edits reach the alarms subsystem only through
 * ApplySetting, which registers the edited object and hands the editor a fresh clone, so later
 * edits stay unregistered until the next apply.
 */
using System.Linq;
using System.Windows.Input;
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Edits the alarm setting of one device, command and head. Setting is a copy; Apply registers
    /// it with the alarms subsystem in place of the registered one, Remove unregisters that one. A
    /// device without a registered setting starts from the default limits of its range.
    /// </summary>
    internal class AlarmSettingsViewModel : ViewModelCommons, ISettingsWindow
    {
        private Alarms alarms;
        /// <summary>
        /// The instance held by the alarms subsystem, or null; ApplySetting and RemoveSetting pass
        /// this very instance to RemoveAlarm.
        /// </summary>
        private AlarmSetting registered;
        private AlarmSetting _setting;
        private RelayCommand _apply;
        private RelayCommand _remove;

        public AlarmSetting Setting
        {
            get { return _setting; }
            private set
            {
                _setting = value;
                TriggerPropertyChanged(GetPropertyName(() => Setting));
            }
        }

        public bool IsRegistered
        {
            get { return registered != null; }
        }

        public string FinishButtonText { get; private set; }

        public ICommand Apply
        {
            get { return _apply ?? (_apply = new RelayCommand(p => ApplySetting())); }
        }

        public ICommand Remove
        {
            // Remove can execute only while a setting is registered.
            get { return _remove ?? (_remove = new RelayCommand(p => RemoveSetting(), p => IsRegistered)); }
        }

        public AlarmSettingsViewModel(IConnectionConfiguration device, CommandName cmdId, bool headIDEnabled, int headID)
            : this(Workspace.S.AlarmsSubsystem, Workspace.S.GetEstablishedDevice(device.Name), device, cmdId, headIDEnabled, headID)
        {
        }

        internal AlarmSettingsViewModel(Alarms alarms, EstablishedDevice estDevice, IConnectionConfiguration device, CommandName cmdId, bool headIDEnabled, int headID)
            : base(device.Name + " " + new LocItem<CommandName>(cmdId.ToString(), cmdId).LocText)
        {
            this.alarms = alarms;
            FinishButtonText = Strings.FinishButton;
            // The multidrop ID follows the data the poll delivers: the address, or -1 without
            // multidrop.
            int multidropID = device is IMultidrop && (device as IMultidrop).MultidropEnabled ? (device as IMultidrop).MultidropAddress : -1;
            // All four keys must match, so the same command on another head or multidrop address
            // is a separate alarm; the first match wins.
            registered = alarms.GetAlarmList().FirstOrDefault(o => o.DeviceName == device.Name && o.CmdId == cmdId && o.HeadID == headID && o.MultidropID == multidropID);
            if (registered != null)
            {
                Setting = (AlarmSetting)registered.Clone();
            }
            else
            {
                var setting = new AlarmSetting() { DeviceName = device.Name, CmdId = cmdId, HeadIDEnabled = headIDEnabled, HeadID = headID, MultidropID = multidropID };
                // Only its effect on setting is used; the constructed instance itself is dropped.
                new DefaultAlarmTemperatureBoundaries(estDevice, setting);
                Setting = setting;
            }
        }

        internal void ApplySetting()
        {
            if (registered != null)
            {
                // The old instance is removed first, so after apply only the new instance from
                // this view model is registered.
                alarms.RemoveAlarm(registered);
            }
            // The edited object itself becomes the registered one, which is why the editor gets a
            // new clone below.
            registered = Setting;
            alarms.AddAlarm(registered);
            Setting = (AlarmSetting)registered.Clone();
            // IsRegistered has no setter, so its change is announced by hand after each swap.
            TriggerPropertyChanged(GetPropertyName(() => IsRegistered));
        }

        internal void RemoveSetting()
        {
            alarms.RemoveAlarm(registered);
            // Setting keeps its values, so a later Apply registers them again as a new alarm.
            registered = null;
            TriggerPropertyChanged(GetPropertyName(() => IsRegistered));
        }
    }
}
