using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.exceptions;
using Raylib.Multidrop.model;
using Raylib.Multidrop.engine;
using System.Globalization;

namespace Raylib.Multidrop.components
{
    /// <summary>
    /// Wraps one device link (serial, HART or Ethernet) and adds polling and setting by command
    /// name, resolved through the command listing of the established device and the current
    /// protocol head ID.
    /// </summary>
    public class GenericDeviceInterface : IGenericDeviceInterface, ICommunication, IPhysicalDeviceID
    {
        private enum InterfaceConfiguration { SERIAL, ETHERNET }

        private InterfaceConfiguration _config_state;
        private Boolean _autoDetectBaudrate = false;

        /// <summary>
        /// The configuration for connecting to the device. it may be a 
        /// <see cref="SerialPortConfiguration">SerialPortConfiguration</see> or a
        /// <see cref="EthernetConfiguration">EthernetConfiguration</see>
        /// </summary>
        private IConnectionConfiguration _communicationConfig;

        /// <summary>
        /// Provides wrappers around means of communication with the devices
        /// </summary>
        private ICommunication _comInterface;
        private EstablishedDevice _device;
        private AsciiProtocol _protocol;
        private Boolean _autoselectHeadID = false;

        /// <summary>
        /// This is a reference to the first listing of available commands
        /// for the device as provided by Device Query command 87 (T87)
        /// </summary>
        private IEnumerable<CommandDeclaration> firstAvailableHeadQuery;
        public AsciiProtocol Protocol
        {
            set { _protocol = value; }
            get { return _protocol; }
        }

        public static bool ForceFallbackDevice = false;

        /// <summary>
        /// Replies are parsed with this invariant culture, so a device value like "12.5" reads the
        /// same whatever the desktop locale is.
        /// </summary>
        public static CultureInfo ci = (CultureInfo.InvariantCulture.Clone() as CultureInfo);

        protected GenericDeviceInterface()
        {

        }

        protected GenericDeviceInterface(bool autoselectHeadID)
        {
            _autoselectHeadID = autoselectHeadID;
        }

        /// <summary>
        /// Should be used in a using block so that Dispose() releases the underlying communication interface.
        /// </summary>
        /// <param name="iface">An already created communication interface; it is not disposed by this instance.</param>
        /// <param name="device">The device established on that interface.</param>
        internal GenericDeviceInterface(ICommunication iface, EstablishedDevice device)
        {
            // The caller owns this interface, so Dispose only drops the reference here and never
            // closes or disposes it.
            doNotDisposeCommunicationInterface = true;
            _device = device;
            _comInterface = iface;
            _communicationConfig = iface.CommunicationConfiguration;
            _protocol = new AsciiProtocol();
            // The multidrop address is applied only when the existing interface carries a serial
            // configuration with multidrop switched on.
            if (_communicationConfig is SerialPortConfiguration &&
            (_communicationConfig as SerialPortConfiguration).MultidropEnabled)
            {
                _protocol.MultidropAddress = (_communicationConfig as SerialPortConfiguration).MultidropAddress;
            }

        }

        /// <summary>
        /// Should be used in a using block so that Dispose() closes the underlying COM port.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="autoselectHeadID">Dynamically select a device head ID.  You can manually specify device head ID if needed.</param>
        public GenericDeviceInterface(SerialPortConfiguration config, bool autoselectHeadID = false)
        {
            // protocol selection.
            _protocol = new AsciiProtocol();


            _communicationConfig = config;
            _autoselectHeadID = autoselectHeadID;

            //initialize multidrop
            if (config.MultidropEnabled)
            {
                _protocol.MultidropAddress = config.MultidropAddress;
            }
            // This only stores the configuration; no port is opened until Connect is called.
            installSerialPortConfiguration(config, config.BaudRateAutodetect);
        }

        /// <summary>
        /// A HART configuration is treated as serial, but Connect casts it to
        /// ISerialPortConfiguration, so it needs that interface to build a port.
        /// </summary>
        public GenericDeviceInterface(HartPortConfiguration config, bool autoselectHeadID = false)
        {
            // protocol selection...
            _protocol = new AsciiProtocol();

            _communicationConfig = config;
            _autoselectHeadID = autoselectHeadID;

            //initialize multidrop mode if necessary
            if (config.MultidropEnabled)
            {
                _protocol.MultidropAddress = config.MultidropAddress;
            }
            this._communicationConfig = config;
            this._autoDetectBaudrate = config.BaudRateAutodetect;
            this._config_state = InterfaceConfiguration.SERIAL;
        }


