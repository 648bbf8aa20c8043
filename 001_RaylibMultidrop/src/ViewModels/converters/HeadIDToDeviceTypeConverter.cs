/*
 * A one-way WPF converter that turns a group key into header text. An int head ID becomes the
 * device commands text when it is -1 and the formatted head commands text otherwise. A SubGroup
 * value maps to the adjustable or the status command text. Any other input gives a fixed fallback
 * string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.ViewModels.converters
{
    internal class HeadIDToDeviceTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int iHeadID = (int)value;
                // -1 marks device-level commands. Any other ID is formatted into the text; for
                // example, 3 gives HeadCommands with 3 filled in.
                if (iHeadID == -1)
                    return Strings.DeviceCommands;
                else
                    return string.Format(Strings.HeadCommands, iHeadID);
            }
            else if (value is ConfigurableParameterViewModel.SubGroup)
            {
                switch ((ConfigurableParameterViewModel.SubGroup)value)
                {
                    case ConfigurableParameterViewModel.SubGroup.CAN_SET:
                        return Strings.AdjustableDeviceParameterCommands;
                    case ConfigurableParameterViewModel.SubGroup.CAN_NOT_SET:
                        return Strings.StatusDeviceCommands;
                    // Other SubGroup values fall through to the fallback string.
                    default:
                        break;
                }
            }
            return "no conversion known";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported, so bindings must be one-way.
            throw new NotImplementedException();
        }
    }
}
