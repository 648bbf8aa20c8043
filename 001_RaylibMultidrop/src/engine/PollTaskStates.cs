namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// Why a poll task ended; RUNNING while it has not.
    /// </summary>
    public enum PollTaskStates
    {
        RUNNING,
        TIMEOUT,
        DISCONNECT,
        EXCEPTION
    }
}
