/*
 * Declares the available units as shared static instances, each with a name and symbol from the
 * Strings resources, a factor, an offset and a physical type. Fahrenheit's 1.8 and 32 match the
 * Celsius to Fahrenheit formula. AllUnits lists all six in declaration order.
 */
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.engine
{
    public static class Units
    {
        public static Unit Celcius = new Unit(Strings.CelsiusUnitName, Strings.CelsiusUnit, 1, 0, type_physical.Temperature);
        public static Unit Fahrenheit = new Unit(Strings.FahrenheitUnitName, Strings.FahrenheitUnit, 1.8, 32, type_physical.Temperature);
        public static Unit Percent = new Unit(Strings.PercentName, Strings.PercentUnit, 1, 0, type_physical.Percent);
        public static Unit Seconds = new Unit(Strings.SecondsName, Strings.SecondsUnit, 1, 0, type_physical.Seconds);
        public static Unit Miliamps = new Unit(Strings.mA, Strings.mA, 1, 0, type_physical.CurrentmA);
        public static Unit Milisecond = new Unit(Strings.Milisecond, Strings.MilisecondUnit, 1, 0, type_physical.Milisecond);

        public static Unit[] AllUnits = { Celcius, Fahrenheit, Percent, Seconds, Miliamps, Milisecond };
    }
}
