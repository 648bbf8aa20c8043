/*
 * Records the latest readings of a set of device sessions into a log file at a fixed interval, one
 * row per tick. Start opens the file and launches a long-running task that runs doWork. On each
 * tick doWork takes the newest sample of every temperature, percent or energy channel, runs it
 * through a cached response pipeline, and writes one row stamped relative to the earliest session
 * start. WriteHeader fixes the column count that every row must fill, and daily file rotation
 * rewrites the header into a fresh file. Stop cancels the shared token, waits for the task and
 * then disposes the recorder.
 */
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Raylib.Multidrop.components
{
    class RecordingThread : IDisposable, IResultReceiver<ResponsePipelineData>
    {
        /// <summary>
        /// Writes headers and rows to _filestream; it is replaced on each file rotation and set to
        /// null after a write failure.
        /// </summary>
        protected DataRecorder dr;
        private FileStream _filestream;
        RecorderConfiguration rc;

        Task _task;
        protected CancellationToken _cancellationToken;
        protected List<DataSession<CommunicationData>> _sessions;
        /// <summary>
        /// Column cursor shared by WriteHeader, which counts columns with it, and doWork, which
        /// resets it to 0 per row and advances it once per recorded channel.
        /// </summary>
        private int _dataIndexPointer;

        private static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;

        ManualResetEventSlim mres = new ManualResetEventSlim(false);
        CancellationTokenSource tsource = new CancellationTokenSource();
        /// <summary>
        /// One enumerator per session and channel, kept across ticks so each tick resumes from
        /// where the previous tick's enumeration stopped instead of rescanning the whole
        /// collection.
        /// </summary>
        List<List<IEnumerator<ResponseData>>> iteratorStore = new List<List<IEnumerator<ResponseData>>>();

        private IPipelineProvider pipelineProvider;

        /// <summary>
        /// Next local time at which doWork renames the current file and starts a new one, when
        /// rotation is enabled.
        /// </summary>
        private DateTime rotateFileTime;

        private ResponsePipelineData lastResult;

        /// <summary>
        /// Blocks parameterless construction, so every instance gets a configuration and a pipeline
        /// provider.
        /// </summary>
        private RecordingThread()
        {
        }

        internal RecorderConfiguration RecorderConfiguration
        {
            get { return rc; }
            set { rc = value; }
        }
        public RecordingThread(RecorderConfiguration rc, IPipelineProvider pipelineProvider)
        {
            this.rc = rc;
            this.pipelineProvider = pipelineProvider;
        }

        /// <summary>
        /// Exits when the token is cancelled or when any exception escapes the loop. Pipelines and
        /// the header column count live only for one run.
        /// </summary>
        protected virtual void doWork(object context)
        {
            try
            {
                this.rotateFileTime = DateTime.Now.Date;
                setLogRotationTime(ref rotateFileTime);
                Dictionary<CommunicationData, ChainOfResponsibility<ResponsePipelineData>> pipelines = new Dictionary<CommunicationData, ChainOfResponsibility<ResponsePipelineData>>();

                IPipelineProvider provider = (context as ThreadDataContext).pipelineProvider;

                // The returned column count sizes every row; it must match the number of channels
                // the loop below records.
                var columnCount = WriteHeader((context as ThreadDataContext).StartTime, dr, _sessions, _cancellationToken, ref _dataIndexPointer);
                var lineData = new DataRecorder.LineData();

                var earliestSesion = sessionWithEarliestStartTime(_sessions);
                var offsetToEarliestSesion = getTimeoffsetsToEarliest(_sessions);
                while (!_cancellationToken.IsCancellationRequested)
                {
                    // Handle file rotation
                    if (rc.RotateLogFile && DateTime.Now > rotateFileTime)
                    {
                        // The old recorder is disposed before the rename so the file being
                        // timestamped is no longer written.
                        dr.Dispose();
                        FileInfo fi = new FileInfo(rc.RecordFileName);
                        if (fi.Exists && FileTools.TimeStampAndRename(fi))
                        {
                            File.Create(fi.FullName).Close();
                            fi.CreationTime = DateTime.Now;
                            _filestream = fi.Open(rc.AppendFile ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);

                            Log.Info(string.Format(Strings.LogFileRecording_RotatedLogFile));
                        }
                        else
                        {
                            // If the rename failed, recording goes on in the existing file and the
                            // failure is only logged.
                            _filestream = fi.Open(FileMode.Append, FileAccess.Write, FileShare.Read);
                            Log.Error(string.Format(Strings.LogFileRecording_CouldNotRename, FileTools.TimeStampedName(fi)));
                        }

                        dr = new DataRecorder(_filestream);
                        // Each new file gets its own header, stamped with the rotation time.
                        columnCount = WriteHeader(DateTime.Now, dr, _sessions, _cancellationToken, ref _dataIndexPointer);

                        setLogRotationTime(ref rotateFileTime);
                    }

                    // A zero interval is mapped to 1 ms so the loop still sleeps between rows.
                    Thread.Sleep(rc.RecordingInterval == 0 ? 1 : rc.RecordingInterval);
                    // Checked again after sleeping so no row is written once Stop has cancelled.
                    if (_cancellationToken.IsCancellationRequested) { break; }

                    _dataIndexPointer = 0; //reset

                    // Fresh arrays each tick, so formatting slots left unfilled stay null and make
                    // the row be skipped below.
                    lineData.Values = new double[columnCount];
                    lineData.Formatting = new string[columnCount];

                    // Sentinel: if no channel lowers it, the row is not written.
                    double earliestTimestamp = Int64.MaxValue;

                    // pre-allocate array
                    List<IEnumerator<ResponseData>>[] iterators = new List<IEnumerator<ResponseData>>[_sessions.Count];
                    for (int i = 0; i < iterators.Length; i++)
                    {
                        iterators[i] = new List<IEnumerator<ResponseData>>();
                    }

                    for (int i = 0; i < _sessions.Count; i++)
                    {
                        DataSession<CommunicationData> actualSession = _sessions[i];

                        for (int j = 0; j < actualSession.DataStore.Length; j++)
                        {
                            if (actualSession.DataStore[j].Count <= 0)
                            {
                                // An empty channel ends the scan of this session for this tick,
                                // leaving its remaining slots unfilled.
                                break;
                            }

                            // Channels that are not temperature, percent or energy have no header
                            // column, so they take no place in the row.
                            if (actualSession[j].CommandDeclaration.ascii_cmd.return_type_physical != type_physical.Temperature
                                && actualSession[j].CommandDeclaration.ascii_cmd.return_type_physical != type_physical.Percent
                                && actualSession[j].CommandDeclaration.ascii_cmd.return_type_physical != type_physical.Energy)
                            {
                                continue;
                            }

                            ChainOfResponsibility<ResponsePipelineData> pipeline = null;
                            // One pipeline is built per channel and kept for the whole run, so its
                            // device ranges are set only once and its correction is the channel's own.
                            if (pipelines.ContainsKey(actualSession[j]))
                            {
                                pipeline = pipelines[actualSession[j]];
                            }
                            else
                            {
                                // USE_EXTREMES_FOR_ERRORS is passed so the pipeline reports error
                                // responses as extreme values.
                                pipeline = provider.GetPipelineFor(actualSession[j].ConnectionConfig, actualSession[j].CommandDeclaration, PipelineFlags.USE_EXTREMES_FOR_ERRORS);
                                ResponsePipelineFactory.SetDeviceRanges(pipeline, actualSession[j]);
                                pipelines.Add(actualSession[j], pipeline);
                            }

                            ResponsePipelineData pipelineData = null;

                            // Deal with different length data collections

                            var collection = actualSession.DataStore[j];

                            bool lockTaken = false;
                            try
                            {
                                //lock dataStore[j] - prevents potential InvalidCastException (source is not IList)
                                Monitor.Enter(collection, ref lockTaken);

                                var currentIterator = getIterator(i, j, collection);
                                // The current item before advancing is kept so a channel with no
                                // new data since the last tick can be recognised below.
                                var firstInIterator = currentIterator.Current;
                                var lastInEnumerator = moveIteratorToEnd(currentIterator).Current;

                                //So we use the temperature on screen and in the log.
                                var unit = ICollectionExtension.GetUnitForCollection(collection);

                                //schedule whole batch

                                var timeOffsetFromEarliest = lastInEnumerator.Timestamp + offsetToEarliestSesion[i] * 1000;

                                // don't take single sesssions with same starttime as earliest session
                                if (timeOffsetFromEarliest < earliestTimestamp && !lastInEnumerator.Equals(firstInIterator))
                                {
                                    earliestTimestamp = timeOffsetFromEarliest;
                                }

                                pipelineData = new ResponsePipelineData
                                {
                                    Protocol = actualSession.Protocols[j],
                                    RawCommand = actualSession.CommandDeclarations[j].ascii_cmd.Value,
                                    Response = lastInEnumerator,
                                    TemperatureUnit = unit
                                };
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(collection);
                                }
                            }

                            // The pipeline turns the raw response into a numeric result in
                            // DResult; this runs outside the lock so the collection is not held
                            // during conversion.
                            pipeline.HandleRequest(pipelineData);

                            lineData.Values[_dataIndexPointer] = pipelineData.DResult;

                            if (actualSession[j].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Temperature ||
                                actualSession[j].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Percent)
                            {
                                // Temperature and percent use the recorder's default number
                                // format; energy, the only other channel type that reaches here,
                                // is written unformatted.
                                lineData.Formatting[_dataIndexPointer] = DataRecorder.LineData.DEFAULT;
                            }
                            else
                            {
                                lineData.Formatting[_dataIndexPointer] = DataRecorder.LineData.UNFORMATTED;
                            }

                            _dataIndexPointer++;
                        }
                    }


                    //Check if any device is still connected by checking if any of the log formaters are NULL
                    if (!lineData.Formatting.Contains(null) && earliestTimestamp != double.MaxValue && earliestTimestamp != Int32.MaxValue && earliestTimestamp != Int64.MaxValue)
                    {
                        DateTime dt = earliestSesion.SessionStart;
                        try
                        {
                            // earliestTimestamp is in the same scaled unit as the timestamps, so
                            // dividing by 1000 gives milliseconds; e.g. earliestTimestamp 3,000,000
                            // places the row 3000 ms after the earliest session's start. An
                            // out-of-range result leaves dt at the session start.
                            dt = earliestSesion.SessionStart.AddMilliseconds(earliestTimestamp / 1000);
                        }
                        catch (Exception)
                        {
                            //eat the exception
                        }

                        if (rc.IncludeDateInTimeColumn)
                        {
                            // ToShortDateString follows the current culture, so the date part can
                            // differ between machines.
                            lineData.TimeString = string.Format(CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0} {1:HH:mm:ss.fff}"), dt.ToShortDateString(), dt);
                        }
                        else
                        {
                            lineData.TimeString = string.Format(CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0:HH:mm:ss.fff}"), dt);
                        }
                        // One row is written per tick only if every column was filled and at least
                        // one channel supplied a usable timestamp.
                        dr.WriteData(lineData);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure ends recording: the recorder and stream are closed, nulled, and
                // Error is raised on this worker thread.
                Log.Error(Strings.LogLineErrorWritingLogfile);
                try
                {
                    dr.Dispose();
                }
                catch (Exception)
                {
                    //Eat the exception
                }

                try
                {
                    _filestream.Close();
                    _filestream.Dispose();
                }
                catch (Exception)
                {
                    //Eat the exception
                }

                _filestream = null;
                dr = null;
                if (errorHandlers != null)
                {
                    // Handlers run on the worker thread, not on the thread that called Start.
                    errorHandlers(this, new EventArgs());
                }
            }
            finally
            {
                // Clearing the enumerators lets a later run build new ones against the current
                // collections.
                iteratorStore.Clear();
            }
        }

        /// <summary>
        /// Returns one offset in milliseconds per session, in session order, each zero or positive;
        /// e.g. starts at 10:00:00 and 10:00:05 give [0, 5000]. An empty input gives an empty list.
        /// </summary>
        protected List<double> getTimeoffsetsToEarliest(List<DataSession<CommunicationData>> sessions)
        {
            List<double> offsetToEarliest = new List<double>();
            DataSession<CommunicationData> earliest = null;
            if (sessions.Count == 0) { return offsetToEarliest; }

            earliest = sessionWithEarliestStartTime(sessions);

            //iterate over all sessions
            foreach (var sesh in sessions)
            {
                // Offsets are in milliseconds and follow the order of sessions, so index i
                // matches session i in doWork.
                offsetToEarliest.Add((sesh.SessionStart - earliest.SessionStart).TotalMilliseconds);
            }
            return offsetToEarliest;
        }

        /// <summary>
        /// Exhausts the enumerator and returns it, so Current holds whatever the enumerator reports
        /// after its last MoveNext.
        /// </summary>
        IEnumerator<ResponseData> moveIteratorToEnd(IEnumerator<ResponseData> responseDataListIterator)
        {
            while (responseDataListIterator.MoveNext()) { }
            return responseDataListIterator;
        }

        /// <summary>
        /// Grows the store lazily up to the requested indexes; the collection argument is only used
        /// when a new enumerator has to be created, otherwise the stored one is returned as is.
        /// </summary>
        IEnumerator<ResponseData> getIterator(int outsideIndex, int insideIndex, ICollection<ResponseData> collection)
        {
            while (outsideIndex >= iteratorStore.Count)
            {
                iteratorStore.Add(new List<IEnumerator<ResponseData>>());
            }
            while (insideIndex >= iteratorStore[outsideIndex].Count)
            {
                iteratorStore[outsideIndex].Add(collection.GetEnumerator());
            }
            return iteratorStore[outsideIndex][insideIndex];
        }

        /// <summary>
        /// Sets the target to today at the configured hour and minute, or tomorrow if that has
        /// passed; e.g. with 02:30, at 10:00 it gives tomorrow 02:30, at 01:00 today 02:30.
        /// </summary>
        private void setLogRotationTime(ref DateTime rotateFileTime)
        {
            rotateFileTime = DateTime.Now.Date; //Reset time to midnight with .Date property and add rotation time.
            rotateFileTime = rotateFileTime.AddHours(rc.LogRotationInterval.Hour);
            rotateFileTime = rotateFileTime.AddMinutes(rc.LogRotationInterval.Minute);
            if (DateTime.Now > rotateFileTime)
            {
                rotateFileTime = rotateFileTime.AddDays(1);
            }
        }

        /// <summary>
        /// Delegates to the protocol; the return value and errorCode are whatever GetErrorCode
        /// reports for the text.
        /// </summary>
        protected virtual bool isParseAble(string p, AsciiProtocol protocol, out ResponseErrorType errorCode)
        {
            return protocol.GetErrorCode(p, out errorCode);
        }

        /// <summary>
        /// Returns null for an empty list; on equal start times the first session in the list wins
        /// because the comparison is strict.
        /// </summary>
        protected virtual DataSession<CommunicationData> sessionWithEarliestStartTime(List<DataSession<CommunicationData>> sessions)
        {
            DataSession<CommunicationData> sessionWithEarliestTime = null;
            if (sessions.Count == 0) { return sessionWithEarliestTime; }

            sessionWithEarliestTime = sessions[0];

            //iterate over all sessions
            foreach (var sesh in sessions)
            {
                if (sesh.SessionStart < sessionWithEarliestTime.SessionStart)
                {
                    sessionWithEarliestTime = sesh;
                }
            }
            return sessionWithEarliestTime;
        }

        /// <summary>
        /// Builds one column per temperature, percent or energy channel, in session and channel
        /// order, matching the order doWork fills rows. When cancellation is already requested the
        /// headers are not rebuilt, yet WriteFileHeaders still runs and 0 is returned.
        /// </summary>
        protected virtual int WriteHeader(DateTime dataStartTime, DataRecorder dr, IList<DataSession<CommunicationData>> sessions, CancellationToken ct, ref int dataIndexPointer)
        {
            int columnCount = 0;
            if (!ct.IsCancellationRequested)
            {
                List<string> deviceNames = new List<string>();
                List<string> commands = new List<string>();
                List<string> units = new List<string>();
                dataIndexPointer = 0;
                foreach (var item in sessions)
                {
                    for (int data_index = 0; data_index < item.DataStore.Length; data_index++)
                    {
                        if (item[data_index].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Temperature ||
                            item[data_index].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Percent ||
                            item[data_index].CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Energy)
                        {
                            deviceNames.Add(item[data_index].ConnectionConfig.Name);
                            commands.Add(item.Commands[data_index]);
                            if (item.CommandDeclarations[data_index].ascii_cmd.return_typeSpecified &&
                                item.CommandDeclarations[data_index].ascii_cmd.return_type_physical == type_physical.Temperature) // Temperature
                            {
                                // Only temperature channels with a declared return type get a real
                                // unit label; percent, energy and undeclared ones get "?".
                                units.Add(ViewModels.Workspace.GetTemperatureUnitLabel(ViewModels.Workspace.UnitLabel.UNITLABEL));
                            }
                            else
                            {
                                units.Add("?");
                            }

                            dataIndexPointer++;
                        }
                    }
                }
                dr.FileHeaders = new DataRecorder.Headers
                {
                    CommandHeaders = commands.ToArray(),
                    DeviceNameHeaders = deviceNames.ToArray(),
                    Unit = units.ToArray(),
                    StartTime = dataStartTime
                };
                columnCount = commands.Count;
            }
            dr.WriteFileHeaders();
            return columnCount;
        }

        /// <summary>
        /// Only the file stream is released here; Stop is what cancels the worker and disposes the
        /// recorder.
        /// </summary>
        public void Dispose()
        {
            if (_filestream != null)
            {
                _filestream.Dispose();
            }
        }

        /// <summary>
        /// Must be called before Stop or Wait, since it creates the task they use. Sessions are
        /// copied, so later changes to the source sequence do not affect the columns.
        /// </summary>
        internal virtual RecordingThread Start(IEnumerable<DataSession<CommunicationData>> enumerator)
        {


            _sessions = new List<DataSession<CommunicationData>>();
            _sessions.AddRange(enumerator);

            FileInfo fi = new FileInfo(rc.RecordFileName);
            // Without append mode an existing file is kept by renaming it with a timestamp and
            // starting from a new empty file.
            if (fi.Exists && !rc.AppendFile)
            {
                if (FileTools.TimeStampAndRename(fi))
                {
                    File.Create(fi.FullName).Close();
                    fi.CreationTime = DateTime.Now;
                }
            }
            // FileShare.Read lets other processes read the log while it is being written.
            _filestream = fi.Open(rc.AppendFile ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            dr = new DataRecorder(_filestream);

            this._cancellationToken = tsource.Token; // Store token for local use
            // Passing the token means the task never runs if cancellation happens before it is
            // scheduled; LongRunning gives the loop its own thread since it sleeps for most of its
            // life.
            _task = Task.Factory.StartNew(
                obj => doWork(new ThreadDataContext
                {
                    cancelToken = _cancellationToken,
                    pipelineProvider = pipelineProvider,
                    StartTime = DateTime.Now
                }),
                _cancellationToken,
                TaskCreationOptions.LongRunning); // Start the recording work as an async task.

            // Returns itself so Start can be chained after New.
            return this;
        }

        /// <summary>
        /// Carries the start time and the pipeline provider into doWork.
        /// </summary>
        private class ThreadDataContext
        {
            public DateTime StartTime
            {
                get;
                set;
            }

            public CancellationToken cancelToken
            {
                get;
                set;
            }

            public IPipelineProvider pipelineProvider
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Waits for the worker to finish before disposing the recorder, so no row is written to a
        /// disposed recorder.
        /// </summary>
        internal async Task<RecordingThread> Stop()
        {

            await cancelRecording();
            dr?.Dispose();
            return this;
        }

        /// <summary>
        /// Same as the public constructor; no file is opened and nothing runs until Start.
        /// </summary>
        internal static RecordingThread New(RecorderConfiguration recorderConfiguration, IPipelineProvider pipelineProvider)
        {
            return new RecordingThread(recorderConfiguration, pipelineProvider);
        }

        /// <summary>
        /// Blocks until the worker task ends; calling it before Start throws because _task is still
        /// null.
        /// </summary>
        internal void Wait()
        {
            _task.Wait();
        }

        /// <summary>
        /// Keeps only the newest result; each call overwrites the previous one.
        /// </summary>
        public void Receive(ResponsePipelineData result)
        {
            lastResult = result;
        }

        /// <summary>
        /// Handlers are combined with a compare-exchange loop so concurrent add and remove do not
        /// lose each other; the loop retries until no other thread changed errorHandlers in between.
        /// </summary>
        public event EventHandler Error
        {
            add
            {
                EventHandler current = errorHandlers;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref errorHandlers, updated, expected);
                } while (current != expected);
            }
            remove
            {
                EventHandler current = errorHandlers;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref errorHandlers, updated, expected);
                } while (current != expected);
            }

        }

        void continueRecording()
        {
            // Releases anything waiting on mres.
            mres.Set();
        }

        /// <summary>
        /// Cancels first so the loop sees the token, then returns the worker task for the caller to
        /// await.
        /// </summary>
        Task cancelRecording()
        {
            tsource.Cancel();
            continueRecording();
            return _task;
        }

        /// <summary>
        /// Backing delegate for Error, changed only through the compare-exchange accessors and read
        /// once per failure in doWork.
        /// </summary>
        private EventHandler errorHandlers;
    }
}
