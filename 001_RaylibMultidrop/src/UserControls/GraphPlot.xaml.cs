/*
 * Code-behind for a WPF user control whose constructor only builds its XAML-declared content.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.UserControls
{
    public partial class GraphPlot : UserControl
    {
        public GraphPlot()
        {
            InitializeComponent();
        }
    }
}
