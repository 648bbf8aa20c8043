/*
 * Shows head numbers as text in WPF selection lists: the HeadNumber.NA value becomes a box glyph
 * and every other number its decimal text. It handles a whole ObservableCollection<int> as well as
 * a single int. ConvertBack maps the glyph back to NA and parses any other string. Values of other
 * types pass through unchanged in both directions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Raylib.Multidrop.ViewModels.converters
{
    public class HeadSelectionListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Collections.ObjectModel.ObservableCollection<int>)
            {
                // Builds a new list, so later changes to the source collection do not show up in
                // it.
                var result = new List<string>();
                foreach (int item in value as System.Collections.ObjectModel.ObservableCollection<int>)
                {
                    switch(item)
                    {
                        case (int)model.HeadNumber.NA:
                            result.Add("☐");
                            break;
                        default:
                            result.Add(item.ToString());
                            break;
                    }
                }

                return result;
            }
            else if (value is int)
            {
                var head = (int)value;
                switch (head)
                {
                    case (int)model.HeadNumber.NA:
                        return "☐";
                    default:
                        return value.ToString();
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                switch(value as string)
                {
                    case "☐":
                        return (int)model.HeadNumber.NA;
                    default:
                        // A string that is neither the glyph nor an integer makes int.Parse throw
                        // a FormatException.
                        return int.Parse(value as string);
                }
            }

            return value;
        }
    }
}
