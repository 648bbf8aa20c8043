/*
 * Checks whether a device's command list contains a command with the given name.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System.Collections.Generic;

namespace Raylib.Multidrop.tools
{
    public static class EstablishedDeviceTools
    {
        internal static bool CheckIfCommandNameIsSupported(EstablishedDevice device, CommandName cmdName)
        {
            // A null list counts as unsupported; the first match returns true and ends the scan.
            IEnumerable<CommandDeclaration> commandList = device.GetCommandListBox(true, true, true, true);
            if (commandList != null)
            {
                foreach (var cmd in commandList)
                    if (cmd.cmd_id == cmdName)
                        return true;
            }
            return false;
        }
    }
}
