using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.ViewModels.viewdatafilters;
using Xunit;

namespace Multidrop.Tests
{
    // The panes' jobs as far as they run without WPF: the digital value and alarm panes' view models
    // hold WPF brushes or views, and the camera picker a CollectionViewSource, so their pipelines and
    // filter are joined here as the panes join them.
    [Collection("Pipeline state")]
    public class PaneJobsTests
    {
        /// <summary>
        /// What the digital value pane shows on an error reply.
        /// </summary>
        class ShownText : IErrorReceiver<ResponsePipelineData>
        {
            public string Text;
            public void MessageError(ResponsePipelineData error, ResponseErrorType errorType) { Text = error.SResult; }
        }

        /// <summary>
        /// An identified simulator (it measures -50..1800 °C) and its target temperature command.
        /// </summary>
        static CommandDeclaration identifiedSimulator(SimulatorConfiguration device)
        {
            DataModel.S.ConnectionConfigurations.Add(device);
            EstablishedDevice established;
            Assert.True(Workspace.S.GetEstablishedDevice(device, SessionFactory.This.FabCommunication(device), out established));
            return established.GetCommandListBox().First(o => o.cmd_id == CommandName.Targettemperature);
        }

        static void reply(ChainOfResponsibility<ResponsePipelineData> pipeline, params string[] replies)
        {
            var request = new ResponsePipelineData { Protocol = new AsciiProtocol(), RawCommand = "T", TemperatureUnit = Units.Celcius };
            foreach (string text in replies)
            {
                request.Response = new ResponseData(text, 0);
                pipeline.HandleRequest(request);
            }
        }

        [Fact]
        public void DigitalValueShowsTheErrorReplyInsteadOfTheLastReading()
        {
            var device = new SimulatorConfiguration("Digital error sim");
            try
            {
                var pipeline = Workspace.S.GetPipelineFor(device, identifiedSimulator(device), PipelineFlags.NONE);
                var shown = new ShownText();
                ResponsePipelineFactory.AddErrorReceiver(pipeline, shown);
                reply(pipeline, "!T750.0", "!T<<");
                Assert.Equal("!T<<", shown.Text);
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }

        /// <summary>
        /// In a Fahrenheit application the default limits of the simulator (-50..1800 °C) hold: a
        /// reply of 1850 °C, 3362 °F, is over the upper alarm of 3272 °F.
        /// </summary>
        [Fact]
        public void DefaultAlarmLimitsHoldInFahrenheit()
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "F";
            var device = new SimulatorConfiguration("Fahrenheit sim");
            var raised = new List<AlarmState>();
            Alarms.AlarmEventHandler handler = (s, e) => { if (e.Alarm.DeviceName == device.Name) raised.Add(e.AlarmState); };
            Workspace.S.AlarmsSubsystem.Alarm += handler;
            try
            {
                var pipeline = Workspace.S.GetPipelineFor(device, identifiedSimulator(device), PipelineFlags.NONE);
                new AlarmSettingsViewModel(device, CommandName.Targettemperature, false, 0).Apply.Execute(null);
                using (pipeline)
                {
                    Workspace.S.AlarmsSubsystem.AddAlarmFeed(ResponsePipelineFactory.AddAlarmFeed(pipeline), device.Name, CommandName.Targettemperature, 0, -1);
                    reply(pipeline, "!T1850.0");
                }
                Assert.Equal(AlarmState.UPPERALARM, raised.First());
            }
            finally
            {
                Workspace.S.AlarmsSubsystem.Alarm -= handler;
                WorkspaceTests.cleanUp();
            }
        }

        /// <summary>
        /// The default limits span every measuring range of the device: a second range reaching
        /// lower than the first lowers the lower alarm.
        /// </summary>
        [Fact]
        public void DefaultAlarmLimitsSpanAllRangesOfTheDevice()
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            var device = new SimulatorConfiguration("Two range sim");
            try
            {
                identifiedSimulator(device);
                Workspace.S.GetEstablishedDevice(device.Name).DeviceTemperatureBoundaries[1] = Tuple.Create(-100.0, 500.0);
                var setting = new AlarmSettingsViewModel(device, CommandName.Targettemperature, false, 0).Setting;
                Assert.Equal(new[] { -100f, 1800f }, new[] { setting.LowerAlarm, setting.UpperAlarm });
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }

