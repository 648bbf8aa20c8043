/*
 * Keeps the forward and back commands as dependency properties, so markup can bind to them and
 * code can swap them at any time; the add-device wizard sets them to the browse forward and back
 * commands.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Navigation window of the assistants. Its back and forward buttons run whatever commands the
    /// assistant or the current page sets here.
    /// </summary>
    public partial class AssistantNavigationWindow : NavigationWindow
    {
        /// <summary>
        /// Registered without metadata, so each command is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty NavigateForwardCommandProperty = DependencyProperty.Register("NavigateForwardCommand", typeof(ICommand), typeof(AssistantNavigationWindow));
        public static readonly DependencyProperty NavigateBackCommandProperty = DependencyProperty.Register("NavigateBackCommand", typeof(ICommand), typeof(AssistantNavigationWindow));

        /// <summary>
        /// Bindings and styles set the value without this wrapper, so put no logic in it.
        /// </summary>
        public ICommand NavigateForwardCommand
        {
            get { return (ICommand)GetValue(NavigateForwardCommandProperty); }
            set { SetValue(NavigateForwardCommandProperty, value); }
        }

        public ICommand NavigateBackCommand
        {
            get { return (ICommand)GetValue(NavigateBackCommandProperty); }
            set { SetValue(NavigateBackCommandProperty, value); }
        }

        public AssistantNavigationWindow()
        {
            InitializeComponent();
        }
    }
}
