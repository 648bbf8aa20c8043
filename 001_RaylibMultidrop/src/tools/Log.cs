using System.Collections.Generic;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Base of the loggers. Every logger made registers itself, and the static Info, Error and
    /// Debug hand each entry to all registered loggers.
    /// </summary>
    public abstract class Log
    {
        private static readonly List<Log> loggers = new List<Log>();

        protected Log()
        {
            lock (loggers)
            {
                loggers.Add(this);
            }
        }

        protected abstract void WriteLine(LogEntry e);

        public static void Info(string message)
        {
            write(new LogEntry(message, LogEntry.LEVEL.INFO));
        }

        public static void Error(string message)
        {
            write(new LogEntry(message, LogEntry.LEVEL.ERROR));
        }

        public static void Debug(string message)
        {
            write(new LogEntry(message, LogEntry.LEVEL.DEBUG));
        }

        private static void write(LogEntry e)
        {
            Log[] all;
            lock (loggers)
            {
                all = loggers.ToArray();
            }
            foreach (Log logger in all)
            {
                logger.WriteLine(e);
            }
        }
    }
}