        /// <summary>
        /// The video pane's camera picker offers, of the configured connections, the Ethernet one
        /// whose device identifies as a video thermometer (here the simulator answers for it), and
        /// not a thermometer on Ethernet; the camera has the temperature its overlay polls.
        /// </summary>
        [Fact]
        public void CameraPickerOffersTheVideoThermometer()
        {
            EthernetConfiguration camera = EthernetConfiguration.DefaultConfiguration(), thermometer = EthernetConfiguration.DefaultConfiguration();
            camera.Name = "Camera";
            thermometer.Name = "Thermometer";
            thermometer.DeviceUID = "T40-LT-10C-F1-2";
            DataModel.S.ConnectionConfigurations.Add(camera);
            DataModel.S.ConnectionConfigurations.Add(thermometer);
            var link = new SimulatorConfiguration("Camera link");
            link.ResponseStorage[link.ResponseStorage.FindIndex(o => o.Item1 == "XU")] = Tuple.Create("XU", "ETHERNET_MJPEG_VIDEO_THERMOMETER");
            try
            {
                EstablishedDevice established;
                Assert.True(Workspace.S.GetEstablishedDevice(camera, new DeviceSimulatorCommunicationImp(link), out established));
                Assert.Equal(new[] { camera }, DataModel.S.ConnectionConfigurations.Where(new OnlyVideoDevices().Filter));
                Assert.Contains(established.GetCommandListBox(), c => c.cmd_id == CommandName.Targettemperature);
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }

        /// <summary>
        /// A graph's emissivity track, polled before its temperature tracks, has no column in the
        /// recording, and the temperatures are still written row by row, each through its own
        /// pipeline: the target temperature's correction table corrects only its column.
        /// </summary>
        [Fact]
        public void RecorderWritesEachTemperatureWithItsOwnCorrectionBehindANonTemperatureTrack()
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            var graph = new IDGraphConfiguration();
            var sensor = new SensorToGraphConfiguration { DeviceIdentification = "Recorded sim" };
            sensor.AddSeriesConfiguration("Recorded sim", CommandName.Emissivity, System.Drawing.Color.Blue);
            sensor.AddSeriesConfiguration("Recorded sim", CommandName.Targettemperature, System.Drawing.Color.Red);
            sensor.AddSeriesConfiguration("Recorded sim", CommandName.DeviceInternalTemperature, System.Drawing.Color.Green);
            graph.Add(sensor);
            DataModel.S.ConnectionConfigurations.Add(new SimulatorConfiguration("Recorded sim") { PollInterval = 20 });
            DataModel.S.ViewConfigurations.Add(graph);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            DataModel.S.DataRecorderConfiguration.RecordFileName = file;
            try
            {
                Workspace.S.StartPollingAsync().Wait();
                EstablishedDevice established = Workspace.S.GetEstablishedDevice("Recorded sim");
                DataModel.S.CorrectionTables[established.BoxID + established.BoxSerialnumber + CommandName.Targettemperature + 0] =
                    new List<CorrectionDataPoint> { new CorrectionDataPoint { Temperature = 0, Correction = 1000 }, new CorrectionDataPoint { Temperature = 2000, Correction = 1000 } };
                Workspace.S.StartRecording.Execute(null);
                Thread.Sleep(1000);
                Workspace.S.StopRecording.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => !Workspace.S.IsRecording, 5000));

                string[] lines = File.ReadAllLines(file), rows = lines.Skip(3).ToArray();
                Assert.Equal(new[] { "?T", "?I" }, lines[1].Split('\t').Skip(1));
                Assert.NotEmpty(rows);
                Func<string, int, double> column = (row, i) => double.Parse(row.Split('\t')[i], System.Globalization.CultureInfo.InvariantCulture);
                Assert.All(rows, row => Assert.InRange(column(row, 1), 1700, 2100));
                Assert.All(rows, row => Assert.InRange(column(row, 2), 20, 40));
            }
            finally
            {
                DataModel.S.CorrectionTables.Clear();
                WorkspaceTests.cleanUp();
                File.Delete(file);
            }
        }
    }
}
