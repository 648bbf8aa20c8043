using System;
using System.Collections.Generic;
using System.Linq;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// A physical unit defined by its scale and shift from the SI unit; equality goes by
    /// Abbreviation alone.
    /// </summary>
    [Serializable]
    public class Unit : IEqualityComparer<Unit>, IEquatable<Unit>
    {
        internal String Name;

        public String Abbreviation { get; set; }

        internal double Scale;

        internal double Shift;

        internal type_physical Type;

        public static Unit Null { get; set; }

        static Unit()
        {
            // A neutral unit with scale 1 and shift 0, so conversion between two such units
            // returns the value unchanged.
            Null = new Unit("NullUnit", "NullUnit", 1, 0, type_physical.not_specified);
        }

        internal Unit(string name, string abbreviation, double scale, double shift, type_physical type)
        {
            // Scale is a divisor in Convert, so zero is refused here.
            if (scale == 0)
            {
                throw new ArgumentException("Scale factor cannot be zero.");
            }
            Name = name;
            Abbreviation = abbreviation;
            Scale = scale;
            Shift = shift;
            Type = type;
        }

        override public string ToString()
        {
            return String.Format("{0} ({1})", Name, Abbreviation);
        }

        /// <summary>
        /// Converts the specified value into the specified target unit.
        /// </summary>
        /// <param name="from">Unit.</param>
        /// <param name="to">Unit.</param>
        /// <param name="value">Value.</param>
        internal static double Convert(Unit from, Unit to, double value)
        {
            // Only units of the same physical type convert, using value = SI * Scale + Shift; e.g.
            // with scale 1 and shift 273.15, 300 becomes 26.85 in a unit of scale 1 and shift 0.
            if(from.Type != to.Type)
            {
                throw new InvalidOperationException("Conversion between incompatible types.");
            }
            // convert to SI.
            double siValue = (value - from.Shift) / from.Scale;
            // convert from SI to target.
            return siValue * to.Scale + to.Shift;
        }

        /// <summary>
        /// Converts the specified value into the specified target unit.
        /// </summary>
        /// <param name="from">Unit.</param>
        /// <param name="to">Unit.</param>
        /// <param name="value">Value.</param>
        internal static float Convert(Unit from, Unit to, float value)
        {
            // Same as the double overload but in single precision, so results can differ from it
            // in the last digits.
            if (from.Type != to.Type)
            {
                throw new InvalidOperationException("Conversion between incompatible types.");
            }
            // convert to SI.
            float siValue = (value - (float) from.Shift) / (float) from.Scale;
            // convert from SI to target.
            return siValue * (float) to.Scale + (float) to.Shift;
        }

        /// <summary>
        /// Always compare the attribute Abbreviation as this must be unique
        /// within the system.
        /// </summary>
        public bool Equals(Unit x, Unit y)
        {
            return x != null && y != null && x.Abbreviation.Equals(y.Abbreviation);
        }

        public int GetHashCode(Unit obj)
        {
            // Hashes this comparer instance, not the argument, so hash-based collections using
            // this comparer will not group equal abbreviations together.
            return base.GetHashCode();
        }

        public bool Equals(Unit other)
        {
            return other != null && Abbreviation == other.Abbreviation;
        }

        /// <summary>
        /// Returns the first unit whose abbreviation or name equals the text exactly, or null when
        /// none does; the text must not be null.
        /// </summary>
        internal static Unit Parse(string text)
        {
            foreach (Unit unit in engine.Units.AllUnits)
            {
                if(text.Equals(unit.Abbreviation) || text.Equals(unit.Name))
                    return unit;
            }
            return null;
        }
    }
}
