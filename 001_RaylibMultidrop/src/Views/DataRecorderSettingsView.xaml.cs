/*
 * Settings panel for a RecorderConfiguration. The code-behind holds the same object as its data
 * context and writes file and folder choices from dialogs straight into it. A zero recording
 * interval is replaced with 10 on construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Raylib.Multidrop.model;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Raylib.Multidrop.Views
{
	public partial class DataRecorderSettingsView : UserControl
	{
        RecorderConfiguration rc;

        internal DataRecorderSettingsView(RecorderConfiguration dataContext)
        { 
			InitializeComponent();
            DataContext = dataContext;
            rc = dataContext;
            if (rc.RecordingInterval == 0)
            {
                rc.RecordingInterval = 10;
            }
        }

        /// <summary>
        /// Picks the log file name. When no image folder is set yet, the log file's folder becomes
        /// the image folder, so a log saved as run.txt in folder A also sends images to A.
        /// </summary>
        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.CheckFileExists = false;
            dlg.FileName = "Logfile";
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text documents (.txt)|*.txt";
            dlg.Title = Raylib.Multidrop.Properties.Strings.SelectFolderInstruction;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                rc.RecordFileName = dlg.FileName;                
                if ( rc.VideoImagePath == null || rc.VideoImagePath.Length == 0 )                
                {
                    rc.VideoImagePath = new FileInfo(rc.RecordFileName).DirectoryName;
                }
            }
        }

        /// <summary>
        /// Uses the same dialog as btnOpenFile_Click, but only the log file name changes and the
        /// image folder is left as it is.
        /// </summary>
        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.CheckFileExists = false;
            dlg.FileName = "Logfile";
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text documents (.txt)|*.txt";
            dlg.Title = Raylib.Multidrop.Properties.Strings.SelectFolderInstruction;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                rc.RecordFileName = dlg.FileName;
                
            }
        
        }

        /// <summary>
        /// Uses the folder picker from the Windows API Code Pack; where that picker is unsupported,
        /// the click does nothing. If the returned name is not an existing directory, its parent
        /// directory is stored instead.
        /// </summary>
        private void btnSelectImageFolder_Click(object sender, RoutedEventArgs e)
        {
            if (CommonFileDialog.IsPlatformSupported)
            {
                CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                dialog.IsFolderPicker = true;
                dialog.InitialDirectory = rc.VideoImagePath;
                CommonFileDialogResult result = dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    rc.VideoImagePath = Directory.Exists(dialog.FileName) ? dialog.FileName : Path.GetDirectoryName(dialog.FileName);
                }
            }
        
        }

    }
}
