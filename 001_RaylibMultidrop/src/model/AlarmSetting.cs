using System;
using System.Drawing;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// Alarm and warning limits for one command of one device head, in Celsius, with the colours
    /// shown and the video actions taken when they trip.
    /// </summary>
    [Serializable]
    public class AlarmSetting : ICloneable
    {
        public string DeviceName { get; set; }
        public CommandName CmdId { get; set; }
        public int HeadID { get; set; }
        public bool HeadIDEnabled { get; set; }
        public int MultidropID { get; set; }

        public float UpperAlarm { get; set; }
        public float UpperWarning { get; set; }
        public float LowerWarning { get; set; }
        public float LowerAlarm { get; set; }
        public float UpperHysteresis { get; set; }
        public float LowerHysteresis { get; set; }

        public Color UpperAlarmColor { get; set; }
        public Color UpperWarningColor { get; set; }
        public Color LowerWarningColor { get; set; }
        public Color LowerAlarmColor { get; set; }

        public bool TriggerVideoRecording { get; set; }
        public bool TriggerSnapshot { get; set; }
        /// <summary>
        /// Seconds of video recorded after an alarm.
        /// </summary>
        public int VideoRecordingLength { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
