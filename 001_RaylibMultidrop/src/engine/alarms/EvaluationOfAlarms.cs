/*
 * Turns each new value from a response parser into alarm state changes against the thresholds of
 * one AlarmSetting. AlarmEvaluation subscribes to the parser's DataUpdated event and classifies
 * the latest data point as an upper or lower alarm, an upper or lower warning, or none. It calls
 * the dispatcher only when that state changes. AlarmEventArgs holds a state, a setting and a
 * trigger temperature.
 */
using System;

using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;


using Raylib.Multidrop.engine.ResponsePipeline;

namespace Raylib.Multidrop.engine.alarms
{
    /// <summary>
    /// Evaluate whether a setting should trigger an alarm
    /// </summary>
    public class AlarmEvaluation: IDisposable
    {
        private IAlarmEventDispatcher alarmDispatcher;
        private IResponseParser parser;

        private AlarmSetting setting;

        /// <summary>
        /// Last state sent to the dispatcher; a reading raises an event only when it moves this to
        /// a different state.
        /// </summary>
        private AlarmState state;

        internal IResponseParser ResponseParser {
            get {
                return parser;
            }
        }

        internal AlarmSetting Setting {
get { return setting; }
set { setting = value; }
}

        internal AlarmEvaluation(IAlarmEventDispatcher alarmDispatcher, IResponseParser parser ,AlarmSetting setting) {
            this.alarmDispatcher = alarmDispatcher;
            this.setting = setting;
            this.parser = parser;
            parser.DataUpdated +=parser_DataUpdated;
            state = AlarmState.NOALARMORWARNING;
        }

        /// <summary>
        /// Checks run from upper alarm downward and the first match wins. With UpperAlarm 100,
        /// UpperWarning 80, UpperHysteresis 5 and lower thresholds below these: 102 gives
        /// UPPERALARM; 97 falls to the else branch and keeps UPPERALARM because it is not below 80;
        /// 90 gives UPPERWARNING; 78 keeps that warning because it is not below 75; 74 clears it.
        /// </summary>
        protected virtual void parser_DataUpdated(object sender, ResponseDataEventArgs e)
        {
            double v = this.parser.LastestDataPoint;
            if (v >= setting.UpperAlarm)
            {
                if (state != AlarmState.UPPERALARM)
                {
                    this.state = AlarmState.UPPERALARM;
                    alarmDispatcher.RaiseAlarmEvent(setting,AlarmState.UPPERALARM , v);
                    // raise alarm event;
                }
            }
            else if (v >= setting.UpperWarning && v < setting.UpperAlarm - setting.UpperHysteresis )
            {
                if (state != AlarmState.UPPERWARNING)
                {
                    this.state = AlarmState.UPPERWARNING;
                    alarmDispatcher.RaiseAlarmEvent(setting, AlarmState.UPPERWARNING, v);

                    // raise alarm event;
                }
            }
            else if (v <= setting.LowerAlarm)
            {
                if (state != AlarmState.LOWERALARM)
                {
                    this.state = AlarmState.LOWERALARM;
                    alarmDispatcher.RaiseAlarmEvent(setting, AlarmState.LOWERALARM, v);

                    // raise alarm event;
                }
            }
            else if (v <= setting.LowerWarning && v > setting.LowerAlarm + setting.LowerHysteresis)
            {
                if (state != AlarmState.LOWERWARNING)
                {
                    this.state = AlarmState.LOWERWARNING;
                    alarmDispatcher.RaiseAlarmEvent(setting, AlarmState.LOWERWARNING, v);

                    // raise alarm event;
                }
            }
            else
            {
                if (state != AlarmState.NOALARMORWARNING)
                {
                    // Leaving an alarm needs the reading past its warning limit, while leaving a
                    // warning needs it past the warning limit plus hysteresis; with the numbers
                    // above, an upper warning clears below 75 and a lower warning above 25.
                    if( (
                        state == AlarmState.LOWERWARNING && v > setting.LowerWarning + setting.LowerHysteresis) ||
                        (state == AlarmState.LOWERALARM && v > setting.LowerWarning)  ||
                        (state == AlarmState.UPPERWARNING && v < setting.UpperWarning - setting.UpperHysteresis) ||
                        (state == AlarmState.UPPERALARM && v < setting.UpperWarning))
                    { 
                        this.state = AlarmState.NOALARMORWARNING;
                        alarmDispatcher.RaiseAlarmEvent(setting, AlarmState.NOALARMORWARNING, v);

                        // signal that a exit was made
                    }
                }
            }
        
        }

        /// <summary>
        /// Sends ALARMDISPOSED with a value of 0, then detaches from the parser and clears both
        /// references.
        /// </summary>
        public virtual void Dispose()
        {
            state = AlarmState.NOALARMORWARNING;
            alarmDispatcher.RaiseAlarmEvent(setting, AlarmState.ALARMDISPOSED, 0);
            parser.DataUpdated -=parser_DataUpdated;
            parser = null;
            alarmDispatcher = null;
        }
    }

    public class AlarmEventArgs : EventArgs
    {
        public AlarmEventArgs()
        {
        }

        public AlarmEventArgs(AlarmState state)
        {
            AlarmState = state;
        }

        internal AlarmSetting Alarm
        {
            get;
            set;
        }
        public AlarmState AlarmState
        {
            get;
            set;
        }
        public double TriggerTemperature
        {
            get;
            set;
        }
    }
}