        public GenericDeviceInterface(SerialPortConfiguration config, int headID)
        {
            _protocol = new AsciiProtocol();
            _communicationConfig = config;
            Protocol.HeadID = headID;

            _autoDetectBaudrate = config.BaudRateAutodetect;

            if (config.MultidropEnabled)
            {
                _protocol.MultidropAddress = config.MultidropAddress;
            }
            installSerialPortConfiguration(config, _autoDetectBaudrate);
        }

        /// <summary>
        /// Chains with head ID -1, which Get and Set pass through without checking against the
        /// device's assigned heads.
        /// </summary>
        public GenericDeviceInterface(EthernetConfiguration config, bool autoselectHeadID = false) :
            this(config, -1)
        {
            _autoselectHeadID = autoselectHeadID;
        }

        public GenericDeviceInterface(EthernetConfiguration config, int headID)
        {
            _protocol = new AsciiProtocol();
            Protocol.HeadID = headID;
            _communicationConfig = config;
            _autoDetectBaudrate = false;
            _config_state = InterfaceConfiguration.ETHERNET;

        }

        private void installSerialPortConfiguration(SerialPortConfiguration config, Boolean autoDetectBaudRate, int multidropID)
        {
            // With a multidrop ID of zero or below, nothing is installed and the configuration
            // state stays at its default.
            if (multidropID > 0)
            {
                installSerialPortConfiguration(config, autoDetectBaudRate);
            }
        }

        private void installSerialPortConfiguration(SerialPortConfiguration config, Boolean autoDetectBaudRate)
        {
            this._communicationConfig = config;
            this._autoDetectBaudrate = autoDetectBaudRate;
            this._config_state = InterfaceConfiguration.SERIAL;
        }

        /// <summary>
        /// Always reports success; with autoselect off, the head ID given at construction is kept
        /// unchanged.
        /// </summary>
        private Boolean setHeadID()
        {
            if (_autoselectHeadID)
            {
                Protocol.HeadID = _device.GetFirstAvailableHeadId();
            }
            return true;
        }

        private Boolean establishDevice()
        {
            if (_comInterface.OpenConnection())
            {
                this._device = new EstablishedDevice();
                var result = this._device.EstablishConnection(_comInterface);

                // Waits at most 5 seconds; a handshake still running then counts as failed.
                if (!result.Wait(5000) || !result.Result)
                {
                    // On a failed handshake the device is cleared and the link closed, so the next
                    // Connect establishes the device again.
                    _device = null;
                    _comInterface.CloseConnection();
                    return false;
                }
               
                return true;
            }
            return false;
        }

        private Boolean isConnected()
        {
            return _comInterface != null && _comInterface.IsOpen();
        }

        /// <summary>
        /// Returns true only when a connection is opened or reopened by this call; a link that is
        /// already open gives false.
        /// </summary>
        public bool Connect()
        {
            // pervent opening  an already open port.
            if (_comInterface != null && !_comInterface.IsOpen())
            {
                // A link whose handshake failed is established again when it is reopened.
                return _device != null ? _comInterface.OpenConnection() : establishDevice() && setHeadID();
            }
             else if(_comInterface != null)
            {
                return false;
            }
            switch (_config_state)
            {
                case InterfaceConfiguration.SERIAL:
                    _comInterface = new SerialPortCommunicationImp(_communicationConfig as ISerialPortConfiguration);
                    if (_autoDetectBaudrate)
                    {
                        // The serial port is wrapped, so detection tries rates with a 1000 ms
                        // timeout and polls through the same protocol.
                        _comInterface = new AutoDetectBaudRate((_comInterface as SerialPortCommunicationImp), 1000, this.Protocol);
                    }
                    // OpenConnection here is only reached when the new interface already reports
                    // itself open; a closed one is left for establishDevice to open.
                    if ( !_comInterface.IsOpen() || _comInterface.OpenConnection() )
                     {
                         if (establishDevice())
                         {
                             return setHeadID();
                         }
                     }
                    return false;

                case InterfaceConfiguration.ETHERNET:
                    if ((_communicationConfig as EthernetConfiguration).UDP)
                    {
                        _comInterface = new UDPCommunicationImp(_communicationConfig as EthernetConfiguration);
                    }
                    else
                    {
                        _comInterface = new TCPCommunicationImp(_communicationConfig as EthernetConfiguration);
                    }
                     if ( !_comInterface.IsOpen() || _comInterface.OpenConnection() ) 
                     {
                         if (establishDevice())
                         {
                             return setHeadID();
                         }
                     }
                     return false;
                      
                default:
                    return false;
            }
        }
        public Boolean Disconnect()
        {
            if (isConnected())
            {
                return _comInterface.CloseConnection();
            }
            return false;
        }

