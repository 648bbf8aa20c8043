using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Xml.Serialization;

namespace Raylib.Multidrop.components
{
    /// <summary>
    /// A serial link that finds its baud rate when opened: it tries the rates, from the highest
    /// down, until the device answers the identification query, then opens the port at that rate.
    /// Everything else is passed on to the wrapped link.
    /// </summary>
    public class AutoDetectBaudRate : ICommunication, IDisposable
    {
        protected SerialPortCommunicationImp _icom;
        protected AsciiProtocol _ap;
        protected int[] _baudrates = new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// Read timeout in ms for each try.
        /// </summary>
        protected int _timeout;

        public AutoDetectBaudRate(SerialPortCommunicationImp com, int timeout)
            : this(com, timeout, new AsciiProtocol())
        {
        }

        public AutoDetectBaudRate(SerialPortCommunicationImp com, int timeout, AsciiProtocol ap)
        {
            _icom = com;
            _timeout = timeout;
            _ap = ap;
        }

        public ISerialPortConfiguration Config { get { return _icom.Config; } }

        public bool OpenConnection()
        {
            if (_icom.IsOpen())
                return false;
            bool found = false;
            iterateBaudRates(ref found);
            // The configuration holds the rate that answered.
            return found && _icom.OpenConnection();
        }

        /// <summary>
        /// Returns the index into _baudrates of the rate that answered, -1 if none did.
        /// </summary>
        protected virtual int iterateBaudRates(ref bool found)
        {
            int baudratecounter = _baudrates.Length - 1;
            for (; baudratecounter >= 0; baudratecounter--)
            {
                _icom.Config.BaudRate = _baudrates[baudratecounter];
                using (ICommunication com = new SerialPortCommunicationImp(_icom.Config))
                {
                    if (com.OpenConnection())
                        found = tryConnection(com);
                }
                if (found)
                    break;
            }
            return baudratecounter;
        }

        /// <summary>
        /// Sends the identification query through _ap and accepts a reply that carries it.
        /// </summary>
        protected bool tryConnection(ICommunication com)
        {
            string cmd = identificationCommand();
            com.SerialPort.ReadTimeout = _timeout;
            try
            {
                com.WriteLine(_ap.PollString(cmd));
                string answer = com.ReadLine();
                return answer != null && _ap.ExtractResult(ref answer, cmd);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                return false;
            }
        }

        private string identificationCommand()
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("Raylib.Multidrop.devicedata.DeviceIdentificationCommands.xml"))
            {
                DeviceDeclaration declaration = (DeviceDeclaration)new XmlSerializer(typeof(DeviceDeclaration)).Deserialize(stream);
                return declaration.protocol[0].cmd.First(c => c.cmd_id == CommandName.Unitidentification).ascii_cmd.Value;
            }
        }

        #region ICommunication passed on to the serial link
        public string Name { get { return _icom.Name; } set { _icom.Name = value; } }
        public ProtocolType Type { get { return _icom.Type; } }
        public IConnectionConfiguration CommunicationConfiguration { get { return _icom.CommunicationConfiguration; } }
        public string PhysicalInterfaceKey { get { return _icom.PhysicalInterfaceKey; } }
        public SerialPort SerialPort { get { return _icom.SerialPort; } }
        public bool IsOpen() { return _icom.IsOpen(); }
        public bool CloseConnection() { return _icom.CloseConnection(); }
        public void WriteLine(string line) { _icom.WriteLine(line); }
        public string ReadLine() { return _icom.ReadLine(); }
        public void UpdateConfiguration(IConnectionConfiguration newConf) { _icom.UpdateConfiguration(newConf); }
        public void Dispose() { _icom.Dispose(); }
        #endregion
    }
}
