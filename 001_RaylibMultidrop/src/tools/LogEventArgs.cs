namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Wrapper for log entries so that the log entry can be notified using event handling mechanism.
    /// </summary>
    public class LogEventArgs
    {
        /// <summary>
        /// A null entry is accepted as is.
        /// </summary>
        public readonly LogEntry LogEntry; //readonly to assure assign at constructor only

        public LogEventArgs(LogEntry e)
        {
            this.LogEntry = e;
        }
    }
}
