using System;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Linq;
using Raylib.Multidrop.model;
using System.IO.Ports;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// 	Class TCPCommunicationImp. Responsible for maintaining the communication to a network device
    /// based on TCP/IP. This implements the ICommunication interface as well as IDisposable to easily bind the communication
    /// to using blocks.
    /// 	<example>
    /// 	<code>
    /// 		using(TCPCommunicationImp tcom = thirdPartyTCPcommunicationImp())
    /// 		{
    ///				tcom.OpenConnection();
    ///				tcom.WriteLine(dataString);
    ///				string response = tcom.ReadLine();
    ///				tcom.CloseConnection();
    /// 		}
    /// 	</code>
    /// 	</example>
    /// </summary>
    public class TCPCommunicationImp : ICommunication, IDisposable, IPhysicalDeviceID
    {
        #region private state and communication variables
        private int _readTimeout = 500;
        private int _writeTimeout = 500;
        private int _connectTimeout = 500;
        protected IPEndPoint _target;
        private Stream stream;
        private PortState _portState;
        private TcpClient _tcpclient;
        private StreamReader _sr;
        private StreamWriter _sw;
        #endregion
        #region helper types
        protected enum PortState { CLOSED, OPEN }
        #endregion
        #region Stream / tcp communication socket properties
        protected Stream ClientStream { get; set; }
        #endregion
        #region communication properties
        /// <summary>
        /// 	response timeout
        /// </summary>
        /// <value>
        /// 	readtimeout in milliseconds.
        /// </value>
        public int ReadTimeout { get { return _readTimeout; } set { _readTimeout = value; } }
        /// <summary>
        /// 	Gets or sets the write timeout.
        /// </summary>
        /// <value>
        /// 	the write timeout.
        /// </value>
        public int WriteTimeout { get { return _writeTimeout; } set { _writeTimeout = value; } }
        /// <summary>
        /// 	Gets or sets the connect timeout.
        /// </summary>
        /// <value>
        /// 	connect timeout.
        /// </value>
        public int ConnectTimeout { get { return _connectTimeout; } set { _connectTimeout = value; } }
        protected PortState CurrentPortState { get { return _portState; } set { _portState = value; } }
        /// <summary>
        /// 	Gets or sets the target.
        /// </summary>
        /// <value>
        /// 	The target.
        /// </value>
        public IPEndPoint Target { get { return (this._target); } set { this._target = value; } }
        /// <summary>
        /// 	Gets or sets the name.
        /// </summary>
        /// <value>
        /// 	The name.
        /// </value>
        public String Name { get; set; }
        /// <summary>
        /// 	Gets the type.
        /// </summary>
        /// 		ProtocolType.Ethernet
        public model.ProtocolType Type { get { return model.ProtocolType.Ethernet; } }

        /// <summary>
        /// 	Gets or sets the communication configuration.
        /// </summary>
        /// <value>
        /// 	The communication configuration.
        /// </value>
        public IConnectionConfiguration CommunicationConfiguration { get; protected set; }

        /// <summary>
        ///  Physical access key that is used to identify if the communciation points to the same physical interface
        /// </summary>
        /// <value><see cref="IPhysicalDeviceID"/></value>
        public virtual string PhysicalInterfaceKey { get { return this.CommunicationConfiguration.PhysicalInterfaceKey; } }
        #endregion
        #region constructors

        public TCPCommunicationImp()
        {
        }
        /// <summary>
        /// 	Initializes a new instance of the <see cref="TCPCommunicationImp"/> class.
        /// </summary>
        /// <param name='conf'>
        /// 	Conf. Configuration of the communication.
        /// </param>
        public TCPCommunicationImp(EthernetConfiguration conf)
        {
            if(conf == null)
            {
                throw new ArgumentNullException("Null passed to TCPCommunicationImp constructor");
            }
            this.Target = conf.Target;
            this.ReadTimeout = conf.ReadTimeout;
            this.WriteTimeout = conf.WriteTimeOut;
            this.ConnectTimeout = conf.ConnectTimeout;
            this.Name = conf.Name;
            this.CommunicationConfiguration = conf;
        }
        #endregion
        #region port/channel establishment methods
        /// <summary>
        /// 	Opens the connection.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this connection was opened with specified configuration
        /// false otherwise.
        /// </returns>
        public virtual bool OpenConnection()
        {
            if(IsOpen() || _target == null)
            {
                return false;
            }
            // Connect runs asynchronously and is bounded by ConnectTimeout. A timed-out attempt is
            // dropped without closing the client.
            this._tcpclient = new TcpClient();
            _tcpclient.ReceiveTimeout = this._readTimeout;
            // The send timeout also uses the read timeout. WriteTimeout is stored but not applied
            // here.
            _tcpclient.SendTimeout = this._readTimeout;
            IAsyncResult asyncTCPConnect = _tcpclient.ConnectAsync(this._target.Address, this._target.Port);
            bool success = asyncTCPConnect.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(_connectTimeout));
            if(!success)
            {
                this._tcpclient = null;
                return false;
            }

            try
            {
                stream = _tcpclient.GetStream();
                _sr = new StreamReader(stream);
                _sw = new StreamWriter(stream);
                // The port only counts as open after the reader and writer exist, so IsOpen
                // implies both are set.
                this._portState = PortState.OPEN;
            }
            catch(Exception)
            {
                this._tcpclient.Close();
                this._tcpclient = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 	Closes the connection.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> close is successful. <c>false</c> otherwise.
        /// </returns>

        public virtual bool CloseConnection()
        {
            if(IsOpen() == false) return false;
            // Closing the client leaves the reader, writer and stream fields set. Dispose releases
            // them.
            _tcpclient.Close();
            _portState = PortState.CLOSED;
            return true;
        }
        /// <summary>
        /// 	Determines whether the port is open.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if port is open; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOpen()
        {
            return (_portState == PortState.OPEN);
        }
        #endregion
        #region write and receive byte streams methods
        /// <summary>
        /// 	Reads a string from the communication device.
        /// </summary>
        /// <returns>
        /// 	String response.
        /// </returns>
        public virtual string ReadLine()
        {
            string result = String.Empty;
            // Empty lines are skipped. A null result from end of stream ends the loop and is
            // returned.
            do
            {
                result = _sr.ReadLine();
            } while(result == string.Empty);
            return result;
        }
        /// <summary>
        /// 	Writes a string to the communication device.
        /// </summary>
        /// <param name='line'>
        /// 	line. Command string for the device.
        /// </param>
        /// 
        public virtual void WriteLine(string line)
        {
            _sw.WriteLine(line);
            _sw.Flush();
        }

        #endregion
        #region memory management
        /// <summary>
        /// 	Dispose the communication instance. Closes all active resources and frees system memory.
        /// </summary>
        public virtual void Dispose()
        {
            CloseConnection();
            if(this._sr != null)
            {
                this._sr.Dispose();
                this._sr = null;
            }

            if(this._sw != null)
            {
                this._sw.Dispose();
                this._sw = null;
            }

            if(this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
        }
        #endregion
        #region configuration methods
        /// <summary>
        /// 	Updates the configuration. Overwrites or updates many of the previously set communication parameters such
        /// as Baudrate, Addresses, IP-addresses and many more.
        /// </summary>
        /// <param name='newConf'>
        /// 	<see cref="IConnectionConfiguration" />
        /// </param>
        /// <exception cref="ArgumentException">The replacement configuration items PhysicalInterfaceKey has to be equal to previous set one.</exception>
        public void UpdateConfiguration(IConnectionConfiguration newConf)
        {
            // A configuration can only be replaced by one for the same physical interface. The
            // cast throws if it is not an EthernetConfiguration.
            if (this.CommunicationConfiguration.PhysicalInterfaceKey == newConf.PhysicalInterfaceKey)
            {
                EthernetConfiguration conf = (EthernetConfiguration)newConf;
                this.CommunicationConfiguration = conf;
                this.ReadTimeout = conf.ReadTimeout;
                this.WriteTimeout = conf.WriteTimeOut;
                this.ConnectTimeout = conf.ConnectTimeout;
                // Target is not updated, so a changed endpoint has no effect on this instance.
                this.Name = conf.Name;
                return;
            }
            throw new ArgumentException("the provided configuration does not have the correct physical key");
        }
        #endregion

        /// <summary>
        /// 	returns the serial port type
        /// </summary>
        /// <value>
        /// null
        /// </value>
        public SerialPort SerialPort
        {
            get { return null; }
        }
    }
}
