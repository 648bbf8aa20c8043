/*
 * Derives default alarm and warning limits in Celsius from a device's temperature boundaries and
 * writes them into an alarm setting.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.tools
{
    internal class DefaultAlarmTemperatureBoundaries : DeviceTemperatureBoundaries
    {
        public DefaultAlarmTemperatureBoundaries(EstablishedDevice device, AlarmSetting theSetting)
        {
            // Alarm settings are kept in Celsius; the evaluation converts them to the application unit.
            unit = engine.Units.Celcius;
            AddDeviceBoundaries(device);
            // Without device boundaries the range is 0 to 100; a low of 10 and a high of 200 give
            // alarms at 10 and 200 and warnings at 11 and 180.
            FallbackSafety(100, 0);
            theSetting.LowerAlarm = (float)this.low;
            theSetting.LowerWarning = (float)(low * 1.1);
            theSetting.UpperWarning = (float)(high * .9);
            theSetting.UpperAlarm = (float)high;
            theSetting.LowerHysteresis = 2;
            theSetting.UpperHysteresis = 2;
        }

    }
}
