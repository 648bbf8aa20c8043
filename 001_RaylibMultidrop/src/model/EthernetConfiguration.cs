using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace Raylib.Multidrop.model {
	/// <summary>
	/// Serializable configuration for one Ethernet device connection; the endpoint is rebuilt from
	/// the stored address string and port rather than serialized directly.
	/// </summary>
	[Serializable]
	public class EthernetConfiguration : DataModelCommons, IConnectionConfiguration, IComparable<Guid>, IConnectionConfigurationReadonly, ILastKnowDeviceIdentificationData, engine.IPhysicalDeviceID
	{
		#region Properties
		private string _name;
		public string Name
		{ get { return this._name; }
		  set {
				if (this._name != value) {
					this._name = value;
					this.TriggerPropertyChanged(GetPropertyName(() => this.Name));
				}
		    }
		}
		public string Description { get; set; }
		public Type Type { get { return this.GetType(); } }
        public bool Record { get; set; }
		/// <summary>
		/// Ethernet TCP/UDP
		/// </summary>
		[XmlIgnore]
		public IPEndPoint Target {
			get{
                 // The endpoint is built lazily and only once both an address and a positive port
                 // exist; until then this returns null.
                 if (_ipEndpoint==null &IPv4Address!=null && Port>0)
                {
                    _ipEndpoint = new IPEndPoint(IPAddress.Parse(IPv4Address), Port);
                }
		return _ipEndpoint;}
			// Stores only the IPv4 string and port and clears the cached endpoint, so the next get
			// rebuilds it from those values.
			set{
                _port = value.Port;
                _ipv4address = value.Address.MapToIPv4().ToString();
                _ipEndpoint = null;
			}
		}
		//When the IPAddress.Any is loaded from XML the address is binarybased on the 'current' IP-Stack, thus losing the correct address.
		//This is a simple workaround to remember the string value of the address, so that this value can be reloaded.
		private string _ipv4address;
		private IPEndPoint _ipEndpoint;
		public string IPv4Address {
			get { return _ipv4address; }
			set {
				_ipv4address = value;

                // Keeps an already built endpoint in step with the new address; IPAddress.Parse
                // throws on a null or malformed string in that case.
                if (_ipEndpoint != null)
                {
                    _ipEndpoint.Address = IPAddress.Parse(value );
                }
            }
		}
		private int _port;
		public int Port {
			get { return _port; }
			set {
				_port = value;
                // Updates the cached endpoint in place; if none exists yet, the next Target get
                // builds one.
                if (_ipEndpoint != null)
                {
                    _ipEndpoint.Port = value;
                }
			}
		}
		// End Properties
		//Other params
	    public int WriteTimeOut { get; set; }
	    public int ReadTimeout { get; set; }
	    public int ConnectTimeout { get; set; }
	    public Guid ObjectID { get; set; }
		/// <summary>
		/// Interval between each device queried for data, OR if only one sensor this controls hwo frequently it is polled for data
		/// </summary>
		private int _pollInterval;
		public int PollInterval {
            get {
                return _pollInterval;
            }
            set {
                _pollInterval = value;
			}
		}
        /// <summary>
        /// Interval between each device queried for data, OR if only one sensor this controls hwo frequently it is polled for data
        /// </summary>
        public int PollPause { get; set; }
        public bool UDP { get; set; }
        
        public string Serialnumber { get; set; }
        public string DeviceUID { get; set; }
        public List<Tuple<int, string, string>> ConnectedHeadFingerPrints { get; set; }
        public bool MonitorDeviceStatus { get; set; }

        /// <summary>
        /// Because both TCP and UDP can be used on the same Ethernet adapter, we added the protocol to the key
        /// so both TCP-Adapters and UDP-Adapters can be created and used.
        /// </summary>
        public string PhysicalInterfaceKey
        {
            // Without a Target (address unset or port zero) the key is built from the stored
            // address and port in the same form.
            get { return (this.Target != null ? this.Target.ToString() : this.IPv4Address + ":" + this.Port) + (this.UDP ? "UDP" : "TCP"); }
        }

        /// <summary>
        /// Every instance gets a fresh ObjectID; a deserialized value overwrites it afterwards.
        /// </summary>
        public EthernetConfiguration() : base() {
			this.ObjectID = Guid.NewGuid();
			this.UDP = false;
            this.DeviceUID = String.Empty;
            this.Serialnumber = String.Empty;
            this.ConnectedHeadFingerPrints = new List<Tuple<int, string, string>>();
            this.MonitorDeviceStatus = true;
        }

		//Return a simple predefiend Configuration, usefull if XML file is corrupt or deleted
		internal static EthernetConfiguration DefaultConfiguration()
		{
			// Port is left at zero, so Target stays null for this default until a port is
			// assigned.
			EthernetConfiguration config = new EthernetConfiguration();
            config.ConnectTimeout = 250;
            config.ReadTimeout = 250;
            config.WriteTimeOut = 250;
            config.Name = "Localhost";
            config.Description = "Unconfigured Default";
            config.IPv4Address =  IPAddress.Loopback.ToString();
		    config.UDP = false;
            return config;
		}
        #endregion
        /// <summary>
        /// Compares by ObjectID only, so zero means the given Guid identifies this configuration.
        /// </summary>
        public int CompareTo(Guid other)
        {
            return this.ObjectID.CompareTo(other);
        }

        public string ReadLineTerminator {get;set;}
        public string WriteLineTerminator { get; set; }
    }
}
