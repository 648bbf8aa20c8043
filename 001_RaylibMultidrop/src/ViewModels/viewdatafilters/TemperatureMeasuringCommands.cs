/*
 * Limits the shown commands to temperature readings. An item passes only if it is a
 * LocItem<CommandDeclaration> whose command ID is one of seven fixed temperature commands.
 */
using Raylib.Multidrop.components;
using System.Windows;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    class TemperatureMeasuringCommands : CommandFilter, IViewDataFilter
    {

        public TemperatureMeasuringCommands(DeviceConnectedViewModel viewmodel)
            : base(viewmodel)
            {

            }

        public override bool Filter(object item)
            {
      
            // is this item a command for temperature measurement
            if (item is LocItem<CommandDeclaration>)
                {
                var temperatureitem = item as LocItem<CommandDeclaration>;

                // Membership depends on the command ID alone. Unlike the digital view filter, it
                // does not check return type, dev_mode or the set flag.
                return temperatureitem.Content.cmd_id == CommandName.TwoColorTemperature
                    || temperatureitem.Content.cmd_id == CommandName.Targettemperature
                    || temperatureitem.Content.cmd_id == CommandName.OneColorTempTopBand
                    || temperatureitem.Content.cmd_id == CommandName.OneColorTempBottomBand
                    || temperatureitem.Content.cmd_id == CommandName.BoxTemperature
                    || temperatureitem.Content.cmd_id == CommandName.Headambient
                    || temperatureitem.Content.cmd_id == CommandName.DeviceInternalTemperature;
                }
            else
                {
                return false;
                }

            }
        }
    }
