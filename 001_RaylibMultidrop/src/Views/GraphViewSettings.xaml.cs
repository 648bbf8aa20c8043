using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.Views.popups;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Sensors and tracks of a graph pane; SettingsWindow sets a GraphSettingsViewModel as DataContext.
    /// </summary>
    public partial class GraphViewSettings : UserControl
    {
        public GraphViewSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Offers the connections the graph does not draw yet and adds the one picked.
        /// </summary>
        private void addDevice_Click(object sender, RoutedEventArgs e)
        {
            GraphSettingsViewModel settings = DataContext as GraphSettingsViewModel;
            ConnectionSelection picker = new ConnectionSelection(settings.DeviceFilter) { Owner = Window.GetWindow(this) };
            if (picker.ShowDialog() == true && settings.AddSensor.CanExecute(picker.DeviceSelection))
                settings.AddSensor.Execute(picker.DeviceSelection);
        }
    }
}
