using System;
using System.Windows.Data;

namespace Raylib.Multidrop.ViewModels.converters
{
    /// <summary>
    /// Used to extract the full local type name and used whereever it seems appropriate in the UI.
    /// </summary>
    public class ObjectToTypeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null yields the text "null" instead of an empty binding.
            if (value == null)
                return "null";

            // The short type name, without namespace.
            return value.GetType().Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Can't convert back");
        }
    }
}
