using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// Polls a list of command lines over one link, command after command, in an endless loop on
    /// its own task. Each reply is stored with its time in DataStore, one collection per command.
    /// The loop ends when the task is cancelled or the link closes, or after too many timeouts.
    /// </summary>
    public class PollTask
    {
        /// <summary>
        /// Stored for a command whose reply timed out; AsciiProtocol reads it as a response timeout.
        /// </summary>
        public const string RESPONSE_TIMEOUT = "*RT";

        protected AsciiProtocol proto;
        protected PollTaskStates state;
        private ICollection<ResponseData>[] dataStore;
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        public ICommunication CommunicationInterface { get; private set; }
        public string[] Commands { get; private set; }
        /// <summary>
        /// Milliseconds for one pass through all commands.
        /// </summary>
        public int PollInterval { get; set; }
        /// <summary>
        /// Milliseconds between writing a command and reading its reply.
        /// </summary>
        public int PollPause { get; set; }
        /// <summary>
        /// Timeouts in a row one command may have before the task gives up.
        /// </summary>
        public int RetryLimit { get; set; }
        /// <summary>
        /// Stores RESPONSE_TIMEOUT for a timed-out command and goes on with the next one.
        /// </summary>
        public bool IgnoreTimeouts { get; set; }
        public Task TaskObject { get; private set; }
        public CancellationToken CancellationToken { get { return cancellation.Token; } }
        /// <summary>
        /// Reset to pause the loop before its next command; Paused is set while it waits.
        /// </summary>
        public ManualResetEventSlim Pause { get; private set; }
        public ManualResetEventSlim Paused { get; private set; }
        public DateTime StartOfThread { get; protected set; }
        public MicroStopWatch TimeOfThread { get; private set; }

        /// <summary>
        /// Empty slots get a new list, so every command has a collection for its replies.
        /// </summary>
        public ICollection<ResponseData>[] DataStore
        {
            get { return dataStore; }
            set
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == null)
                        value[i] = new List<ResponseData>();
                }
                dataStore = value;
            }
        }

        public PollTask(ICommunication ic, string[] commands, int pollInterval, AsciiProtocol proto)
            : this(ic, new List<ResponseData>[commands.Length], commands, proto)
        {
            PollInterval = pollInterval;
        }

        public PollTask(ICommunication ic, List<ResponseData>[] dataStore, string[] commands, AsciiProtocol proto)
        {
            CommunicationInterface = ic;
            Commands = commands;
            this.proto = proto;
            DataStore = dataStore;
            RetryLimit = 3;
            IgnoreTimeouts = true;
            Pause = new ManualResetEventSlim(true);
            Paused = new ManualResetEventSlim(false);
            TimeOfThread = new MicroStopWatch();
            TaskObject = new Task(DoWork, TaskCreationOptions.LongRunning);
        }

        public virtual PollTask Run()
        {
            TaskObject.Start();
            return this;
        }

        internal virtual void Cancel()
        {
            cancellation.Cancel();
            Pause.Set();
        }

        /// <summary>
        /// Waits until a started task has ended.
        /// </summary>
        internal virtual void Finish()
        {
            if (TaskObject.Status != TaskStatus.Created)
                ((IAsyncResult)TaskObject).AsyncWaitHandle.WaitOne();
        }

        protected virtual void DoWork()
        {
            int currentCommandIndex = 0;
            int retryCount = 0;

            try
            {
                try
                {
                    if (!CommunicationInterface.IsOpen())
                        CommunicationInterface.OpenConnection();

                    StartOfThread = DateTime.Now;
                    TimeOfThread.Start();

                    while (!CancellationToken.IsCancellationRequested && CommunicationInterface.IsOpen())
                    {
                        if (!Pause.IsSet)
                        {
                            Paused.Set();
                            Pause.Wait();
                            Paused.Reset();
                        }

                        try
                        {
                            Thread.Sleep(PauseBetweenEachCommand(PollInterval, PollPause, Commands.Length));
                            CommunicationInterface.WriteLine(Commands[currentCommandIndex]);
                            if (PollPause != 0)
                                Thread.Sleep(PollPause);
                            store(currentCommandIndex, ReadLineWithRepeatOnFirstTimeout());
                            nextCommand(ref currentCommandIndex, ref retryCount);
                        }
                        catch (Exception e) when (e is TimeoutException || e is IOException)
                        {
                            if (IgnoreTimeouts && e is TimeoutException)
                            {
                                store(currentCommandIndex, RESPONSE_TIMEOUT);
                                nextCommand(ref currentCommandIndex, ref retryCount);
                            }
                            else if (!countTimeouts(ref retryCount))
                            {
                                setState(PollTaskStates.TIMEOUT);
                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    if (!CommunicationInterface.IsOpen())
                        setState(PollTaskStates.DISCONNECT);
                }
            }
            catch (Exception)
            {
                if (state != PollTaskStates.TIMEOUT)
                    setState(PollTaskStates.EXCEPTION);
                throw;
            }
        }

        private void store(int commandIndex, string answer)
        {
            if (answer == null)
                return;
            lock (DataStore[commandIndex])
            {
                DataStore[commandIndex].Add(new ResponseData(answer, TimeOfThread.ElapsedMicroseconds));
            }
        }

        private void setState(PollTaskStates newState)
        {
            lock (TaskObject)
            {
                state = newState;
            }
        }

        protected virtual void nextCommand(ref int currentCommand, ref int retryCount)
        {
            currentCommand = (currentCommand + 1) % Commands.Length;
            retryCount = 0;
        }

        /// <summary>
        /// The command text the reply repeats: without multidrop address, poll prefix and set value,
        /// e.g. "005?1T" gives "1T" and "E=0.9" gives "E".
        /// </summary>
        protected string[] getRawCommands(string[] commands)
        {
            string[] raw = new string[commands.Length];
            for (int i = 0; i < commands.Length; i++)
            {
                string command = commands[i];
                int pollPrefix = command.IndexOf(proto.PollPrefix);
                if (pollPrefix >= 0)
                    command = command.Substring(pollPrefix + proto.PollPrefix.Length);
                else if (proto.MultidropAddress >= 0 && proto.MultidropAddress < 1000 && command.Length > 3)
                    command = command.Substring(3);
                int setSuffix = command.IndexOf(proto.SetSuffix);
                if (setSuffix >= 0)
                    command = command.Substring(0, setSuffix);
                raw[i] = command;
            }
            return raw;
        }

        /// <summary>
        /// The wait before each command, so that one pass through all commands spans the poll
        /// interval, less the pause taken after each write.
        /// </summary>
        protected int PauseBetweenEachCommand(int pollInterval, int pollPause, int commandCount)
        {
            return Math.Max(0, pollInterval / commandCount - pollPause);
        }

        /// <summary>
        /// A reply that times out is waited for once more before the timeout counts.
        /// </summary>
        protected string ReadLineWithRepeatOnFirstTimeout()
        {
            try
            {
                return CommunicationInterface.ReadLine();
            }
            catch (TimeoutException)
            {
                return CommunicationInterface.ReadLine();
            }
        }

        /// <summary>
        /// Counts one error reply of the command; true while it may be sent again.
        /// </summary>
        protected bool checkErrorLoopCounter(int[] errors, int commandIndex)
        {
            return --errors[commandIndex] > 0;
        }

        /// <summary>
        /// Counts one timeout of the current command; false once RetryLimit is passed.
        /// </summary>
        protected bool countTimeouts(ref int retryCount)
        {
            return ++retryCount <= RetryLimit;
        }
    }
}
