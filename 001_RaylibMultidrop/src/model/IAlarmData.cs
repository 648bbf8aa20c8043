/*
 * Alarm model contract: an editable list of alarm settings, a default setting, recorded
 * communication-data sessions, and a read-only application temperature unit.
 */
using System.Collections.ObjectModel;

namespace Raylib.Multidrop.model {
    interface IAlarmData {
        ObservableCollection<AlarmSetting> AlarmConfiguration { get; set; }
        AlarmSetting DefaultAlarmSetting { get; set; }
        ObservableCollection<DataSession<CommunicationData>> DataSessions { get; set; }
        void AddAlarm(AlarmSetting setting);
        void RemoveAlarm(AlarmSetting setting);

        Unit ApplicationTemperatureUnit { get; }
    }
}
