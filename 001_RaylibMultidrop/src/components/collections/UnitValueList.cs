/*
 * Lists of values that carry a Unit; the Celcius and Fahrenheit lists fix it to a unit from
 * GlobalSettings.
 */
using Raylib.Multidrop.model;
using System.Collections.Generic;

namespace Raylib.Multidrop.components.collections
{
    internal class UnitValueList<T> : List<T>
    {
        public UnitValueList() : base()
        {
        }

        public Unit Unit { get; set; }
    }

    internal class CelciusValueList<T>: UnitValueList<T>
    {
        public CelciusValueList() : base()
        {
            // Unit here is the hiding property, so the fixed unit is also stored in the base,
            // where code holding a UnitValueList<T> reads it.
            base.Unit = Unit;
        }

        new public Unit Unit
        {
            get { return GlobalSettings.CelciusUnit; }
            // Assignments to the fixed unit are ignored.
            set { }
        }
    }

    internal class FahrenheitValueList<T> : UnitValueList<T>
    {
        public FahrenheitValueList() : base()
        {
            base.Unit = Unit;
        }

        new public Unit Unit
        {
            get { return GlobalSettings.FahrenheitUnit; }
            set { }
        }
    }
}
