// Stand-in for the Xceed Extended WPF Toolkit: BusyIndicator (content shown with a busy flag) and
// ColorItem (a named colour of a colour picker list).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, (d, e) => ((UIElement)d).IsEnabled = !(bool)e.NewValue));

        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
    }

    public class ColorItem
    {
        // Color lives in PresentationCore: kept as object so the list loads without it.
        private readonly object color;

        public ColorItem(Color? color, string name) { this.color = color; Name = name; }

        public Color? Color { get { return (Color?)color; } }
        public string Name { get; }
    }
}
