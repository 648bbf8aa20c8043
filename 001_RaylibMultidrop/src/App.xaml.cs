using System;
using System.Reflection;
using System.Windows;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop
{
    /// <summary>
    /// The start: keeps the program's path for the desktop shortcuts and the configuration file
    /// given with "-c &lt;file&gt;", then opens MainWindow (StartupUri), whose Loaded handler lets
    /// the Workspace open that configuration.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The configuration file named on the command line with "-c", or null.
        /// </summary>
        public static string ConfigurationFile { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Shortcuts.ExePath = Assembly.GetEntryAssembly().Location;
            ConfigurationFile = GetConfigurationFile(e.Args);
        }

        /// <summary>
        /// Everything after "-c", joined by blanks: the shortcut passes the path unquoted, so a
        /// path with blanks arrives as several arguments.
        /// </summary>
        internal static string GetConfigurationFile(string[] args)
        {
            int i = Array.IndexOf(args, "-c");
            if (i < 0 || i + 1 >= args.Length)
                return null;
            return string.Join(" ", args, i + 1, args.Length - i - 1);
        }
    }
}
