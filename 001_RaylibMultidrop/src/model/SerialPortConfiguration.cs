/*
 * Describes one serial device connection and turns it into port settings. The constructor sets
 * 9600 baud 8N1 ASCII defaults. withDefaults adds a placeholder port, name and poll interval for
 * the static factories, which subclasses reuse for their own type. Apply copies the line settings
 * onto a SerialPort before use, and DeepClone gives an independent copy whose fingerprint list can
 * be changed alone. Only Name raises a change notification.
 */
using Raylib.Multidrop.engine;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Xml.Serialization;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// Serializable settings of one serial (RS232/RS485, optionally multidrop) device connection.
    /// </summary>
    [Serializable]
    public class SerialPortConfiguration : DataModelCommons, ISerialPortConfiguration
    {
        /// <summary>
        /// Backing field, so that the Name setter raises a notification only when the value really
        /// changes.
        /// </summary>
        private string name;
        public Guid ObjectID { get; set; }
        public string Name
        {
            get { return name; }
            set { if (name != value) { name = value; TriggerPropertyChanged(nameof(Name)); } }
        }
        public string Description { get; set; }
        /// <summary>
        /// The interface type, by which SessionFactory recognises serial configurations.
        /// </summary>
        public Type Type { get { return typeof(ISerialPortConfiguration); } }
        public bool Record { get; set; }
        public int PollInterval { get; set; }
        public int PollPause { get; set; }
        public bool MonitorDeviceStatus { get; set; }
        public string ReadLineTerminator { get; set; }
        public string WriteLineTerminator { get; set; }

        public string Serialnumber { get; set; }
        public string DeviceUID { get; set; }
        public List<Tuple<int, string, string>> ConnectedHeadFingerPrints { get; set; }

        /// <summary>
        /// One port is one physical interface, whatever its settings.
        /// </summary>
        public string PhysicalInterfaceKey { get { return PortName; } }

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }
        /// <summary>
        /// Encoding is skipped by XML serialization, so a loaded configuration keeps the ASCII that
        /// the constructor sets.
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding { get; set; }
        public int ReadTimeOut { get; set; }
        public int WriteTimeOut { get; set; }

        public bool MultidropEnabled { get; set; }
        public int MultidropAddress { get; set; }
        /// <summary>
        /// The baud rate is found by trying the rates until the device answers.
        /// </summary>
        public bool BaudRateAutodetect { get; set; }

        /// <summary>
        /// These base defaults run first, and subclass constructors overwrite them afterwards; for
        /// example, the HART constructor resets the baud rate to 1200 and the parity to odd.
        /// </summary>
        public SerialPortConfiguration()
        {
            ObjectID = Guid.NewGuid();
            DeviceUID = string.Empty;
            Serialnumber = string.Empty;
            ConnectedHeadFingerPrints = new List<Tuple<int, string, string>>();
            MonitorDeviceStatus = true;
            ReadLineTerminator = WriteLineTerminator = "\r\n";
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Encoding = Encoding.ASCII;
            ReadTimeOut = WriteTimeOut = 500;
        }

        public static SerialPortConfiguration DefaultConfiguration()
        {
            return withDefaults(new SerialPortConfiguration());
        }

        /// <summary>
        /// Generic, so that a subclass factory gets back its own type. PortName must be set before
        /// Name, because Name copies it, which gives "COM1" for both.
        /// </summary>
        protected static T withDefaults<T>(T config) where T : SerialPortConfiguration
        {
            config.PortName = "COM1";
            config.Name = config.PortName;
            config.Description = "Unconfigured Default";
            config.PollInterval = 100;
            return config;
        }

        /// <summary>
        /// Timeouts are in milliseconds. The port's NewLine comes from the read terminator only.
        /// </summary>
        public void Apply(SerialPort sp)
        {
            sp.PortName = PortName;
            sp.BaudRate = BaudRate;
            sp.DataBits = DataBits;
            sp.Parity = Parity;
            sp.StopBits = StopBits;
            sp.DtrEnable = DtrEnable;
            sp.RtsEnable = RtsEnable;
            sp.Encoding = Encoding;
            sp.ReadTimeout = ReadTimeOut;
            sp.WriteTimeout = WriteTimeOut;
            sp.NewLine = ReadLineTerminator;
        }

        /// <summary>
        /// MemberwiseClone shares ObjectID and Encoding with the original. The fingerprint list is
        /// copied, so adding to the clone's list leaves the original unchanged, while the tuples
        /// themselves are shared.
        /// </summary>
        public object DeepClone()
        {
            SerialPortConfiguration clone = (SerialPortConfiguration)MemberwiseClone();
            clone.ConnectedHeadFingerPrints = new List<Tuple<int, string, string>>(ConnectedHeadFingerPrints);
            return clone;
        }

        /// <summary>
        /// Orders by ObjectID alone, so a clone compares as 0 against its original's ID.
        /// </summary>
        public int CompareTo(Guid other)
        {
            return ObjectID.CompareTo(other);
        }
    }
}
