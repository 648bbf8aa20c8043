/*
 * Code-behind for the wizard's first page, where the user picks a connection type. Each button
 * sets the mode and the configuration page on the shared AddDeviceWizardViewModel. HART, USB and
 * Multidrop then go through the device selection page, while Ethernet goes straight to its own
 * configuration page. On load the page clears the back label and the forward target. It restores
 * the standard forward command on the parent window and labels the forward button after the
 * previously chosen mode when the journal holds a forward entry.
 */
using Raylib.Multidrop.tools;
using Raylib.Multidrop.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Interaction logic for SelectDeviceType.xaml
    /// </summary>
    public partial class SelectDeviceType : Page
    {
        public SelectDeviceType()
        {
            InitializeComponent();
        }

        /// <summary>
        /// HART, USB and Multidrop all use the USB configuration page as the wizard's final step.
        /// </summary>
        private void Button_Click_HART(object sender, RoutedEventArgs e)
        {
            (this.DataContext as AddDeviceWizardViewModel).SetHartConnectionMode();
            (this.DataContext as AddDeviceWizardViewModel).DeviceConfigurationPage = new Uri(@"views\ConfigureUSBConnection.xaml", UriKind.Relative);
            navigateToSelectDevicePage();
        }

        private void Button_Click_USB(object sender, RoutedEventArgs e)
        {
            (this.DataContext as AddDeviceWizardViewModel).SetUSBConnectionMode();
            (this.DataContext as AddDeviceWizardViewModel).DeviceConfigurationPage = new Uri(@"views\ConfigureUSBConnection.xaml", UriKind.Relative);
            navigateToSelectDevicePage();
        }

        /// <summary>
        /// Ethernet has no device search, so forward points straight at the Ethernet configuration
        /// page and the wizard goes there.
        /// </summary>
        private void Button_Click_Ethernet(object sender, RoutedEventArgs e)
        {
            (this.DataContext as AddDeviceWizardViewModel).SetEthernetConnectionMode();
            (this.DataContext as AddDeviceWizardViewModel).DeviceConfigurationPage = new Uri(@"views\ConfigureEthernetConnection.xaml", UriKind.Relative);
            (this.DataContext as AddDeviceWizardViewModel).ForwardNavigation = (this.DataContext as AddDeviceWizardViewModel).DeviceConfigurationPage;
            this.NavigationService.Navigate((this.DataContext as AddDeviceWizardViewModel).ForwardNavigation);
        }

        /// <summary>
        /// Turns on the back label, because this page is the way back from the selection page, and
        /// then navigates to DeviceSelectionPage.
        /// </summary>
        private void navigateToSelectDevicePage()
        {
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            dataContext.PreviousPageName = Multidrop.Properties.Strings.ButtonLabelBack;
            dataContext.ForwardNavigation = dataContext.DeviceSelectionPage;
            this.NavigationService.Navigate((this.DataContext as AddDeviceWizardViewModel).ForwardNavigation);
        }

        private void Button_Click_Multidrop(object sender, RoutedEventArgs e)
        {
            (this.DataContext as AddDeviceWizardViewModel).SetMultidropConnectionMode();
            (this.DataContext as AddDeviceWizardViewModel).DeviceConfigurationPage = new Uri(@"views\ConfigureUSBConnection.xaml", UriKind.Relative);
            navigateToSelectDevicePage();
        }

        /// <summary>
        /// This is the first page, so the back label is emptied; forward stays null until a button
        /// is pressed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as AddDeviceWizardViewModel).PreviousPageName = string.Empty;
            (this.DataContext as AddDeviceWizardViewModel).ForwardNavigation = null;
            // A forward journal entry exists only after the user has come back from a later page,
            // so its label names the earlier mode. HART falls through to the generic forward
            // label.
            if (this.NavigationService.CanGoForward)
            {
                switch ((this.DataContext as AddDeviceWizardViewModel).Mode)
                {
                    case AddDeviceWizardViewModel.ConnectionTypes.MULTIDROP:
                        (this.DataContext as AddDeviceWizardViewModel).NextPageName = Multidrop.Properties.Strings.ProtocolTypeSerialAllTypes;
                        break;
                    case AddDeviceWizardViewModel.ConnectionTypes.ETHERNET:
                        (this.DataContext as AddDeviceWizardViewModel).NextPageName = Multidrop.Properties.Strings.ProtocolTypeEthernet;
                        break;
                    case AddDeviceWizardViewModel.ConnectionTypes.USB:
                        (this.DataContext as AddDeviceWizardViewModel).NextPageName = Multidrop.Properties.Strings.ProtocolTypeUSB;
                        break;
                    default:
                        (this.DataContext as AddDeviceWizardViewModel).NextPageName = Multidrop.Properties.Strings.ButtonLabelForward;
                        break;
                }
            }
            else
            {
                (this.DataContext as AddDeviceWizardViewModel).NextPageName = string.Empty;
            }
            AdvancedDeviceConnection parent = this.Parent as AdvancedDeviceConnection;
            if(parent!=null)
            {
                // Undoes the ForwardNavigationOverride that SelectDevicePage sets, so forward uses
                // the normal journal again.
                parent.NavigateForwardCommand = NavigationCommands.BrowseForward;
            }
        }
    }
}
