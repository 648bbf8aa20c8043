using System.Collections.Generic;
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
            var setting = new AlarmSetting { DeviceName = "dev", CmdId = CommandName.UNKNOWN, HeadID = 1, MultidropID = -1,
                UpperAlarm = 100, UpperWarning = 80, UpperHysteresis = 5, LowerWarning = -40, LowerAlarm = -50, LowerHysteresis = 5 };
            alarms.AddAlarm(setting);
            var states = new List<AlarmState>();
            alarms.Alarm += (s, e) => states.Add(e.AlarmState);

            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var pipeline = ResponsePipelineFactory.CreateUnitCorrectedPipeline();
            alarms.AddAlarmFeed(ResponsePipelineFactory.AddAlarmFeed(pipeline), "dev", CommandName.UNKNOWN, 1, -1);
            var request = new ResponsePipelineData { Protocol = new AsciiProtocol(), RawCommand = "T", TemperatureUnit = Units.Celcius };
            foreach (string reply in new[] { "70", "85", "78", "74", "101", "97", "79", "-43", "-37", "-34" })
            {
                request.Response = new ResponseData("!T" + reply, 0);
                pipeline.HandleRequest(request);
            }

            alarms.RemoveAlarm(setting);
            Assert.Equal(new List<AlarmState> { AlarmState.UPPERWARNING, AlarmState.NOALARMORWARNING, AlarmState.UPPERALARM, AlarmState.NOALARMORWARNING,
                AlarmState.LOWERWARNING, AlarmState.NOALARMORWARNING }, states);
        }
    }
}
