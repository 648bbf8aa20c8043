/*
 * Code-behind for the wizard page that lists attached interfaces and connects to the one the user
 * picks. On load it searches for devices through the shared AddDeviceWizardViewModel while forward
 * navigation is blocked. Picking an item tries a serial connection and, in multidrop mode, a
 * multidrop scan. The result decides whether the wizard's forward target is the multidrop device
 * list or the device configuration page. The parent AdvancedDeviceConnection window's
 * CancelTokenSource is shared with the connection calls, and leaving the page cancels it.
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
    /// Interaction logic for SelectDevicePage.xaml
    /// </summary>
    public partial class SelectDevicePage : Page
    {
        public SelectDevicePage()
        {
            InitializeComponent();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing ForwardNavigation first keeps the user from moving on while the device
            // search is still running.
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            dataContext.ForwardNavigation = null;
            dataContext.MultidropDeviceSelectionPage = new Uri(@"views\SelectMultidropDevices.xaml", UriKind.Relative);
            busyIndicator.IsBusy = true;
            // Clearing the selection raises SelectionChanged with a null item, which
            // ListBox_SelectionChanged ignores, so no stale connection attempt starts.
            listBoxInterfaces.SelectedItem = null;
            // The handler removes itself after it runs once, so each page load adds exactly one
            // subscription.
            NavigationService.Navigating += NavigationService_Navigating;
            AdvancedDeviceConnection parentWindow = this.Parent as AdvancedDeviceConnection;
            if(parentWindow!=null)
            {
                // Swaps in the parent's own forward command while this page is shown;
                // SelectDeviceType puts the standard BrowseForward back.
                parentWindow.NavigateForwardCommand = parentWindow.ForwardNavigationOverride;
            }
            await dataContext.FindAttachedDevices();
            busyIndicator.IsBusy = false;
            // Only after the search finishes does forward point at the configuration page, with
            // the device selection reset.
            dataContext.ForwardNavigation = dataContext.DeviceConfigurationPage;
            dataContext.ResetDeviceSelection();
            dataContext.NextPageName = Properties.Strings.ButtonLabelForward;

        }

        /// <summary>
        /// Runs on any navigation away from this page, so going back also cancels a connection
        /// attempt still in progress.
        /// </summary>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            listBoxInterfaces.SelectedItem = null;
            AdvancedDeviceConnection parent = this.Parent as AdvancedDeviceConnection;
            parent.CancelTokenSource.Cancel();
            // The next page (the Ethernet test) gets a token that is not cancelled.
            parent.CancelTokenSource = new System.Threading.CancellationTokenSource();
            NavigationService.Navigating -= NavigationService_Navigating;
        }

        /// <summary>
        /// Reruns the device search with the busy indicator shown, without touching the navigation
        /// targets.
        /// </summary>
        private async void Button_Click_Refresh(object sender, RoutedEventArgs e)
        {
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            busyIndicator.IsBusy = true;
            await dataContext.FindAttachedDevices();
            busyIndicator.IsBusy = false;
        }

        /// <summary>
        /// Null selections, which come from the code clearing the list, are skipped, and nothing
        /// happens without the parent window.
        /// </summary>
        private async void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            AdvancedDeviceConnection parentWindow = this.Parent as AdvancedDeviceConnection;
            if (listBox.SelectedItem != null && parentWindow!=null)
            {
                // A fresh token source per selection lets the Navigating handler cancel just this
                // attempt.
                parentWindow.CancelTokenSource = new System.Threading.CancellationTokenSource();
                e.Handled = true;
                busyIndicator.IsBusy = true;
                bool confirmComPortResult = false;
                try
                {
                    // The serial connection is tried for a COMPortInfo in USB mode, and in
                    // MULTIDROP or HART mode whatever the item type. ETHERNET mode matches neither
                    // branch, so the selection is cleared.
                    if ((listBox.SelectedItem is COMPortInfo && dataContext.Mode == AddDeviceWizardViewModel.ConnectionTypes.USB) || dataContext.Mode == AddDeviceWizardViewModel.ConnectionTypes.MULTIDROP || dataContext.Mode == AddDeviceWizardViewModel.ConnectionTypes.HART)
                    {
                        dataContext.DeviceSelectionResult = Multidrop.Properties.Strings.InfoLine_SerialPortSearch + " " + Multidrop.Properties.Strings.InfoLine_CancelByNavBackwards;
                        confirmComPortResult = await dataContext.SetComPortConnectionAsync(listBox.SelectedItem as COMPortInfo, parentWindow.CancelTokenSource.Token);
                    }
                    // Example: in MULTIDROP mode with a COM port selected,
                    // SetComPortConnectionAsync returning false leads to a multidrop scan on the
                    // same port.
                    if (listBox.SelectedItem is COMPortInfo && confirmComPortResult==false && dataContext.Mode== AddDeviceWizardViewModel.ConnectionTypes.MULTIDROP)
                    {
                        dataContext.DeviceSelectionResult = Multidrop.Properties.Strings.InfoLine_SerialPortSearchMultidrop + " " + Multidrop.Properties.Strings.InfoLine_CancelByNavBackwards;
                        confirmComPortResult = await dataContext.SetMultidropConnectionAsync(listBox.SelectedItem as COMPortInfo, parentWindow.CancelTokenSource.Token);
                    }
                }
                catch (Exception)//Hier hat etwas beim Connecten nicht geklappt
                {
                    // After an exception confirmComPortResult is still false, so the error text is
                    // shown and the selection is cleared below.
                    connectionSelectionError(dataContext);
                }
                // Success with more than one device reachable sends the user to the multidrop
                // device list next.
                if (confirmComPortResult == true && dataContext.MultidropDevices.Count > 1)
                {
                    dataContext.NextPageName = Multidrop.Properties.Strings.ButtonLabelForward;
                    // Makes WPF query the commands' CanExecute again, so the forward button picks
                    // up the new target.
                    CommandManager.InvalidateRequerySuggested();
                    dataContext.ForwardNavigation = dataContext.MultidropDeviceSelectionPage;
                }
                else if (confirmComPortResult == true)//Es ist nur ein Gerät erreichbar -> Sprung in die Gerätekonfiguration
                {
                    dataContext.NextPageName = Multidrop.Properties.Strings.ButtonLabelForward;
                    CommandManager.InvalidateRequerySuggested();
                    dataContext.ForwardNavigation = dataContext.DeviceConfigurationPage;
                }
                else
                {
                    // A failed attempt deselects the item so that picking the same port again
                    // raises SelectionChanged once more.
                    listBox.SelectedItem = null;
                }
                busyIndicator.IsBusy = false;
                listBox.Focus();
            }
        }

        private static void connectionSelectionError(AddDeviceWizardViewModel dataContext)
        {
            dataContext.DeviceSelectionResult = Multidrop.Properties.Strings.ConnectionWizard_ErrorConnectingToInterface;
        }
    }
}
