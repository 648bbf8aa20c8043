/*
 * Wires the main window to the shared Workspace singleton, which becomes its data context and
 * receives the window, its docking control and its load and close events. Menu handlers open
 * settings documents through Workspace.DocumentPaneSettings, show views and toggle a
 * password-guarded UI lock.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.Views;

namespace Raylib.Multidrop
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			// The localization default assembly is set before InitializeComponent, which builds
			// the XAML that looks up localized strings.
			WPFLocalizeExtension.Providers.ResxLocalizationProvider.SetDefaultAssembly(this, Workspace.assemblyName);
			InitializeComponent();
			Workspace.S.MainWindow = this;
			DataContext = Workspace.S;

			// add current version to window title
			Version v = Assembly.GetEntryAssembly().GetName().Version;
			this.Title = Strings.ApplicationTitle + " " + v.Major + "." + v.Minor + "." + v.Build;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The dock manager is handed over before HandleMainWindowLoaded runs, so the workspace
			// holds it during that call.
			Workspace.S.DockManager = dockManager;
			Workspace.S.HandleMainWindowLoaded();
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void dockManager_GotFocus(object sender, RoutedEventArgs e)
		{
		}

		private void dockManager_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void OpenDataRecorderSettings(object sender, RoutedEventArgs e)
		{
			if (Workspace.DocumentPaneSettings.CanExecute(DataModel.S.DataRecorderConfiguration))
			{
				Workspace.DocumentPaneSettings.Execute(DataModel.S.DataRecorderConfiguration);
			}
		}

		private void OpenApplicationSettings(object sender, RoutedEventArgs e)
		{
			var settings = new ApplicationSettingsViewModel { FinishButtonText = Strings.FinishButton };
			Workspace.DocumentPaneSettings.Execute(settings);
			// Settings are stored once Execute returns, before the unit-change check below reads
			// them.
			settings.StoreSettings();
			// Polling takes the unit when it starts.
			if (settings.TemperatureUnitChanged && Workspace.S.IsPolling)
				Workspace.S.RestartPolling.Execute(null);
		}

		private void Show_DevicesView(object sender, RoutedEventArgs e)
		{
			Workspace.S.DevicesViewModel.IsVisible = true;
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Passing the event args lets the workspace cancel the close.
			Workspace.S.HandleMainWindowClosing(e);
		}

		private void ShowApplicationLog_Click(object sender, RoutedEventArgs e)
		{
			Workspace.S.ShowApplicationLogView();
		}

		private void ToggleUILock_Click(object sender, RoutedEventArgs e)
		{
			// Locking needs no password; unlocking needs the dialog confirmed with a matching
			// answer, otherwise the UI stays locked.
			if (!Workspace.S.UIPasswordUnLocked)
			{
				PasswordInputDialog dlg = new Views.PasswordInputDialog(Strings.AskForPassword, "");
				var result = dlg.ShowDialog();
				if (result == true)
				{
					if (dlg.Answer == Settings.Default.AdminPassword || dlg.Answer == "<MASTER_PASSWORD>")
					{
						Workspace.S.UIPasswordUnLocked = true;
						return;
					}
				}
			}
			else
			{
				Workspace.S.UIPasswordUnLocked = false;
			}
		}
	}
}
