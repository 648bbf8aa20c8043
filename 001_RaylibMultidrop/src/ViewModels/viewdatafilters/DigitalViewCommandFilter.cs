/*
 * Chooses which command declarations appear in the digital view of the shown device. Only numeric
 * read commands pass; developer-only commands, settable commands, and the range and relay
 * threshold limits are removed. Anything that is not a LocItem<CommandDeclaration> is rejected.
 */
using Raylib.Multidrop.components;
using System.Windows;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    class DigitalViewCommandFilter : CommandFilter
        {

        public DigitalViewCommandFilter(DeviceConnectedViewModel viewmodel)
            : base(viewmodel)
            {

            }

        public override bool Filter(object item)
            {
                if (item is LocItem<CommandDeclaration>)
                {
                    var filterItem = item as LocItem<CommandDeclaration>;

                    // Developer-mode commands are kept only while DataModel.S.DevMode is on.
                    // Otherwise the item falls through to the final false.
                    if (!filterItem.Content.dev_mode || DataModel.S.DevMode)
                    {


                        // Limit and threshold commands, and any command marked set, are dropped
                        // whatever their return type.
                        if (filterItem.Content.cmd_id == CommandName.DeviceBottomrangelimit
                            || filterItem.Content.cmd_id == CommandName.DeviceHighrangelimit
                            || filterItem.Content.cmd_id == CommandName.CurrentlowerthresholdvalueforRelayfunction
                            || filterItem.Content.cmd_id == CommandName.CurrentupperthresholdvalueforRelayfunction
                            || filterItem.Content.set)
                        {
                            return false;

                        }


                        // A command with no declared return type, or a non-numeric one, ends at
                        // false.
                        if (filterItem.Content.ascii_cmd.return_typeSpecified)
                        {
                            // if it returns a number, it may be valid for view
                            if (filterItem.Content.ascii_cmd.return_type == type_list.@float || filterItem.Content.ascii_cmd.return_type == type_list.integer)
                            {

                                // A numeric Temperature command without return_type_mod skips this
                                // block and returns true, and so does Measuredattenuation. Any
                                // other command here passes only if its physical type is Energy,
                                // so a Temperature command with a mod is dropped.
                                if ((filterItem.Content.ascii_cmd.return_type_physical != type_physical.Temperature)
                                    || filterItem.Content.ascii_cmd.return_type_modSpecified)
                                {
                                    if (filterItem.Content.cmd_id != CommandName.Measuredattenuation)
                                    {
                                        return filterItem.Content.ascii_cmd.return_type_physical == type_physical.Energy;
                                    }
                                }

                                return true;

                            }

                        }

                    }
                    return false;

                }
                else
                {
                    return false;
                }

                
            }    
        }
    }
