// Stand-in for OxyPlot.Wpf (the WPF host of OxyPlot.Core's plot models): an empty PlotView control.
// OxyPlot itself is the NuGet package OxyPlot.Core.
using System.Windows.Controls;

[assembly: System.Windows.Markup.XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control { }
}
