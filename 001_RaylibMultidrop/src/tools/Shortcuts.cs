/*
 * Creates a desktop shortcut through the Windows Script Host shell that starts the program with a
 * given configuration file. ExePath must be set beforehand, since it supplies the shortcut's
 * target, its icon and its working folder.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Forms;

using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using IWshRuntimeLibrary;

namespace Raylib.Multidrop.tools
{
    public static class Shortcuts
    {
        public static string ExePath;

        public static void CreateAutostartDesktopShortcut(FileInfo configuration) 
        {
            // Exceptions from the shell or from the save reach the caller unchanged.
            try
            {
                if (configuration.Exists)
                {
                    WshShell shell = new WshShell();
                    // The shortcut is named after the file name up to its first dot, so
                    // "line.a.cfg" becomes "line.lnk".
                    IWshShortcut shortCut = shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + string.Format("\\{0}.lnk", configuration.Name.Split('.')[0])) as IWshShortcut;
                    // The path is quoted, so a configuration path with spaces reaches the program as
                    // one argument.
                    shortCut.Arguments = string.Format("-c \"{0}\"", configuration.FullName);
                    shortCut.TargetPath = ExePath;
                    shortCut.IconLocation = ExePath;
                    shortCut.WorkingDirectory = Path.GetDirectoryName(ExePath);
                    shortCut.Description = string.Format("Automatic configuration start of {0}", configuration.Name);
                    //Set Window State values:
                    // 1 : Normal
                    // 3 : Maximized
                    // 7 : Minimized
                    shortCut.WindowStyle = 1;
                    shortCut.Save();
                    // The confirmation box appears only after the save returns; a missing file
                    // gets its own message and no shortcut.
                    System.Windows.Forms.MessageBox.Show(Strings.ShortcutCreated);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Configuration files does not exist.");
                }
            }
            catch (Exception) { throw; }
        }
    }

}
