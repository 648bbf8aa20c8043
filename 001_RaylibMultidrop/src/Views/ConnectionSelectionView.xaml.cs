/*
 * Lets the user pick a connection from a list and reports the pick through the bubbling
 * ContentFinished routed event, so an enclosing element can react without a reference to this
 * control. The static Add and Remove handler methods let the event be attached in XAML to any
 * UIElement.
 */
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Lists the connections of a ConnectionSelectionViewModel; picking one raises ContentFinished,
    /// which bubbles to the hosting SettingsWindow.
    /// </summary>
    public partial class ConnectionSelectionView : UserControl
    {
        public static readonly RoutedEvent ContentFinishedEvent = EventManager.RegisterRoutedEvent("ContentFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConnectionSelectionView));

        /// <summary>
        /// d is cast with as, so it must be a UIElement; any other DependencyObject ends in a
        /// NullReferenceException.
        /// </summary>
        public static void AddContentFinishedHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement).AddHandler(ContentFinishedEvent, handler);
        }

        public static void RemoveContentFinishedHandler(DependencyObject d, RoutedEventHandler handler)
        {
            (d as UIElement).RemoveHandler(ContentFinishedEvent, handler);
        }

        public ConnectionSelectionView()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection cleared to null raises nothing, so only an actual pick finishes the
            // content.
            if ((sender as ListBox).SelectedItem != null)
                RaiseEvent(new RoutedEventArgs(ContentFinishedEvent));
        }
    }
}
