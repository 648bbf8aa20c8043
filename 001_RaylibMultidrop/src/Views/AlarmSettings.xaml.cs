using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Limits and actions of one alarm; SettingsWindow sets an AlarmSettingsViewModel as DataContext.
    /// </summary>
    public partial class AlarmSettings : UserControl
    {
        public AlarmSettings()
        {
            InitializeComponent();
        }
    }
}
