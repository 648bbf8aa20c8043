/*
 * Holds the communication items of one session as a list and exposes their command strings and
 * response streams as arrays. Each array is built fresh from the items on every read until one is
 * assigned; after that the assigned array is returned, and assigning null goes back to building
 * it. The session start is the creation time unless a poll task is assigned, in which case it
 * follows that task's thread start time until a start is set explicitly.
 */
using System;
using System.Collections.Generic;
using Raylib.Multidrop.engine;
using System.Collections.Concurrent;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// Session based storage for received data and its corresponding commands
    /// Every execute command of a Pollengine class results in an instance of this class
    /// </summary>
    public class StringCommandDataSession<T>: List<T>, IPhysicalDeviceID where T:CommunicationData
    {
        #region private and internal members

        private bool useThreadTime;
        private DateTime sessionStart;

        internal ICollection<ResponseData>[] DataStore
        {
            get
            {
                if (data == null)
                {
                    // A new array is built on each read, so writes to its slots are not kept.
                    var streams = new ICollection<ResponseData>[Count];
                    for (int i = 0; i < Count; i++)
                        streams[i] = this[i].DataStream;
                    return streams;
                }
                else
                    return data;
            }
            set
            {
                data = value;
            }
        }
        private ICollection<ResponseData>[] data;

        internal virtual string[] Commands
        {
            get
            {
                if (commands == null)
                {
                    var commandStrings = new string[Count];
                    for (int i = 0; i < Count; i++)
                        commandStrings[i] = this[i].CommandString;
                    return commandStrings;
                }else
                    return commands;
            }
            set
            {
                commands = value;
            }
        }

        private string[] commands;

        internal PollTask Task
        {
            get { return task; }
            set { task = value;
            // Assigning a task makes SessionStart follow the task's thread start; setting
            // SessionStart turns this off again.
            useThreadTime = true;
            }
        }
        private PollTask task;

        public string PhysicalInterfaceKey
        {
            get;
            set;
        }

        #endregion

        public StringCommandDataSession()
        {
            sessionStart = DateTime.Now;
        }

        public DateTime SessionStart
        {
            get
            {
                if (useThreadTime && task != null)
                    sessionStart = task.StartOfThread;
                return sessionStart;
            }
            set
            {
                useThreadTime = false;
                sessionStart = value;
            }
        }
    }
}
