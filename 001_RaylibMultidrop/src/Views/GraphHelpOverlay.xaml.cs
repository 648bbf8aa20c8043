using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Help shown over a graph pane (its HelpOverlay); the DataContext is the pane's GraphPlotViewModel.
    /// </summary>
    public partial class GraphHelpOverlay : UserControl
    {
        public GraphHelpOverlay()
        {
            InitializeComponent();
        }
    }
}
