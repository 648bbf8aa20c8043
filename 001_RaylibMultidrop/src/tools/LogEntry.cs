/*
 * Holds one read-only log message with its level. The one-argument constructor turns null into an
 * empty message and uses level NONE, while the two-argument constructor stores both values exactly
 * as given.
 */
namespace Raylib.Multidrop.tools
{
    public class LogEntry
    {
        public readonly string Message;

        public enum LEVEL { NONE = 0, INFO, WARN, ERROR, DEBUG }

        public readonly LEVEL LogLevel;

        public LogEntry(string Message)
        {
            if (Message == null) this.Message = string.Empty;
            else
            this.Message = Message;
            LogLevel = LEVEL.NONE;
        }

        public LogEntry(string message, LEVEL loglevel)
        {
            this.Message = message;
            this.LogLevel = loglevel;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
