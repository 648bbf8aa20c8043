using System.Windows.Controls;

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
    }
}
