/*
 * Test window that hosts the VideoReview view on a new VideoReviewViewModel and turns slider drag
 * events into video scrubbing calls. Each call is made only when the DataContext implements
 * IVideoScrubber.
 */
using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Set only between DragStarted and DragCompleted, so ValueChanged events raised outside a
        /// drag, such as from code moving the slider, are not forwarded.
        /// </summary>
        bool userIsDraggingSlider;

        public TestWindow()
        {
            InitializeComponent();
            DataContext = new VideoReviewViewModel(new VideoReviewConfiguration());
            Content = new Multidrop.Views.VideoReview();
        }

        private void sliProgress_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if(this.DataContext is IVideoScrubber)
            {
                (this.DataContext as IVideoScrubber).VideoScrubbingStarted();
            }
            userIsDraggingSlider = true;
        }

        private void sliProgress_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (this.DataContext is IVideoScrubber)
            {
                (this.DataContext as IVideoScrubber).VideoScrubbingEnded();
            }
            userIsDraggingSlider = false;
        }

        /// <summary>
        /// A change is passed on as a scrub position change only while the user is dragging.
        /// </summary>
        private void sliProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (userIsDraggingSlider && this.DataContext is IVideoScrubber)
            {
                (this.DataContext as IVideoScrubber).VideoScrubbingPositionChanged();
            }
        }
    }
}
