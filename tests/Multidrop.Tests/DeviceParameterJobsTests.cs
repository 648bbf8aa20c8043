/*
 * Runs device parameter work through Workspace.S against SimulatorConfiguration devices and a
 * pseudo-terminal device, then checks the reply or what the simulator holds in ResponseStorage.
 * The work is either called through TryToStopPollAndInvokeFunction with a GenericDeviceInterface
 * or given to IParamWriterImplementation. Each test ends by clearing the workspace's
 * established-device cache for its device, so a later test has to identify that device again. One
 * test needs no device: it feeds hand-built replies to ParameterBindingResolver and checks the
 * limits it derives.
 */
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
        /// <summary>
        /// Single throws if the simulator holds no entry, or more than one, for the key, so a
        /// missing write fails the test here.
        /// </summary>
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
                // LoadDeviceConfig reads every parameter. The result is cast to
                // DeviceConfiguration, whose DeviceData holds one CommunicationData per parameter
                // with its replies in DataStream; emissivity starts at the simulator's 0.95.
                var read = (DeviceConfiguration)Workspace.S.TryToStopPollAndInvokeFunction(device, Workspace.S.LoadDeviceConfig).Result;
                CommunicationData emissivity = read.DeviceData.Single(o => o.CommandDeclaration.cmd_id == CommandName.Emissivity);
                Assert.Equal("!E0.95", emissivity.DataStream.Last().Response);

                // Writing 0.9f stores the value with three decimals, "0.900", and appends the
                // device's new reply as the last entry of the parameter's stream.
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
            // The first entry is found through its declaration's ASCII command "E", the second
            // through its raw CommandString "U"; both must reach the device in the one batch.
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

        /// <summary>
        /// The pane's integer parameters need WPF for their presets; this one holds the same
        /// unset integer limits and builds on the same base, which reads the device's reply.
        /// </summary>
        class IntegerParameter : ConfigurableParameterViewModel
        {
            /// <summary>
            /// Both other base arguments are null. SetMinMax is called here so the limits start at
            /// the full int range before the resolver narrows them.
            /// </summary>
            public IntegerParameter(CommunicationData data) : base(data, null, null)
            {
                SetMinMax(data.CommandDeclaration);
            }

            /// <summary>
            /// The declaration is ignored; all limits start unset, and only a binding can narrow
            /// them.
            /// </summary>
            public override void SetMinMax(CommandDeclaration cmdDec)
            {
                MinValue = int.MinValue;
                MaxValue = int.MaxValue;
            }
        }

        [Fact]
        public void ParameterLimitsFollowTheNewestReplyOfTheParameterTheyAreBoundTo()
        {
            // Builds a settable integer parameter whose declaration carries the given default
            // choice, or none when choice is null.
            Func<CommandName, string, default_value_choice, ICollection<ResponseData>, IntegerParameter> parameter = (id, command, choice, stream) =>
                new IntegerParameter(new CommunicationData {
                    CommandDeclaration = new CommandDeclaration { cmd_id = id, set = true, setSpecified = true, @default = choice == null ? null : new[] { choice },
                        ascii_cmd = new CommandDeclarationAscii_cmd { Value = command, return_type = type_list.integer } },
                    Protocol = new AsciiProtocol(), DataStream = stream });
            // A complex binding points at Averagetime with a factor, so the bound limit is that
            // parameter's value times the factor.
            Func<float, object[]> scaled = factor => new object[] { new complex_bindCommand { Value = CommandName.Averagetime, factor = factor } };
            // The source's replies come as a plain list; a parameter read before any reply has an empty stream.
            var source = parameter(CommandName.Averagetime, "AV", null, new List<ResponseData> { new ResponseData("!AV2", 1), new ResponseData("!AV4", 2) });
            var unread = parameter(CommandName.Burststringformat, "B", null, new List<ResponseData>());
            var min = parameter(CommandName.Peakholdtime, "P", new default_value_choice { min_bind = CommandName.Averagetime, min_bindSpecified = true }, new List<ResponseData>());
            var max = parameter(CommandName.Valleyholdtime, "F", new default_value_choice { max_bind = CommandName.Averagetime, max_bindSpecified = true }, new List<ResponseData>());
            var complexMin = parameter(CommandName.Advancedholdtreshold, "C", new default_value_choice { complex_min_bind = scaled(2.5f) }, new List<ResponseData>());
            var complexMax = parameter(CommandName.Advancedholdhysterese, "D", new default_value_choice { complex_max_bind = scaled(2.5f) }, new List<ResponseData>());

            // The resolver sees every parameter at once, so the bound parameters can look up the
            // source's value in the same run.
            ParameterBindingResolver.Run(new List<ConfigurableParameterViewModel> { source, unread, min, max, complexMin, complexMax });

            // The value comes from the newest reply, "!AV4", not from the first.
            Assert.Equal("4", source.Value);
            // With no reply to read, the value stays an empty string instead of failing.
            Assert.Equal("", unread.Value);
            Assert.Equal(4, min.MinValue);
            Assert.Equal(4, max.MaxValue);
            // A complex binding scales the reply by its factor.
            Assert.Equal(10f, complexMin.MinValue);
            Assert.Equal(10f, complexMax.MaxValue);
        }

        [Fact]
        public void DialogsGetAnOpenLinkToADeviceIdentifiedBefore()
        {
            // The port name of this pseudo-terminal goes into a default serial configuration, so
            // the workspace opens it like a real serial port.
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
                    // Without this, the cached link would outlive the pseudo-terminal, which is
                    // disposed when the using block ends.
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
                    // Before any write, the simulator's sensor gain reads 1.0.
                    Assert.Equal(1.0, calibration.GetDoubleFromDevice(CommandName.SensorGain));
                    calibration.Set(CommandName.SensorOffset, "2.500000");
                    calibration.Set(CommandName.SensorGain, "1.010000");
                    // Set returns the device's reply, so each current output step can be checked
                    // as it is written.
                    Assert.Equal("!SAC4", calibration.Set(CommandName.Currentoutput, "4"));
                    Assert.Equal("!SAC20", calibration.Set(CommandName.Currentoutput, "20"));
                    calibration.Set(CommandName.AnalogOutputOffset, "-0.307692");
                    calibration.Set(CommandName.AnalogOutputGain, "1.025641");
                    return System.Threading.Tasks.Task.FromResult<object>(null);
                }).Wait();

                // The keys line up, in order, with the writes at 236, 237, 240 and 241. The
                // current output writes are checked only through their replies.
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
            // These seeded replies give the top reference 0.8 and every other value 1.0, so the
            // two transmissions scale differently.
            foreach (var reply in new[] { "CC", "%XGTC", "%XGBC", "%XGT", "%XGB" })
                device.ResponseStorage.Add(Tuple.Create(reply, reply == "%XGTC" ? "0.8" : "1.0"));
            try
            {
                object done = Workspace.S.TryToStopPollAndInvokeFunction(device, (com, established) =>
                {
                    // The code is two hex groups separated by a space, one per transmission.
                    var change = new FiberChange(null, new GenericDeviceInterface(com, established)) { FiberCode = "1388 2710" };
                    // With a code set, the transfer command accepts the "new" argument, and the
                    // test runs it at once.
                    Assert.True(change.Transfer.CanExecute("new"));
                    change.Transfer.Execute("new");
                    return System.Threading.Tasks.Task.FromResult<object>(change.Instruction);
                }).Result;

                // After the transfer, the instruction text reads Strings.TransferComplete.
                Assert.Equal(Strings.TransferComplete, done);
                // Hex 1388 is 0.5 over the top reference 0.8, hex 2710 is 1.0 over 1.0.
                Assert.Equal("0.625000", stored(device, "%XGT"));
                // 1.0 over the bottom reference 1.0 stays 1.0 and is written with six decimals.
                Assert.Equal("1.000000", stored(device, "%XGB"));
            }
            finally
            {
                Workspace.S.ClearEstablishedDeviceCache(device);
            }
        }
    }
}
