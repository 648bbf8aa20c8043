namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Time offset in ticks the user has panned a time axis away from its followed position.
    /// </summary>
    public interface IUserOffset
    {
        long UserOffset { get; set; }
    }
}
