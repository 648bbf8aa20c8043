using System;
using System.Collections.Generic;
using System.Linq;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.ViewModels;
using Xunit;

namespace Multidrop.Tests
{
    // The device parameter pane, loading a configuration, the dialogs' link, the calibrations
    // and the fibre change, each ending in what the device stores.
    [Collection("Pipeline state")]
    public class DeviceParameterJobsTests
    {
        static string stored(SimulatorConfiguration device, string key)
        {
            return device.ResponseStorage.Single(o => o.Item1 == key).Item2;
        }

        [Fact]
        public void ParametersAreReadAndAnEditedValueIsWrittenToTheDevice()
        {
            var device = new SimulatorConfiguration("Parameter sim");
            try
            {
                var read = (DeviceConfiguration)Workspace.S.TryToStopPollAndInvokeFunction(device, Workspace.S.LoadDeviceConfig).Result;
                CommunicationData emissivity = read.DeviceData.Single(o => o.CommandDeclaration.cmd_id == CommandName.Emissivity);
                Assert.Equal("!E0.95", emissivity.DataStream.Last().Response);

                Assert.True(new IParamWriterImplementation(Workspace.S).WriteParameter(emissivity, 0.9f).Result);
                Assert.Equal("0.900", stored(device, "E"));
                Assert.Equal("!E0.900", emissivity.DataStream.Last().Response);
            }
            finally
            {
                Workspace.S.ClearEstablishedDeviceCache(device);
            }
        }

        [Fact]
        public void LoadedConfigurationIsWrittenAsOneBatch()
        {
            var device = new SimulatorConfiguration("Configured sim");
            // As the pane builds them: a saved parameter with its declaration, a command file line without.
            Func<CommandDeclaration, string, CommunicationData> entry = (declaration, command) => new CommunicationData {
                CommandDeclaration = declaration, CommandString = command, ConnectionConfig = device, Protocol = new AsciiProtocol(), DataStream = new List<ResponseData>() };
            var parameters = new List<Tuple<CommunicationData, string>> {
                Tuple.Create(entry(new CommandDeclaration { cmd_id = CommandName.Emissivity, ascii_cmd = new CommandDeclarationAscii_cmd { Value = "E" } }, null), "0.80"),
                Tuple.Create(entry(null, "U"), "F") };
            try
            {
                Assert.True(new IParamWriterImplementation(Workspace.S).BatchWriteParameter(parameters).Result);
                Assert.Equal("0.80", stored(device, "E"));
                Assert.Equal("F", stored(device, "U"));
            }
            finally
            {
                Workspace.S.ClearEstablishedDeviceCache(device);
            }
        }

        [Fact]
        public void DialogsGetAnOpenLinkToADeviceIdentifiedBefore()
        {
            using (var device = new PtyDevice(-1))
            {
                SerialPortConfiguration serial = SerialPortConfiguration.DefaultConfiguration();
                serial.PortName = device.PortName;
                try
                {
                    // The first dialog identifies the device; the second gets it from the cache.
                    for (int i = 0; i < 2; i++)
                        Assert.Equal("!E0.95", Workspace.S.TryToStopPollAndInvokeFunction(serial, (com, established) =>
                            System.Threading.Tasks.Task.FromResult<object>(new GenericDeviceInterface(com, established).Get(CommandName.Emissivity))).Result);
                }
                finally
                {
                    Workspace.S.ClearEstablishedDeviceCache(serial);
                }
            }
        }

        /// <summary>
        /// The calibration dialogs' windows need WPF; here their device interface writes what they
        /// write: the field calibration's offset and gain, the analog output's 4 and 20 mA, gain
        /// and offset.
        /// </summary>
        [Fact]
        public void CalibrationValuesAreWrittenToTheSimulator()
        {
            var device = new SimulatorConfiguration("Calibrated sim");
            try
            {
                Workspace.S.TryToStopPollAndInvokeFunction(device, (com, established) =>
                {
                    var calibration = new GenericDeviceInterface(com, established);
                    Assert.Equal(1.0, calibration.GetDoubleFromDevice(CommandName.SensorGain));
                    calibration.Set(CommandName.SensorOffset, "2.500000");
                    calibration.Set(CommandName.SensorGain, "1.010000");
                    Assert.Equal("!SAC4", calibration.Set(CommandName.Currentoutput, "4"));
                    Assert.Equal("!SAC20", calibration.Set(CommandName.Currentoutput, "20"));
                    calibration.Set(CommandName.AnalogOutputOffset, "-0.307692");
                    calibration.Set(CommandName.AnalogOutputGain, "1.025641");
                    return System.Threading.Tasks.Task.FromResult<object>(null);
                }).Wait();

                Assert.Equal(new[] { "2.500000", "1.010000", "-0.307692", "1.025641" }, new[] { "DO", "DG", "SAO", "SAG" }.Select(o => stored(device, o)));
            }
            finally
            {
                Workspace.S.ClearEstablishedDeviceCache(device);
            }
        }

        [Fact]
        public void FiberCodeWritesBothTransmissionsOverTheCalibrationReferences()
        {
            var device = new SimulatorConfiguration("Fiber sim");
            foreach (var reply in new[] { "CC", "%XGTC", "%XGBC", "%XGT", "%XGB" })
                device.ResponseStorage.Add(Tuple.Create(reply, reply == "%XGTC" ? "0.8" : "1.0"));
            try
            {
                object done = Workspace.S.TryToStopPollAndInvokeFunction(device, (com, established) =>
                {
                    var change = new FiberChange(null, new GenericDeviceInterface(com, established)) { FiberCode = "1388 2710" };
                    Assert.True(change.Transfer.CanExecute("new"));
                    change.Transfer.Execute("new");
                    return System.Threading.Tasks.Task.FromResult<object>(change.Instruction);
                }).Result;

                Assert.Equal(Strings.TransferComplete, done);
                // Hex 1388 is 0.5 over the top reference 0.8, hex 2710 is 1.0 over 1.0.
                Assert.Equal("0.625000", stored(device, "%XGT"));
                Assert.Equal("1.000000", stored(device, "%XGB"));
            }
            finally
            {
                Workspace.S.ClearEstablishedDeviceCache(device);
            }
        }
    }
}
