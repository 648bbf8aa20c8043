using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Raylib.Multidrop.engine.CalibrationCorrection;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// What a configuration file holds: the connections, the views with their tracks, alarms,
    /// recorder settings and correction tables. The live data sessions are not stored. Loading
    /// copies into the one instance S, so views bound to its collections keep working.
    /// </summary>
    [Serializable]
    internal class DataModel : IAlarmData
    {
        private static readonly DataModel instance = new DataModel();

        public static DataModel S { get { return instance; } }

        [NonSerialized]
        private ObservableCollection<DataSession<CommunicationData>> dataSessions = new ObservableCollection<DataSession<CommunicationData>>();

        public GlobalSettings ApplicationSettings { get; set; }
        public ObservableCollection<IConnectionConfiguration> ConnectionConfigurations { get; set; }
        public ObservableCollection<IDGraphConfiguration> ViewConfigurations { get; set; }
        public ObservableCollection<AlarmSetting> AlarmConfiguration { get; set; }
        public AlarmSetting DefaultAlarmSetting { get; set; }
        public RecorderConfiguration DataRecorderConfiguration { get; set; }

        /// <summary>
        /// Key: box ID, box serial number, command name and head ID joined without separator.
        /// </summary>
        public Dictionary<string, List<CorrectionDataPoint>> CorrectionTables { get; set; }

        /// <summary>
        /// Shows the commands declared dev_mode; kept with the configuration.
        /// </summary>
        public bool DevMode { get; set; }

        public ObservableCollection<DataSession<CommunicationData>> DataSessions
        {
            get { return dataSessions; }
            set { dataSessions = value; }
        }

        public Unit ApplicationTemperatureUnit { get { return ApplicationSettings.ApplicationTemperatureUnit; } }

        private DataModel()
        {
            ApplicationSettings = GlobalSettings.Default();
            ConnectionConfigurations = new ObservableCollection<IConnectionConfiguration>();
            ViewConfigurations = new ObservableCollection<IDGraphConfiguration>();
            AlarmConfiguration = new ObservableCollection<AlarmSetting>();
            DefaultAlarmSetting = new AlarmSetting
            {
                UpperAlarmColor = System.Drawing.Color.Red,
                UpperWarningColor = System.Drawing.Color.Orange,
                LowerWarningColor = System.Drawing.Color.LightBlue,
                LowerAlarmColor = System.Drawing.Color.Blue
            };
            DataRecorderConfiguration = RecorderConfiguration.Default();
            CorrectionTables = new Dictionary<string, List<CorrectionDataPoint>>();
        }

        public void AddAlarm(AlarmSetting setting)
        {
            AlarmConfiguration.Add(setting);
        }

        public void RemoveAlarm(AlarmSetting setting)
        {
            AlarmConfiguration.Remove(setting);
        }

        /// <summary>
        /// Null when no connection carries that name.
        /// </summary>
        public IConnectionConfiguration FindDeviceConfigurationByName(string name)
        {
            return ConnectionConfigurations.FirstOrDefault(o => o.Name == name);
        }

        public string GetPhysicalInterfaceKeyFromDevice(string name)
        {
            IConnectionConfiguration config = FindDeviceConfigurationByName(name);
            return config == null ? null : config.PhysicalInterfaceKey;
        }

        internal void Store(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            using (FileStream fs = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(fs, this);
            }
        }

        /// <summary>
        /// Replaces the content of S with the file's; the collections stay the same objects.
        /// </summary>
        internal void Load(string fileName)
        {
            DataModel loaded;
            using (FileStream fs = File.OpenRead(fileName))
            {
                loaded = (DataModel)new BinaryFormatter().Deserialize(fs);
            }
            ApplicationSettings = loaded.ApplicationSettings;
            replace(ConnectionConfigurations, loaded.ConnectionConfigurations);
            replace(ViewConfigurations, loaded.ViewConfigurations);
            replace(AlarmConfiguration, loaded.AlarmConfiguration);
            DefaultAlarmSetting = loaded.DefaultAlarmSetting;
            DataRecorderConfiguration = loaded.DataRecorderConfiguration;
            CorrectionTables = loaded.CorrectionTables;
            DevMode = loaded.DevMode;
        }

        private static void replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (T item in items)
                target.Add(item);
        }
    }
}
