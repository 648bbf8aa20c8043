/*
 * Checks alarm evaluation on the response pipeline. A unit-corrected pipeline gets an alarm feed,
 * and an evaluation listening on that feed turns replies pushed through HandleRequest into
 * AlarmState changes, collected from the Alarm event. Each test sets the temperature unit in
 * settings and the static PipelineFlags before building its pipeline. The shared "Pipeline state"
 * collection keeps xUnit from running these tests alongside others that set the same state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Xunit;

namespace Multidrop.Tests
{
    [Collection("Pipeline state")]
    public class AlarmTests
    {
        /// <summary>
        /// Replies and limits are in Celsius; in a Fahrenheit application both are converted, so the
        /// same alarms must fire.
        /// </summary>
        [Theory]
        [InlineData("C")]
        [InlineData("F")]
        public void AlarmFiresOnCrossingAndClearsOnlyPastHysteresis(string applicationUnit)
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = applicationUnit;
            var alarms = new Alarms(DataModel.S);
            // MultidropID -1 and HeadID 1 match the feed added below.
            var setting = new AlarmSetting { DeviceName = "dev", CmdId = CommandName.UNKNOWN, HeadID = 1, MultidropID = -1,
                UpperAlarm = 100, UpperWarning = 80, UpperHysteresis = 5, LowerWarning = -40, LowerAlarm = -50, LowerHysteresis = 5 };
            alarms.AddAlarm(setting);
            var states = new List<AlarmState>();
            alarms.Alarm += (s, e) => states.Add(e.AlarmState);

            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var pipeline = ResponsePipelineFactory.CreateUnitCorrectedPipeline();
            alarms.AddAlarmFeed(ResponsePipelineFactory.AddAlarmFeed(pipeline), "dev", CommandName.UNKNOWN, 1, -1);
            var request = new ResponsePipelineData { Protocol = new AsciiProtocol(), RawCommand = "T", TemperatureUnit = Units.Celcius };
            // Traced against the expected list: 70 gives nothing, 85 passes 80 (upper warning) and
            // 78 stays above 80 - 5. Then 74 clears, 101 passes 100 (upper alarm), 97 stays above
            // 95 and 79 clears. Last, -43 passes -40 (lower warning), -37 stays below -35 and -34
            // clears. Only changes of state reach the list.
            foreach (string reply in new[] { "70", "85", "78", "74", "101", "97", "79", "-43", "-37", "-34" })
            {
                request.Response = new ResponseData("!T" + reply, 0);
                pipeline.HandleRequest(request);
            }

            // The setting is removed before the check, and the expected list has no entry from the
            // removal.
            alarms.RemoveAlarm(setting);
            Assert.Equal(new List<AlarmState> { AlarmState.UPPERWARNING, AlarmState.NOALARMORWARNING, AlarmState.UPPERALARM, AlarmState.NOALARMORWARNING,
                AlarmState.LOWERWARNING, AlarmState.NOALARMORWARNING }, states);
        }

        /// <summary>
        /// Sends one reply through the pipeline as a Celsius reading of the command T.
        /// </summary>
        static void reply(ChainOfResponsibility<ResponsePipelineData> pipeline, string text)
        {
            pipeline.HandleRequest(new ResponsePipelineData { Protocol = new AsciiProtocol(), RawCommand = "T", TemperatureUnit = Units.Celcius, Response = new ResponseData(text, 0) });
        }

        /// <summary>
        /// A data session gets one evaluation per matching alarm, released when the session is
        /// replaced or removed; the evaluation on the polled alarm feed goes on.
        /// </summary>
        [Fact]
        public void SessionEvaluationsComeAndGoWithTheirSessions()
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            var sessions = new ObservableCollection<DataSession<CommunicationData>>();
            var storage = new ObservableCollection<AlarmSetting>();
            var alarms = new Alarms(storage, sessions, new AlarmSetting());
            var device = new SimulatorConfiguration("Session sim");
            storage.Add(new AlarmSetting { DeviceName = device.Name, CmdId = CommandName.Targettemperature, HeadID = 0, MultidropID = -1, UpperAlarm = 100, UpperWarning = 80, LowerWarning = -40, LowerAlarm = -50 });
            var states = new List<AlarmState>();
            alarms.Alarm += (s, e) => states.Add(e.AlarmState);
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var pipeline = ResponsePipelineFactory.CreateUnitCorrectedPipeline();
            alarms.AddAlarmFeed(ResponsePipelineFactory.AddAlarmFeed(pipeline), device.Name, CommandName.Targettemperature, 0, -1);
            // Each call builds a new session with one entry that matches the stored setting's
            // device and command, so each session gets its own evaluation.
            System.Func<DataSession<CommunicationData>> session = () => new DataSession<CommunicationData> {
                new CommunicationData { ConnectionConfig = device, CommandDeclaration = new CommandDeclaration { cmd_id = CommandName.Targettemperature }, MultidropID = -1 } };

            // Adding a session gives no state. Replacing it releases the old evaluation, which
            // reports ALARMDISPOSED once.
            sessions.Add(session());
            sessions[0] = session();
            Assert.Equal(new List<AlarmState> { AlarmState.ALARMDISPOSED }, states);
            sessions.RemoveAt(0);
            // After the second session is removed, 150.0 still passes the upper alarm of 100 on
            // the polled feed, so that evaluation outlived both releases.
            reply(pipeline, "!T150.0");
            Assert.Equal(new List<AlarmState> { AlarmState.ALARMDISPOSED, AlarmState.ALARMDISPOSED, AlarmState.UPPERALARM }, states);
            alarms.Dispose();
            // Disposing Alarms adds exactly one more event, and the released session evaluations
            // report nothing again.
            Assert.Equal(4, states.Count);
        }

        /// <summary>
        /// Limits edited while polling take effect on the next reply, in Celsius as in Fahrenheit.
        /// </summary>
        [Theory]
        [InlineData("C")]
        [InlineData("F")]
        public void EditedLimitsTakeEffectOnTheNextReply(string applicationUnit)
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = applicationUnit;
            var alarms = new Alarms(new ObservableCollection<AlarmSetting>(), new AlarmSetting());
            var states = new List<AlarmState>();
            alarms.Alarm += (s, e) => states.Add(e.AlarmState);
            var setting = new AlarmSetting { UpperAlarm = 100, UpperWarning = 80, LowerWarning = -40, LowerAlarm = -50 };
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var pipeline = ResponsePipelineFactory.CreateUnitCorrectedPipeline();
            Unit unit = applicationUnit == "C" ? Units.Celcius : Units.Fahrenheit;
            // The evaluation is kept in no variable, yet it still reacts to the feed it was given.
            new TemperatureUnitAwareAlarmEvaluation(alarms, ResponsePipelineFactory.AddAlarmFeed(pipeline), setting, unit);

            // 70 is below the first limits and gives nothing. After the edit, the same reply
            // passes the new alarm of 60, so the setting's values are read on each reply.
            reply(pipeline, "!T70.0");
            setting.UpperAlarm = 60;
            setting.UpperWarning = 50;
            reply(pipeline, "!T70.0");
            Assert.Equal(new List<AlarmState> { AlarmState.UPPERALARM }, states);
        }
    }
}
