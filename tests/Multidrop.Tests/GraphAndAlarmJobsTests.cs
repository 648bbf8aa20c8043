using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.datasession;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using Xunit;

namespace Multidrop.Tests
{
    // Issue 11: the graph, digital value and alarm jobs from the poll to their result, as far as
    // they run without WPF (the panes' view models hold WPF state).
    [Collection("Pipeline state")]
    public class GraphAndAlarmJobsTests
    {
        static SensorToGraphConfiguration addSimulator(string name, IDGraphConfiguration view)
        {
            DataModel.S.ConnectionConfigurations.Add(new SimulatorConfiguration(name) { PollInterval = 20 });
            var sensor = new SensorToGraphConfiguration { DeviceIdentification = name };
            view.Add(sensor);
            DataModel.S.ViewConfigurations.Add(view);
            return sensor;
        }

        /// <summary>
        /// Reply readers read on a dispatcher timer; on a thread of their own, ticks queued under
        /// Mono after a reader is disposed end with that thread instead of reaching later tests.
        /// </summary>
        static void onOwnThread(Action action)
        {
            Exception failure = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { failure = e; } });
            thread.Start();
            thread.Join();
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        static int polledCount()
        {
            return DataModel.S.DataSessions.Single().Single().DataStream.Count;
        }

        /// <summary>
        /// As the graph pane does when the sessions change: the track's feed is built on its
        /// session, and from the start of polling the graph tick draws the replies into the series.
        /// </summary>
        [Fact]
        public void GraphTrackIsDrawnFromThePolledRepliesOnTheGraphTick()
        {
            SensorToGraphConfiguration sensor = addSimulator("Graphed sim", new IDGraphConfiguration());
            sensor.AddSeriesConfiguration("Graphed sim", CommandName.Targettemperature, System.Drawing.Color.Red);
            var line = new LineRenderableSeriesViewModel();
            DataPointList feed = null;
            DateTime start = default(DateTime);
            EventHandler buildFeed = (s, e) =>
            {
                var search = new TrackSearch();
                if (feed != null || !search.IsTrackActive(DataModel.S.DataSessions, "Graphed sim", sensor.TrackConfigurations[0])) return;
                DataSession<CommunicationData> data = search.DataContainer;
                start = data.SessionStart;
                feed = new DataPointList(line, data.DataStore[search.DeclarationIndex].GetEnumerator(), data[search.DeclarationIndex].CommandDeclaration,
                    Workspace.S.GetPipelineFor(search.Match.ConnectionConfig, search.Match.CommandDeclaration, PipelineFlags.NONE),
                    data.SessionStart, data.Protocols[search.DeclarationIndex], Workspace.S, 50000);
            };
            Workspace.S.DataSessionsChanged += buildFeed;
            try
            {
                Workspace.S.StartPollingAsync().Wait();
                var points = (XyDataSeries<DateTime, double>)line.DataSeries;
                Assert.True(SpinWait.SpinUntil(() => points.Count >= 3, 5000));
                Workspace.S.StopPolling.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => !Workspace.S.IsPolling, 5000));

                Assert.All(points.YValues, y => Assert.InRange(y, 300, 1900));
                Assert.All(points.XValues, x => Assert.InRange(x, start, DateTime.Now));
            }
            finally
            {
                Workspace.S.DataSessionsChanged -= buildFeed;
                if (feed != null) feed.Dispose();
                WorkspaceTests.cleanUp();
            }
        }

        /// <summary>
        /// The digital value pane's first track, made as the pane makes it and given the device and
        /// value its settings pick, is polled, and its reader shows the reply.
        /// </summary>
        [Fact]
        public void DigitalValueTrackIsPolledAndItsReplyRead()
        {
            SensorToGraphConfiguration sensor = addSimulator("Digital sim", new DigitalValueConfig());
            var track = new GraphTrackConfig { CommandName = CommandName.Targettemperature };
            sensor.AddGraphTrackConfig(track);
            try
            {
                Workspace.S.StartPollingAsync().Wait();
                var session = DataModel.S.DataSessions.Single();
                var search = new TrackSearch();
                Assert.True(search.IsTrackActive(new[] { session }, "Digital sim", track));
                Assert.True(SpinWait.SpinUntil(() => polledCount() >= 2, 5000));

                onOwnThread(() =>
                {
                    var reader = new ResponseParser(session.DataStore[search.DeclarationIndex].GetEnumerator(), search.Match.CommandDeclaration.ascii_cmd.Value,
                        Workspace.S.GetPipelineFor(session[search.DeclarationIndex].ConnectionConfig, search.Match.CommandDeclaration, PipelineFlags.NONE),
                        session.Protocols[search.DeclarationIndex]);
                    reader.Dispose();
                    Assert.InRange(reader.LastestDataPoint, 300, 1900);
                });
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }

        /// <summary>
        /// An alarm applied in its settings (default limits 0..100 of a device not yet identified)
        /// is stored with the data model's colours, trips on the polled value with its snapshot
        /// trigger for the video pane, and reports its end when the poll's feed goes.
        /// </summary>
        [Fact]
        public void AppliedAlarmTripsOnThePollAndEndsWithItsFeed()
        {
            SensorToGraphConfiguration sensor = addSimulator("Alarm sim", new IDGraphConfiguration());
            sensor.AddSeriesConfiguration("Alarm sim", CommandName.Targettemperature, System.Drawing.Color.Red);
            var settings = new AlarmSettingsViewModel(DataModel.S.FindDeviceConfigurationByName("Alarm sim"), CommandName.Targettemperature, false, 0);
            settings.Setting.TriggerSnapshot = true;
            settings.Apply.Execute(null);
            var raised = new List<AlarmEventArgs>();
            Alarms.AlarmEventHandler handler = (s, e) => { if (e.Alarm.DeviceName == "Alarm sim") raised.Add(e); };
            Workspace.S.AlarmsSubsystem.Alarm += handler;
            try
            {
                Assert.Equal(DataModel.S.DefaultAlarmSetting.UpperAlarmColor, DataModel.S.AlarmConfiguration.Single().UpperAlarmColor);
                Workspace.S.StartPollingAsync().Wait();
                Assert.True(SpinWait.SpinUntil(() => polledCount() >= 2, 5000));
                CommunicationData data = DataModel.S.DataSessions.Single().Single();
                onOwnThread(() =>
                {
                    var relay = new AlarmAndErrorMessageRelay(data, data.ConnectionConfig);
                    int count = polledCount();
                    Assert.True(SpinWait.SpinUntil(() => polledCount() > count, 5000));
                    var frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                    Dispatcher.PushFrame(frame);
                    relay.Dispose();
                });

                Assert.Equal(AlarmState.UPPERALARM, raised.First().AlarmState);
                Assert.True(raised.First().Alarm.TriggerSnapshot);
                Assert.Equal(AlarmState.ALARMDISPOSED, raised.Last().AlarmState);
            }
            finally
            {
                Workspace.S.AlarmsSubsystem.Alarm -= handler;
                WorkspaceTests.cleanUp();
            }
        }
    }
}