        public virtual string Get(String cmd)
        {
            if (_comInterface.IsOpen())
            {
                _comInterface.WriteLine(_protocol.PollString(cmd));
                return _comInterface.ReadLine();
            }
            throw new InvalidOperationException("port is closed");
        }

        /// <summary>
        /// Polls the device for the command using the head ID currently set on the protocol.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public virtual String Get(CommandName cmd)
        {
            return this.Get(cmd, Protocol.HeadID);
        }

        /// <summary>
        /// When this version of Get is used. The protocol for this communication will be temporarily affected by the head ID specified but continued casts will continue with the head id last specified
        /// in communications or as a fallback to the device head id.
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="headID"></param>
        /// <returns></returns>
        /// <exception cref="UnknownDeviceCommandException"></exception>
        public virtual String Get(CommandName commandName, int headID)
        {
            // The head ID is set before any check and stays set after the call, so later
            // Get(CommandName) calls reuse it.
            Protocol.HeadID = headID;

            if (headID != -1 && _device != null && !_device.IsHeadIDAssigned(headID))
            {
                // An unassigned head resets the protocol to -1 before throwing, so later calls do
                // not go on with the rejected ID.
                Protocol.HeadID = -1;
                throw new HeadIDNotAssignedException("Head id:" + headID + " is not assigned");
            }
            if (_comInterface.IsOpen())
            {
                try
                {
                    // Any failure here is swallowed, and the listing from an earlier call is kept,
                    // so a stale listing may be used.
                    firstAvailableHeadQuery = _device.GetCommandListBoxAndHead(headID);
                }
                catch (Exception)
                {
                }
                if (firstAvailableHeadQuery == null)
                {
                    throw new Exception("No commands found for connected device");
                }
                CommandDeclaration qcmd = firstAvailableHeadQuery.FirstOrDefault(o => ((o.cmd_id) == commandName));
                if (qcmd == null)
                {
                    throw new UnknownDeviceCommandException("Device does not support specified command:" + commandName);
                }

                // The name is turned into the device's ASCII command before polling, since the
                // wire protocol only knows that string.
                _comInterface.WriteLine(_protocol.PollString((qcmd.ascii_cmd.Value)));
                return _comInterface.ReadLine();
            }
            else
            {
                throw new Exception("Device not connected exception.");
            }

        }


        public virtual String Set(String cmd, String value)
        {
            if (_comInterface.IsOpen())
            {
                // An empty value sends a plain set command with no argument; a null value throws
                // here.
                if (value.Length > 0)
                {
                    _comInterface.WriteLine(_protocol.SetString(cmd, value));
                }
                else { _comInterface.WriteLine(_protocol.Set(cmd)); }
                return _comInterface.ReadLine();
            }
            throw new InvalidOperationException("com port is closed");
        }

        public virtual String Set(CommandName cmd, String value)
        {
            return this.Set(cmd, value, Protocol.HeadID);
        }

