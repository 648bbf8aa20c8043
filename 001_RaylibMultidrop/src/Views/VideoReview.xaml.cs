/*
 * Hands the crosshair element to the review view model and turns slider drags into scrubbing
 * calls: started, position changed while dragging, ended. A flag kept between the drag events
 * stops other value changes from counting as scrubbing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.Views
{
    /// <summary>
    /// Video and log review pane. It hands its crosshair to the view model and reports slider drags
    /// to it as scrubbing.
    /// </summary>
    public partial class VideoReview : UserControl
    {
        /// <summary>
        /// True only between DragStarted and DragCompleted of the progress slider.
        /// </summary>
        bool userIsDraggingSlider;

        public VideoReview()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on each DataContext change, so a newly set view model also gets the crosshair.
            if (DataContext is VideoReviewViewModel)
                (DataContext as VideoReviewViewModel).Crosshair = crosshair;
        }

        private void sliProgress_DragStarted(object sender, DragStartedEventArgs e)
        {
            userIsDraggingSlider = true;
            (DataContext as IVideoScrubber)?.VideoScrubbingStarted();
        }

        private void sliProgress_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            userIsDraggingSlider = false;
            (DataContext as IVideoScrubber)?.VideoScrubbingEnded();
        }

        private void sliProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Value changes that come outside a thumb drag are not reported as scrubbing.
            if (userIsDraggingSlider)
                (DataContext as IVideoScrubber)?.VideoScrubbingPositionChanged();
        }
    }
}
