// Stand-in for Xceed AvalonDock (docking host). Plain: the layout model holds its panes; DockingManager
// keeps its layout and hands each item of DocumentsSource/AnchorablesSource to LayoutUpdateStrategy,
// or else to the first document pane. It draws nothing of its own.
// LayoutItem wraps each pane's view model (Model); the pane styles set its title, id and icon.
// As in the library, a layout element added to a panel, group or pane leaves the one it was in.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]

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

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutContainer { }

    internal class LayoutChildren<T> : ObservableCollection<T>
    {
        // One table for all element types: a pane moves between collections of different types.
        private static ConditionalWeakTable<object, IList> parents { get { return LayoutParents.Table; } }

        protected override void InsertItem(int index, T item)
        {
            IList parent;
            if (parents.TryGetValue(item, out parent) && !ReferenceEquals(parent, this))
                parent.Remove(item);
            parents.Remove(item);
            parents.Add(item, this);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            parents.Remove(this[index]);
            base.RemoveItem(index);
        }
    }

    internal static class LayoutParents
    {
        internal static readonly ConditionalWeakTable<object, IList> Table = new ConditionalWeakTable<object, IList>();
    }

    public interface ILayoutPanelElement { }

    public interface ILayoutDocumentPane : ILayoutPanelElement { }

    public interface ILayoutUpdateStrategy
    {
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);
        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }

    public abstract class LayoutContent
    {
        public object Content { get; set; }
        public bool IsActive { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class LayoutDocument : LayoutContent { }

    public class LayoutAnchorable : LayoutContent { }

    public class LayoutDocumentPane : ILayoutDocumentPane, ILayoutContainer
    {
        public ObservableCollection<LayoutContent> Children { get; } = new LayoutChildren<LayoutContent>();
        public int SelectedContentIndex { get; set; } = -1;
    }

    public class LayoutDocumentPaneGroup : ILayoutPanelElement, ILayoutContainer
    {
        // Orientation lives in PresentationFramework: kept as object so the layout model loads without it.
        private object orientation;
        public Orientation Orientation { get { return orientation is Orientation ? (Orientation)orientation : default(Orientation); } set { orientation = value; } }
        public ObservableCollection<ILayoutDocumentPane> Children { get; } = new LayoutChildren<ILayoutDocumentPane>();
    }

    public class LayoutPanel : ILayoutPanelElement, ILayoutContainer
    {
        public ObservableCollection<ILayoutPanelElement> Children { get; } = new LayoutChildren<ILayoutPanelElement>();
    }

    public class LayoutRoot : ILayoutContainer
    {
        public LayoutRoot() { RootPanel = new LayoutPanel(); RootPanel.Children.Add(new LayoutDocumentPane()); }
        public LayoutPanel RootPanel { get; set; }
    }
}

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Has no template here, so nothing is shown; the library's DockingManager draws its panes,
    /// tabs and floating windows from the layout.
    /// </summary>
    public class DockingManager : Control
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register("DocumentsSource", typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null, sourceChanged));
        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register("AnchorablesSource", typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null, sourceChanged));
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register("ActiveContent", typeof(object), typeof(DockingManager));
        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = DependencyProperty.Register("LayoutItemTemplateSelector", typeof(DataTemplateSelector), typeof(DockingManager));
        /// <summary>
        /// Both selectors are only stored here: no LayoutItem is made for any content, so neither
        /// is ever applied, whereas the library builds a LayoutItem for each pane and styles and
        /// templates it through these selectors.
        /// </summary>
        public static readonly DependencyProperty LayoutItemContainerStyleSelectorProperty = DependencyProperty.Register("LayoutItemContainerStyleSelector", typeof(StyleSelector), typeof(DockingManager));
        public static readonly DependencyProperty LayoutUpdateStrategyProperty = DependencyProperty.Register("LayoutUpdateStrategy", typeof(ILayoutUpdateStrategy), typeof(DockingManager));

        public LayoutRoot Layout { get; set; } = new LayoutRoot();
        public IEnumerable DocumentsSource { get { return (IEnumerable)GetValue(DocumentsSourceProperty); } set { SetValue(DocumentsSourceProperty, value); } }
        public IEnumerable AnchorablesSource { get { return (IEnumerable)GetValue(AnchorablesSourceProperty); } set { SetValue(AnchorablesSourceProperty, value); } }
        public object ActiveContent { get { return GetValue(ActiveContentProperty); } set { SetValue(ActiveContentProperty, value); } }
        public DataTemplateSelector LayoutItemTemplateSelector { get { return (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty); } set { SetValue(LayoutItemTemplateSelectorProperty, value); } }
        public StyleSelector LayoutItemContainerStyleSelector { get { return (StyleSelector)GetValue(LayoutItemContainerStyleSelectorProperty); } set { SetValue(LayoutItemContainerStyleSelectorProperty, value); } }
        public ILayoutUpdateStrategy LayoutUpdateStrategy { get { return (ILayoutUpdateStrategy)GetValue(LayoutUpdateStrategyProperty); } set { SetValue(LayoutUpdateStrategyProperty, value); } }

        private static void sourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = (DockingManager)d;
            bool documents = e.Property == DocumentsSourceProperty;
            if (e.OldValue is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= manager.sourceCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSource) newSource.CollectionChanged += manager.sourceCollectionChanged;
            // Items of a replaced source stay in the layout here; the library's manager removes
            // the panes of the old source's items when a new source is set.
            if (e.NewValue != null)
                foreach (object item in (IEnumerable)e.NewValue) manager.insert(item, documents);
        }

        private void sourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool documents = ReferenceEquals(sender, DocumentsSource);
            // A Reset notification, such as from Clear, carries no OldItems, so it removes nothing
            // here; the library's manager removes the panes whose items have left the source.
            if (e.OldItems != null)
                foreach (object item in e.OldItems) remove(Layout.RootPanel, item);
            if (e.NewItems != null)
                foreach (object item in e.NewItems) insert(item, documents);
        }

        private void insert(object item, bool document)
        {
            LayoutContent content = document ? (LayoutContent)new LayoutDocument { Content = item } : new LayoutAnchorable { Content = item };
            var strategy = LayoutUpdateStrategy;
            bool placed = strategy != null && (document
                ? strategy.BeforeInsertDocument(Layout, (LayoutDocument)content, null)
                : strategy.BeforeInsertAnchorable(Layout, (LayoutAnchorable)content, null));
            if (!placed)
            {
                // Anchorables that the strategy does not place also land in the first document
                // pane here; the library puts them into an anchorable pane instead.
                LayoutDocumentPane pane = firstPane(Layout.RootPanel);
                if (pane == null) Layout.RootPanel.Children.Add(pane = new LayoutDocumentPane());
                pane.Children.Add(content);
                pane.SelectedContentIndex = pane.Children.Count - 1;
            }
            if (strategy != null)
            {
                if (document) strategy.AfterInsertDocument(Layout, (LayoutDocument)content);
                else strategy.AfterInsertAnchorable(Layout, (LayoutAnchorable)content);
            }
            ActiveContent = item;
        }

        private static LayoutDocumentPane firstPane(object element)
        {
            if (element is LayoutDocumentPane pane) return pane;
            IEnumerable children = (element as LayoutPanel)?.Children ?? (IEnumerable)(element as LayoutDocumentPaneGroup)?.Children;
            return children?.Cast<object>().Select(firstPane).FirstOrDefault(p => p != null);
        }

        private static void remove(object element, object item)
        {
            if (element is LayoutDocumentPane pane)
            {
                foreach (var content in pane.Children.Where(c => Equals(c.Content, item)).ToList()) pane.Children.Remove(content);
                return;
            }
            IEnumerable children = (element as LayoutPanel)?.Children ?? (IEnumerable)(element as LayoutDocumentPaneGroup)?.Children;
            if (children != null)
                foreach (object child in children) remove(child, item);
        }
    }
}
