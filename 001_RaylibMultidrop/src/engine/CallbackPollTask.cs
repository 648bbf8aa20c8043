using Raylib.Multidrop.components.protocol;
using System.Threading;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// A poll task that posts itself to the callback when its loop has ended, on the
    /// synchronization context it was created on (the thread pool if there is none).
    /// </summary>
    public class CallbackPollTask : PollTask
    {
        private SendOrPostCallback callback;
        private SynchronizationContext context;

        public CallbackPollTask(ICommunication ic, string[] commands, int pollInterval, SendOrPostCallback callback, AsciiProtocol proto)
            : base(ic, commands, pollInterval, proto)
        {
            this.callback = callback;
            context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        protected override void DoWork()
        {
            try
            {
                base.DoWork();
            }
            finally
            {
                context.Post(callback, this);
            }
        }
    }
}
