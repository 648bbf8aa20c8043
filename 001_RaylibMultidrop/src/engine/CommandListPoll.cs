/*
 * Runs the inherited command-list loop on the calling thread. Run calls DoWork and returns this
 * same instance once the loop ends. Cancel and Finish do nothing.
 */
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.model;
using System;

namespace Raylib.Multidrop.engine
{
    internal class CommandListPoll : CommandListTask
    {

        public CommandListPoll(ICommunication ic, String[] commands, int pollInterval, AsciiProtocol proto)
            : base(ic, commands, pollInterval, proto)
        { }

        public CommandListPoll(ICommunication ic, System.Collections.Generic.List<ResponseData>[] dataStore, String[] commands, AsciiProtocol proto)
            : base(ic, dataStore, commands, proto)
        { }

        override public PollTask Run()
        {
            DoWork();
            return this;
        }

        internal override void Cancel()
        {
        }

        internal override void Finish()
        {
        }
    }
}
