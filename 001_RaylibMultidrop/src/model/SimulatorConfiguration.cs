/*
 * Holds the serializable settings of one simulated device, chiefly ResponseStorage, the key and
 * value pairs the simulator answers queries from and overwrites on set commands. The constructor
 * seeds the default entries and assigns a new ObjectID, which also forms PhysicalInterfaceKey.
 * Name raises a property-changed notification only when the value changes.
 */
using Raylib.Multidrop.engine;
using Raylib.Multidrop.Properties;
using System;
using System.Collections.Generic;

namespace Raylib.Multidrop.model
{
    [Serializable]
    internal class SimulatorConfiguration : DataModelCommons, IConnectionConfiguration, ILastKnowDeviceIdentificationData, IPhysicalDeviceID
    {
        public Guid ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; TriggerPropertyChanged(nameof(Name)); } }
        }

        public string Description { get; set; }
        public Type Type { get { return this.GetType(); } }
        public bool Record { get; set; }
        public int PollInterval { get; set; }
        public int PollPause { get; set; }
        public string Serialnumber { get; set; }
        public string DeviceUID { get; set; }
        /// <summary>
        /// Lookups take the first entry with a matching key, and set commands replace entries at
        /// the same index, so the list keeps its seeded order and length.
        /// </summary>
        public List<Tuple<string, string>> ResponseStorage { get; set; }
        public List<Tuple<int, string, string>> ConnectedHeadFingerPrints { get; set; }
        public bool MonitorDeviceStatus { get; set; }
        /// <summary>
        /// The key is the prefix followed by the ObjectID in Guid's default hyphenated form, so
        /// each instance gets its own key.
        /// </summary>
        public string PhysicalInterfaceKey { get { return SIMULATOR + ObjectID; } }

        private string SIMULATOR = "SimulatorConfiguration";
        private Guid _objectID;
        private string _name;

        public SimulatorConfiguration(string deviceName)
        {
            this._name = deviceName;
            ConnectedHeadFingerPrints = new List<Tuple<int, string, string>>();
            ResponseStorage = new List<Tuple<string, string>>();
            // Values are kept as exact reply text, so a query returns them as written, for example
            // 1.000000 for SAG.
            ResponseStorage.Add(new Tuple<string, string>("E", "0.95"));
            ResponseStorage.Add(new Tuple<string, string>("DG", "1.0000"));
            ResponseStorage.Add(new Tuple<string, string>("DO", "0"));
            // The analog output calibration's commands, under the simulator's own letters.
            ResponseStorage.Add(new Tuple<string, string>("SAG", "1.000000"));
            ResponseStorage.Add(new Tuple<string, string>("SAO", "0.000000"));
            ResponseStorage.Add(new Tuple<string, string>("SAC", "0"));
            ResponseStorage.Add(new Tuple<string, string>("SAM", "0"));
            ResponseStorage.Add(new Tuple<string, string>("U", "C"));
            ResponseStorage.Add(new Tuple<string, string>("XB", "-50"));
            ResponseStorage.Add(new Tuple<string, string>("XH", "1800"));
            ResponseStorage.Add(new Tuple<string, string>("XU", "DeviceSimulator"));
            ResponseStorage.Add(new Tuple<string, string>("XR", "1.0"));
            ResponseStorage.Add(new Tuple<string, string>("SM", "Custom")); // In Mode "Custom" the simulator simulates a temperature ramp. In mode "Square" it simulates a square wave.
            ResponseStorage.Add(new Tuple<string, string>("XV", "00000000")); // Firmware version
            ObjectID = Guid.NewGuid();
        }

        public static SimulatorConfiguration DefaultConfiguration()
        {
            // Uses the simulator label as the name and a poll interval of 100. PollPause stays 0
            // and both line terminators stay null.
            return new SimulatorConfiguration(Strings.LabelSimulator) { PollInterval = 100 };
        }

        /// <summary>
        /// Compares by ObjectID only.
        /// </summary>
        public int CompareTo(Guid other)
        {
            return ObjectID.CompareTo(other);
        }

        public string ReadLineTerminator { get; set; }
        public string WriteLineTerminator { get; set; }
    }
}
