/*
 * A WPF binding converter for temperature differences that are stored in Celsius. When the
 * application unit is Fahrenheit, values are scaled into Fahrenheit for display and scaled back on
 * input; in every other unit setting they pass through unchanged. Only the units' scale factors
 * are applied, with no offset, which suits a difference rather than an absolute temperature.
 */
using System;
using System.Windows.Data;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.converters
{
    public class FahrenheitDeltaConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Member

        protected static System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DataModel.S.ApplicationSettings.ApplicationTemperatureUnit == Units.Fahrenheit)
                return Convert(value, Units.Celcius, Units.Fahrenheit);
            else
                return value;
        }

        /// <summary>
        /// Divides by the source scale and multiplies by the target scale, keeping the boxed type;
        /// for Int32 the quotient is cast to Int32 first, so any fraction is dropped before
        /// scaling. Types other than Int32, Double and float come back unchanged.
        /// </summary>
        private static object Convert(object value, Unit from, Unit to)
        {
            if (value is Int32)
            {
                Int32 x = (Int32)(((Int32)value) / from.Scale);
                return x * to.Scale;
            }
            else if (value is Double)
            {
                Double x = ((Double)value) / from.Scale;
                return x * to.Scale;
            }
            else if (value is float)
            {
                double x = ((float)value) / from.Scale;
                return (float)(x * to.Scale);
            }
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DataModel.S.ApplicationSettings.ApplicationTemperatureUnit == Units.Fahrenheit)
                if (value is string)
                    return Convert(Double.Parse(value as string, culture), Units.Fahrenheit, Units.Celcius);
                else
                    return Convert(value, Units.Fahrenheit, Units.Celcius);
            else
                return value;
        }

        #endregion
    }
}
