using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop
{
    /// <summary>
    /// The start: keeps the program's path for the desktop shortcuts and the configuration file
    /// given with "-c &lt;file&gt;", takes the language chosen in the settings, then opens
    /// MainWindow (StartupUri), whose Loaded handler lets the Workspace open that configuration.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The configuration file named on the command line with "-c", or null.
        /// </summary>
        public static string ConfigurationFile { get; private set; }

        /// <summary>
        /// The cultures of the languages ApplicationSettingsViewModel offers, in its order; the
        /// first leaves the choice to Windows.
        /// </summary>
        private static readonly string[] languages = { null, "zh-Hans", "en", "fr", "de", "ko", "th", "ja" };

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Shortcuts.ExePath = Assembly.GetEntryAssembly().Location;
            ConfigurationFile = GetConfigurationFile(e.Args);
            int language = Settings.Default.Displaylanguage;
            if (language > 0 && language < languages.Length)
                CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(languages[language]);
        }

        /// <summary>
        /// Everything after "-c", joined by blanks, so a path given unquoted, which arrives as
        /// several arguments, is read whole too.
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
