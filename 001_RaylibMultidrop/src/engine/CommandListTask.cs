/*
 * Sends a list of commands over a communication interface one at a time, in order, and appends
 * each reply with its elapsed microseconds to the data store list of the same index. DoWork opens
 * the connection if needed and loops until cancellation, a closed interface or the end of the
 * list, and nextCommand advances the index. Error replies resend the command, and timeouts and I/O
 * errors retry through countTimeouts. The state field, set under the TaskObject lock, records
 * TIMEOUT, DISCONNECT or EXCEPTION.
 */
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;
using System;
using System.Threading;

namespace Raylib.Multidrop.engine
{
    internal class CommandListTask : PollTask
    {
        /// <summary>
        /// Raised by nextCommand after the last index and never reset here, so a second DoWork on
        /// the same instance sends nothing.
        /// </summary>
        private bool allCommandsProcessed;

        public CommandListTask(ICommunication ic, String[] Commands, int pollInterval, AsciiProtocol proto)
            : base(ic, Commands, pollInterval, proto)
        {
            // Timeouts are retried or fail the task unless IgnoreTimeouts is switched on.
            IgnoreTimeouts = false;
        }

        public CommandListTask(ICommunication ic, System.Collections.Generic.List<ResponseData>[] dataStore, String[] Commands, AsciiProtocol proto)
            : base(ic, dataStore, Commands, proto)
        {
            IgnoreTimeouts = false;
        }

        protected override void DoWork()
        {
            // Shared index into Commands, rawCommands, errors and DataStore, so DataStore needs at
            // least one list per command.
            int currentCommandIndex = 0;

            try
            {
                try
                {
                    char suffix = proto.SetSuffix[0];
                    int retryCount = 0;

                    string[] rawCommands = getRawCommands(Commands);

                    if (!CommunicationInterface.IsOpen())
                    {
                        CommunicationInterface.OpenConnection();
                    }

                    StartOfThread = DateTime.Now;
                    TimeOfThread.Start();

                    // Every command gets its own counter of 3, passed with the index to
                    // checkErrorLoopCounter whenever an error reply arrives.
                    int[] errors = new int[Commands.Length];
                    for(int i = 0; i < errors.Length; i++)
                    {
                        errors[i] = 3;
                    }

                    while (!CancellationToken.IsCancellationRequested && CommunicationInterface.IsOpen() && !allCommandsProcessed)
                    {
                        try
                        {
                            // A reset Pause makes the loop signal Paused and block until Pause is
                            // set again, so pausing takes effect only between commands. Exceptions
                            // from the wait are swallowed.
                            if (!Pause.IsSet)
                            {
                                Paused.Set();
                                Pause.Wait();
                            }
                        }
                        catch (Exception) { }

                        try
                        {
                            String answer;
                            // Resends the same command while its reply is an error and
                            // checkErrorLoopCounter allows another round. A normal reply or null
                            // ends the retries.
                            do
                            {
                                Thread.Sleep(PauseBetweenEachCommand(PollInterval, PollPause, Commands.Length));
                                CommunicationInterface.WriteLine(Commands[currentCommandIndex]);
                                if (PollPause != 0)
                                {
                                    Thread.Sleep(PollPause);
                                }
                                // Skips unrelated lines until an error reply or one containing
                                // this command's raw text. A null reply ends the wait and is not
                                // stored.
                                answer = ReadLineWithRepeatOnFirstTimeout();

                                while (answer != null && !proto.IsError(answer) && (answer.Length == 0 || !answer.Contains(rawCommands[currentCommandIndex]) || !proto.IsNotification(answer)))
                                {
                                    if (answer.Contains(rawCommands[currentCommandIndex]))
                                    {
                                        break;
                                    }
                                    answer = CommunicationInterface.ReadLine();
                                }
                            } while (answer != null && proto.IsError(answer) && checkErrorLoopCounter(errors, currentCommandIndex));

                            // Added under the lock of that slot's list. A null reply stores
                            // nothing, yet the index still advances.
                            lock (DataStore[currentCommandIndex])
                            {
                                if (answer != null)
                                {
                                    ResponseData rdata = new ResponseData(answer, TimeOfThread.ElapsedMicroseconds);
                                    DataStore[currentCommandIndex].Add(rdata);
                                }
                            }
                            nextCommand(ref currentCommandIndex, ref retryCount);
                        }
                        catch (Exception e)
                        {
                            // With IgnoreTimeouts set, the placeholder RESPONSE_TIMEOUT is stored
                            // and the next command follows. Otherwise the same command reruns with
                            // the index unchanged while countTimeouts returns true; once it
                            // returns false, the state becomes TIMEOUT and the exception leaves
                            // DoWork.
                            if (e is TimeoutException)
                            {
                                if (IgnoreTimeouts)
                                {
                                    ResponseData rdata = new ResponseData(RESPONSE_TIMEOUT, TimeOfThread.ElapsedMicroseconds);
                                    DataStore[currentCommandIndex].Add(rdata);
                                    nextCommand(ref currentCommandIndex, ref retryCount);
                                }
                                else if (!countTimeouts(ref retryCount))
                                {
                                    lock (TaskObject)
                                    {
                                        state = PollTaskStates.TIMEOUT;
                                    }
                                    throw;
                                }
                            }
                            else if (e is System.IO.IOException)
                            {
                                if (!countTimeouts(ref retryCount))
                                {
                                    lock (TaskObject)
                                    {
                                        state = PollTaskStates.TIMEOUT;
                                    }
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every exit. A closed interface marks DISCONNECT, but when an
                    // exception is propagating the catch below replaces it with EXCEPTION, since
                    // only TIMEOUT survives that catch.
                    if (!CommunicationInterface.IsOpen())
                    {
                        lock (TaskObject)
                        {
                            state = PollTaskStates.DISCONNECT;
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (state != PollTaskStates.TIMEOUT)
                {
                    lock (TaskObject)
                    {
                        state = PollTaskStates.EXCEPTION;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Example with three commands: index 0 moves to 1 and 1 to 2, each step resetting
        /// retryCount. At 2, since 2 + 1 equals 3, only the done flag is set and the index stays 2.
        /// </summary>
        protected override void nextCommand(ref int currentCommand, ref int retryCount)
        {
            if (currentCommand + 1 == Commands.Length)
            {
                allCommandsProcessed = true;
            }
            else
            {
                currentCommand = currentCommand + 1;
                retryCount = 0;
            }
        }
    }
}
