using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;
using Raylib.WPFCustomControls;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Host window of the add-device wizard; its DataContext is the AddDeviceWizardViewModel, which
    /// every page shown gets as its DataContext. Ends with DialogResult true when the wizard finishes.
    /// </summary>
    public class AdvancedDeviceConnection : AssistantNavigationWindow
    {
        /// <summary>
        /// Forward command of the device selection pages: goes to the page the wizard has chosen.
        /// </summary>
        public ICommand ForwardNavigationOverride { get; private set; }
        public ICommand FinishDeviceConfigurationCommand { get; private set; }
        /// <summary>
        /// Cancels a running port search; the device selection page replaces it for each search.
        /// </summary>
        public CancellationTokenSource CancelTokenSource { get; set; }

        AddDeviceWizardViewModel wizard { get { return DataContext as AddDeviceWizardViewModel; } }

        public AdvancedDeviceConnection()
        {
            CancelTokenSource = new CancellationTokenSource();
            ForwardNavigationOverride = new RelayCommand(p => wizard.Navigate(NavigationService), p => wizard != null && wizard.ForwardNavigation != null && wizard.CanNavigateToDeviceConfigurationPage());
            FinishDeviceConfigurationCommand = new RelayCommand(p => DialogResult = true, p => wizard != null && wizard.CanFinishConnectionSetup());
            NavigateForwardCommand = NavigationCommands.BrowseForward;
            NavigateBackCommand = NavigationCommands.BrowseBack;
            Navigated += (s, e) => (e.Content as FrameworkElement).DataContext = DataContext;
            Loaded += window_Loaded;
            AddHandler(WizardControlButton.WizardFinishedEvent, new RoutedEventHandler((s, e) => DialogResult = true));
        }

        /// <summary>
        /// A new connection starts at the connection type; an edited one (ReadyForEdit) at its
        /// configuration page.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            wizard.DeviceTypeSelectionPage = new Uri(@"views\SelectDeviceType.xaml", UriKind.Relative);
            wizard.DeviceSelectionPage = new Uri(@"views\SelectDevicePage.xaml", UriKind.Relative);
            if (wizard.EnableDeviceTypeSelection)
                Navigate(wizard.DeviceTypeSelectionPage);
            else if (wizard.ConnectionConfiguration is EthernetConfiguration)
                Navigate(new Uri(@"views\ConfigureEthernetConnection.xaml", UriKind.Relative));
            else
                Navigate(new Uri(@"views\ConfigureUSBConnection.xaml", UriKind.Relative));
        }
    }
}
