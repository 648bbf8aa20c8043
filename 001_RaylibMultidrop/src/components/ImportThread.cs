/*
 * Reads a recorder log file on a background task and turns each header block into an imported data
 * session. Start opens the configured file, sets the session list to fill and launches doWork.
 * doWork parses a header line and builds one CommunicationData per column, resolving each column's
 * command through the ResolveCommandEnum event. It then parses the following data lines into the
 * columns' response streams. With onlyHeaders the data lines are skipped and the streams stay
 * empty. After Wait returns, AllHeaders holds every header parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System.IO;
using myLogger = Raylib.Multidrop.tools.Log;
using p = Raylib.Multidrop.Properties;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;

namespace Raylib.Multidrop.components
{
    class ImportThread : IDisposable
    {
        private readonly String[] timePattern = CultureTools.GetTimePatternMs();
        private readonly String[] dateTimePattern = CultureTools.GetShortDateTimePatternMs();
        private readonly char[] timeStringSplitCharacter = new char[] { ' ' };
        private static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;

        private ManualResetEventSlim mres = new ManualResetEventSlim(false); 

        /// <summary>
        /// Raised once per column from the worker task, with the raw command header in Data; a
        /// handler sets Result to a CommandDeclaration to map it, and a null or other result leaves
        /// the column UNKNOWN.
        /// </summary>
        public event ImportEventHandler ResolveCommandEnum;

        private CancellationTokenSource _tsource = new CancellationTokenSource();
        protected CancellationToken _cancellationToken;
        private Task _task;
        /// <summary>
        /// Sessions are added to this list from the task thread, so its contents are complete only
        /// once the task has ended.
        /// </summary>
        private List<DataSession<CommunicationData>> _sessions;
        public delegate void ImportEventHandler(object sender, ImportEvent e);

        public Task Task
        {
            get { return _task; }
            set { _task = value; }
        }

        protected List<DataSession<CommunicationData>> Sessions
        {
            get { return _sessions; }
            set { _sessions = value; }
        }
        //file to read in task
        private FileStream _fileStream;
        private DataReader _dr;

        internal RecorderConfiguration RecorderConfiguration
        {
            get { return _rc; }
            set { _rc = value; }
        }
        private RecorderConfiguration _rc;

        private bool onlyHeaders;

        #region OnlyHeaders is set
        public List<DataRecorder.Headers> AllHeaders { get; set; }

        /// <summary>
        /// With onlyHeaders false, the default, data lines are parsed as well.
        /// </summary>
        public ImportThread(RecorderConfiguration rc, bool onlyHeaders = false)
        {
            this.onlyHeaders = onlyHeaders;
            _rc = rc;
        }

        /// <summary>
        /// Same as the constructor; the factory sets onlyHeaders through an object initializer.
        /// </summary>
        internal static ImportThread ImportDataLog(RecorderConfiguration rc, bool onlyHeaders = false)
        {
            return new ImportThread(rc) { onlyHeaders = onlyHeaders };
        }

        /// <summary>
        /// Each header line starts a block; data lines after it belong to that block until the next
        /// non-data line. A header parse failure is logged and stops reading the rest of the file;
        /// a data line that cannot be read is logged and drops the rest of its block.
        /// </summary>
        protected virtual void doWork() //Task state
        {
            // Collected locally and published to AllHeaders only after the loop ends, including
            // when a header parse failure stops it early.
            List<DataRecorder.Headers> allHeaders = new List<DataRecorder.Headers>();

            var nextLine = _dr.ReadLine();
            while (nextLine != null)
            {
                DataRecorder.Headers headers = null;
                try
                {
                    // Any exception here ends the whole import, because the break leaves the outer
                    // loop; headers read so far are kept.
                    headers = _dr.ParseFileHeaders(nextLine);
                }
                catch (Exception)
                {
                    myLogger.Info(string.Format(p.Strings.LogLineErrorReadingLogFile, _rc.RecordFileName));
                    break;
                }
                allHeaders.Add(headers);
                // Index of the first column whose device name differs from the current run; -1
                // while none has been found.
                int startDeviceWithAlreadExistingName = -1; //hold the next element index, a device with this name exists
                string currentUsedDeviceName = null;

                var declarations = new List<CommandDeclaration>(); //collection of commands

                var responseDataStreams = new List<ICollection<ResponseData>>();//collections of communicationData

                var declarationsRef = new List<CommandDeclaration>(); //collection of depending commands
                #region create a session with predefined data
                // One session per header block, holding every column of that block in header
                // order.
                DataSession<CommunicationData> new_session = new DataSession<CommunicationData>();
                new_session.PhysicalInterfaceKey = "IMPORTED_DATA";

                // Walks the columns in runs of equal device name, rewinding the index so a column
                // with a new name starts the next run. Example: names A, A, B give columns 0 and 1
                // for A; at 2 the mismatch sets ii back to 1, the loop moves to 2 and B starts
                // there, so each column is added once and in order.
                for (int ii = 0; ii < headers.DeviceNameHeaders.Length; ii++)
                {
                    if (currentUsedDeviceName == null)
                    {
                        currentUsedDeviceName = headers.DeviceNameHeaders[ii];
                        // The session is added to the list only on the first run, which also
                        // stamps SessionStart with the header's start time.
                        if(! _sessions.Contains(new_session))
                        { //register temporary session with imported data to present them to user
                            _sessions.Add(new_session);
                            new_session.SessionStart = headers.StartTime;
                        }
                        declarations.Clear();
                    }

                    if (!currentUsedDeviceName.Equals(headers.DeviceNameHeaders[ii]))
                    {
                        startDeviceWithAlreadExistingName = ii;
                    }
                    else
                    {
                        CommandDeclaration cdecl = null;

                        var importEvent = new ImportEvent() { Data = headers.CommandHeaders[ii], Result = null };
                        // A column that no resolver is attached for, or that the resolver cannot
                        // map, becomes an UNKNOWN command that keeps its raw text.
                        if (ResolveCommandEnum != null)
                        {
                            ResolveCommandEnum(this, importEvent); //try to resolve imported command into in app command

                            if (importEvent.Result != null)
                            {
                                cdecl = (importEvent.Result) as CommandDeclaration;
                                declarations.Add(cdecl);
                            }
                        }
                        if (cdecl == null)
                        {
                            cdecl = new CommandDeclaration
                            {
                                ascii_cmd = new CommandDeclarationAscii_cmd { Value = headers.CommandHeaders[ii] },
                                cmd_id = CommandName.UNKNOWN
                            };
                            declarations.Add(cdecl);
                        }


                        // A unit that Unit.Parse returns null for leaves the stream without a
                        // unit.
                        var dataStream = new UnitList<ResponseData>();
                        var unit = Unit.Parse(headers.Unit[ii]);
                        if (unit != null)
                        {
                            dataStream.SetUnitForCollection(unit);
                        }

                        var communicationData = new CommunicationData
                        {
                            CommandDeclaration = cdecl,
                            DataStream = dataStream,
                            Protocol = new AsciiProtocol(),
                            CommandString = headers.CommandHeaders[ii],
                            ConnectionConfig = new ImportedDeviceConfiguration { Name = currentUsedDeviceName }
                        };
                        // Column order matters: the data loop uses one index ii for the session
                        // entry, the response stream, the declaration and the value in each data
                        // line.
                        new_session.Add(communicationData);
                        responseDataStreams.Add(communicationData.DataStream);
                    }

                    if (startDeviceWithAlreadExistingName != -1)
                    {
                        ii = startDeviceWithAlreadExistingName - 1;
                        startDeviceWithAlreadExistingName = -1;
                        currentUsedDeviceName = null;
                    }
                }
                // declarationsRef is read with the same index as responseDataStreams in the data
                // loop.
                declarationsRef.AddRange(new_session.CommandDeclarations);
                #endregion create a session with predefined data

                // The line after a header is either its first data line or the next header; with
                // onlyHeaders all data lines are skipped, so the outer loop resumes at the next
                // non-data line.
                nextLine = _dr.ReadLine();
                if (onlyHeaders)
                {
                    while (_dr.IsDataLine(nextLine))
                    {
                        nextLine = _dr.ReadLine();
                    }
                }
                #region read data through the file and push them into collections
                else
                    try
                    {
                        int counter = 0;
                        if (_dr.IsDataLine(nextLine))
                        {
                            DataRecorder.LineData dataLine = _dr.ParseDataLine(nextLine);
                            DateTime startTime = headers.StartTime;
                            while (dataLine != null)
                            {
                                // A time string with more than one space-separated part is parsed
                                // with the date-time pattern, a single part with the time-only
                                // pattern; the culture's decimal separator is replaced by a dot
                                // before parsing against the patterns from CultureTools.
                                String[] timeStringArray = dataLine.TimeString.Split(timeStringSplitCharacter, StringSplitOptions.RemoveEmptyEntries);
                                String timeString = dataLine.TimeString.Replace(CultureTools.GetDecimalSeperator(), @".");
                                var time = DateTime.ParseExact(timeString,
                                    timeStringArray.Length > 1 ? dateTimePattern : timePattern,
                                    null,
                                    DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal);

                                TimeSpan timeSinceStart;
                                long newTimestamp;
                                if (timeStringArray.Length == 1)
                                {
                                    TimeSpan timeSinceMidnight = time.Subtract(DateTime.Now.Date);
                                    time = startTime.Date.Add(timeSinceMidnight);
                                }
                                timeSinceStart = time - headers.StartTime;
                                // Ticks / 10000 gives whole milliseconds, then times 1000: 1.5 s
                                // is 15,000,000 ticks, hence 1500 ms and a timestamp of 1,500,000;
                                // any fraction of a millisecond is dropped.
                                newTimestamp = (timeSinceStart.Ticks / 10000) * 1000;

                                // Each value becomes a device answer from its column's protocol
                                // and command text, and all values of the line share one
                                // timestamp.
                                for (int ii = 0; ii < responseDataStreams.Count; ii++)
                                {
                                    responseDataStreams[ii]
                                        .Add(new ResponseData(new_session[ii].Protocol.GetDeviceAnswer(declarationsRef[ii].ascii_cmd.Value,
                                            dataLine.Values[ii]), newTimestamp));
                                }

                                // The line that ends the loop is not a data line and stays in
                                // nextLine, so the outer loop parses it as the next header.
                                nextLine = _dr.ReadLine();
                                if (!_dr.IsDataLine(nextLine)) break;
                                dataLine = _dr.ParseDataLine(nextLine);
                                counter++;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A line that cannot be read ends its block, and the import goes on at
                        // the next header.
                        myLogger.Info(string.Format(p.Strings.LogLineErrorReadingLogFile, _rc.RecordFileName));
                        // The failing line is itself a data line, so this skip reads past it and
                        // the rest of its block up to the next non-data line.
                        while (_dr.IsDataLine(nextLine))
                        {
                            nextLine = _dr.ReadLine();
                        }
                    }
                    #endregion read data through the file and push them into collections
            }

            #region save just read datastructures in RecordSessions
            AllHeaders = allHeaders;
            #endregion save just read datastructures in RecordSessions

        }

        /// <summary>
        /// Closes the file opened by Start; the reader built over it is disposed by Stop.
        /// </summary>
        public void Dispose()
        {
            if (_fileStream != null)
            {
                _fileStream.Dispose();
            }
        }
        #endregion OnlyHeaders is set


        /// <summary>
        /// A null list is replaced by a new one, reachable only through the protected Sessions
        /// property. The file is opened read-only with shared read access; if it cannot be opened,
        /// File.Open throws here before any task starts.
        /// </summary>
        internal ImportThread Start(List<DataSession<CommunicationData>> list)
        {
            if (list == null)
            {
                _sessions = new List<DataSession<CommunicationData>>();
            }
            else
            {
                _sessions = list;
            }

            _fileStream = File.Open(_rc.RecordFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            _dr = new DataReader(_fileStream);

            _cancellationToken = _tsource.Token;

            // LongRunning asks the scheduler for a dedicated thread, since doWork reads the whole
            // file in one call.
            _task = Task.Factory.StartNew((obj) => { doWork(); }, _cancellationToken, TaskCreationOptions.LongRunning);

            return this; //for chaining
        }

        /// <summary>
        /// Valid only after Start, which creates _dr; returns this for chaining like Start.
        /// </summary>
        internal ImportThread Stop()
        {
            _tsource.Cancel(); //send cancel

            _dr.Dispose();

            return this;
        }

        /// <summary>
        /// Blocks until doWork returns; an exception thrown in the task is rethrown here wrapped in
        /// an AggregateException.
        /// </summary>
        internal void Wait()
        {
            _task.Wait();
        }
    }
}
