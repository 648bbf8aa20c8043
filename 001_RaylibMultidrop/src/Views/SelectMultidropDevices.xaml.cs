/*
 * Code-behind for the page that lists the devices found on a multidrop bus and lets the user pick
 * several of them. The list box selection and the view model's SelectedMultidropDevices are kept
 * apart while the page is shown. The selection is copied into the view model only when the user
 * moves forward or to a new page, and on load it is restored from there. MultidropDeviceSelected
 * tracks whether anything is selected.
 */
using Raylib.Multidrop.tools;
using Raylib.Multidrop.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Interaction logic for SelectMultidropDevices.xaml
    /// </summary>
    public partial class SelectMultidropDevices : Page
    {
        public SelectMultidropDevices()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            dataContext.ForwardNavigation = dataContext.DeviceConfigurationPage;
            dataContext.NextPageName = Multidrop.Properties.Strings.ButtonLabelForward;
            NavigationService.Navigating += NavigationService_Navigating;
            // Rebuilds the earlier choice when the user comes back to this page, since the list
            // box starts out with nothing selected.
            foreach (KeyValuePair<int, AddDeviceWizardViewModel.ExtendedEstablishedDevice> item in dataContext.SelectedMultidropDevices)
            {               
                devicesListBox.SelectedItems.Add(item);
            }
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            // The view model's list is replaced only when moving on. Each selected item must be a
            // KeyValuePair<int, ExtendedEstablishedDevice> for the cast to succeed.
            if (e.NavigationMode == NavigationMode.Forward || e.NavigationMode == NavigationMode.New)
            {
                dataContext.SelectedMultidropDevices.Clear();
                if (dataContext != null)
                {
                    foreach (object item in devicesListBox.SelectedItems)
                    {
                        dataContext.SelectedMultidropDevices.Add((KeyValuePair<int, AddDeviceWizardViewModel.ExtendedEstablishedDevice>)item);
                    }
                }
            }
            else if (e.NavigationMode == NavigationMode.Back)
            {
                // Going back drops the selected flag, so the wizard does not treat devices as
                // chosen.
                dataContext.MultidropDeviceSelected = false;
            }
            NavigationService.Navigating -= NavigationService_Navigating;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AddDeviceWizardViewModel dataContext = this.DataContext as AddDeviceWizardViewModel;
            if (dataContext != null)
            {
                // True as soon as at least one item is selected, false when the list box selection
                // is empty.
                dataContext.MultidropDeviceSelected = !(devicesListBox.SelectedItem == null);
            }
        }

        private void Button_Click_SelectAll(object sender, RoutedEventArgs e)
        {
            devicesListBox.SelectAll();
        }

        private void Button_Click_SelectNone(object sender, RoutedEventArgs e)
        {
            devicesListBox.SelectedItems.Clear();
        }
    }
}