        public virtual String Set(CommandName commandName, String value, int headID)
        {
            Protocol.HeadID = headID;

            if (headID != -1 && _device != null && !_device.IsHeadIDAssigned(headID))
            {
                Protocol.HeadID = -1;
                throw new HeadIDNotAssignedException("Head id:" + headID + " is not assigned");
            }

            if (_comInterface.IsOpen())
            {
                try
                {
                    firstAvailableHeadQuery =  _device.GetCommandListBoxAndHead( headID);
                }
                catch (Exception)
                {
                }
                if (firstAvailableHeadQuery == null)
                {
                    throw new Exception("No commands found for connected device");
                }
                CommandDeclaration qcmd = firstAvailableHeadQuery.FirstOrDefault(o => ((o.cmd_id) == commandName));
                if (qcmd == null)
                {
                    throw new UnknownDeviceCommandException("Device does not support specified command:" + commandName);
                }
                // Goes on through the string overload, which checks the port again and reads one
                // reply line.
                return this.Set(qcmd.ascii_cmd.Value, value);
            }
            throw new InvalidOperationException("com port is closed");
        }

        /// <param name="commandInfoText">The command description</param>
        /// <param name="cmd">the command as sent to the device</param>
        /// <exception cref="DeviceCommunicationError">if a response could not be understood. </exception>
        public virtual int GetIntFromDevice(string commandInfoText, CommandName cmd)
        {
            return GetIntFromDevice(commandInfoText, GetCommandString(cmd));
        }

        /// <param name="commandInfoText">The command description</param>
        /// <param name="cmd">the command as sent to the device</param>
        /// <exception cref="DeviceCommunicationError">if a response could not be understood. </exception>
        public virtual int GetIntFromDevice(string commandInfoText, string cmd)
        {
            //empty result...
            string result = "no result";

            // Get throws when the port is closed, so the "no result" placeholder is never what
            // gets parsed.
            result = Get(cmd);

            int value;
            if (ExtractAndParse(ref result, cmd, out value))
            {
                return value;
            }


            throw new DeviceCommunicationError(result);
        }


        /// <param name="cmd">the command as sent to the device</param>
        /// <exception cref="DeviceCommunicationError">if a response could not be understood. </exception>
        public virtual Double GetDoubleFromDevice(CommandName cmd)
        {
            return GetDoubleFromDevice(GetCommandString(cmd));
        }

        /// <param name="cmd">the command as sent to the device</param>
        /// <exception cref="DeviceCommunicationError">if a response could not be understood. </exception>
        public virtual Double GetDoubleFromDevice(string cmd)
        {

            //empty result...
            string result = "no result";

            result = Get(cmd);

            Double value;
            if (ExtractAndParse(ref result, cmd, out value))
            {
                return value;
            }


            throw new DeviceCommunicationError(result);
        }

        public virtual string GetStringFromDevice(string cmd)
        {
            String result = "no result";
            result = Get(cmd);


            if (Protocol.ExtractResult(ref result, cmd))
            {
                return result;
            }
            throw new DeviceCommunicationError(result);
        }
        /// <summary>
        /// Extracts and parses an integer value from a result string. when returning the function returns true if an int.TryParse succeeded.
        /// </summary>
        /// <param name="result">the result from a GET command: UD0:0000012345 or similar</param>
        /// <param name="cmd_string">the command as sent to the device</param>
        /// <param name="value">the output result of the parse</param>
        /// <returns></returns>
        public bool ExtractAndParse(ref string result, string cmd_string, out int value)
        {
             // On failure, the out value stays at int.MinValue when the extraction fails, so
             // callers must check the return value and not this number.
             value = int.MinValue;
               // ExtractResult strips the reply down to the value in place; the parse only runs
               // when that stripping succeeds.
               return Protocol.ExtractResult(ref result, cmd_string ) && this.ParseResult(result, out value);
        }
        /// <summary>
        /// Extracts and parses a double value from a result string. when returning the function returns true if a double.TryParse succeeded.
        /// </summary>
        /// <param name="result">the result from a GET command: UD0:0000012345 or similar</param>
        /// <param name="cmd_string">the command as sent to the device</param>
        /// <param name="value">the output result of the parse</param>
        /// <returns></returns>
        public bool ExtractAndParse(ref string result, string cmd_string, out double value)
        {
            value = double.MinValue;
               return Protocol.ExtractResult(ref result, cmd_string ) && this.ParseResult(result, out value);
        }

