using System;
using System.IO;
using System.IO.Ports;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// 	Class SerialPortCommunicationImp. The serial sibling of <see cref="TCPCommunicationImp"/>: opens the configured
    /// port and exchanges command lines with its read and write timeouts. Multidrop addresses are already part of the
    /// lines, as AsciiProtocol builds them.
    /// </summary>
    public class SerialPortCommunicationImp : ICommunication, IDisposable, IPhysicalDeviceID
    {
        private SerialPort _serialPort;

        public ISerialPortConfiguration Config { get; private set; }
        public string Name { get { return Config.Name; } set { Config.Name = value; } }
        public ProtocolType Type { get { return ProtocolType.Serial; } }
        public IConnectionConfiguration CommunicationConfiguration { get { return Config; } }
        public string PhysicalInterfaceKey { get { return Config.PhysicalInterfaceKey; } }
        public SerialPort SerialPort { get { return _serialPort; } }

        public SerialPortCommunicationImp(ISerialPortConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("Null passed to SerialPortCommunicationImp constructor");
            }
            Config = config;
        }

        /// <summary>
        /// 	The port takes the configuration as it is at opening time. False if it is open already or cannot be opened.
        /// </summary>
        public bool OpenConnection()
        {
            if (IsOpen())
            {
                return false;
            }
            _serialPort = new SerialPort();
            Config.Apply(_serialPort);
            try
            {
                _serialPort.Open();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                _serialPort.Dispose();
                _serialPort = null;
                return false;
            }
            return true;
        }

        public bool CloseConnection()
        {
            if (!IsOpen()) return false;
            _serialPort.Close();
            return true;
        }

        public bool IsOpen()
        {
            return _serialPort != null && _serialPort.IsOpen;
        }

        /// <summary>
        /// 	Empty lines are skipped; a reply missing for ReadTimeOut throws TimeoutException.
        /// </summary>
        public string ReadLine()
        {
            string result;
            do
            {
                result = _serialPort.ReadLine();
            } while (result == string.Empty);
            return result;
        }

        public void WriteLine(string line)
        {
            _serialPort.Write(line + Config.WriteLineTerminator);
        }

        /// <summary>
        /// 	Takes a configuration of the same port; an open port gets its new baud rate and timeouts at once.
        /// </summary>
        /// <exception cref="ArgumentException">The replacement configuration is for another port.</exception>
        public void UpdateConfiguration(IConnectionConfiguration newConf)
        {
            if (Config.PhysicalInterfaceKey != newConf.PhysicalInterfaceKey)
            {
                throw new ArgumentException("the provided configuration does not have the correct physical key");
            }
            Config = (ISerialPortConfiguration)newConf;
            if (IsOpen())
            {
                _serialPort.BaudRate = Config.BaudRate;
                _serialPort.ReadTimeout = Config.ReadTimeOut;
                _serialPort.WriteTimeout = Config.WriteTimeOut;
            }
        }

        public void Dispose()
        {
            CloseConnection();
            if (_serialPort != null)
            {
                _serialPort.Dispose();
                _serialPort = null;
            }
        }
    }
}
