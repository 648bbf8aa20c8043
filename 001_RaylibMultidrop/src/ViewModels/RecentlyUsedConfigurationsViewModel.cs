/*
 * Lists configuration files. ConfigurationListViewModel scans the application's folder under the
 * user's application data for files with the data-model extension. It stops at a given count and
 * ends quietly on any error. RecentlyUsedConfigurationsViewModel runs that scan through its base
 * constructor, then replaces the list with the given files that still exist, in their given order.
 * It also exposes the assembly version.
 */
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.Properties;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// lists all configuration files
    /// </summary>
    class ConfigurationListViewModel : ViewModelCommons
    {
        public List<FileInfo> Configurations { get; set; }

        private int maxListSize;

        /// <summary>
        /// lists all configuration files
        /// </summary>
        public ConfigurationListViewModel(int listSize)
        {
            maxListSize = listSize;

            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Workspace.appSpecialFolder);

            DirectoryInfo d = new DirectoryInfo(path);

            Configurations = new List<FileInfo>();
            // Only the top level is searched, and only for files ending in the
            // data-model extension.
            AddConfigurationFiles(d, "*" + Workspace.dataModelTypeAppendix);
        }

        private void AddConfigurationFiles(DirectoryInfo dir, string searchPattern)
        {
            // Any exception, such as a missing folder, ends the scan and keeps the files added so
            // far.
            try
            {
                foreach (FileInfo f in dir.GetFiles(searchPattern))

                {
                    Configurations.Add(f);
                    // The check follows each add, so the list holds at most maxListSize files. A
                    // size of zero or below never matches, and then every file is listed.
                    if (Configurations.Count == maxListSize)
                        return;
                }
            }
            catch { }
        }

        #region IDisposable Members

        public override void Dispose()
        {
            // NOP
        }

        #endregion
    }

    class RecentlyUsedConfigurationsViewModel : ConfigurationListViewModel
    {
        public string Version
        {
            get
            {
                // Shown as Major.Minor.Build, with the revision left out; the setter ignores any
                // value.
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
            }

            set
            {
                // NOP
            }
        }

        public RecentlyUsedConfigurationsViewModel(List<FileInfo> sortedFileNames, int maxCount = 9999) : base(maxCount)
        {
            Title = Strings.Welcome;
            List<FileInfo> sorted = new List<FileInfo>();
            foreach (FileInfo item in sortedFileNames)
            {
                if (item.Exists)
                    sorted.Add(item);

            }

            this.Configurations = sorted;
        }
    }
}
