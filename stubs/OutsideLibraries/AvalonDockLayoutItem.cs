// Stand-in for AvalonDock's LayoutItem, the element the docking manager wraps each pane's view model
// in (Model) and that LayoutItemContainerStyleSelector's styles set title, id, icon and visibility on.
using System.Windows;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]

namespace Xceed.Wpf.AvalonDock.Controls
{
    public class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LayoutItem));
        public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register("ContentId", typeof(string), typeof(LayoutItem));
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(LayoutItem));

        public LayoutItem() { DataContext = this; }

        public object Model { get; set; }
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public string ContentId { get { return (string)GetValue(ContentIdProperty); } set { SetValue(ContentIdProperty, value); } }
        public ImageSource IconSource { get { return (ImageSource)GetValue(IconSourceProperty); } set { SetValue(IconSourceProperty, value); } }
    }
}
