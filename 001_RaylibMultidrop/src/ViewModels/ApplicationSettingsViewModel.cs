/*
 * Exposes the application settings to the settings screen: temperature unit, UI language, admin
 * password, default data folder, autostart flag, and commands to pick a folder or create a desktop
 * shortcut. Language, password and data path are written to Settings.Default and saved as soon as
 * their setters accept a value. Temperature unit and autostart are held in the view model and
 * persisted only when StoreSettings is called. The constructor selects the stored temperature unit
 * and language, then records the unit as a baseline so TemperatureUnitChanged can report whether
 * the user picked a different entry.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Connects the application settings to the settings user interface.
    /// </summary>
    internal class ApplicationSettingsViewModel : ViewModelCommons
    {
        /// <summary>
        /// Baseline unit captured at the end of the constructor; TemperatureUnitChanged compares
        /// against it by reference.
        /// </summary>
        private LocItem<Unit> originalSelection;

        #region Temperature Units

        public bool TemperatureUnitChanged
        {
            get
            {
                // Both values are entries of TemperatureUnitSelections, so picking a different
                // entry and then going back to the original yields false again.
                return originalSelection != TemperatureUnitSelection;
            }
        }

        private List<LocItem<Unit>> _TemperatureUnitSelections;
        public List<LocItem<Unit>> TemperatureUnitSelections
        {
            get
            {
                return this._TemperatureUnitSelections;
            }
            set
            {
                // Notification fires only when a different list reference is assigned.
                if(_TemperatureUnitSelections != value)
                {
                    this._TemperatureUnitSelections = value;
                    this.TriggerPropertyChanged(GetPropertyName(() => TemperatureUnitSelections));
                }
            }
        }

        #endregion Temperature Units

        #region Miscellaneous

        /// <summary>
        /// The array index is what gets stored in Settings.Default.Displaylanguage, so entry order
        /// must stay stable; index 0, the Windows-controlled entry, is the fallback in the
        /// constructor.
        /// </summary>
        private string[] availableLanguages = new[] { Strings.WindowsControlled, String.Format("中文 ({0})", Strings.Chinese), String.Format("English ({0})", Strings.English), String.Format("Français ({0})", Strings.French), String.Format("Deutsch ({0})", Strings.German), String.Format("한국어 ({0})", Strings.Korean), String.Format("ภาษาไทย ({0})", Strings.Thai), String.Format("日本 ({0})", Strings.Japanese) };

        /// <summary>
        /// List of available languages for user interface.
        /// </summary>
        public string[] AvailableLanguages
        {
            get { return availableLanguages; }
        }

        private string selectedLanguage;
        public string SelectedLanguage
        {
            get
            {
                return selectedLanguage;
            }
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    // Maps the display string back to its index. If the value matches no entry,
                    // the field and notification still change, but nothing is saved and
                    // SelectedLanguageChanged is left as it was.
                    for (int i = 0; i < availableLanguages.Length; i++)
                    {
                        if (value == availableLanguages[i])
                        {
                            Settings.Default.Displaylanguage = i;
                            Settings.Default.Save();
                            // Only this setter raises the flag. The constructor writes the field
                            // directly, so loading the stored language does not count as a change.
                            SelectedLanguageChanged = true;
                        }
                    }
                    TriggerPropertyChanged(GetPropertyName(() => SelectedLanguage));
                }
            }
        }

        /// <summary>
        /// Administration Password.
        /// </summary>
        public string AdminPassword
        {
            get
            {
                return Settings.Default.AdminPassword;
            }
            set
            {
                // Only spaces are stripped from both ends; for example, "  abc " becomes "abc".
                value = value.Trim(' ');

                if (Settings.Default.AdminPassword != value)
                {
                    Settings.Default.AdminPassword = value;
                    Settings.Default.Save();
                    this.TriggerPropertyChanged(GetPropertyName(() => AdminPassword));
                    // An empty password after trimming turns the lock button off; any non-empty
                    // password turns it on.
                    Workspace.S.LockButtonActive = value.Length > 0;
                }
            }
        }

        #endregion Miscellaneous

        private LocItem<Unit> _TemperatureUnitSelection;
        public LocItem<Unit> TemperatureUnitSelection
        {
            get { return _TemperatureUnitSelection; }
            set
            {
                // There is no equality check, so reassigning the same entry still raises a
                // notification.
                _TemperatureUnitSelection = value;
                TriggerPropertyChanged(GetPropertyName( () => TemperatureUnitSelection));
            }
        }

        public string FinishButtonText { get; set; }

        /// <summary>
        /// Copied from DataModel in the constructor and written back only by StoreSettings.
        /// </summary>
        public bool AutostartAfterAppStart { get; set; }

        public string DefaultDataPath
        {
            get
            {
                // The getter normalises the stored path to end with a backslash and saves the
                // correction; for example, "D:\Data" becomes "D:\Data\". Null or empty paths are
                // returned unchanged.
                var path = Settings.Default.DefaultDataPath;
                if (path != null && path.Length > 0 && !path.EndsWith("\\"))
                {
                    path += "\\";
                    Settings.Default.DefaultDataPath = path;
                    Settings.Default.Save();
                }
                return Settings.Default.DefaultDataPath;
            }
            set
            {
                string path = value;

                if (path != null && path.Length > 0 && !path.EndsWith("\\"))
                {
                    path += "\\";
                }
                // A folder that does not exist is ignored: the stored path stays the same and no
                // notification is raised.
                if (!Directory.Exists(path))
                {
                    return;
                }

                Settings.Default.DefaultDataPath = path;
                Settings.Default.Save();
                TriggerPropertyChanged(GetPropertyName(() => DefaultDataPath));
            }
        }

        private RelayCommand _AskForDefaultPath;
        public ICommand AskForDefaultPath
        {
            get
            {
                // The command is created on first access and cached in the field for later calls.
                return _AskForDefaultPath ?? (_AskForDefaultPath = new RelayCommand
                    (
                        p =>
                        {
                            doAskForDefaultPath(p, null);
                        },
                        p =>
                        {
                            return canDoAskForDefaultPath(p, null);
                        }
                    ));
            }
            // The empty private setter means assignments have no effect.
            private set
            {
            }
        }

        private RelayCommand _createConfigShortcut;

        public ICommand CreateConfigShortcut
        {
            get
            {
                return _createConfigShortcut ?? (_createConfigShortcut = new RelayCommand
                    (
                        p =>
                        {
                            doCreateConfigShortcut(p, null);
                        },
                        p =>
                        {
                            return canDoCreateConfigurationShortcut(p, null);
                        }
                    ));
            }

            private set
            {
            }
        }

        public ApplicationSettingsViewModel()
        {
            // Entry positions matter: the constructor and StoreSettings map indexes 0, 1 and 2 to
            // the stored codes "F", "C" and "Auto".
            TemperatureUnitSelections = new List<LocItem<Unit>>(
                new LocItem<Unit>[]
                {
                    new LocItem<Unit>(GlobalSettings.FahrenheitUnit.Name, GlobalSettings.FahrenheitUnit),
                    new LocItem<Unit>(GlobalSettings.CelciusUnit.Name, GlobalSettings.CelciusUnit),
                    new LocItem<Unit>(Strings.WindowsControlled, new Unit(Strings.WindowsControlled, "Auto", 1,0,type_physical.not_specified)),
                });

            // This is a prefix match, so any stored value starting with "F" selects Fahrenheit.
            // Anything starting with neither "F" nor "C" selects the Windows-controlled entry.
            if (Settings.Default.TemperatureUnit.StartsWith("F"))
            {
                TemperatureUnitSelection = TemperatureUnitSelections[0];
            }
            else if (Settings.Default.TemperatureUnit.StartsWith("C"))
            {
                TemperatureUnitSelection = TemperatureUnitSelections[1];
            }
            else
            {
                TemperatureUnitSelection = TemperatureUnitSelections[2];
            }

            // A stored index outside the array, such as -1 or 8, falls back to the first,
            // Windows-controlled entry.
            if (Settings.Default.Displaylanguage >= 0 && Settings.Default.Displaylanguage < availableLanguages.Length)
            {
                selectedLanguage = availableLanguages[Settings.Default.Displaylanguage];
            }
            else
            {
                selectedLanguage = availableLanguages[0];
            }

            // This must run after the selection above so the baseline equals the initial choice.
            originalSelection = TemperatureUnitSelection;

            this.AutostartAfterAppStart = DataModel.S.ApplicationSettings.AutostartAfterAppStart;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// stores the current settings for future usage.
        /// </summary>
        internal void StoreSettings()
        {
            // Compares by reference against the list entries. If the selection is none of them,
            // TemperatureUnit is left unchanged but Save still runs.
            if (TemperatureUnitSelection == TemperatureUnitSelections[0])
            {
                Settings.Default.TemperatureUnit = "F";
            }
            else if (TemperatureUnitSelection == TemperatureUnitSelections[1])
            {
                Settings.Default.TemperatureUnit = "C";
            }
            else if (TemperatureUnitSelection == TemperatureUnitSelections[2])
            {
                Settings.Default.TemperatureUnit = "Auto";
            }
            Settings.Default.Save();

            // Autostart goes into DataModel's application settings, not into Settings.Default.
            DataModel.S.ApplicationSettings.AutostartAfterAppStart = AutostartAfterAppStart;
        }

        #region Functions for Command-Handling
        private void doAskForDefaultPath(object p1, object p2)
        {
            // On a platform without the common file dialog, the command does nothing.
            if (CommonFileDialog.IsPlatformSupported)
            {
                CommonOpenFileDialog dialog = new CommonOpenFileDialog();


                dialog.IsFolderPicker = true;
                dialog.InitialDirectory = Settings.Default.DefaultDataPath;

                var result = dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    // If the chosen name is not an existing directory, its parent directory is
                    // used. The assignment goes through the DefaultDataPath setter, which appends
                    // the backslash, checks that the folder exists and saves it.
                    DefaultDataPath = Directory.Exists(dialog.FileName) ? dialog.FileName : Path.GetDirectoryName(dialog.FileName);
                }
            }
        }

        private bool canDoAskForDefaultPath(object p1, object p2)
        {
            // The folder command is always enabled.
            return true;
        }

        private void doCreateConfigShortcut(object p1, object p2)
        {
            string path = string.Empty;
            // A shortcut is created only when SelectConfigFile reports a selection, using the path
            // it returns.
            if (true == FileTools.SelectConfigFile(Workspace.assemblyName, Workspace.configurationTypeAppendix, out path))
            {
                Shortcuts.CreateAutostartDesktopShortcut(new FileInfo(path));
            }
        }

        private bool canDoCreateConfigurationShortcut(object p1, object p2)
        {
            // The shortcut command is always enabled.
            return true;
        }
        #endregion Functions for Command-Handling
        /// <summary>
        /// Set by the SelectedLanguage setter when a language index is saved; nothing in this class
        /// resets it.
        /// </summary>
        public bool SelectedLanguageChanged { get; set; }
    }
}
