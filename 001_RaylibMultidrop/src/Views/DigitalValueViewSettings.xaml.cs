using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Settings of a digital value pane; SettingsWindow sets a DigitalValueViewModel as DataContext.
    /// </summary>
    public partial class DigitalValueViewSettings : UserControl
    {
        public DigitalValueViewSettings()
        {
            InitializeComponent();
        }
    }
}
