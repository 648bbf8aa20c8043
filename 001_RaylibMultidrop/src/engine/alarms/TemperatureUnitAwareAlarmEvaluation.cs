/*
 * Keeps three settings per evaluation. The caller's original holds Celsius values; Setting is the
 * converted copy that the base evaluation reads; changeDetection is a Celsius snapshot taken when
 * the limits were last converted. Before each base evaluation, the original is compared with the
 * snapshot field by field, only the changed values are reconverted, and the snapshot is refreshed.
 * Edits to the original's limits therefore reach the evaluation on the next data update.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.engine.alarms
{
    /// <summary>
    /// Runs the base evaluation against a cloned setting whose limits are converted from Celsius
    /// into the target unit, or against the caller's setting itself when the target is Celsius.
    /// The caller's setting stays in Celsius.
    /// </summary>
    internal class TemperatureUnitAwareAlarmEvaluation : AlarmEvaluation
    {
        private readonly AlarmSetting original;
        /// <summary>
        /// Replaced with a new clone only after at least one value changed, so an unchanged update
        /// allocates nothing.
        /// </summary>
        private AlarmSetting changeDetection;
        private readonly Unit temperatureUnit;

        /// <summary>
        /// The caller's setting, in Celsius.
        /// </summary>
        internal AlarmSetting Original { get { return original; } }

        public TemperatureUnitAwareAlarmEvaluation(IAlarmEventDispatcher alarmDispatcher, IResponseParser parser, AlarmSetting setting,Unit temperatureUnit) : 
            base(alarmDispatcher, parser, setting)
        {
            this.temperatureUnit = temperatureUnit;
            this.original = setting;
            // Replaces the Setting the base constructor stored. For Celsius it stays the caller's
            // own object, so edits apply directly with no conversion.
            this.Setting = this.temperatureUnit != Units.Celcius ? setting.Clone() as AlarmSetting : setting;
            // Cloned before any conversion, so the snapshot holds the same Celsius values as the
            // original.
            this.changeDetection = setting.Clone() as AlarmSetting;
            cacheConvertedTemperatures(setting, temperatureUnit);
        }

        protected override void parser_DataUpdated(object sender, ResponseDataEventArgs e)
        {
            bool updatedAlarms = false;

            if (this.temperatureUnit != Units.Celcius)
            {
                // Thresholds are absolute temperatures and go through Unit.Convert from Celsius to
                // the target unit.
                if (original.UpperAlarm != changeDetection.UpperAlarm)
                {
                    Setting.UpperAlarm = Unit.Convert(Units.Celcius, temperatureUnit, original.UpperAlarm);
                    updatedAlarms = true;
                }

                if (original.UpperWarning != changeDetection.UpperWarning)
                {
                    Setting.UpperWarning = Unit.Convert(Units.Celcius, temperatureUnit, original.UpperWarning);
                    updatedAlarms = true;
                }

                if (original.LowerWarning != changeDetection.LowerWarning)
                {
                    Setting.LowerWarning = Unit.Convert(Units.Celcius, temperatureUnit, original.LowerWarning);
                    updatedAlarms = true;
                }

                if (original.LowerAlarm != changeDetection.LowerAlarm)
                {
                    Setting.LowerAlarm = Unit.Convert(Units.Celcius, temperatureUnit, original.LowerAlarm);
                    updatedAlarms = true;
                }

                if (original.UpperHysteresis != changeDetection.UpperHysteresis)
                {
                    // A hysteresis is a band width, so only a scale factor is applied, with no
                    // offset; with a scale of 1.8, 5 becomes 9. The factor is always Fahrenheit's,
                    // whatever the target unit.
                    Setting.UpperHysteresis = (float)(original.UpperHysteresis * Units.Fahrenheit.Scale);
                    updatedAlarms = true;
                }

                if (original.LowerHysteresis != changeDetection.LowerHysteresis)
                {
                    Setting.LowerHysteresis = (float)(original.LowerHysteresis * Units.Fahrenheit.Scale);
                    updatedAlarms = true;
                }

                if (updatedAlarms)
                {
                    // Taken after every changed field has been copied, so one refresh covers them
                    // all.
                    this.changeDetection = original.Clone() as AlarmSetting;
                }
            }
            // The base evaluation runs only after the limits are brought up to date, so this
            // update is judged against the current values.
            base.parser_DataUpdated(sender, e);
        }

        /// <summary>
        /// Fills the converted copy from the original; in Celsius, Setting is the original itself
        /// and is left untouched.
        /// </summary>
        private void cacheConvertedTemperatures(AlarmSetting setting, Unit temperatureUnit)
        {
            if (this.temperatureUnit != Units.Celcius)
            {
                Setting.UpperAlarm = Unit.Convert(Units.Celcius, temperatureUnit, original.UpperAlarm);
                Setting.UpperWarning = Unit.Convert(Units.Celcius, temperatureUnit, original.UpperWarning);
                Setting.LowerWarning = Unit.Convert(Units.Celcius, temperatureUnit, original.LowerWarning);
                Setting.LowerAlarm = Unit.Convert(Units.Celcius, temperatureUnit, original.LowerAlarm);
                Setting.UpperHysteresis = (float)(original.UpperHysteresis * Units.Fahrenheit.Scale);
                Setting.LowerHysteresis = (float)(original.LowerHysteresis * Units.Fahrenheit.Scale);
            }
        }
    }
}