        public virtual string GetCommandString(CommandName cmd_name)
        {
            if (isConnected())
            {
                CommandDeclaration qcmd = null;
                try
                {

                    // Looks up the command for the current protocol head ID; a listing error is
                    // swallowed and surfaces as command not found.
                    qcmd = _device.GetCommandListBoxAndHead(Protocol.HeadID).FirstOrDefault(o => ((o.cmd_id) == cmd_name));
                }
                catch (Exception)
                {
                }
                //command was not found..
                if (qcmd == null) {
                    throw new UnknownDeviceCommandException("DeviceCommand not found in listing.");
                }
                return qcmd.ascii_cmd.Value;

            }
            throw new InvalidOperationException("com port is closed");
        }
        /// <summary>
        /// This function returns true if the string is parsed as a Double on the invariant culture
        /// </summary>
        /// <param name="result"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ParseResult(string result, out double value)
        {
            // NumberStyles.Any also takes thousands separators, currency signs and exponents, so
            // "1,234" parses as 1234.
            return Double.TryParse(result, NumberStyles.Any, GenericDeviceInterface.ci , out value);
        }
        public bool ParseResult(string result, out int value)
        {
            return Int32.TryParse(result,NumberStyles.Any,GenericDeviceInterface.ci , out value);
        }

        #region ICommunication Interface implementation
        public string Name
        {
            get
            {
                return _comInterface.Name;
            }
            set
            {
                _comInterface.Name = value;
            }
        }

        
        public ProtocolType Type
        {
            get { return _comInterface.Type; }

        }
        public IConnectionConfiguration CommunicationConfiguration
        {
            get { return _communicationConfig; }
        }
        #endregion ICommunication Interface implementation

        #region IPhysicalDeviceID Interface Implementation
        public string PhysicalInterfaceKey
        {
            get {
                return _comInterface.PhysicalInterfaceKey;
            }
        }
        #endregion IPhysicalDeviceID Interface Implementation

        #region ICommunication interface implemetation
        public bool OpenConnection()
        {
            return Connect();
        }
        public bool CloseConnection()
        {
            if (_comInterface != null)
            {
                return _comInterface.CloseConnection();
            }
            return false;
        }
        public string ReadLine()
        {
            return _comInterface.ReadLine();
        }
        public void WriteLine(string line)
        {
            _comInterface.WriteLine(line);
        }
        public void UpdateConfiguration(IConnectionConfiguration newConf)
        {
            // The new configuration is stored only for the same physical interface, but it is
            // still passed on to the live serial or TCP interface either way.
            if (CommunicationConfiguration.PhysicalInterfaceKey == newConf.PhysicalInterfaceKey)
            {
                _communicationConfig = newConf;
            }

            switch (_config_state)
            {
                case InterfaceConfiguration.SERIAL:
                    if (_comInterface is SerialPortCommunicationImp)
                    {
                        (_comInterface as SerialPortCommunicationImp).UpdateConfiguration(newConf);
                    }
                    break;
                case InterfaceConfiguration.ETHERNET:
                    // UDP interfaces are not given the new configuration.
                    if (_comInterface is TCPCommunicationImp)
                    {
                        (_comInterface as TCPCommunicationImp).UpdateConfiguration(newConf);
                    }
                    break;
            }
        }
        bool ICommunication.IsOpen()
        {
            return isConnected();
        }

        public void Dispose()
        {
            // Errors from closing or disposing are swallowed so Dispose never throws; the
            // reference is cleared only when the dispose succeeds.
            if (_comInterface != null && (!doNotDisposeCommunicationInterface))
            {
                try
                {
                    Disconnect();
                    _comInterface.Dispose();
                    _comInterface = null;
                }
                catch (Exception) { }
            }
            else if (doNotDisposeCommunicationInterface)
            {
                _comInterface = null;
            }
        }

        public SerialPort SerialPort
        {
            get { return _comInterface.SerialPort; }
        }

        public Boolean IsOpen
        {
            get
            {
                return _comInterface != null && this._comInterface.IsOpen();
            }
        }
        #endregion ICommunication interface implemetation

        public EstablishedDevice EstablishedDevice
        {
            get
            {
                return _device;
            }

            set
            {
                _device = value;
            }
        }

        private bool doNotDisposeCommunicationInterface = false;
    }

}
