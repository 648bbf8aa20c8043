namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Receives the drag of a video position slider.
    /// </summary>
    public interface IVideoScrubber
    {
        void VideoScrubbingStarted();
        void VideoScrubbingEnded();
        void VideoScrubbingPositionChanged();
    }
}
