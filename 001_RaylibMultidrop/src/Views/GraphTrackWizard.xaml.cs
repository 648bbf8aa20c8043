/*
 * Dialog for a new graph track that copies the colour picked in the combo box into the view model
 * and closes with a true result on finish.
 */
using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop.ViewModels;
using Xceed.Wpf.Toolkit;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Command, name, colour and head of a new graph track; Workspace.AddTrack sets a
    /// GraphTrackWizardViewModel as DataContext.
    /// </summary>
    public partial class GraphTrackWizard : Window
    {
        public GraphTrackWizard()
        {
            InitializeComponent();
        }

        private void colour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The toolkit ColorItem holds a nullable WPF colour; it is converted channel by
            // channel, alpha included, to the System.Drawing.Color the view model uses.
            var item = (sender as ComboBox).SelectedItem as ColorItem;
            var wizard = DataContext as GraphTrackWizardViewModel;
            if (item != null && item.Color.HasValue && wizard != null)
                wizard.SelectedColor = System.Drawing.Color.FromArgb(item.Color.Value.A, item.Color.Value.R, item.Color.Value.G, item.Color.Value.B);
        }

        private void finish_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
