namespace Raylib.Multidrop.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Internal: LocItem looks keys up by reflection on its non-public static properties.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Raylib.Multidrop.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AdjustableDeviceParameterCommands => ResourceManager.GetString("AdjustableDeviceParameterCommands", resourceCulture);
        internal static string Advancedholdhysterese => ResourceManager.GetString("Advancedholdhysterese", resourceCulture);
        internal static string Advancedholdtreshold => ResourceManager.GetString("Advancedholdtreshold", resourceCulture);
        internal static string Advancedholdwithaverage => ResourceManager.GetString("Advancedholdwithaverage", resourceCulture);
        internal static string AdvancedThreshold => ResourceManager.GetString("AdvancedThreshold", resourceCulture);
        internal static string AlarmSource => ResourceManager.GetString("AlarmSource", resourceCulture);
        internal static string Ambientbackgroundtemperaturecompensation => ResourceManager.GetString("Ambientbackgroundtemperaturecompensation", resourceCulture);
        internal static string AnalogFirmwareRevision => ResourceManager.GetString("AnalogFirmwareRevision", resourceCulture);
        internal static string AnalogInputCurrent => ResourceManager.GetString("AnalogInputCurrent", resourceCulture);
        internal static string AnalogInputHighLimit => ResourceManager.GetString("AnalogInputHighLimit", resourceCulture);
        internal static string AnalogInputLowLimit => ResourceManager.GetString("AnalogInputLowLimit", resourceCulture);
        internal static string AnalogInputMode => ResourceManager.GetString("AnalogInputMode", resourceCulture);
        internal static string analogOutput1mode => ResourceManager.GetString("analogOutput1mode", resourceCulture);
        internal static string analogOutput2mode => ResourceManager.GetString("analogOutput2mode", resourceCulture);
        internal static string analogOutput3mode => ResourceManager.GetString("analogOutput3mode", resourceCulture);
        internal static string analogOutput4mode => ResourceManager.GetString("analogOutput4mode", resourceCulture);
        internal static string AnalogOutputGain => ResourceManager.GetString("AnalogOutputGain", resourceCulture);
        internal static string AnalogOutputMode => ResourceManager.GetString("AnalogOutputMode", resourceCulture);
        internal static string AnalogOutputOffset => ResourceManager.GetString("AnalogOutputOffset", resourceCulture);
        internal static string ApplicationTitle => ResourceManager.GetString("ApplicationTitle", resourceCulture);
        internal static string ascii => ResourceManager.GetString("ascii", resourceCulture);
        internal static string AskForPassword => ResourceManager.GetString("AskForPassword", resourceCulture);
        internal static string Attenuationlevelforerrormessage => ResourceManager.GetString("Attenuationlevelforerrormessage", resourceCulture);
        internal static string Attenuationlevelforrelaytrigger => ResourceManager.GetString("Attenuationlevelforrelaytrigger", resourceCulture);
        internal static string Autogain => ResourceManager.GetString("Autogain", resourceCulture);
        internal static string Averagetime => ResourceManager.GetString("Averagetime", resourceCulture);
        internal static string BaudrateRS485 => ResourceManager.GetString("BaudrateRS485", resourceCulture);
        internal static string BottomEndmARange => ResourceManager.GetString("BottomEndmARange", resourceCulture);
        internal static string BottomEndmARangeInput => ResourceManager.GetString("BottomEndmARangeInput", resourceCulture);
        internal static string BottomEndmARangeorVoltage => ResourceManager.GetString("BottomEndmARangeorVoltage", resourceCulture);
        internal static string Bottomtemperaturevalueofoutput1 => ResourceManager.GetString("Bottomtemperaturevalueofoutput1", resourceCulture);
        internal static string Bottomtemperaturevalueofoutput2 => ResourceManager.GetString("Bottomtemperaturevalueofoutput2", resourceCulture);
        internal static string Bottomtemperaturevalueofoutput3 => ResourceManager.GetString("Bottomtemperaturevalueofoutput3", resourceCulture);
        internal static string Bottomtemperaturevalueofoutput4 => ResourceManager.GetString("Bottomtemperaturevalueofoutput4", resourceCulture);
        internal static string BoxFirmwareRevision => ResourceManager.GetString("BoxFirmwareRevision", resourceCulture);
        internal static string Boxspecial => ResourceManager.GetString("Boxspecial", resourceCulture);
        internal static string BoxStatusCode => ResourceManager.GetString("BoxStatusCode", resourceCulture);
        internal static string BoxTemperature => ResourceManager.GetString("BoxTemperature", resourceCulture);
        internal static string btnDialogOk => ResourceManager.GetString("btnDialogOk", resourceCulture);
        internal static string burst => ResourceManager.GetString("burst", resourceCulture);
        internal static string BurstSpeed => ResourceManager.GetString("BurstSpeed", resourceCulture);
        internal static string Burststringcontents => ResourceManager.GetString("Burststringcontents", resourceCulture);
        internal static string Burststringformat => ResourceManager.GetString("Burststringformat", resourceCulture);
        internal static string BusyStringReadingLogfiles => ResourceManager.GetString("BusyStringReadingLogfiles", resourceCulture);
        internal static string ButtonLabelBack => ResourceManager.GetString("ButtonLabelBack", resourceCulture);
        internal static string ButtonLabelForward => ResourceManager.GetString("ButtonLabelForward", resourceCulture);
        internal static string CaliCertificationDateTime => ResourceManager.GetString("CaliCertificationDateTime", resourceCulture);
        internal static string CaliCertificationHighTemp => ResourceManager.GetString("CaliCertificationHighTemp", resourceCulture);
        internal static string CaliCertificationLowTemp => ResourceManager.GetString("CaliCertificationLowTemp", resourceCulture);
        internal static string CancelButton => ResourceManager.GetString("CancelButton", resourceCulture);
        internal static string CelsiusUnit => ResourceManager.GetString("CelsiusUnit", resourceCulture);
        internal static string CelsiusUnitName => ResourceManager.GetString("CelsiusUnitName", resourceCulture);
        internal static string Chinese => ResourceManager.GetString("Chinese", resourceCulture);
        internal static string ColorMode => ResourceManager.GetString("ColorMode", resourceCulture);
        internal static string Commandcounter => ResourceManager.GetString("Commandcounter", resourceCulture);
        internal static string CommandFileWriter_NoDeviceFileFound => ResourceManager.GetString("CommandFileWriter_NoDeviceFileFound", resourceCulture);
        internal static string Communicationmodule => ResourceManager.GetString("Communicationmodule", resourceCulture);
        internal static string ConfirmParameterChange => ResourceManager.GetString("ConfirmParameterChange", resourceCulture);
        internal static string Connectedheads => ResourceManager.GetString("Connectedheads", resourceCulture);
        internal static string ConnectionWizard_Baudrate => ResourceManager.GetString("ConnectionWizard_Baudrate", resourceCulture);
        internal static string ConnectionWizard_DeviceName => ResourceManager.GetString("ConnectionWizard_DeviceName", resourceCulture);
        internal static string ConnectionWizard_ErrorConnectingToInterface => ResourceManager.GetString("ConnectionWizard_ErrorConnectingToInterface", resourceCulture);
        internal static string ConnectionWizard_FinishConnectionConfiguration => ResourceManager.GetString("ConnectionWizard_FinishConnectionConfiguration", resourceCulture);
        internal static string ConnectionWizard_Firmware => ResourceManager.GetString("ConnectionWizard_Firmware", resourceCulture);
        internal static string ConnectionWizard_FirmwareShort => ResourceManager.GetString("ConnectionWizard_FirmwareShort", resourceCulture);
        internal static string ConnectionWizard_HeadID => ResourceManager.GetString("ConnectionWizard_HeadID", resourceCulture);
        internal static string ConnectionWizard_Multidrop => ResourceManager.GetString("ConnectionWizard_Multidrop", resourceCulture);
        internal static string ConnectionWizard_MultidropID => ResourceManager.GetString("ConnectionWizard_MultidropID", resourceCulture);
        internal static string ConnectionWizard_Name => ResourceManager.GetString("ConnectionWizard_Name", resourceCulture);
        internal static string Controlambientbackgroundtempcompensation => ResourceManager.GetString("Controlambientbackgroundtempcompensation", resourceCulture);
        internal static string CRLF => ResourceManager.GetString("CRLF", resourceCulture);
        internal static string Currentcalculationsetpointrelayfunction => ResourceManager.GetString("Currentcalculationsetpointrelayfunction", resourceCulture);
        internal static string CurrentlowerthresholdvalueforRelayfunction => ResourceManager.GetString("CurrentlowerthresholdvalueforRelayfunction", resourceCulture);
        internal static string Currentlycalculatedemissivity => ResourceManager.GetString("Currentlycalculatedemissivity", resourceCulture);
        internal static string Currentorvoltageoutput => ResourceManager.GetString("Currentorvoltageoutput", resourceCulture);
        internal static string Currentoutput => ResourceManager.GetString("Currentoutput", resourceCulture);
        internal static string Currentoutputmode => ResourceManager.GetString("Currentoutputmode", resourceCulture);
        internal static string CurrentupperthresholdvalueforRelayfunction => ResourceManager.GetString("CurrentupperthresholdvalueforRelayfunction", resourceCulture);
        internal static string Datalogginginterval => ResourceManager.GetString("Datalogginginterval", resourceCulture);
        internal static string Dataloggingonoff => ResourceManager.GetString("Dataloggingonoff", resourceCulture);
        internal static string DataRecorderTitle => ResourceManager.GetString("DataRecorderTitle", resourceCulture);
        internal static string Deadzone => ResourceManager.GetString("Deadzone", resourceCulture);
        internal static string DecayRate => ResourceManager.GetString("DecayRate", resourceCulture);
        internal static string DeleteSensor => ResourceManager.GetString("DeleteSensor", resourceCulture);
        internal static string Dependencies => ResourceManager.GetString("Dependencies", resourceCulture);
        internal static string Deviceambient => ResourceManager.GetString("Deviceambient", resourceCulture);
        internal static string DeviceBottomrangelimit => ResourceManager.GetString("DeviceBottomrangelimit", resourceCulture);
        internal static string DeviceCommands => ResourceManager.GetString("DeviceCommands", resourceCulture);
        internal static string DeviceHighrangelimit => ResourceManager.GetString("DeviceHighrangelimit", resourceCulture);
        internal static string DeviceInternalTemperature => ResourceManager.GetString("DeviceInternalTemperature", resourceCulture);
        internal static string Devicespecial => ResourceManager.GetString("Devicespecial", resourceCulture);
        internal static string DevicesViewTitle => ResourceManager.GetString("DevicesViewTitle", resourceCulture);
        internal static string DeviconfigSaveDescriptionHeader => ResourceManager.GetString("DeviconfigSaveDescriptionHeader", resourceCulture);
        internal static string DHCPonoff => ResourceManager.GetString("DHCPonoff", resourceCulture);
        internal static string DigitalFilter => ResourceManager.GetString("DigitalFilter", resourceCulture);
        internal static string Emissivity => ResourceManager.GetString("Emissivity", resourceCulture);
        internal static string EmissivitySource => ResourceManager.GetString("EmissivitySource", resourceCulture);
        internal static string English => ResourceManager.GetString("English", resourceCulture);
        internal static string EnterFiberCode => ResourceManager.GetString("EnterFiberCode", resourceCulture);
        internal static string ErrorCode => ResourceManager.GetString("ErrorCode", resourceCulture);
        internal static string ErrorNoPathSet => ResourceManager.GetString("ErrorNoPathSet", resourceCulture);
        internal static string Externalmodule => ResourceManager.GetString("Externalmodule", resourceCulture);
        internal static string FahrenheitUnit => ResourceManager.GetString("FahrenheitUnit", resourceCulture);
        internal static string FahrenheitUnitName => ResourceManager.GetString("FahrenheitUnitName", resourceCulture);
        internal static string FieldcalibrationComError => ResourceManager.GetString("FieldcalibrationComError", resourceCulture);
        internal static string FileTypeDescriptorDeviceConfig => ResourceManager.GetString("FileTypeDescriptorDeviceConfig", resourceCulture);
        internal static string FinishButton => ResourceManager.GetString("FinishButton", resourceCulture);
        internal static string FirmwareUpdateLogLineNoCommunication => ResourceManager.GetString("FirmwareUpdateLogLineNoCommunication", resourceCulture);
        internal static string FlickerFilter => ResourceManager.GetString("FlickerFilter", resourceCulture);
        internal static string French => ResourceManager.GetString("French", resourceCulture);
        internal static string FTC3triggerhold => ResourceManager.GetString("FTC3triggerhold", resourceCulture);
        internal static string Gain => ResourceManager.GetString("Gain", resourceCulture);
        internal static string Gateway => ResourceManager.GetString("Gateway", resourceCulture);
        internal static string German => ResourceManager.GetString("German", resourceCulture);
        internal static string GetAnalogInput1 => ResourceManager.GetString("GetAnalogInput1", resourceCulture);
        internal static string GetAnalogInput2 => ResourceManager.GetString("GetAnalogInput2", resourceCulture);
        internal static string GetEthernetFWVersion => ResourceManager.GetString("GetEthernetFWVersion", resourceCulture);
        internal static string GraphPlotPropertiesTitle => ResourceManager.GetString("GraphPlotPropertiesTitle", resourceCulture);
        internal static string GraphPlotTitle => ResourceManager.GetString("GraphPlotTitle", resourceCulture);
        internal static string HandleProfinetName => ResourceManager.GetString("HandleProfinetName", resourceCulture);
        internal static string HeadAddress => ResourceManager.GetString("HeadAddress", resourceCulture);
        internal static string Headambient => ResourceManager.GetString("Headambient", resourceCulture);
        internal static string HeadCommands => ResourceManager.GetString("HeadCommands", resourceCulture);
        internal static string HeadFirmwareRevision => ResourceManager.GetString("HeadFirmwareRevision", resourceCulture);
        internal static string Headidentification => ResourceManager.GetString("Headidentification", resourceCulture);
        internal static string Headinitialisation => ResourceManager.GetString("Headinitialisation", resourceCulture);
        internal static string Headmodel => ResourceManager.GetString("Headmodel", resourceCulture);
        internal static string Headserialnumber => ResourceManager.GetString("Headserialnumber", resourceCulture);
        internal static string Headspecial => ResourceManager.GetString("Headspecial", resourceCulture);
        internal static string HeadStatusCode => ResourceManager.GetString("HeadStatusCode", resourceCulture);
        internal static string HeaterTemperature => ResourceManager.GetString("HeaterTemperature", resourceCulture);
        internal static string HelpTextCloseHowTo => ResourceManager.GetString("HelpTextCloseHowTo", resourceCulture);
        internal static string InfoLine_BaudrateDetected => ResourceManager.GetString("InfoLine_BaudrateDetected", resourceCulture);
        internal static string InfoLine_CancelByNavBackwards => ResourceManager.GetString("InfoLine_CancelByNavBackwards", resourceCulture);
        internal static string InfoLine_SerialPortSearch => ResourceManager.GetString("InfoLine_SerialPortSearch", resourceCulture);
        internal static string InfoLine_SerialPortSearchMultidrop => ResourceManager.GetString("InfoLine_SerialPortSearchMultidrop", resourceCulture);
        internal static string IPaddress => ResourceManager.GetString("IPaddress", resourceCulture);
        internal static string Japanese => ResourceManager.GetString("Japanese", resourceCulture);
        internal static string Korean => ResourceManager.GetString("Korean", resourceCulture);
        internal static string LabelSimulator => ResourceManager.GetString("LabelSimulator", resourceCulture);
        internal static string LaserControl => ResourceManager.GetString("LaserControl", resourceCulture);
        internal static string LEDControl => ResourceManager.GetString("LEDControl", resourceCulture);
        internal static string LogFileRecording_CouldNotRename => ResourceManager.GetString("LogFileRecording_CouldNotRename", resourceCulture);
        internal static string LogFileRecording_RotatedLogFile => ResourceManager.GetString("LogFileRecording_RotatedLogFile", resourceCulture);
        internal static string LoggingPrefix_ERROR => ResourceManager.GetString("LoggingPrefix_ERROR", resourceCulture);
        internal static string Logline_LoglineRepetition => ResourceManager.GetString("Logline_LoglineRepetition", resourceCulture);
        internal static string LogLineDeviceConfigurationRestored => ResourceManager.GetString("LogLineDeviceConfigurationRestored", resourceCulture);
        internal static string LogLineErrorReadingLogFile => ResourceManager.GetString("LogLineErrorReadingLogFile", resourceCulture);
        internal static string LogLineErrorVideoStream => ResourceManager.GetString("LogLineErrorVideoStream", resourceCulture);
        internal static string LogLineErrorWritingLogfile => ResourceManager.GetString("LogLineErrorWritingLogfile", resourceCulture);
        internal static string LogLineErrorWritingParameterToDevice => ResourceManager.GetString("LogLineErrorWritingParameterToDevice", resourceCulture);
        internal static string LogLineErrorWritingVideoStream => ResourceManager.GetString("LogLineErrorWritingVideoStream", resourceCulture);
        internal static string LogLineFailedToRestoreDeviceConfiguration => ResourceManager.GetString("LogLineFailedToRestoreDeviceConfiguration", resourceCulture);
        internal static string LogLineFailedToWriteDeviceConfiguration => ResourceManager.GetString("LogLineFailedToWriteDeviceConfiguration", resourceCulture);
        internal static string LogLineImageCaptured => ResourceManager.GetString("LogLineImageCaptured", resourceCulture);
        internal static string LogLineImageCaptureFailed => ResourceManager.GetString("LogLineImageCaptureFailed", resourceCulture);
        internal static string LogLineParameterOutOfRange => ResourceManager.GetString("LogLineParameterOutOfRange", resourceCulture);
        internal static string LogLineSavedDeviceConfiguration => ResourceManager.GetString("LogLineSavedDeviceConfiguration", resourceCulture);
        internal static string LogReview => ResourceManager.GetString("LogReview", resourceCulture);
        internal static string LowerAnalogFailsafeCurrent => ResourceManager.GetString("LowerAnalogFailsafeCurrent", resourceCulture);
        internal static string Lowerthresholdvalueforrelayfunction => ResourceManager.GetString("Lowerthresholdvalueforrelayfunction", resourceCulture);
        internal static string mA => ResourceManager.GetString("mA", resourceCulture);
        internal static string MACaddress => ResourceManager.GetString("MACaddress", resourceCulture);
        internal static string Measuredattenuation => ResourceManager.GetString("Measuredattenuation", resourceCulture);
        internal static string MenuItemDigitalValue => ResourceManager.GetString("MenuItemDigitalValue", resourceCulture);
        internal static string MenuItemFieldCalibrationAnalogOutput => ResourceManager.GetString("MenuItemFieldCalibrationAnalogOutput", resourceCulture);
        internal static string Message_SelectTemperatureReturningCommand => ResourceManager.GetString("Message_SelectTemperatureReturningCommand", resourceCulture);
        internal static string MessagePointer => ResourceManager.GetString("MessagePointer", resourceCulture);
        internal static string Milisecond => ResourceManager.GetString("Milisecond", resourceCulture);
        internal static string MilisecondUnit => ResourceManager.GetString("MilisecondUnit", resourceCulture);
        internal static string MultidropAddress => ResourceManager.GetString("MultidropAddress", resourceCulture);
        internal static string NetMask => ResourceManager.GetString("NetMask", resourceCulture);
        internal static string No => ResourceManager.GetString("No", resourceCulture);
        internal static string Offset => ResourceManager.GetString("Offset", resourceCulture);
        internal static string OneColorTempBottomBand => ResourceManager.GetString("OneColorTempBottomBand", resourceCulture);
        internal static string OneColorTempTopBand => ResourceManager.GetString("OneColorTempTopBand", resourceCulture);
        internal static string OpenAlarmSettings => ResourceManager.GetString("OpenAlarmSettings", resourceCulture);
        internal static string Output1source => ResourceManager.GetString("Output1source", resourceCulture);
        internal static string Output2source => ResourceManager.GetString("Output2source", resourceCulture);
        internal static string Output3source => ResourceManager.GetString("Output3source", resourceCulture);
        internal static string Output4source => ResourceManager.GetString("Output4source", resourceCulture);
        internal static string OutputIntegerFormat => ResourceManager.GetString("OutputIntegerFormat", resourceCulture);
        internal static string Peakholdtime => ResourceManager.GetString("Peakholdtime", resourceCulture);
        internal static string PercentName => ResourceManager.GetString("PercentName", resourceCulture);
        internal static string PercentUnit => ResourceManager.GetString("PercentUnit", resourceCulture);
        internal static string PleaseWaitWithParenthesis => ResourceManager.GetString("PleaseWaitWithParenthesis", resourceCulture);
        internal static string PollBurstmode => ResourceManager.GetString("PollBurstmode", resourceCulture);
        internal static string PORTaddress => ResourceManager.GetString("PORTaddress", resourceCulture);
        internal static string PowerADvalue => ResourceManager.GetString("PowerADvalue", resourceCulture);
        internal static string PowerBottomBand => ResourceManager.GetString("PowerBottomBand", resourceCulture);
        internal static string PowerTopBand => ResourceManager.GetString("PowerTopBand", resourceCulture);
        internal static string PreselectedEmissivityValue => ResourceManager.GetString("PreselectedEmissivityValue", resourceCulture);
        internal static string PreselectedEmissivityValue1 => ResourceManager.GetString("PreselectedEmissivityValue1", resourceCulture);
        internal static string PreselectedLowerRelayThreshold => ResourceManager.GetString("PreselectedLowerRelayThreshold", resourceCulture);
        internal static string PreselEmissivityPointer => ResourceManager.GetString("PreselEmissivityPointer", resourceCulture);
        internal static string PreselSetpoint => ResourceManager.GetString("PreselSetpoint", resourceCulture);
        internal static string ProfibusModbusAddress => ResourceManager.GetString("ProfibusModbusAddress", resourceCulture);
        internal static string ProtocolTypeEthernet => ResourceManager.GetString("ProtocolTypeEthernet", resourceCulture);
        internal static string ProtocolTypeEthernetTCP => ResourceManager.GetString("ProtocolTypeEthernetTCP", resourceCulture);
        internal static string ProtocolTypeEthernetUDP => ResourceManager.GetString("ProtocolTypeEthernetUDP", resourceCulture);
        internal static string ProtocolTypeSerial => ResourceManager.GetString("ProtocolTypeSerial", resourceCulture);
        internal static string ProtocolTypeSerialAllTypes => ResourceManager.GetString("ProtocolTypeSerialAllTypes", resourceCulture);
        internal static string ProtocolTypeUSB => ResourceManager.GetString("ProtocolTypeUSB", resourceCulture);
        internal static string Range => ResourceManager.GetString("Range", resourceCulture);
        internal static string RawTemperature => ResourceManager.GetString("RawTemperature", resourceCulture);
        internal static string Registeredheads => ResourceManager.GetString("Registeredheads", resourceCulture);
        internal static string RelativeCrosshairCenterX => ResourceManager.GetString("RelativeCrosshairCenterX", resourceCulture);
        internal static string RelativeCrosshairCenterY => ResourceManager.GetString("RelativeCrosshairCenterY", resourceCulture);
        internal static string RelativeMeasurementSpotSize => ResourceManager.GetString("RelativeMeasurementSpotSize", resourceCulture);
        internal static string Relayalarmoutputcontrol => ResourceManager.GetString("Relayalarmoutputcontrol", resourceCulture);
        internal static string RelayalarmoutputcontrolBox => ResourceManager.GetString("RelayalarmoutputcontrolBox", resourceCulture);
        internal static string RelayalarmoutputcontrolHead => ResourceManager.GetString("RelayalarmoutputcontrolHead", resourceCulture);
        internal static string ResetEthernetmodule => ResourceManager.GetString("ResetEthernetmodule", resourceCulture);
        internal static string RestoreBoxFactorydefaults => ResourceManager.GetString("RestoreBoxFactorydefaults", resourceCulture);
        internal static string RestoreFactoryDefaults => ResourceManager.GetString("RestoreFactoryDefaults", resourceCulture);
        internal static string RestoreHeadFactorydefaults => ResourceManager.GetString("RestoreHeadFactorydefaults", resourceCulture);
        internal static string RS485Mode => ResourceManager.GetString("RS485Mode", resourceCulture);
        internal static string SecondsName => ResourceManager.GetString("SecondsName", resourceCulture);
        internal static string SecondsUnit => ResourceManager.GetString("SecondsUnit", resourceCulture);
        internal static string SelectConnection => ResourceManager.GetString("SelectConnection", resourceCulture);
        internal static string SelectConnectionNone => ResourceManager.GetString("SelectConnectionNone", resourceCulture);
        internal static string SelectFolderInstruction => ResourceManager.GetString("SelectFolderInstruction", resourceCulture);
        internal static string SensorGain => ResourceManager.GetString("SensorGain", resourceCulture);
        internal static string SensorGainWideband => ResourceManager.GetString("SensorGainWideband", resourceCulture);
        internal static string Sensorinitialization => ResourceManager.GetString("Sensorinitialization", resourceCulture);
        internal static string SensorOffset => ResourceManager.GetString("SensorOffset", resourceCulture);
        internal static string SensorOffsetWideband => ResourceManager.GetString("SensorOffsetWideband", resourceCulture);
        internal static string Serialnumber => ResourceManager.GetString("Serialnumber", resourceCulture);
        internal static string Setpointrelayfunction => ResourceManager.GetString("Setpointrelayfunction", resourceCulture);
        internal static string SetTargetTemperature => ResourceManager.GetString("SetTargetTemperature", resourceCulture);
        internal static string SettingsDependency => ResourceManager.GetString("SettingsDependency", resourceCulture);
        internal static string SettingsDependencyExplained => ResourceManager.GetString("SettingsDependencyExplained", resourceCulture);
        internal static string SettingsTitle => ResourceManager.GetString("SettingsTitle", resourceCulture);
        internal static string ShortcutCreated => ResourceManager.GetString("ShortcutCreated", resourceCulture);
        internal static string SimulatorMode => ResourceManager.GetString("SimulatorMode", resourceCulture);
        internal static string Slope => ResourceManager.GetString("Slope", resourceCulture);
        internal static string SlopeSource => ResourceManager.GetString("SlopeSource", resourceCulture);
        internal static string StatusDeviceCommands => ResourceManager.GetString("StatusDeviceCommands", resourceCulture);
        internal static string Switchpanellock => ResourceManager.GetString("Switchpanellock", resourceCulture);
        internal static string SystemSocketStuck => ResourceManager.GetString("SystemSocketStuck", resourceCulture);
        internal static string Targettemperature => ResourceManager.GetString("Targettemperature", resourceCulture);
        internal static string TCPIPtimeoutinterval => ResourceManager.GetString("TCPIPtimeoutinterval", resourceCulture);
        internal static string TemperatureUnit => ResourceManager.GetString("TemperatureUnit", resourceCulture);
        internal static string TerminationResistor => ResourceManager.GetString("TerminationResistor", resourceCulture);
        internal static string Thai => ResourceManager.GetString("Thai", resourceCulture);
        internal static string Time => ResourceManager.GetString("Time", resourceCulture);
        internal static string Timercounter => ResourceManager.GetString("Timercounter", resourceCulture);
        internal static string Toptemperaturevalueofoutput1 => ResourceManager.GetString("Toptemperaturevalueofoutput1", resourceCulture);
        internal static string Toptemperaturevalueofoutput2 => ResourceManager.GetString("Toptemperaturevalueofoutput2", resourceCulture);
        internal static string Toptemperaturevalueofoutput3 => ResourceManager.GetString("Toptemperaturevalueofoutput3", resourceCulture);
        internal static string Toptemperaturevalueofoutput4 => ResourceManager.GetString("Toptemperaturevalueofoutput4", resourceCulture);
        internal static string TransferComplete => ResourceManager.GetString("TransferComplete", resourceCulture);
        internal static string TransferSetting => ResourceManager.GetString("TransferSetting", resourceCulture);
        internal static string Transmissivity => ResourceManager.GetString("Transmissivity", resourceCulture);
        internal static string Trigger => ResourceManager.GetString("Trigger", resourceCulture);
        internal static string TwoColorTemperature => ResourceManager.GetString("TwoColorTemperature", resourceCulture);
        internal static string UIException_IPv4AddressNotValid => ResourceManager.GetString("UIException_IPv4AddressNotValid", resourceCulture);
        internal static string UIException_NameDuplicate => ResourceManager.GetString("UIException_NameDuplicate", resourceCulture);
        internal static string UIException_PortNumberNotValid => ResourceManager.GetString("UIException_PortNumberNotValid", resourceCulture);
        internal static string Unitidentification => ResourceManager.GetString("Unitidentification", resourceCulture);
        internal static string UNKNOWN => ResourceManager.GetString("UNKNOWN", resourceCulture);
        internal static string UnNamed => ResourceManager.GetString("UnNamed", resourceCulture);
        internal static string UpperAnalogFailsafeCurrent => ResourceManager.GetString("UpperAnalogFailsafeCurrent", resourceCulture);
        internal static string UpperEndmARange => ResourceManager.GetString("UpperEndmARange", resourceCulture);
        internal static string UpperEndmARangeInput => ResourceManager.GetString("UpperEndmARangeInput", resourceCulture);
        internal static string UpperEndmARangeorVoltage => ResourceManager.GetString("UpperEndmARangeorVoltage", resourceCulture);
        internal static string Upperthresholdvalueforrelayfunction => ResourceManager.GetString("Upperthresholdvalueforrelayfunction", resourceCulture);
        internal static string Valleyholdtime => ResourceManager.GetString("Valleyholdtime", resourceCulture);
        internal static string VideoMode => ResourceManager.GetString("VideoMode", resourceCulture);
        internal static string VideoRecordingError => ResourceManager.GetString("VideoRecordingError", resourceCulture);
        internal static string VideoReview => ResourceManager.GetString("VideoReview", resourceCulture);
        internal static string VideoViewTitle => ResourceManager.GetString("VideoViewTitle", resourceCulture);
        internal static string WebServeronoff => ResourceManager.GetString("WebServeronoff", resourceCulture);
        internal static string Welcome => ResourceManager.GetString("Welcome", resourceCulture);
        internal static string WindowsControlled => ResourceManager.GetString("WindowsControlled", resourceCulture);
        internal static string Yes => ResourceManager.GetString("Yes", resourceCulture);
    }
}
