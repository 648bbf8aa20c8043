/*
 * Maps between localized command items and the command value they carry, for a WPF binding.
 * Convert returns the entry in the static mappings array whose Content equals the incoming item's
 * Content, or null when nothing matches or the value is not such an item. ConvertBack returns the
 * item's Content only when the binding asks for a CommandName.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.tools
{
    public class LocItemCommandValueConverter : IValueConverter
    {
        //this variable has be filled from outside
        internal static LocItem<CommandName>[] mappings = new LocItem<CommandName>[] { };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LocItem<CommandName>)
            {
                LocItem<CommandName> item = value as LocItem<CommandName>;
                // The array starts empty, so every conversion returns null until the array is
                // filled.
                foreach (LocItem<CommandName> commandItem in mappings)
                {
                    if(item.Content == commandItem.Content)
                    {
                        return commandItem;
                    }
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value is LocItem<CommandName> && targetType == typeof(CommandName))
            {
           
                return (value as LocItem<CommandName>).Content;
            }

            return null;
        }
    }
}
