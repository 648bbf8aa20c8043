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
using Xunit;

namespace Multidrop.Tests
{
    // The digital value and alarm jobs from the poll to their result, as far as they run without
    // WPF (the panes' view models hold WPF state).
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
        /// The digital value pane's first track, made as the pane makes it and given the device and
        /// value its settings pick, is polled. (The pane itself holds WPF state and does not load here.)
        /// </summary>
        [Fact]
        public void DigitalValueTrackIsPolled()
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
