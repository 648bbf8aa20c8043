/*
 * Runs the add-device wizard. It keeps the form state that the pages bind to, and its setters
 * check the IPv4 address, port and device name, throwing ApplicationException when a value is
 * rejected. It also probes hardware: USB and HART probing autodetect one serial device's baud
 * rate, multidrop probing does the same and then walks bus addresses up to 32, and the Ethernet
 * test tries to connect up to twice. Probe results come back through setDeviceName,
 * setProtocolType and DeviceSelectionResult. Mode, set by one of the Set...ConnectionMode methods,
 * decides which navigation and finish checks apply, and ReadyForEdit preloads an existing
 * configuration for editing.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using Raylib.WPFCustomControls;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Holds the state of the add-device wizard for USB, HART, multidrop and Ethernet connections,
    /// including device detection, bus scanning and name validation. The brush and the configuration
    /// views are held as object, so the class also loads where WPF is missing.
    /// </summary>
    class AddDeviceWizardViewModel : ViewModelCommons, IDataWizard
    {
        /// <summary>
        /// Mode holds one of these values. It picks the branch in
        /// CanNavigateToDeviceConfigurationPage, CanFinishConnectionSetup and FindAttachedDevices,
        /// and HART makes SetComPortConnectionAsync start from HartPortConfiguration defaults.
        /// </summary>
        public enum ConnectionTypes { MULTIDROP, ETHERNET, USB, HART }

        /// <summary>
        /// A detected bus device with a display Name. Names are compared case-insensitively when
        /// duplicates are checked.
        /// </summary>
        public class ExtendedEstablishedDevice : EstablishedDevice
        {
            public string Name { get; set; }
            /// <summary>
            /// The poll interval starts at 0 until detection or the PollInterval setter gives it a
            /// value.
            /// </summary>
            public ExtendedEstablishedDevice() { PollInterval = 0; }
        }

        int[] _baudrates = new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// -1 means no rate has been chosen yet. The serial half of FormValid needs a value above
        /// 0.
        /// </summary>
        int _selectedBaudRate = -1;
        /// <summary>
        /// True only while doTestEthernet runs. CanNavigateToDeviceConfigurationPage returns false
        /// while it is set, and the field is volatile because the command machinery reads it while
        /// the test awaits work on another thread.
        /// </summary>
        volatile bool lockForwardNavigation;

        Regex _ipAddressPatternValidation = new Regex(@"^(?:(?:2[0-4]\d|25[0-5]|1\d{2}|[1-9]?\d)\.){3}(?:2[0-4]\d|25[0-5]|1\d{2}|[1-9]?\d)$");
        object _buttonBackground;
        LocItem<ProtocolType>[] _communicationProtocols = LocItems.CommunicationProtocols;
        /// <summary>
        /// The bus device whose name and poll interval the form is editing. Its default has a null
        /// Value, so every writer checks Value before copying into it.
        /// </summary>
        KeyValuePair<int, ExtendedEstablishedDevice> _currentMultidropDevice;
        LocItem<ProtocolType>[] _ipProtocols = LocItems.IPProtocols;

        bool _enableDeviceTypeSelection;
        string _selectedComPort;
        object _currentProtocolConfigurationView;
        LocItem<ProtocolType> _selectedProtocolType;

        string _iPAddress;
        bool _ipAddressValid;
        string _port;
        bool _portValid;

        /// <summary>
        /// Set by a successful Name change, ReadyForEdit, SetEthernetConnectionMode and any
        /// ShowAllComports change. CanFinishConnectionSetup requires it in every mode.
        /// </summary>
        bool _validName;

        /// <summary>
        /// Set only by ReadyForEdit. The name checks skip this instance by reference, so an edited
        /// configuration can keep its own name.
        /// </summary>
        IConnectionConfiguration _connectionConfiguration;

        RelayCommand _triggerWizardFinished;
        int _pollInterval;
        bool _multidropEnabled;
        int _multidropAddress;

        /// <summary>
        /// Set by the two probe methods and cleared by ResetDeviceSelection. It gates forward
        /// navigation for USB, HART and multidrop.
        /// </summary>
        bool _deviceIdentificationSuccessful;

        internal ExtendedEstablishedDevice CurrentMultidropDevice
        {
            get { return _currentMultidropDevice.Value; }
        }

        RelayCommand _TestEthernetConnection;
        /// <summary>
        /// Set once a successful Ethernet test has named the device. Later successful tests may
        /// then rename it again even though Name is no longer empty.
        /// </summary>
        bool notUserSetName;

        public List<KeyValuePair<int, ExtendedEstablishedDevice>> MultidropDevices
        {
            get;
            private set;
        }

        public bool EnableDeviceTypeSelection
        {
            get { return _enableDeviceTypeSelection; }
            set
            {
                if (_enableDeviceTypeSelection != value)
                {
                    _enableDeviceTypeSelection = value;
                    this.TriggerPropertyChanged(GetPropertyName<bool>(() => EnableDeviceTypeSelection));
                }
            }
        }

        public int[] Baudrates
        {
            get { return _baudrates; }
            set
            {
                if (_baudrates != value)
                {
                    _baudrates = value;
                    this.TriggerPropertyChanged(GetPropertyName<int[]>(() => Baudrates));
                }
            }
        }

        public int SelectedBaudRate
        {
            get { return _selectedBaudRate; }
            set
            {
                if (_selectedBaudRate != value)
                {
                    _selectedBaudRate = value;
                    this.TriggerPropertyChanged(GetPropertyName<int>(() => SelectedBaudRate));
                }
            }
        }

        public bool _autodetectBaudRate { get; set; }

        public bool AutodetectBaudRate
        {
            get { return _autodetectBaudRate; }
            set
            {
                if (_autodetectBaudRate != value)
                {
                    _autodetectBaudRate = value;
                    this.TriggerPropertyChanged(GetPropertyName<bool>(() => AutodetectBaudRate));
                }
            }
        }

        bool monitorDeviceStatus;

        /// <summary>
        /// Reads SerialPort.GetPortNames on every get, so a binding sees the ports present when it
        /// reads. The setter ignores its value.
        /// </summary>
        public string[] AvailableComPorts
        {
            get { return SerialPort.GetPortNames(); }
            private set { }
        }

        private List<COMPortInfo> _availableDevicesOnUsbComports { get; set; }

        /// <summary>
        /// Notifies only when a different list instance is assigned. Clear() on the current list
        /// raises nothing, so FindAttachedDevices publishes its result by replacing the list.
        /// </summary>
        public List<COMPortInfo> AvailableDevicesOnUsbComports
        {
            get { return _availableDevicesOnUsbComports; }
            set
            {               
                if (_availableDevicesOnUsbComports != value)
                {
                    _availableDevicesOnUsbComports = value;
                    this.TriggerPropertyChanged(GetPropertyName<List<COMPortInfo>>(() => AvailableDevicesOnUsbComports));
                }
            }
        }

        public string SelectedComPort
        {
            get { return _selectedComPort; }
            set
            {
                if (_selectedComPort != value)
                {
                    _selectedComPort = value;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => SelectedComPort));
                    // An empty name takes the port name, so choosing "COM3" names the device
                    // "COM3" unless that name is already in use.
                    if (((Name == null) || (Name.Length == 0)))
                    {
                        try
                        {
                            Name = _selectedComPort;
                        }
                        catch (ApplicationException) { }  // name fiel error popup allready set by the Name target, no way to handle a error message here                      
                    }
                }
            }
        }

        public LocItem<ProtocolType>[] CommunicationProtocols
        {
            get { return _communicationProtocols; }
            set { _communicationProtocols = value; }
        }

        /// <summary>
        /// Serial shows SerialConfigurationControl, and any of the three Ethernet variants shows
        /// EthernetConfigurationControl. A null selection or any other protocol leaves the current
        /// view in place, and the change is announced after the view is switched.
        /// </summary>
        public LocItem<ProtocolType> SelectedProtocolType
        {
            get { return _selectedProtocolType; }
            set
            {
                if (_selectedProtocolType != value)
                {
                    _selectedProtocolType = value;

                    if (SelectedProtocolType != null)
                    {
                        if (SelectedProtocolType.Content == ProtocolType.Serial)
                        {
                            CurrentProtocolConfigurationView = SerialConfigurationControl;
                        }
                        else if (SelectedProtocolType.Content == ProtocolType.Ethernet || SelectedProtocolType.Content == ProtocolType.EthernetTCP ||
                            SelectedProtocolType.Content == ProtocolType.EthernetUDP)
                        {
                            CurrentProtocolConfigurationView = EthernetConfigurationControl;
                        }
                    }

                    this.TriggerPropertyChanged(GetPropertyName<LocItem<ProtocolType>>(() => SelectedProtocolType));
                }
            }
        }

        public LocItem<ProtocolType>[] IPProtocol
        {
            get { return _ipProtocols; }
            set { _ipProtocols = value; }
        }

        public LocItem<ProtocolType> SelectedIPProtocol { get; set; }

        public object CurrentProtocolConfigurationView
        {
            get { return _currentProtocolConfigurationView; }
            set
            {
                if (_currentProtocolConfigurationView != value)
                {
                    _currentProtocolConfigurationView = value;
                    this.TriggerPropertyChanged(GetPropertyName<object>(() => CurrentProtocolConfigurationView));
                }
            }
        }

        /// <summary>
        /// Supplied by the hosting view. Until they are set, switching protocol shows null.
        /// </summary>
        public object SerialConfigurationControl { get; set; }
        public object EthernetConfigurationControl { get; set; }

        /// <summary>
        /// A value that doesn't match clears the stored address and the valid flag, then throws so
        /// a validating binding can show the message. No change notification is raised in that
        /// case.
        /// </summary>
        public string IPAddress
        {
            get { return _iPAddress; }
            set
            {
                if (_iPAddress != value)
                {
                    if (!_ipAddressPatternValidation.Match(value).Success)
                    {
                        this._ipAddressValid = false;
                        _iPAddress = string.Empty;
                        throw new ApplicationException(Properties.Strings.UIException_IPv4AddressNotValid);
                    }

                    _iPAddress = value;
                    this._ipAddressValid = true;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => IPAddress));
                }
            }
        }

        /// <summary>
        /// Accepts integers 0 through 65535. "6363" is stored, while "70000" or "abc" clears the
        /// port and its flag before throwing.
        /// </summary>
        public string Port
        {
            get { return _port; }
            set
            {
                if (_port != value)
                {
                    int port;
                    if (!int.TryParse(value, out port) || port < 0 || port > UInt16.MaxValue)
                    {
                        this._portValid = false;
                        _port = string.Empty;
                        throw new ApplicationException(Properties.Strings.UIException_PortNumberNotValid);
                    }

                    _port = value;
                    this._portValid = true;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => Port));
                }
            }
        }

        private string _name { get; set; }

        /// <summary>
        /// Trims the value and rejects it when another saved configuration or a selected bus device
        /// already uses it, ignoring case. For example, "box" is refused while "Box" is saved. On
        /// success the current bus device takes the same trimmed name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    if (nameExistsInConfiguredDevices(value.Trim()) || nameExistsInSelectedDevices(value.Trim()))
                    {
                        _name = string.Empty;
                        this._validName = false;
                        throw new ApplicationException(Properties.Strings.UIException_NameDuplicate);
                    }

                    _name = value.Trim();
                    if (_currentMultidropDevice.Value != null)
                        _currentMultidropDevice.Value.Name = value.Trim();
                    this._validName = true;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => Name));
                }
            }
        }

        /// <summary>
        /// Sets the name without the duplicate check, without trimming and without touching
        /// _validName. It raises the change for Name so the bound field refreshes; ReadyForEdit,
        /// setDeviceName and the mode methods go through it.
        /// </summary>
        public string UncheckedName
        {
            set
            {
                if (this._name == null || value == null || !this._name.Equals(value))
                {
                    this._name = value;
                    TriggerPropertyChanged(GetPropertyName<string>(() => Name));
                }
            }

            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Changing this flag also marks the name valid.
        /// </summary>
        public bool ShowAllComports { get { return _showComports; } set { if (_showComports != value) { _showComports = value; this._validName = true; TriggerPropertyChanged(GetPropertyName<bool>(() => ShowAllComports)); } } }

        bool _showComports;

        public IConnectionConfigurationReadonly ConnectionConfiguration
        {
            get { return _connectionConfiguration; }
        }

        /// <summary>
        /// Requires either a valid IP address and port, or a chosen baud rate above 0 with a
        /// non-empty port name, plus a non-null Name. The constructor sets a valid address and
        /// port, so until bad input clears those flags only the Name test can fail.
        /// </summary>
        public bool FormValid
        {
            get
            {
                return ((_ipAddressValid && _portValid) || (_selectedBaudRate > 0 && _selectedComPort != null && _selectedComPort != string.Empty)) && this.Name != null;
            }
            private set { }
        }

        /// <summary>
        /// Created on first use. It can execute when FormValid and CanFinishConnectionSetup both
        /// hold, and it expects a WizardControlButton as its parameter.
        /// </summary>
        public ICommand TriggerWizardFinished
        {
            get
            {
                if (_triggerWizardFinished == null)
                    _triggerWizardFinished = new RelayCommand(p => _wizardFinishedCommand(p, null), p => _canWizardFinishedCommand(p, null));
                return _triggerWizardFinished;
            }
            private set { }
        }

        /// <summary>
        /// Negative values are ignored. An accepted value is also copied to the current bus device.
        /// </summary>
        public int PollInterval
        {
            get { return _pollInterval; }
            set
            {
                if (value >= 0 && _pollInterval != value)
                {
                    _pollInterval = value;
                    if (_currentMultidropDevice.Value != null)
                        _currentMultidropDevice.Value.PollInterval = value;
                    TriggerPropertyChanged(GetPropertyName<int>(() => PollInterval));
                }
            }
        }

        public int PollPause { get; set; }

        public bool MultidropEnabled
        {
            get { return _multidropEnabled; }
            set
            {
                if (_multidropEnabled != value)
                {
                    _multidropEnabled = value;
                    this.TriggerPropertyChanged(GetPropertyName<bool>(() => MultidropEnabled));
                }
            }
        }

        public int MultidropAddress
        {
            get { return _multidropAddress; }
            set
            {
                if (_multidropAddress != value)
                {
                    _multidropAddress = value;
                    this.TriggerPropertyChanged(GetPropertyName<int>(() => MultidropAddress));
                }
            }
        }

        /// <summary>
        /// Light gray until the Ethernet test sets it to green for success or red for failure.
        /// </summary>
        public Brush TestButtonBackground
        {
            get { return _buttonBackground as Brush ?? Brushes.LightGray; }
            set
            {
                _buttonBackground = value;
                this.TriggerPropertyChanged(GetPropertyName<Brush>(() => TestButtonBackground));
            }
        }

        /// <summary>
        /// Registers with Workspace.S.BeginWizard before any state is set. The IP address and port
        /// are set through their validating setters, so both count as valid from the start.
        /// </summary>
        public AddDeviceWizardViewModel() : base()
        {
            Workspace.S.BeginWizard(this);

            _enableDeviceTypeSelection = true;
            this.SelectedIPProtocol = LocItems.IPProtocols[0];
            this.IPAddress = "192.168.42.132";
            this._multidropAddress = 0;
            this.NextPageName = this.PreviousPageName = string.Empty;

            this.AvailableDevicesOnUsbComports = new List<COMPortInfo>();
            this.MultidropDevices = new List<KeyValuePair<int, ExtendedEstablishedDevice>>();
            this.SelectedMultidropDevices = new List<KeyValuePair<int, ExtendedEstablishedDevice>>();
            this.Title = string.Empty;
            this.Port = "6363";
            // If a saved configuration already uses this default name, the wizard starts with a
            // numbered variant such as "<name> #2".
            setDeviceName(Properties.Strings.UnNamed);
            this._currentMultidropDevice = new KeyValuePair<int, ExtendedEstablishedDevice>();
        }

        public object GetWizardData()
        {
            return this;
        }

        public override void Dispose()
        {
            //nothing to do
        }

        /// <summary>
        /// Prepares the wizard to edit an existing configuration and stops the type from being
        /// changed. Ethernet configurations select protocol 1 and load address, port and UDP or TCP
        /// through the validating setters, which throw if the saved values no longer pass. Serial
        /// configurations select protocol 0 and load the multidrop address.
        /// </summary>
        internal void ReadyForEdit(IConnectionConfiguration configuration)
        {
            this.EnableDeviceTypeSelection = false;
            if (configuration is EthernetConfiguration)
            {
                this.SelectedProtocolType = LocItems.CommunicationProtocols[1];
                EthernetConfiguration ethernet = (EthernetConfiguration)configuration;
                this.Mode = ConnectionTypes.ETHERNET;
                this.IPAddress = ethernet.IPv4Address;
                this.Port = ethernet.Port.ToString();
                // IPProtocols entry 1 is chosen for UDP, and entry 0 otherwise.
                this.SelectedIPProtocol = LocItems.IPProtocols[ethernet.UDP ? 1 : 0];
            }
            else if (configuration is ISerialPortConfiguration)
            {
                this.SelectedProtocolType = LocItems.CommunicationProtocols[0];
                this.MultidropAddress = (configuration as ISerialPortConfiguration).MultidropAddress;
            }

            // Storing the configuration first lets the name checks skip it, because they compare
            // against it by reference.
            this._connectionConfiguration = configuration;
            // The form starts from the configuration's values.
            this.UncheckedName = configuration.Name;
            // A loaded name counts as valid even though UncheckedName skipped the duplicate check.
            this._validName = true;
            this.PollInterval = configuration.PollInterval;
            this.MonitorDeviceStatus = configuration.MonitorDeviceStatus;
        }

        internal bool CanNavigateToDeviceTypeSelectionPage()
        {
            return true;
        }

        /// <summary>
        /// In Ethernet mode this only empties the list. Every other mode replaces the list with a
        /// fresh COM-port scan.
        /// </summary>
        public async Task FindAttachedDevices()
        {
            if (this.Mode == ConnectionTypes.ETHERNET)
                findEthernetDevices();
            else
            {
                AvailableDevicesOnUsbComports = await FindAttachedDevices(this.ShowAllComports);
            }
        }

        private void findEthernetDevices()
        {
            AvailableDevicesOnUsbComports.Clear();
        }

        /// <summary>
        /// The detailed port query runs on a worker thread. Any port from SerialPort.GetPortNames
        /// that it missed is then added with its name as description: if details cover COM3 but the
        /// system also reports COM7, a bare COM7 entry is added. If the detailed query throws, the
        /// result comes from port names alone.
        /// </summary>
        public async Task<List<COMPortInfo>> FindAttachedDevices(bool showNonTeldadexComports)
        {
            this.AvailableDevicesOnUsbComports.Clear();

            // Sets static filters on COMPortInfo to keys containing "COM" with no exclusions,
            // before the query runs.
            COMPortInfo.IncludeKeys = new string[] { "COM" };
            COMPortInfo.ExcludeKeys = new string[0];

            List<COMPortInfo> result = new List<COMPortInfo>();
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    result = COMPortInfo.GetCOMPortsInfo();
                }
                catch (Exception e) { }

                string[] ports = SerialPort.GetPortNames();
                for (int i = 0; i < ports.Length; i++)
                {
                    string portName = ports[i];
                    bool isInList = result.Exists(o => o.Name == portName);
                    if (!isInList)
                        result.Add(new COMPortInfo() { Description = portName, Name = portName });
                }
            }
                );
            return result;
        }

        /// <summary>
        /// Probes one serial port for a single device. It builds a default serial config, or a HART
        /// config in HART mode, with baud autodetection and a 100 ms poll pause. On success it
        /// copies the detected rate, port and poll values, then sets the protocol, name and summary
        /// text on the calling context. It returns whether a device was identified, and
        /// cancellation always gives false.
        /// </summary>
        internal async Task<bool> SetComPortConnectionAsync(COMPortInfo comPortInfo, CancellationToken cancellationToken)
        {
            this.MultidropEnabled = false;
            this._deviceIdentificationSuccessful = false;
            SerialPortConfiguration serialConfiguration = SerialPortConfiguration.DefaultConfiguration();

            if (this.Mode == ConnectionTypes.HART)
                serialConfiguration = HartPortConfiguration.DefaultConfiguration();

            serialConfiguration.BaudRateAutodetect = true;
            serialConfiguration.PortName = comPortInfo.Name;
            serialConfiguration.PollPause = 100;
            string infoText = string.Empty, deviceName = string.Empty;

            await Task.Factory.StartNew(() =>
            {
                using (AutoDetectBaudRate detectBaudRate =
                    new AutoDetectBaudRate(SessionFactory.This.FabCommunication(serialConfiguration) as SerialPortCommunicationImp, 75))
                {
                    EstablishedDevice device = new EstablishedDevice();
                    var result = device.EstablishConnection(detectBaudRate);
                    // The wait is bounded to 3333 ms, but reading Result afterwards blocks until
                    // the connection task finishes.
                    result.Wait(3333);
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    if (result.Result == true)
                    {
                        // Builds one summary line of name, serial number, firmware and baud rate,
                        // followed by one indented line per head.
                        StringBuilder infoTextSb = new StringBuilder();
                        infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_DeviceName, device.BoxID);
                        infoTextSb.Append(" - ");
                        infoTextSb.AppendFormat("{0}", device.BoxSerialnumber);
                        infoTextSb.Append(" - ");
                        infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_Firmware, device.BoxFirmware);
                        infoTextSb.Append(" - ");
                        infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_Baudrate, serialConfiguration.BaudRate);
                        infoTextSb.AppendLine();

                        appendHeadInformation(device, infoTextSb);
                        infoText = infoTextSb.ToString();
                        deviceName = device.BoxID;
                        // These setters run on the worker thread. SelectedComPort may also fill an
                        // empty Name.
                        this.SelectedBaudRate = detectBaudRate.Config.BaudRate;
                        this.SelectedComPort = detectBaudRate.Config.PortName;
                        this.PollInterval = device.PollInterval;
                        this.PollPause = device.PollPause;
                        this._deviceIdentificationSuccessful = true;
                    }
                }
            }, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
            {
                this._deviceIdentificationSuccessful = false;
                return this._deviceIdentificationSuccessful;
            }

            // The device name is applied here, after the worker has finished, so setDeviceName can
            // add a number suffix.
            if (this._deviceIdentificationSuccessful)
            {
                this.setProtocolType();
                this.setDeviceName(deviceName);
                this.DeviceSelectionResult = infoText;
                this.PollInterval = this.PollInterval;
            }
            return this._deviceIdentificationSuccessful;
        }

        /// <summary>
        /// Clears the probe outcome, the summary text, the next page and the found bus devices.
        /// Without this, the navigation checks would still see an earlier success.
        /// </summary>
        internal void ResetDeviceSelection()
        {
            this._deviceIdentificationSuccessful = false;
            this.DeviceSelectionResult = string.Empty;
            this.NextPageName = string.Empty;
            this.MultidropDevices.Clear();
        }

        /// <summary>
        /// Scans a serial bus. The detector finds the baud rate and the first answering address,
        /// and that device becomes entry 0 and the current device. Each later address up to 32 is
        /// then probed and every device that answers is added. Before the worker ends, every found
        /// device is taken through the DONE step. The result is true only if the first device was
        /// found.
        /// </summary>
        internal async Task<bool> SetMultidropConnectionAsync(COMPortInfo comPortInfo, CancellationToken cancellationToken)
        {
            this.MultidropEnabled = true;
            this._deviceIdentificationSuccessful = false;

            // Both lists are cleared so a rescan never mixes devices from an earlier bus.
            this.SelectedMultidropDevices.Clear();
            this.MultidropDevices.Clear();

            SerialPortConfiguration serialConfiguration = SerialPortConfiguration.DefaultConfiguration();
            serialConfiguration.BaudRateAutodetect = true;
            serialConfiguration.PortName = comPortInfo.Name;
            // A 25 ms poll pause here, against 100 ms for a single serial device.
            serialConfiguration.PollPause = 25;
            string infoText = string.Empty, oldDisplayedInformationString = string.Empty, deviceName = string.Empty;

            await Task.Factory.StartNew(() =>
            {
                using (MultidropDetectBaudRate mdBaudRateDetect = new MultidropDetectBaudRate(SessionFactory.This.FabCommunication(serialConfiguration) as SerialPortCommunicationImp, 75, new AsciiProtocol(), 1, 32, cancellationToken))
                {
                    ExtendedEstablishedDevice device = new ExtendedEstablishedDevice();
                    var result = device.EstablishConnection(mdBaudRateDetect, EstablishedDevice.StateControl.MORE_DEVICE_PARAMETERS);
                    // Each connection attempt on the bus waits at most 5000 ms.
                    result.Wait(5000);
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    if (result.Result == true)
                    {
                        infoText += formatMultidropConnectionInformation(mdBaudRateDetect.Config, device);
                        this.SelectedBaudRate = mdBaudRateDetect.Config.BaudRate;
                        this.SelectedComPort = mdBaudRateDetect.Config.PortName;
                        this.MultidropEnabled = true;
                        this.MultidropAddress = mdBaudRateDetect.MultidropAddress;
                        this.PollInterval = device.PollInterval;
                        this.PollPause = device.PollPause;
                        this._deviceIdentificationSuccessful = true;
                        // A device with BoxID "X" at address 3 is named "X" plus a space, the
                        // localized multidrop word, a colon and 3.
                        device.Name = device.BoxID + " " + Properties.Strings.ConnectionWizard_Multidrop + ":" + mdBaudRateDetect.MultidropAddress;
                        deviceName = device.Name;
                        // Keyed by the configuration's multidrop address, which
                        // ConfigureMultidropDevice later loads into MultidropAddress.
                        this.MultidropDevices.Add(new KeyValuePair<int, ExtendedEstablishedDevice>(mdBaudRateDetect.Config.MultidropAddress, device));
                    }

                    // The text is captured once so that each progress message replaces the
                    // previous one instead of piling up.
                    oldDisplayedInformationString = this.DeviceSelectionResult;
                    if (this._deviceIdentificationSuccessful == true)
                    {
                        // Name and poll-interval edits now flow to this device.
                        _currentMultidropDevice = this.MultidropDevices[0];
                        AsciiProtocol probeProtocol = new AsciiProtocol();

                        // If the first device answers at address 5, addresses 6 through 32 are
                        // probed, 27 in all. The loop stops early when cancellation is requested.
                        for (Int32 multidropAddress = mdBaudRateDetect.Config.MultidropAddress + 1; multidropAddress <= 32 && !cancellationToken.IsCancellationRequested; multidropAddress++)
                        {
                            // Posted to the captured synchronization context so the summary text
                            // changes on the UI thread. The value 32 minus the address counts the
                            // addresses left, so address 30 shows 2.
                            this.currentSyncContext.Post(o =>
                                {
                                    this.DeviceSelectionResult = o as string;
                                }, oldDisplayedInformationString + "\n" + String.Format(Properties.Strings.InfoLine_BaudrateDetected, 32 - multidropAddress));

                            (mdBaudRateDetect.CommunicationConfiguration as IMultidrop).MultidropEnabled = true;
                            (mdBaudRateDetect.CommunicationConfiguration as IMultidrop).MultidropAddress = multidropAddress;
                            // probeProtocol carries the address only for building the device name
                            // below.
                            probeProtocol.MultidropAddress = multidropAddress;

                            //flush the serial buffer to ensure that a new command is send
                            IConnectionConfiguration clone = mdBaudRateDetect.Config.DeepClone() as IConnectionConfiguration;
                            try
                            {
                                mdBaudRateDetect.Config.ReadTimeOut = 1;
                                mdBaudRateDetect.UpdateConfiguration(mdBaudRateDetect.Config);
                                string pendingLine = mdBaudRateDetect.ReadLine();
                                while (pendingLine != null || pendingLine.Length > 0)
                                {
                                    pendingLine = String.Empty;
                                    pendingLine = mdBaudRateDetect.ReadLine();
                                }
                            }
                            catch (Exception) { }
                            finally
                            {
                                mdBaudRateDetect.UpdateConfiguration(clone);
                            }

                            // A fresh device object per address keeps the entries already added
                            // intact.
                            device = new ExtendedEstablishedDevice();
                            result = device.EstablishConnection(mdBaudRateDetect, EstablishedDevice.StateControl.MORE_DEVICE_PARAMETERS);
                            result.Wait(5000);
                            if (cancellationToken.IsCancellationRequested)
                                return;

                            if (result.Result == true)
                            {
                                device.Name = device.BoxID + " " + Properties.Strings.ConnectionWizard_Multidrop + ":" + probeProtocol.MultidropAddress;

                                this.MultidropDevices.Add(new KeyValuePair<int, ExtendedEstablishedDevice>(mdBaudRateDetect.Config.MultidropAddress, device));
                                infoText += formatMultidropConnectionInformation(mdBaudRateDetect.Config, device);
                            }
                        }
                    }

                    // Still inside the using block, so the detector's port is open for these
                    // calls. Each call waits up to 5000 ms.
                    foreach (var dev in MultidropDevices)
                        dev.Value.EstablishConnection(mdBaudRateDetect, EstablishedDevice.StateControl.DONE).Wait(5000);
                }
            }, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
            {
                this._deviceIdentificationSuccessful = false;
                return this._deviceIdentificationSuccessful;
            }

            if (this._deviceIdentificationSuccessful)
            {
                this.setProtocolType();
                // The wizard's name comes from the first device found; the other devices keep
                // their generated names.
                this.setDeviceName(deviceName);
                this.DeviceSelectionResult = infoText;
                this.PollInterval = this.PollInterval;
            }
            return this._deviceIdentificationSuccessful;
        }

        /// <summary>
        /// Loads selected bus device number multidropCounter into the form: its key as
        /// MultidropAddress, its name through setDeviceName, and its poll interval. It returns that
        /// device. An index outside the selection returns null and leaves the current device
        /// unchanged.
        /// </summary>
        internal ExtendedEstablishedDevice ConfigureMultidropDevice(int multidropCounter)
        {
            if (multidropCounter < SelectedMultidropDevices.Count && multidropCounter >= 0)
            {
                _currentMultidropDevice = SelectedMultidropDevices[multidropCounter];
                this.MultidropAddress = _currentMultidropDevice.Key;
                setDeviceName(_currentMultidropDevice.Value.Name);
                this.PollInterval = _currentMultidropDevice.Value.PollInterval;
                return _currentMultidropDevice.Value;
            }
            return null;
        }

        /// <summary>
        /// Writes one indented line with the head position, uid and firmware taken from the
        /// enumerator's current entry.
        /// </summary>
        private static void formatHeadInformationString(StringBuilder sb, EstablishedDevice.HeadEnumerator enumerator)
        {
            sb.AppendFormat("   ");
            sb.AppendFormat(Properties.Strings.ConnectionWizard_HeadID, enumerator.HeadPosition);
            sb.AppendFormat(" - ");
            sb.AppendFormat(Properties.Strings.ConnectionWizard_Name, enumerator.Current.uid);
            sb.AppendFormat(" - ");
            sb.AppendFormat(Properties.Strings.ConnectionWizard_FirmwareShort, enumerator.Current.fw);
            sb.AppendLine();
        }

        /// <summary>
        /// Same layout as the single-device summary, with the multidrop ID added before the head
        /// lines.
        /// </summary>
        private static string formatMultidropConnectionInformation(ISerialPortConfiguration serialConfiguration, EstablishedDevice device)
        {
            StringBuilder infoTextSb = new StringBuilder();
            infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_DeviceName, device.BoxID);
            infoTextSb.Append(" - ");
            infoTextSb.AppendFormat("{0}", device.BoxSerialnumber);
            infoTextSb.Append(" - ");
            infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_Firmware, device.BoxFirmware);
            infoTextSb.Append(" - ");
            infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_Baudrate, serialConfiguration.BaudRate);
            infoTextSb.Append(" - ");
            infoTextSb.AppendFormat(Properties.Strings.ConnectionWizard_MultidropID, serialConfiguration.MultidropAddress);
            infoTextSb.AppendLine();

            appendHeadInformation(device, infoTextSb);

            return infoTextSb.ToString();
        }

        /// <summary>
        /// Nothing is written when the device has no head data.
        /// </summary>
        private static void appendHeadInformation(EstablishedDevice device, StringBuilder sb)
        {
            if (device.HeadData != null)
            {
                EstablishedDevice.HeadEnumerator he = device.GetHeadEnumerator();
                while (he.MoveNext())
                {
                    formatHeadInformationString(sb, he);
                }
            }
        }

        /// <summary>
        /// Trims the name and, if another saved configuration already uses it, switches to the
        /// first free numbered variant. It sets the name through UncheckedName, so selected bus
        /// devices are not checked. Setting "" first means the final assignment always differs from
        /// the stored value and always raises a change, even when "Box" is set again over "Box".
        /// </summary>
        internal void setDeviceName(string deviceName)
        {
            if (nameExistsInConfiguredDevices(deviceName.Trim()))
            {
                this.UncheckedName = "";
                this.UncheckedName = addNumberToName(deviceName.Trim());
            }
            else
            {
                this.UncheckedName = "";
                this.UncheckedName = deviceName.Trim();
            }
            // As in the Name setter, the bus device being configured keeps the name it is saved under.
            if (_currentMultidropDevice.Value != null)
                _currentMultidropDevice.Value.Name = this._name;
        }

        /// <summary>
        /// Counting starts at 2. It tries "Box #2", then "Box #3", and so on until no other saved
        /// configuration uses the candidate, ignoring case, and returns that candidate.
        /// </summary>
        private string addNumberToName(string deviceName)
        {
            bool isDuplicate = false;
            int counter = 1;
            do
            {
                counter++;
                isDuplicate = false;
                string name = deviceName + " #" + counter;
                foreach (IConnectionConfiguration config in DataModel.S.ConnectionConfigurations)
                {
                    if (!object.ReferenceEquals(config, this.ConnectionConfiguration) && config.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        isDuplicate = true;
                        break;
                    }
                }
            } while (isDuplicate);
            return deviceName + " #" + counter;
        }

        /// <summary>
        /// In the USB, multidrop and HART modes this locks type selection and selects protocol 0
        /// (serial). In Ethernet mode it changes nothing.
        /// </summary>
        private void setProtocolType()
        {
            foreach (LocItem<ProtocolType> pType in this.CommunicationProtocols)
            {
                if (this.Mode == ConnectionTypes.USB || this.Mode == ConnectionTypes.MULTIDROP || this.Mode == ConnectionTypes.HART)
                {
                    this.EnableDeviceTypeSelection = false;
                    this.SelectedProtocolType = LocItems.CommunicationProtocols[0];
                }
            }
        }

        /// <summary>
        /// Runs only when the command parameter is a CancellationToken. Forward navigation is
        /// locked meanwhile. There are up to two attempts, and each builds an Ethernet config from
        /// the current port, address and UDP choice. A failed attempt sleeps 500 ms before it
        /// reports, so a full failure takes two connect tries plus about one second.
        /// </summary>
        async void doTestEthernet(object p1, object p2)
        {
            if (p1 is CancellationToken)
            {
                CancellationToken cancellationToken = (CancellationToken)p1;

                using (WaitCursor waitCursor = new WaitCursor())
                {
                    try
                    {
                        lockForwardNavigation = true;
                        bool result = false;
                        string name = string.Empty;
                        for (int a = 0; a < 2 && !result; a++)
                        {
                            result = await Task.Factory.StartNew<bool>(() =>
                            {
                                EthernetConfiguration ecs = EthernetConfiguration.DefaultConfiguration();
                                ecs.Port = int.Parse(Port);
                                ecs.IPv4Address = IPAddress;
                                ecs.UDP = UDP;
                                ecs.Name = ecs.IPv4Address + " - " + ecs.Port;

                                using (GenericDeviceInterface genericClient = new GenericDeviceInterface(ecs, false))
                                {
                                    if (genericClient.Connect())
                                    {
                                        name = genericClient.EstablishedDevice.BoxID;
                                        // The detected poll interval is written from the worker
                                        // thread.
                                        PollInterval = genericClient.EstablishedDevice.PollInterval;
                                        return true;
                                    }
                                }
                                Thread.Sleep(500);
                                return false;
                            }, cancellationToken);

                            if (result)
                            {
                                // An empty name, or one this test set earlier, is replaced by the
                                // box ID. A name the user typed is kept.
                                if (Name == null || Name.Length == 0 || notUserSetName)
                                {
                                    notUserSetName = true;
                                    setDeviceName(name);
                                }
                            }
                        }

                        if (result == true)
                        {
                            this.TestButtonBackground = Brushes.Green;
                        }
                        else
                        {
                            this.TestButtonBackground = Brushes.Red;
                            // Failures are logged with the address and port that were tried.
                            Log.Info(String.Format("{0} @ {1}:{2}", Properties.Strings.SelectConnectionNone, IPAddress, Port));
                        }
                    }
                    catch (Exception e) { }
                    finally
                    {
                        lockForwardNavigation = false;
                        // Makes WPF re-run every command's can-execute check, so buttons that the
                        // lock disabled are enabled again.
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
            }
        }

        /// <summary>
        /// The Ethernet test is offered only when forward navigation is allowed, which also means
        /// no test is running, and FormValid holds.
        /// </summary>
        bool canDoTestEthernet(object p1, object p2)
        {
            return CanNavigateToDeviceConfigurationPage() && FormValid;
        }

        public ICommand TestEthernetConnection
        {
            get
            {
                if (_TestEthernetConnection == null)
                    _TestEthernetConnection = new RelayCommand(p => doTestEthernet(p, null), p => canDoTestEthernet(p, null));
                return _TestEthernetConnection;
            }
            private set { }
        }

        /// <summary>
        /// Checks every saved configuration except the one being edited, ignoring case.
        /// </summary>
        private bool nameExistsInConfiguredDevices(string value)
        {
            foreach (IConnectionConfiguration config in DataModel.S.ConnectionConfigurations)
            {
                if (!object.ReferenceEquals(config, this.ConnectionConfiguration) && config.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the names of the bus devices chosen for saving, ignoring case.
        /// </summary>
        private bool nameExistsInSelectedDevices(string value)
        {
            foreach (KeyValuePair<int, ExtendedEstablishedDevice> next in SelectedMultidropDevices)
            {
                if (next.Value.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The parameter must be the wizard's WizardControlButton, which raises its finish event.
        /// </summary>
        private void _wizardFinishedCommand(object p1, object p2)
        {
            WizardControlButton c = p1 as WizardControlButton;
            c.RaiseWizardFinishedEvent();
        }

        private bool _canWizardFinishedCommand(object p1, object p2)
        {
            return this.FormValid && CanFinishConnectionSetup();
        }

        /// <summary>
        /// Raises a change on every set, even when the value is the same.
        /// </summary>
        public bool MonitorDeviceStatus
        {
            get { return monitorDeviceStatus; }
            set
            {
                monitorDeviceStatus = value;
                this.TriggerPropertyChanged(GetPropertyName<bool>(() => MonitorDeviceStatus));
            }
        }

        string _deviceSelectionResult;
        /// <summary>
        /// Summary text of the probe results. It is replaced by progress messages during a bus scan
        /// and cleared by ResetDeviceSelection.
        /// </summary>
        public string DeviceSelectionResult
        {
            get { return _deviceSelectionResult; }
            set
            {
                if (_deviceSelectionResult != value)
                {
                    _deviceSelectionResult = value;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => DeviceSelectionResult));
                }
            }
        }

        string _nextPageName;
        public string NextPageName
        {
            get { return _nextPageName; }
            set
            {
                if (_nextPageName != value)
                {
                    _nextPageName = value;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => NextPageName));
                }
            }
        }

        string _previousPageName;
        public string PreviousPageName
        {
            get { return _previousPageName; }
            set
            {
                if (_previousPageName != value)
                {
                    _previousPageName = value;
                    this.TriggerPropertyChanged(GetPropertyName<string>(() => PreviousPageName));
                }
            }
        }

        public bool EthernetMode { get; set; }
        /// <summary>
        /// True only when the selected IP protocol is EthernetUDP; a null selection counts as TCP.
        /// </summary>
        public bool UDP { get { return SelectedIPProtocol != null && SelectedIPProtocol.Content == ProtocolType.EthernetUDP; } }
        public Uri ForwardNavigation { get; set; }
        public Uri DeviceConfigurationPage { get; set; }
        public ConnectionTypes Mode { get; set; }

        public bool MultidropDeviceSelected { get; set; }
        private bool HartMode;
        public Uri DeviceTypeSelectionPage { get; set; }
        public Uri MultidropDeviceSelectionPage { get; set; }
        public Uri DeviceSelectionPage { get; set; }
        public List<KeyValuePair<int, ExtendedEstablishedDevice>> SelectedMultidropDevices { get; set; }

        /// <summary>
        /// Follows ForwardNavigation, which must have been set by the page before this is called.
        /// </summary>
        public void Navigate(NavigationService service)
        {
            service.Navigate(this.ForwardNavigation);
        }

        /// <summary>
        /// Returns false while the Ethernet test runs. USB and HART need an identified device,
        /// multidrop needs either a chosen bus device or an identified one, Ethernet always passes,
        /// and any other mode fails.
        /// </summary>
        public bool CanNavigateToDeviceConfigurationPage()
        {
            if (lockForwardNavigation)
                return false;

            if (this.Mode == ConnectionTypes.USB || this.Mode == ConnectionTypes.HART)
                return this._deviceIdentificationSuccessful;
            else if (this.Mode == ConnectionTypes.MULTIDROP)
                return this.MultidropDeviceSelected || this._deviceIdentificationSuccessful;
            else if (this.Mode == ConnectionTypes.ETHERNET)
                return true;
            else
                return false;
        }

        internal bool CanNavigateToDeviceSelectionPage()
        {
            return true;
        }

        /// <summary>
        /// The bus selection page is offered only when the scan found more than one device. A bus
        /// with one device skips it.
        /// </summary>
        internal bool CanNavigateMultidropSelectionPage()
        {
            return _deviceIdentificationSuccessful && MultidropDevices.Count > 1;
        }

        /// <summary>
        /// Every mode needs a valid name. Ethernet also needs a valid IP address and port.
        /// </summary>
        public bool CanFinishConnectionSetup()
        {
            if (this.Mode == ConnectionTypes.USB || this.Mode == ConnectionTypes.HART)
                return this._validName;
            else if (this.Mode == ConnectionTypes.MULTIDROP)            
                return this._validName;            
            else if (this.Mode == ConnectionTypes.ETHERNET)                        
                return this._validName && this._ipAddressValid && this._portValid;
            else
                return false;
        }

        /// <summary>
        /// Switches to single-device USB mode: the protocol is serial, only filtered ports are
        /// shown, and bus results and the name are cleared. _validName keeps whatever value
        /// ShowAllComports or an earlier step gave it.
        /// </summary>
        internal void SetUSBConnectionMode()
        {
            this.ShowAllComports = false;
            this.MultidropEnabled = false;
            this.EthernetMode = false;
            this.Mode = ConnectionTypes.USB;
            this.SelectedProtocolType = LocItems.CommunicationProtocols[0];

            this.MultidropDevices.Clear();
            this.SelectedMultidropDevices.Clear();
            this.MultidropDeviceSelected = false;
            this.UncheckedName = string.Empty;
        }

        /// <summary>
        /// Switches to Ethernet mode with the Ethernet protocol (entry 1). It clears bus results
        /// and the name, then marks the name valid so an empty name does not block finishing.
        /// </summary>
        internal void SetEthernetConnectionMode()
        {
            this.ShowAllComports = false;
            this.MultidropEnabled = false;
            this.EthernetMode = true;
            this.Mode = ConnectionTypes.ETHERNET;
            this.SelectedProtocolType = LocItems.CommunicationProtocols[1];

            this.MultidropDevices.Clear();
            this.SelectedMultidropDevices.Clear();
            this.MultidropDeviceSelected = false;
            this.UncheckedName = string.Empty;
            this._validName = true;
        }

        /// <summary>
        /// Switches to multidrop mode with all ports shown. It does not clear the device lists or
        /// MultidropEnabled; SetMultidropConnectionAsync clears the lists when a scan starts.
        /// </summary>
        internal void SetMultidropConnectionMode()
        {
            this.ShowAllComports = true;
            this.EthernetMode = true;
            this.Mode = ConnectionTypes.MULTIDROP;
            this.SelectedProtocolType = LocItems.CommunicationProtocols[0];
            this.UncheckedName = string.Empty;            
        }

        /// <summary>
        /// Switches to HART mode with all ports shown and bus results cleared. Mode HART makes the
        /// next serial probe start from HART defaults.
        /// </summary>
        internal void SetHartConnectionMode()
        {
            this.ShowAllComports = true;
            this.MultidropEnabled = false;
            this.EthernetMode = false;
            this.HartMode = true;
            this.Mode = ConnectionTypes.HART;
            this.SelectedProtocolType = LocItems.CommunicationProtocols[0];

            this.MultidropDevices.Clear();
            this.SelectedMultidropDevices.Clear();
            this.MultidropDeviceSelected = false;
            this.UncheckedName = string.Empty;
        }
    }
}
