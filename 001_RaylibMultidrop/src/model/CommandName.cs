using System;
using System.Xml.Serialization;

namespace Raylib.Multidrop.model
{
    [Serializable]
    [XmlTypeAttribute(Namespace = "http://www.teldadex.de/asciitalk")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    public enum CommandName
    {
        [System.Xml.Serialization.XmlEnumAttribute("Unit identification")]
        Unitidentification,

        [System.Xml.Serialization.XmlEnumAttribute("Box special")]
        Boxspecial,

        [System.Xml.Serialization.XmlEnumAttribute("Device special")]
        Devicespecial,

        [System.Xml.Serialization.XmlEnumAttribute("Serial number")]
        Serialnumber,

        [System.Xml.Serialization.XmlEnumAttribute("Box Status Code")]
        BoxStatusCode,

        [System.Xml.Serialization.XmlEnumAttribute("Error Code")]
        ErrorCode,

        DeviceInternalTemperature,

        HeaterTemperature,

        [System.Xml.Serialization.XmlEnumAttribute("Head identification")]
        Headidentification,

        [System.Xml.Serialization.XmlEnumAttribute("Head model")]
        Headmodel,

        [System.Xml.Serialization.XmlEnumAttribute("Head special")]
        Headspecial,

        [System.Xml.Serialization.XmlEnumAttribute("Head serial number")]
        Headserialnumber,

        [System.Xml.Serialization.XmlEnumAttribute("Box Firmware Revision")]
        BoxFirmwareRevision,

        [System.Xml.Serialization.XmlEnumAttribute("Head Firmware Revision")]
        HeadFirmwareRevision,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Firmware Revision")]
        AnalogFirmwareRevision,

        [System.Xml.Serialization.XmlEnumAttribute("Head Address")]
        HeadAddress,

        [System.Xml.Serialization.XmlEnumAttribute("Device High range limit")]
        DeviceHighrangelimit,

        [System.Xml.Serialization.XmlEnumAttribute("Device Bottom range limit")]
        DeviceBottomrangelimit,

        [System.Xml.Serialization.XmlEnumAttribute("Head Status Code")]
        HeadStatusCode,

        [System.Xml.Serialization.XmlEnumAttribute("Head ambient")]
        Headambient,

        [System.Xml.Serialization.XmlEnumAttribute("Box Temperature")]
        BoxTemperature,

        [System.Xml.Serialization.XmlEnumAttribute("Device ambient")]
        Deviceambient,

        [System.Xml.Serialization.XmlEnumAttribute("Target temperature")]
        Targettemperature,

        [System.Xml.Serialization.XmlEnumAttribute("One Color Temp Bottom Band")]
        OneColorTempBottomBand,

        [System.Xml.Serialization.XmlEnumAttribute("One Color Temp Top Band")]
        OneColorTempTopBand,

        [System.Xml.Serialization.XmlEnumAttribute("Two Color Temperature")]
        TwoColorTemperature,

        [System.Xml.Serialization.XmlEnumAttribute("Temperature Unit")]
        TemperatureUnit,

        [System.Xml.Serialization.XmlEnumAttribute("Color Mode")]
        ColorMode,

        [System.Xml.Serialization.XmlEnumAttribute("Currently calculated emissivity")]
        Currentlycalculatedemissivity,

        Emissivity,

        [System.Xml.Serialization.XmlEnumAttribute("Emissivity Source")]
        EmissivitySource,

        [System.Xml.Serialization.XmlEnumAttribute("Preselected Emissivity Value")]
        PreselectedEmissivityValue,

        [System.Xml.Serialization.XmlEnumAttribute("Preselected Emissivity Value 1")]
        PreselectedEmissivityValue1,

        [System.Xml.Serialization.XmlEnumAttribute("Presel. Emissivity Pointer")]
        PreselEmissivityPointer,

        Slope,

        [System.Xml.Serialization.XmlEnumAttribute("Slope Source")]
        SlopeSource,

        Transmissivity,

        [System.Xml.Serialization.XmlEnumAttribute("Flicker Filter")]
        FlickerFilter,

        [System.Xml.Serialization.XmlEnumAttribute("Ambient background temperature compensation")]
        Ambientbackgroundtemperaturecompensation,

        [System.Xml.Serialization.XmlEnumAttribute("Control ambient background temp. compensation")]
        Controlambientbackgroundtempcompensation,

        [System.Xml.Serialization.XmlEnumAttribute("Measured attenuation")]
        Measuredattenuation,

        [System.Xml.Serialization.XmlEnumAttribute("Current calculation setpoint / relay function")]
        Currentcalculationsetpointrelayfunction,

        [System.Xml.Serialization.XmlEnumAttribute("Lower threshold value for relay function")]
        Lowerthresholdvalueforrelayfunction,

        [System.Xml.Serialization.XmlEnumAttribute("Upper threshold value for relay function")]
        Upperthresholdvalueforrelayfunction,

        [System.Xml.Serialization.XmlEnumAttribute("Current lower threshold value for Relay function")]
        CurrentlowerthresholdvalueforRelayfunction,

        [System.Xml.Serialization.XmlEnumAttribute("Current upper threshold value for Relay function")]
        CurrentupperthresholdvalueforRelayfunction,

        [System.Xml.Serialization.XmlEnumAttribute("Sensor Gain")]
        SensorGain,

        [System.Xml.Serialization.XmlEnumAttribute("Sensor Offset")]
        SensorOffset,

        [System.Xml.Serialization.XmlEnumAttribute("Connected heads")]
        Connectedheads,

        [System.Xml.Serialization.XmlEnumAttribute("Registered heads")]
        Registeredheads,

        [System.Xml.Serialization.XmlEnumAttribute("Sensor initialization")]
        Sensorinitialization,

        [System.Xml.Serialization.XmlEnumAttribute("Head initialisation")]
        Headinitialisation,

        [System.Xml.Serialization.XmlEnumAttribute("Laser Control")]
        LaserControl,

        [System.Xml.Serialization.XmlEnumAttribute("LED Control")]
        LEDControl,

        [System.Xml.Serialization.XmlEnumAttribute("Power / AD value")]
        PowerADvalue,

        [System.Xml.Serialization.XmlEnumAttribute("Power Top Band")]
        PowerTopBand,

        [System.Xml.Serialization.XmlEnumAttribute("Power Bottom Band")]
        PowerBottomBand,

        [System.Xml.Serialization.XmlEnumAttribute("Burst string format")]
        Burststringformat,

        [System.Xml.Serialization.XmlEnumAttribute("Burst Speed")]
        BurstSpeed,

        [System.Xml.Serialization.XmlEnumAttribute("Burst string contents")]
        Burststringcontents,

        [System.Xml.Serialization.XmlEnumAttribute("Restore Factory Defaults")]
        RestoreFactoryDefaults,

        [System.Xml.Serialization.XmlEnumAttribute("Poll / Burst mode")]
        PollBurstmode,

        Deadzone,

        [System.Xml.Serialization.XmlEnumAttribute("Attenuation level for relay trigger")]
        Attenuationlevelforrelaytrigger,

        [System.Xml.Serialization.XmlEnumAttribute("Attenuation level for error message")]
        Attenuationlevelforerrormessage,

        [System.Xml.Serialization.XmlEnumAttribute("Peak hold time")]
        Peakholdtime,

        [System.Xml.Serialization.XmlEnumAttribute("Advanced hold treshold")]
        Advancedholdtreshold,

        [System.Xml.Serialization.XmlEnumAttribute("Advanced hold hysterese")]
        Advancedholdhysterese,

        [System.Xml.Serialization.XmlEnumAttribute("Advanced hold with average")]
        Advancedholdwithaverage,

        [System.Xml.Serialization.XmlEnumAttribute("Average time")]
        Averagetime,

        [System.Xml.Serialization.XmlEnumAttribute("Valley hold time")]
        Valleyholdtime,

        [System.Xml.Serialization.XmlEnumAttribute("Switch panel lock")]
        Switchpanellock,

        [System.Xml.Serialization.XmlEnumAttribute("Presel. Setpoint")]
        PreselSetpoint,

        [System.Xml.Serialization.XmlEnumAttribute("Preselected Lower Relay Threshold")]
        PreselectedLowerRelayThreshold,

        [System.Xml.Serialization.XmlEnumAttribute("Setpoint relay function")]
        Setpointrelayfunction,

        [System.Xml.Serialization.XmlEnumAttribute("Relay alarm output control")]
        Relayalarmoutputcontrol,

        [System.Xml.Serialization.XmlEnumAttribute("Relay alarm output control (Box)")]
        RelayalarmoutputcontrolBox,

        [System.Xml.Serialization.XmlEnumAttribute("Relay alarm output control (Head)")]
        RelayalarmoutputcontrolHead,

        Trigger,

        [System.Xml.Serialization.XmlEnumAttribute("FTC3 trigger/hold")]
        FTC3triggerhold,

        [System.Xml.Serialization.XmlEnumAttribute("Current output")]
        Currentoutput,

        [System.Xml.Serialization.XmlEnumAttribute("Current or voltage output")]
        Currentorvoltageoutput,

        [System.Xml.Serialization.XmlEnumAttribute("Current output mode")]
        Currentoutputmode,

        [System.Xml.Serialization.XmlEnumAttribute("Upper End mA Range")]
        UpperEndmARange,

        [System.Xml.Serialization.XmlEnumAttribute("Upper End mA Range Input")]
        UpperEndmARangeInput,

        [System.Xml.Serialization.XmlEnumAttribute("Upper End mA Range or Voltage")]
        UpperEndmARangeorVoltage,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom End mA Range")]
        BottomEndmARange,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom End mA Range Input")]
        BottomEndmARangeInput,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom End mA Range or Voltage")]
        BottomEndmARangeorVoltage,

        [System.Xml.Serialization.XmlEnumAttribute("Output 1 source")]
        Output1source,

        [System.Xml.Serialization.XmlEnumAttribute("Output 2 source")]
        Output2source,

        [System.Xml.Serialization.XmlEnumAttribute("Output 3 source")]
        Output3source,

        [System.Xml.Serialization.XmlEnumAttribute("Output 4 source")]
        Output4source,

        [System.Xml.Serialization.XmlEnumAttribute("Top temperature value of output 1")]
        Toptemperaturevalueofoutput1,

        [System.Xml.Serialization.XmlEnumAttribute("Top temperature value of output 2")]
        Toptemperaturevalueofoutput2,

        [System.Xml.Serialization.XmlEnumAttribute("Top temperature value of output 3")]
        Toptemperaturevalueofoutput3,

        [System.Xml.Serialization.XmlEnumAttribute("Top temperature value of output 4")]
        Toptemperaturevalueofoutput4,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom temperature value of output 1")]
        Bottomtemperaturevalueofoutput1,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom temperature value of output 2")]
        Bottomtemperaturevalueofoutput2,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom temperature value of output 3")]
        Bottomtemperaturevalueofoutput3,

        [System.Xml.Serialization.XmlEnumAttribute("Bottom temperature value of output 4")]
        Bottomtemperaturevalueofoutput4,

        [System.Xml.Serialization.XmlEnumAttribute("Get Analog Input 1")]
        GetAnalogInput1,

        [System.Xml.Serialization.XmlEnumAttribute("Get Analog Input 2")]
        GetAnalogInput2,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Output Mode")]
        AnalogOutputMode,

        [System.Xml.Serialization.XmlEnumAttribute("analog Output 1 mode")]
        analogOutput1mode,

        [System.Xml.Serialization.XmlEnumAttribute("analog Output 2 mode")]
        analogOutput2mode,

        [System.Xml.Serialization.XmlEnumAttribute("analog Output 3 mode")]
        analogOutput3mode,

        [System.Xml.Serialization.XmlEnumAttribute("analog Output 4 mode")]
        analogOutput4mode,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Input Current")]
        AnalogInputCurrent,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Input Low Limit")]
        AnalogInputLowLimit,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Input High Limit")]
        AnalogInputHighLimit,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Input Mode")]
        AnalogInputMode,

        [System.Xml.Serialization.XmlEnumAttribute("Baud rate RS485")]
        BaudrateRS485,

        [System.Xml.Serialization.XmlEnumAttribute("Multidrop Address")]
        MultidropAddress,

        [System.Xml.Serialization.XmlEnumAttribute("DHCP on/off")]
        DHCPonoff,

        [System.Xml.Serialization.XmlEnumAttribute("IP address")]
        IPaddress,

        [System.Xml.Serialization.XmlEnumAttribute("PORT address")]
        PORTaddress,

        Gateway,

        [System.Xml.Serialization.XmlEnumAttribute("Net Mask")]
        NetMask,

        [System.Xml.Serialization.XmlEnumAttribute("MAC address")]
        MACaddress,

        [System.Xml.Serialization.XmlEnumAttribute("Data logging on/off")]
        Dataloggingonoff,

        [System.Xml.Serialization.XmlEnumAttribute("Data logging interval")]
        Datalogginginterval,

        [System.Xml.Serialization.XmlEnumAttribute("Restore Box Factory defaults")]
        RestoreBoxFactorydefaults,

        [System.Xml.Serialization.XmlEnumAttribute("Restore Head Factory defaults")]
        RestoreHeadFactorydefaults,

        [System.Xml.Serialization.XmlEnumAttribute("Reset Ethernet module")]
        ResetEthernetmodule,

        [System.Xml.Serialization.XmlEnumAttribute("Delete Sensor")]
        DeleteSensor,

        [System.Xml.Serialization.XmlEnumAttribute("Get Ethernet FW Version")]
        GetEthernetFWVersion,

        [System.Xml.Serialization.XmlEnumAttribute("TCP/IP time out interval")]
        TCPIPtimeoutinterval,

        [System.Xml.Serialization.XmlEnumAttribute("Web Server on/off")]
        WebServeronoff,

        [System.Xml.Serialization.XmlEnumAttribute("Handle Profinet Name")]
        HandleProfinetName,

        [System.Xml.Serialization.XmlEnumAttribute("Profibus / Modbus Address")]
        ProfibusModbusAddress,

        [System.Xml.Serialization.XmlEnumAttribute("Communication module")]
        Communicationmodule,

        [System.Xml.Serialization.XmlEnumAttribute("Cali Certification Date,Time")]
        CaliCertificationDateTime,

        [System.Xml.Serialization.XmlEnumAttribute("Cali Certification Low Temp")]
        CaliCertificationLowTemp,

        [System.Xml.Serialization.XmlEnumAttribute("Cali Certification High Temp")]
        CaliCertificationHighTemp,

        [System.Xml.Serialization.XmlEnumAttribute("Relative Crosshair CenterX")]
        RelativeCrosshairCenterX,

        [System.Xml.Serialization.XmlEnumAttribute("Relative Crosshair CenterY")]
        RelativeCrosshairCenterY,

        [System.Xml.Serialization.XmlEnumAttribute("Relative Measurement Spot Size")]
        RelativeMeasurementSpotSize,

        [System.Xml.Serialization.XmlEnumAttribute("External module")]
        Externalmodule,

        [System.Xml.Serialization.XmlEnumAttribute("Timer counter")]
        Timercounter,

        [System.Xml.Serialization.XmlEnumAttribute("Command counter")]
        Commandcounter,

        [System.Xml.Serialization.XmlEnumAttribute("Simulator Mode")]
        SimulatorMode,

        [System.Xml.Serialization.XmlEnumAttribute("Decay Rate")]
        DecayRate,

        [System.Xml.Serialization.XmlEnumAttribute("Set Target Temperature")]
        SetTargetTemperature,

        [System.Xml.Serialization.XmlEnumAttribute("Termination Resistor")]
        TerminationResistor,

        CRLF,

        UNKNOWN,

        [System.Xml.Serialization.XmlEnumAttribute("Output Integer Format")]
        OutputIntegerFormat,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Output Gain")]
        AnalogOutputGain,

        [System.Xml.Serialization.XmlEnumAttribute("Analog Output Offset")]
        AnalogOutputOffset,

        Autogain,

        [System.Xml.Serialization.XmlEnumAttribute("Digital Filter")]
        DigitalFilter,

        [System.Xml.Serialization.XmlEnumAttribute("RS485 Mode")]
        RS485Mode,

        [System.Xml.Serialization.XmlEnumAttribute("Upper Analog Failsafe Current")]
        UpperAnalogFailsafeCurrent,

        [System.Xml.Serialization.XmlEnumAttribute("Lower Analog Failsafe Current")]
        LowerAnalogFailsafeCurrent,

        [System.Xml.Serialization.XmlEnumAttribute("Video Mode")]
        VideoMode,

        [System.Xml.Serialization.XmlEnumAttribute("Sensor Gain Wideband")]
        SensorGainWideband,

        [System.Xml.Serialization.XmlEnumAttribute("Sensor Offset Wideband")]
        SensorOffsetWideband,

        [System.Xml.Serialization.XmlEnumAttribute("Alarm Source")]
        AlarmSource,

        [System.Xml.Serialization.XmlEnumAttribute("Raw Temperature")]
        RawTemperature,

        [System.Xml.Serialization.XmlEnumAttribute("Advanced Threshold")]
        AdvancedThreshold,
    }
}
