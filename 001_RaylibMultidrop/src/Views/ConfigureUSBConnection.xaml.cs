/*
 * Drives a wizard page that walks through the selected multidrop devices one at a time, reusing
 * the same form for each. multidropCounter is the index of the device shown. Each step asks the
 * wizard view model to load that device and then rewires the parent window's forward and back
 * commands, so the buttons either move between devices or leave the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.Views
{
	public partial class ConfigureUSBConnection : Page
	{
		/// <summary>
		/// Index into SelectedMultidropDevices. It is reset to 0 on every load and moved only by
		/// the next and previous commands.
		/// </summary>
		Int32 multidropCounter;

		public ConfigureUSBConnection()
		{
			InitializeComponent();
		}

		#region Navigation

		private void Page_Loaded(Object sender, RoutedEventArgs e)
		{
            multidropCounter = 0;
			updatePageNavigation();
            // The form shows the first selected bus device, not the first one the scan found.
            (DataContext as AddDeviceWizardViewModel).ConfigureMultidropDevice(multidropCounter);

            // The handler unsubscribes itself after the first navigation of any kind, so each
            // load's subscription lasts for exactly one navigation.
            NavigationService.Navigating += this.NavigationService_Navigating;
		}

        private void NavigationService_Navigating(Object sender, NavigatingCancelEventArgs e)
		{
			// Leaving the page backwards restores the parent's own forward command, which
			// updatePageNavigation had replaced.
			if (e.NavigationMode == NavigationMode.Back)
			{
				AdvancedDeviceConnection parentWindow = Parent as AdvancedDeviceConnection;

				if (parentWindow != null)
					parentWindow.NavigateForwardCommand = parentWindow.ForwardNavigationOverride;
			}
            NavigationService.Navigating -= this.NavigationService_Navigating;
		}

		/// <summary>
		/// Does nothing unless the page's direct parent is an AdvancedDeviceConnection. With three
		/// selected devices, index 0 or 1 gives a forward button that shows the next device, and
		/// index 2 gives the finish command. Back shows the previous device above index 0 and
		/// returns to the previous page at index 0.
		/// </summary>
		private void updatePageNavigation()
		{
			AdvancedDeviceConnection parentWindow = Parent as AdvancedDeviceConnection;

			if (parentWindow != null)
			{
				AddDeviceWizardViewModel data = DataContext as AddDeviceWizardViewModel;
				data.ForwardNavigation = null;

				if (data.SelectedMultidropDevices.Count > (multidropCounter + 1))
				{
					data.NextPageName = Strings.ButtonLabelForward;
					parentWindow.NavigateForwardCommand = ShowNextMultidropDeviceInConfiguration;
				}
				else
				{
					data.NextPageName = Strings.ConnectionWizard_FinishConnectionConfiguration;
					parentWindow.NavigateForwardCommand = parentWindow.FinishDeviceConfigurationCommand;
				}

				if (multidropCounter > 0)
					parentWindow.NavigateBackCommand = ShowPreviousMultidropDeviceInConfiguration;
				else parentWindow.NavigateBackCommand = NavigationCommands.BrowseBack;
			}
		}
		#endregion
		#region ShowNextMultidropDeviceInConfiguration (Command)

		RelayCommand _showNextMultidropDeviceInConfiguration;

		public ICommand ShowNextMultidropDeviceInConfiguration
		{
			get
			{ return _showNextMultidropDeviceInConfiguration ?? (_showNextMultidropDeviceInConfiguration = new RelayCommand((p) => this.showNextMultidropDeviceInConfiguration(p, null), (p) => this.canShowNextMultidropDeviceInConfiguration(p, null))); }
			private set
			{ }
		}

		private void showNextMultidropDeviceInConfiguration(Object p1, Object p2)
		{
			multidropCounter++;
			var data = DataContext as AddDeviceWizardViewModel;
			data.ConfigureMultidropDevice(multidropCounter);

			updatePageNavigation();
		}

		/// <summary>
		/// Moving forward to the next device is blocked until the current device's form is valid.
		/// </summary>
		private Boolean canShowNextMultidropDeviceInConfiguration(Object p1, Object p2)
		{
			var data = DataContext as AddDeviceWizardViewModel;
			return data != null && data.FormValid;
		}
		#endregion
		#region ShowPreviousMultidropDeviceInConfiguration (Command)

		RelayCommand _showPreviousMultidropDeviceInConfiguration;

		public ICommand ShowPreviousMultidropDeviceInConfiguration
		{
			get
			{ return _showPreviousMultidropDeviceInConfiguration ?? (_showPreviousMultidropDeviceInConfiguration = new RelayCommand((p) => this.showPreviousMultidropDeviceInConfiguration(p, null), (p) => this.canShowPreviousMultidropDeviceInConfiguration(p, null))); }
			private set
			{ }
		}

		private void showPreviousMultidropDeviceInConfiguration(Object p1, Object p2)
		{
			multidropCounter--;
			var data = DataContext as AddDeviceWizardViewModel;
			data.ConfigureMultidropDevice(multidropCounter);

			updatePageNavigation();
		}

		private Boolean canShowPreviousMultidropDeviceInConfiguration(Object p1, Object p2)
		{ return true; }
		#endregion
	}
}
