namespace Raylib.Multidrop.ViewModels.scichart
{
    /// <summary>
    /// Lets chart modifiers stop the axis from following the data and shift it by the panned
    /// distance in ticks.
    /// </summary>
    public interface IMouseInteractionFeedback
    {
        bool FollowTracks { get; set; }
        void ChangeUserOffset(long ticks);
    }
}
