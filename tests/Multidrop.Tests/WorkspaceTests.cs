/*
 * Tests of the Workspace singleton driven by a device simulator: starting and stopping polling and
 * the data sessions it builds, the established-device cache and its fallback, correction-table
 * pipelines, pausing polling to run a function, error relaying, and recording to a file. Each test
 * registers its configurations in the shared DataModel singleton and calls cleanUp in finally,
 * which stops polling, clears the device caches and empties the configuration lists. Because the
 * tests share singleton state, the class sits in a named xUnit collection, and xUnit runs the
 * tests of one collection one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.ViewModels;
using Xunit;

namespace Multidrop.Tests
{
    // Polling the configured devices through the workspace, as the program joins it.
    [Collection("Pipeline state")]
    public class WorkspaceTests
    {
        /// <summary>
        /// A simulator with one graph track for its target temperature.
        /// </summary>
        static SimulatorConfiguration configureSimulator(string name)
        {
            // A small PollInterval; the tests below wait up to five seconds for several replies.
            var device = new SimulatorConfiguration(name) { PollInterval = 20 };
            var graph = new IDGraphConfiguration();
            var sensor = new SensorToGraphConfiguration { DeviceIdentification = name };
            // One series for the Targettemperature command, so polling builds one session holding
            // one stream, which polledReplies relies on.
            sensor.AddSeriesConfiguration(name, CommandName.Targettemperature, System.Drawing.Color.Red);
            graph.Add(sensor);
            // Adding to the singleton lists is what puts the device under the Workspace; cleanUp
            // removes it again.
            DataModel.S.ConnectionConfigurations.Add(device);
            DataModel.S.ViewConfigurations.Add(graph);
            return device;
        }

        internal static void cleanUp()
        {
            // Polling is stopped and awaited before the caches are cleared; SpinUntil simply
            // returns false after 5000 ms, and its result is ignored here.
            Workspace.S.StopPolling.Execute(null);
            SpinWait.SpinUntil(() => !Workspace.S.IsPolling, 5000);
            // The caches must be cleared before the list is emptied, or this loop would find no
            // devices.
            foreach (var device in DataModel.S.ConnectionConfigurations)
                Workspace.S.ClearEstablishedDeviceCache(device);
            DataModel.S.ConnectionConfigurations.Clear();
            DataModel.S.ViewConfigurations.Clear();
            DataModel.S.AlarmConfiguration.Clear();
        }

        static ICollection<ResponseData> polledReplies()
        {
            // Single().Single() throws unless there is exactly one session with exactly one
            // stream.
            return DataModel.S.DataSessions.Single().Single().DataStream;
        }

        [Fact]
        public void PollingPutsTheSimulatorsRepliesIntoTheDataSessions()
        {
            var device = configureSimulator("Polled sim");
            var events = new List<string>();
            // Records polling events as start, stop or restart, so their order can be compared
            // with the data-session changes at the end.
            Workspace.S.PollingEvent += (s, e) => events.Add(e.Start ? "start" : e.Stop ? "stop" : "restart");
            Workspace.S.DataSessionsChanged += (s, e) => events.Add("sessions");
            try
            {
                // Wait blocks until polling has started, so the sessions already exist for the
                // asserts below.
                Workspace.S.StartPollingAsync().Wait();

                Assert.True(Workspace.S.IsPolling);
                var session = DataModel.S.DataSessions.Single();
                Assert.Equal(device.PhysicalInterfaceKey, session.PhysicalInterfaceKey);
                Assert.Equal(CommandName.Targettemperature, session.Single().CommandDeclaration.cmd_id);
                Assert.Same(session, Workspace.S.CurrentlyActiveInterfaces.Single().Session);
                // Fails after five seconds if fewer than three replies have arrived.
                Assert.True(SpinWait.SpinUntil(() => polledReplies().Count >= 3, 5000));
                Assert.StartsWith("!T", polledReplies().First().Response);
                Assert.Equal("DeviceSimulator", Workspace.S.GetEstablishedDeviceFromCache("Polled sim").BoxID);

                Workspace.S.StopPolling.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => !Workspace.S.IsPolling, 5000));
                Assert.Empty(DataModel.S.DataSessions);
                // The test expects each polling event to come after a data-session change, so
                // sessions are built before the start event and removed before the stop event.
                Assert.Equal(new[] { "sessions", "start", "sessions", "stop" }, events);
            }
            finally
            {
                cleanUp();
            }
        }

        [Fact]
        public void DeviceCacheFallsBackToTheStoredIdentification()
        {
            var device = configureSimulator("Cached sim");
            try
            {
                // Before identification, a lookup by name finds nothing.
                Assert.Null(Workspace.S.GetEstablishedDevice("Cached sim"));
                EstablishedDevice established;
                // Identifying through the simulator link returns true and caches the device under
                // its name.
                Assert.True(Workspace.S.GetEstablishedDevice(device, new DeviceSimulatorCommunicationImp(device), out established));
                Assert.Same(established, Workspace.S.GetEstablishedDevice("Cached sim"));

                // Identification stored the device's UID with the connection, so after clearing the
                // cache the device is rebuilt from it without asking the device.
                Workspace.S.ClearEstablishedDeviceCache(device);
                Assert.Null(Workspace.S.GetEstablishedDeviceFromCache("Cached sim"));
                var rebuilt = Workspace.S.GetEstablishedDevice("Cached sim");
                Assert.IsType<PreviouslyEstablishedDevice>(rebuilt);
                Assert.Equal("DeviceSimulator", rebuilt.BoxID);
                // An unknown name gives null, not an exception.
                Assert.Null(Workspace.S.GetEstablishedDevice("unknown"));
            }
            finally
            {
                cleanUp();
            }
        }

        [Fact]
        public void CorrectionTableOfTheDeviceCorrectsOnlyTheCompensatedPipeline()
        {
            var device = configureSimulator("Corrected sim");
            // The unit setting is fixed to C before the pipelines are built; the request below
            // also uses Celcius.
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            try
            {
                EstablishedDevice established;
                Workspace.S.GetEstablishedDevice(device, new DeviceSimulatorCommunicationImp(device), out established);
                CommandDeclaration command = established.GetCommandListBox().First(o => o.cmd_id == CommandName.Targettemperature);
                // The key concatenates BoxID, serial number, command id and 0; the table holds one
                // point, 10 at 1000.
                DataModel.S.CorrectionTables[established.BoxID + established.BoxSerialnumber + command.cmd_id + 0] =
                    new List<CorrectionDataPoint> { new CorrectionDataPoint { Temperature = 1000, Correction = 10 } };
                Func<ChainOfResponsibility<ResponsePipelineData>, double> run = pipeline =>
                {
                    // A fresh request for each run, with the reply "!T500.0" for command T.
                    var request = new ResponsePipelineData { Protocol = new AsciiProtocol(), RawCommand = "T", TemperatureUnit = Units.Celcius, Response = new ResponseData("!T500.0", 0) };
                    pipeline.HandleRequest(request);
                    return request.DResult;
                };

                // 505 is the raw 500 plus 5, which is half the point's correction at half its
                // temperature; the uncompensated pipeline leaves 500. The third argument sets the
                // precision to three decimal places.
                Assert.Equal(505, run(Workspace.S.GetPipelineFor(device, command)), 3);
                Assert.Equal(500, run(Workspace.S.GetNoTempCompensatedPipelineFor(device, command)), 3);
            }
            finally
            {
                DataModel.S.CorrectionTables.Clear();
                cleanUp();
            }
        }

        [Fact]
        public void FunctionRunsOnThePolledLinkWhilePollingPauses()
        {
            var device = configureSimulator("Paused sim");
            try
            {
                Workspace.S.StartPollingAsync().Wait();
                var active = Workspace.S.CurrentlyActiveInterfaces.Single();
                ICommunication used = null;
                bool pausedDuringCall = false;

                // The function should receive the same communication object the active interface
                // polls with, and it runs while that session's Paused flag is set.
                object result = Workspace.S.TryToStopPollAndInvokeFunction(device, (com, established) =>
                {
                    used = com;
                    pausedDuringCall = active.Session.Task.Paused.IsSet;
                    return Task.FromResult<object>(established.BoxID);
                }).Result;

                Assert.Equal("DeviceSimulator", result);
                Assert.Same(active.com, used);
                Assert.True(pausedDuringCall);
                int count = polledReplies().Count;
                // Replies keep growing after the call returns, which shows polling resumed.
                Assert.True(SpinWait.SpinUntil(() => polledReplies().Count > count, 5000));
            }
            finally
            {
                cleanUp();
            }
        }

        /// <summary>
        /// The error lines the program logs.
        /// </summary>
        class ErrorLog : Log
        {
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Lines may be written from polling threads, so writes and the test's reads both lock
            /// the list.
            /// </summary>
            protected override void WriteLine(LogEntry e) { lock (Lines) Lines.Add(e.Message); }
        }

        /// <summary>
        /// Static, so it is shared by both theory cases; each case counts the existing lines first
        /// and reads only the lines added after that.
        /// </summary>
        static readonly ErrorLog log = new ErrorLog();

        /// <summary>
        /// An out-of-order reply restarts the polling, and the error replies after it are still
        /// logged, each type once until good data comes; polling relays its commands' errors so.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ErrorRelayRestartsPollingOnOutOfOrderRepliesAndLogsTheOtherErrors(bool polled)
        {
            var device = new SimulatorConfiguration(polled ? "Polled relay sim" : "Relayed sim");
            var cmd = new CommandDeclaration { cmd_id = CommandName.Targettemperature, ascii_cmd = new CommandDeclarationAscii_cmd { Value = "T" } };
            var data = new CommunicationData { CommandDeclaration = cmd, ConnectionConfig = device, Protocol = new AsciiProtocol() };
            // Two out-of-order "!E" replies, two identical "!T--" replies and a syntax error; only
            // one line per error type is expected.
            foreach (string reply in new[] { "!E0.95", "!E0.95", "!T--", "!T--", "*Syntax error" })
                data.DataStream.Add(new ResponseData(reply, 0));
            try
            {
                int before;
                lock (log.Lines)
                    before = log.Lines.Count;
                // The relay is created and disposed at once, and only the lines logged by that
                // point are checked.
                using (polled ? new AlarmAndErrorMessageRelay(data, device) : new ErrorMessageRelay(data.DataStream.GetEnumerator(), cmd, data.Protocol, device)) { }
                List<string> lines;
                lock (log.Lines)
                    lines = log.Lines.Skip(before).Where(l => l.StartsWith(device.Name) || l == ResponseErrorType.DEVICE_RESPONSES_OUT_OF_ORDER.ToString()).ToList();
                Assert.Equal(new[] { "DEVICE_RESPONSES_OUT_OF_ORDER", device.Name + ": Targettemperature HEAD_LOST", device.Name + ": Targettemperature SYNTAX_ERROR" }, lines);
            }
            finally
            {
                cleanUp();
            }
        }

        [Fact]
        public void RecorderWritesThePolledValuesToTheConfiguredFile()
        {
            configureSimulator("Recorded sim");
            // A random name in the temp folder, so runs do not clash.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            DataModel.S.DataRecorderConfiguration.RecordFileName = file;
            var recorderEvents = new List<bool>();
            Workspace.S.DataRecorderEvent += (s, e) => recorderEvents.Add(e.Start);
            try
            {
                Workspace.S.StartPollingAsync().Wait();
                Workspace.S.StartRecording.Execute(null);
                Assert.True(Workspace.S.IsRecording);
                // Records for one second while the simulator is polled.
                Thread.Sleep(1000);
                Workspace.S.StopRecording.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => !Workspace.S.IsRecording, 5000));

                string[] lines = File.ReadAllLines(file);
                Assert.Contains(lines, l => l.Contains("Recorded sim"));
                Assert.Contains(lines, l => l.Split('\t').Any(v => v.StartsWith("7") || v.StartsWith("8")));
                // Exactly one start event and one stop event.
                Assert.Equal(new[] { true, false }, recorderEvents);
            }
            finally
            {
                cleanUp();
                // Deleted after cleanUp has stopped polling.
                File.Delete(file);
            }
        }
    }
}
