using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Xunit;

namespace Multidrop.Tests
{
    // Issue 6: poll tasks made by SessionFactory fill the session's data store, over the simulator
    // and over a UDP peer that never answers.
    [Collection("SessionFactory")]
    public class PollingTests
    {
        [Fact]
        public void CreateSessionPollsTheCommandsIntoTheDataStore()
        {
            SessionFactory.This.Comu = null;
            var session = SessionFactory.This.CreateSession(new[] { "?T", "?I" }, SimulatorConfiguration.DefaultConfiguration(),
                new UserOperation { OpType = UserOperation.ExclusiveOperations.POLL, PollDelay = true });
            PollTask task = SessionFactory.This.GetTaskForSession(session).Run();

            WaitFor(() => session.DataStore[1].Count >= 3);
            task.Cancel();
            task.Finish();

            Assert.True(task.TaskObject.IsCompleted);
            Assert.All(session.DataStore[0], r => Assert.StartsWith("!T", r.Response));
            Assert.All(session.DataStore[1], r => Assert.StartsWith("!I", r.Response));
            var times = session.DataStore[0].Select(r => r.Timestamp).ToList();
            Assert.Equal(times.OrderBy(t => t), times);
        }

        [Fact]
        public void CommandListTaskRetriesErrorRepliesThenStoresThem()
        {
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            PollTask task = SessionFactory.This.CreateTaskObject(new[] { "?Q", "?T" }, com,
                new UserOperation(UserOperation.ExclusiveOperations.ONCE), new AsciiProtocol());

            Assert.True(task.Run().TaskObject.Wait(5000));

            Assert.Equal("*Syntax Error", Assert.Single(task.DataStore[0]).Response);
            Assert.StartsWith("!T", Assert.Single(task.DataStore[1]).Response);
        }

        [Fact]
        public void TimeoutsAreStoredWhilePollingAndEndAOnceTaskAfterTheRetryLimit()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                EthernetConfiguration config = CommunicationTests.Ethernet(((IPEndPoint)peer.Client.LocalEndPoint).Port, true);
                config.ReadTimeout = 100;
                SessionFactory.This.Comu = null;
                var session = SessionFactory.This.CreateSession(new[] { "?T" }, config,
                    new UserOperation { OpType = UserOperation.ExclusiveOperations.POLL });
                PollTask poll = SessionFactory.This.GetTaskForSession(session).Run();
                WaitFor(() => session.DataStore[0].Count >= 2);
                poll.Cancel();
                poll.Finish();

                Assert.All(session.DataStore[0], r => Assert.Equal(PollTask.RESPONSE_TIMEOUT, r.Response));
                ResponseErrorType error;
                Assert.False(new AsciiProtocol().GetErrorCode(PollTask.RESPONSE_TIMEOUT, out error));
                Assert.Equal(ResponseErrorType.RESPONSE_TIMEOUT, error);

                Drain(peer);
                PollTask once = SessionFactory.This.CreateTaskObject(new[] { "?T" }, SessionFactory.This.Comu,
                    new UserOperation(UserOperation.ExclusiveOperations.ONCE), new AsciiProtocol());
                var failure = Assert.Throws<AggregateException>(() => once.Run().TaskObject.Wait(5000));

                Assert.IsType<TimeoutException>(failure.InnerException);
                Assert.Empty(once.DataStore[0]);
                Assert.Equal(1 + once.RetryLimit, Drain(peer));
                SessionFactory.This.Comu.Dispose();
            }
        }

        [Fact]
        public void CallbackPollTaskPostsItselfWhenItEnds()
        {
            var posted = new TaskCompletionSource<object>();
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            PollTask task = SessionFactory.This.CreateTaskObject(new[] { "?T" }, com,
                new UserOperation { OpType = UserOperation.ExclusiveOperations.POLL }, s => posted.TrySetResult(s), new AsciiProtocol());

            task.Run();
            WaitFor(() => task.DataStore[0].Count > 0);
            Assert.False(posted.Task.IsCompleted);
            task.Cancel();

            Assert.True(posted.Task.Wait(5000));
            Assert.Same(task, posted.Task.Result);
        }

        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(10);
            }
        }

        static int Drain(UdpClient peer)
        {
            int count = 0;
            peer.Client.ReceiveTimeout = 300;
            var from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                {
                    peer.Receive(ref from);
                    count++;
                }
            }
            catch (SocketException)
            {
                return count;
            }
        }
    }
}
