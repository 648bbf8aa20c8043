using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Live video pane. The view model draws the frames into its image and crosshair, and captures
    /// the value overlay for recordings with overlay.
    /// </summary>
    public partial class VideoView : UserControl
    {
        public VideoView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VideoViewModel vm = DataContext as VideoViewModel;
            if (vm != null)
            {
                vm.Crosshair = crosshair;
                vm.Overlay = overlay;
                vm.ImageContainer = image;
            }
        }
    }
}
