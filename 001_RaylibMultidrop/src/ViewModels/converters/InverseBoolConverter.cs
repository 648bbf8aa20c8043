/*
 * Negates a boolean in both binding directions, so one converter serves two-way bindings.
 */
using System;
using System.Windows.Data;

namespace Raylib.Multidrop.ViewModels.converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Rejects any target type other than bool; a value that is not a boxed bool makes the
            // cast below throw.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }
    }
}
