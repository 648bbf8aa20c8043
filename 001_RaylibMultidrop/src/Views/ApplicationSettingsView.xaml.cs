using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
	public partial class ApplicationSettingsView : UserControl
	{
        /// <summary>
        /// Shown by SettingsWindow for the ApplicationSettingsViewModel it is given.
        /// </summary>
        public ApplicationSettingsView()
		{
			InitializeComponent();
		}
	}
}
