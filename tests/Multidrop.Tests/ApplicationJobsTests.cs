/*
 * Exercises main-window jobs through view models and the static singletons Settings.Default,
 * DataModel.S and Workspace.S, without opening windows. These singletons outlive each test, so
 * every test saves what it changes in settings, the UI culture or the configuration folder. It
 * then restores or deletes that in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.ViewModels;
using Xunit;

namespace Multidrop.Tests
{
    // The jobs of the main window that run without WPF: application settings, the lock, the display
    // language and the welcome page's list.
    [Collection("Pipeline state")]
    public class ApplicationJobsTests
    {
        [Fact]
        public void ApplicationSettingsSetTheUnitTheProgramShowsTheLockButtonAndAutostart()
        {
            // Saved so the finally block can put both back.
            string unit = Settings.Default.TemperatureUnit, password = Settings.Default.AdminPassword;
            Settings.Default.TemperatureUnit = "C";
            try
            {
                var settings = new ApplicationSettingsViewModel();
                // Starting from C, selection 0 must turn out to be Fahrenheit. StoreSettings
                // applies the selection and the autostart flag to DataModel.S.
                settings.TemperatureUnitSelection = settings.TemperatureUnitSelections[0];
                settings.AutostartAfterAppStart = true;
                settings.StoreSettings();

                Assert.True(settings.TemperatureUnitChanged);
                Assert.Same(Units.Fahrenheit, DataModel.S.ApplicationTemperatureUnit);
                Assert.True(DataModel.S.ApplicationSettings.AutostartAfterAppStart);

                // With an admin password the interface is locked: no device can be added or changed.
                settings.AdminPassword = " secret ";
                Assert.Equal("secret", Settings.Default.AdminPassword);
                Assert.True(Workspace.S.LockButtonActive);
                Assert.False(Workspace.S.UIPasswordUnLocked || Workspace.S.AddDevice.CanExecute(null) || Workspace.S.ShowFiberChange.CanExecute(new SimulatorConfiguration("sim")));
                settings.AdminPassword = "";
                Assert.False(Workspace.S.LockButtonActive);
                Assert.True(Workspace.S.UIPasswordUnLocked && Workspace.S.AddDevice.CanExecute(null));
            }
            finally
            {
                DataModel.S.ApplicationSettings.AutostartAfterAppStart = false;
                Settings.Default.TemperatureUnit = unit;
                Settings.Default.AdminPassword = password;
                // Save writes the restored unit and password back to the stored user settings.
                Settings.Default.Save();
            }
        }

        [Fact]
        public void TextsComeInTheDisplayLanguage()
        {
            CultureInfo language = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The string lookup follows the thread's UI culture, so the same property gives
                // German or English text.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
                Assert.Equal("Geräte", Strings.DevicesViewTitle);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                Assert.Equal("Devices", Strings.DevicesViewTitle);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = language;
            }
        }

        /// <summary>
        /// The welcome page lists what the start opens: the newest stored configuration first. Opening
        /// one (OpenConfiguration) needs WPF for the panes it opens.
        /// </summary>
        [Fact]
        public void WelcomePageListsTheStoredConfigurationsNewestFirst()
        {
            string older = Path.Combine(Workspace.ConfigurationFolder, Path.GetRandomFileName() + Workspace.dataModelTypeAppendix);
            string newer = Path.Combine(Workspace.ConfigurationFolder, Path.GetRandomFileName() + Workspace.dataModelTypeAppendix);
            try
            {
                foreach (string file in new[] { older, newer })
                    DataModel.S.Store(file);
                // Both times lie in the future, so these two files rank ahead of files written
                // during the run, the newer one first.
                File.SetLastWriteTime(older, DateTime.Now.AddDays(1));
                File.SetLastWriteTime(newer, DateTime.Now.AddDays(2));

                var page = new RecentlyUsedConfigurationsViewModel(Workspace.RecentConfigurations());

                Assert.Equal(new[] { newer, older }, page.Configurations.Take(2).Select(o => o.FullName));
            }
            finally
            {
                File.Delete(older);
                File.Delete(newer);
            }
        }
    }
}
