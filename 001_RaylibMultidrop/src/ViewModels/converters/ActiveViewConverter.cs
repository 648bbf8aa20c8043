/*
 * Passes a binding value through unchanged in both directions when it is a ViewModelCommons. Any
 * other value returns Binding.DoNothing, so WPF leaves the bound target or source as it was.
 */
using System;
using System.Windows.Data;

namespace Raylib.Multidrop.ViewModels.converters
{
    class ActiveViewConverter
    {
        public class ActiveDocumentConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                if (value is ViewModelCommons)
                {
                    return value;
                }
                return Binding.DoNothing;
            }

            public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
				// This is the same test as Convert, so a non-ViewModelCommons value coming from
				// the target never reaches the source.
				if (value is ViewModelCommons)
				{
					return value;
				}
				return Binding.DoNothing;
			}
		}
	}
}
