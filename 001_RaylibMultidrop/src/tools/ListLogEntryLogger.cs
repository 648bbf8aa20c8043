using System.Threading;
using System.Collections.ObjectModel;

namespace Raylib.Multidrop.tools
{
    public class ListLogEntryLogger : Log
    {
        private SynchronizationContext capturedContext;

        public ObservableCollection<LogEntry> LogEntries
        {
            get { return logEntries; }
            set { this.logEntries = value; }
        }

        private ObservableCollection<LogEntry> logEntries = new ObservableCollection<LogEntry>();

        private object SyncLock = new object();

        /// <summary>
        /// The synchronization context is captured on the constructing thread, so the logger should
        /// be created on the UI thread for the bound collection to be changed there.
        /// </summary>
        public ListLogEntryLogger(ObservableCollection<LogEntry> storage)
        {
            capturedContext = SynchronizationContext.Current;
            logEntries = storage;
        }

        /// <summary>
        /// Posts the log entry to the captured synchronization context and adds it to the entry collection there
        /// </summary>
        /// <param name="e">Log entry</param>
        protected override void WriteLine(LogEntry e)
        {
            // The lock only orders the Post calls. The Add itself runs later on the captured
            // context, which the lock does not cover.
            lock (SyncLock)
            {
                // Post is asynchronous, so an entry may appear in the collection after WriteLine
                // has returned.
                capturedContext.Post(state => logEntries.Add(state as LogEntry), e);
            }
        }
    }
}
