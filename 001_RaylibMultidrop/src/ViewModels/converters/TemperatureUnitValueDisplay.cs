using System;
using System.Windows.Data;

namespace Raylib.Multidrop.ViewModels.converters
{
    /// <summary>
    /// This is used togheter with the settings setting to change from Fahrenheit to Celcius on te main window and graph
    /// configuration views only.
    /// 
    /// Obviously that's not all there is... :-) But probably a central motto should be using converters like this to also
    /// filter out all the un-sensible decimals.
    /// 
    /// It would be more economic to directly change the types, instead of litterring the code with converters :(
    /// </summary>
    public class TemperatureUnitValueDisplay : IValueConverter
    {
        protected static System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values are stored in Celsius; conversion happens only when the application shows
            // Fahrenheit.
            if (model.DataModel.S.ApplicationSettings.ApplicationTemperatureUnit == engine.Units.Fahrenheit)
            {
                return Convert(value, engine.Units.Celcius, engine.Units.Fahrenheit);
            }

            return value;
        }

        private static object Convert(object value, model.Unit from, model.Unit to)
        {
            if (value is int)
            {
                // Integers are widened to float, so the result is a float and not an int.
                return model.Unit.Convert(from, to, (float)(int)value);
            }

            if (value is double)
            {
                // The result type follows the input type for double and float.
                return model.Unit.Convert(from, to, (double)value);
            }

            if (value is float)
            {
                return model.Unit.Convert(from, to, (float)value);
            }

            // Other types, such as strings, are returned unconverted.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (model.DataModel.S.ApplicationSettings.ApplicationTemperatureUnit == engine.Units.Fahrenheit)
            {
                if (value is string)
                {
                    //editing only seems to happen in a string context
                    return Convert(Double.Parse(value as string, culture), engine.Units.Fahrenheit, engine.Units.Celcius);
                }

                return Convert(value, engine.Units.Fahrenheit, engine.Units.Celcius);
            }

            return value;
        }
    }
}
