/*
 * File helpers: one lets the user pick a configuration file in a dialog, and the others rename a
 * file by putting its creation time in front of its name.
 */
using System;
using System.Windows;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;

using Raylib.Multidrop.engine;

namespace Raylib.Multidrop.tools
{
    public static class FileTools
    {
        /// <summary>
        /// Moves the file to the prefixed name in the same folder. Returns false if that name
        /// already exists or the move throws; otherwise returns whether the new file exists.
        /// </summary>
        public static bool TimeStampAndRename(FileInfo existingFile)
        {
            string fileNameTimeStamped = Path.Combine(Path.GetDirectoryName(existingFile.FullName), TimeStampedName(existingFile));
            FileInfo infoFileNameTimeStamped = new FileInfo(fileNameTimeStamped);
            if (!infoFileNameTimeStamped.Exists)
                try
                {
                    File.Move(existingFile.FullName, fileNameTimeStamped);
                    return new FileInfo(fileNameTimeStamped).Exists;
                }
                catch (Exception)
                {
                    return false;
                }
            else
                return false;
        }

        public static bool? SelectConfigFile(string assemblyName, string configurationTypeAppendix, out string result)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            // For assemblyName "App" and appendix ".cfg" the filter reads "App file (.cfg)|*.cfg";
            // a cancelled dialog leaves the file name empty.
            ofd.Filter = assemblyName + " file (" + configurationTypeAppendix + ")" + "|" + "*" + configurationTypeAppendix;
            ofd.Multiselect = false;
            var dialogResult = ofd.ShowDialog();
            result = ofd.FileName;
            return dialogResult;
        }

        public static string TimeStampedName(FileInfo existingFile)
        {
            // Follows the culture's clock: 24-hour when its short time pattern holds "H", so the
            // time part reads "15-04-05"; otherwise 12-hour with the designator, as in
            // "3-04-05_PM".
            if (System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H"))
            {
                return existingFile.CreationTime.ToString("MM-dd-yy_H-mm-ss") + "_" + existingFile.Name;
            }
            else
                return existingFile.CreationTime.ToString("MM-dd-yy_h-mm-ss_tt") + "_" + existingFile.Name;
        }
    }
}
