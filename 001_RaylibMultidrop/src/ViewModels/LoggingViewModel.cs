using System.Collections.ObjectModel;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// The application log pane. It shows the collection a ListLogEntryLogger fills, so entries
    /// logged anywhere in the program appear here.
    /// </summary>
    internal class LoggingViewModel : ViewModelCommons
    {
        public static string ApplicationLogContentID = "ApplicationLog";

        public ObservableCollection<LogEntry> LogEntries { get; private set; }

        public LoggingViewModel(ObservableCollection<LogEntry> logEntries) : base("Application Log")
        {
            ContentId = ApplicationLogContentID;
            LogEntries = logEntries;
        }
    }
}
