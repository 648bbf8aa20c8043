using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using Raylib.Multidrop.model;
using System.IO.Ports;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// 	Class UDPCommunicationImp. Responsible for sustaining the UDP/IP communication. Basically utilizing the api
    /// of the .NET UdpClient class.
    ///	This class is a inheritance designed extension of the <see cref="TCPCommunicationImp"/> class.
    /// 	<example>
    /// 	<code>
    /// 		using(UDPCommunication ucom = thirdPartyUDPcommunicationImp())
    /// 		{
    ///				ucom.OpenConnection();
    ///				ucom.WriteLine(dataString);
    ///				string response = ucom.ReadLine();
    ///				ucom.CloseConnection();
    /// 		}
    /// 	</code>
    /// 	</example>
    /// </summary>
    public class UDPCommunicationImp : TCPCommunicationImp
    {
        private System.Net.Sockets.UdpClient _udpClient;
        /// <summary>
        /// 	Gets the UDP client.
        /// </summary>
        /// <value>
        /// 	The UDP client.
        /// </value>
        public UdpClient UdpClient { get { return (this._udpClient); } set { this._udpClient = value; } }
        private TimeSpan _receiveTimeout;
        /// <summary>
        /// 	Gets or sets the receive timeout. A UDPCommunication use the receive timeout instead of the 
        ///	ReadTimeout timespan property.
        /// </summary>
        /// <value>
        /// 	The receive timeout.
        /// </value>
        public TimeSpan ReceiveTimeout { get { return this._receiveTimeout; } set { this._receiveTimeout = value; } }

        public override string PhysicalInterfaceKey
        {
            get { return this.CommunicationConfiguration.PhysicalInterfaceKey; }
        }
        /// <summary>
        /// 	IP endpoint representation of the remote device
        /// </summary>
        /// <value>
        /// 	The remote ip end point.
        /// </value>
        private IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
        private UDPCommunicationImp() : base() { }
        /// <summary>
        /// 	Initializes a new instance of the <see cref="UDPCommunicationImp"/> class.
        /// </summary>
        /// <param name='conf'>
        /// 	Conf.
        /// </param>
        public UDPCommunicationImp(EthernetConfiguration conf) :
            base(conf)
        {
            // Set once from ReadTimeout. Later changes to ReadTimeout do not update it.
            this._receiveTimeout = TimeSpan.FromMilliseconds(ReadTimeout);
        }

        public override bool OpenConnection()
        {
            if(IsOpen()) return false;
            // The client is connected to the target, so Receive only accepts datagrams from that
            // endpoint. A null target throws here, unlike the TCP check.
            this._udpClient = new UdpClient(this._target.Address.ToString(), this._target.Port);
            _udpClient.DontFragment = true;
            this._udpClient.Client.ReceiveTimeout = ReadTimeout;
            this._udpClient.Client.SendTimeout = ReadTimeout;
            this.CurrentPortState = PortState.OPEN;
            return true;
        }

        public override bool CloseConnection()
        {
            if(this.CurrentPortState == PortState.CLOSED) return false;
            this._udpClient.Close();
            this._udpClient = null;
            this.CurrentPortState = PortState.CLOSED;
            return true;
        }

        public override void WriteLine(String line)
        {            
            // Each line goes out as one ASCII datagram with CRLF appended.
            byte[] rawCommand = ASCIIEncoding.ASCII.GetBytes(line + "\r\n");
            _udpClient.Send(rawCommand, rawCommand.Length);
        }

        public override string ReadLine()
        {
            try
            {
                string result = String.Empty;
                do
                {
                    byte[] receivedData = null;
                    // Receive overwrites _target with the sender's endpoint.
                    receivedData = _udpClient.Receive(ref _target);
                    // The last two bytes are assumed to be the line ending. A datagram shorter
                    // than two bytes makes the count negative and throws.
                    result = ASCIIEncoding.ASCII.GetString(receivedData,0, receivedData.Length-2);      
                }
                while(result == string.Empty);
                return result;
            }
            catch(SocketException)
            {
                // Socket errors, including a receive timeout, are reported as TimeoutException.
                throw new TimeoutException("Socket timed out");
            }
            catch(Exception)
            {
                throw;
            }
        }
    }
}
