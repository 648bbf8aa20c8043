using System.Windows;
using System.Windows.Controls;

namespace Raylib.WPFCustomControls
{
    /// <summary>
    /// Button of a wizard page whose command can end the wizard: RaiseWizardFinishedEvent raises
    /// WizardFinished, which bubbles to the window hosting the wizard.
    /// </summary>
    public class WizardControlButton : Button
    {
        public static readonly RoutedEvent WizardFinishedEvent = EventManager.RegisterRoutedEvent("WizardFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardControlButton));

        public event RoutedEventHandler WizardFinished
        {
            add { AddHandler(WizardFinishedEvent, value); }
            remove { RemoveHandler(WizardFinishedEvent, value); }
        }

        public void RaiseWizardFinishedEvent()
        {
            RaiseEvent(new RoutedEventArgs(WizardFinishedEvent, this));
        }
    }
}
