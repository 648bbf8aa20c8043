/*
 * Alarm states and the contracts that raise an alarm event with its trigger temperature,
 * deregister a response parser, and build a ResponseParser for one data item and alarm setting.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.engine.alarms
{
    public enum AlarmState
    {
        NOALARMORWARNING,
        UPPERALARM,
        UPPERWARNING,
        LOWERALARM,
        LOWERWARNING,
        ALARMDISPOSED
    }

    public interface IAlarmEventDispatcher
    {
        void RaiseAlarmEvent(AlarmSetting setting, AlarmState state, double triggerTemperature);
    }

    public interface IAlarmDeRegister
    {
        void DeRegister(IResponseParser parser);
    }

    internal interface IParserProvider
    {
        ResponseParser NewResponseParser(CommunicationData item, AlarmSetting alarm);
    }
}
