/*
 * Drives PollTask objects from SessionFactory against devices played by a UDP socket on loopback,
 * a TCP listener that closes the link, and the simulator. The tests count how often a command goes
 * out, check what each command's DataStore slot holds, and check how tasks end: completed, failed
 * or posted to a callback. The tests use the SessionFactory.This singleton and set its Comu, so
 * the "SessionFactory" collection runs them one at a time. WaitFor polls for a condition with a
 * deadline, and Drain counts the datagrams still queued at the peer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Xunit;

namespace Multidrop.Tests
{
    // Poll tasks made by SessionFactory: error replies and timeouts are retried, timeouts stored
    // while polling, and a callback task posts itself when it ends.
    [Collection("SessionFactory")]
    public class PollingTests
    {
        [Fact]
        public void CommandListTaskAsksThreeTimesOnErrorRepliesThenStoresTheError()
        {
            // Port 0 lets the OS pick a free port, which is read back and passed to
            // CommunicationTests.Ethernet.
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int asked = 0;
                var device = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // This is what ends the device thread: once a second passes without a
                    // datagram, Receive throws, the catch swallows it, and Join returns.
                    peer.Client.ReceiveTimeout = 1000;
                    try
                    {
                        while (true)
                        {
                            string line = Encoding.ASCII.GetString(peer.Receive(ref from));
                            // asked is written on the device thread and read only after Join.
                            asked++;
                            // "?Q" always gets an error reply, so every try at it fails; any other
                            // command gets "!T42".
                            byte[] reply = Encoding.ASCII.GetBytes(line.StartsWith("?Q") ? "*Syntax Error\r\n" : "!T42\r\n");
                            peer.Send(reply, reply.Length, from);
                        }
                    }
                    catch (SocketException) { }
                });
                device.Start();
                ICommunication com = SessionFactory.This.FabCommunication(CommunicationTests.Ethernet(((IPEndPoint)peer.Client.LocalEndPoint).Port, true));
                PollTask task = SessionFactory.This.CreateTaskObject(new[] { "?Q", "?T" }, com,
                    new UserOperation(UserOperation.ExclusiveOperations.ONCE), new AsciiProtocol());

                // A ONCE task finishes by itself, so the 5 s wait must succeed.
                Assert.True(task.Run().TaskObject.Wait(5000));
                device.Join();
                com.Dispose();

                // Three sends of "?Q", each drawing the error reply, and then one "?T".
                Assert.Equal(3 + 1, asked);
                // A single entry per command: the last error reply is stored, not one per try.
                Assert.Equal("*Syntax Error", Assert.Single(task.DataStore[0]).Response);
                Assert.Equal("!T42", Assert.Single(task.DataStore[1]).Response);
            }
        }

        [Fact]
        public void TimeoutsAreStoredWhilePollingAndEndAOnceTaskAfterTheRetryLimit()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                EthernetConfiguration config = CommunicationTests.Ethernet(((IPEndPoint)peer.Client.LocalEndPoint).Port, true);
                // The peer never answers, so each read runs into this 100 ms timeout.
                config.ReadTimeout = 100;
                // Cleared so that CreateSession sets up a new communication; the test later reuses
                // the one left in Comu.
                SessionFactory.This.Comu = null;
                var session = SessionFactory.This.CreateSession(new[] { "?T" }, config,
                    new UserOperation { OpType = UserOperation.ExclusiveOperations.POLL });
                PollTask poll = SessionFactory.This.GetTaskForSession(session).Run();
                // Two or more entries show that polling goes on after a timeout instead of ending.
                WaitFor(() => session.DataStore[0].Count >= 2);
                poll.Cancel();
                poll.Finish();

                Assert.All(session.DataStore[0], r => Assert.Equal(PollTask.RESPONSE_TIMEOUT, r.Response));
                ResponseErrorType error;
                // The stored timeout text reads as an error reply with the code RESPONSE_TIMEOUT.
                Assert.False(new AsciiProtocol().GetErrorCode(PollTask.RESPONSE_TIMEOUT, out error));
                Assert.Equal(ResponseErrorType.RESPONSE_TIMEOUT, error);

                // Throws away the poll task's leftover datagrams, so the later count covers the
                // ONCE task alone.
                Drain(peer);
                PollTask once = SessionFactory.This.CreateTaskObject(new[] { "?T" }, SessionFactory.This.Comu,
                    new UserOperation(UserOperation.ExclusiveOperations.ONCE), new AsciiProtocol());
                // Unlike in polling, a ONCE task fails on timeout; Wait wraps the TimeoutException
                // in an AggregateException.
                var failure = Assert.Throws<AggregateException>(() => once.Run().TaskObject.Wait(5000));

                Assert.IsType<TimeoutException>(failure.InnerException);
                Assert.Empty(once.DataStore[0]);
                // The first send plus RetryLimit retries, and nothing is stored.
                Assert.Equal(1 + once.RetryLimit, Drain(peer));
                SessionFactory.This.Comu.Dispose();
            }
        }

        [Fact]
        public void CallbackPollTaskPostsItselfWhenItEnds()
        {
            // TrySetResult lets the callback run more than once without throwing.
            var posted = new TaskCompletionSource<object>();
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            PollTask task = SessionFactory.This.CreateTaskObject(new[] { "?T" }, com,
                new UserOperation { OpType = UserOperation.ExclusiveOperations.POLL }, s => posted.TrySetResult(s), new AsciiProtocol());

            task.Run();
            WaitFor(() => task.DataStore[0].Count > 0);
            // No callback while the task is still polling.
            Assert.False(posted.Task.IsCompleted);
            task.Cancel();

            // Cancelling ends the task, and the callback gets the task itself.
            Assert.True(posted.Task.Wait(5000));
            Assert.Same(task, posted.Task.Result);
        }

        [Fact]
        public void CommandListTaskEndsWithoutAnAnswerWhenTheDeviceClosesTheLink()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = new Thread(() =>
            {
                // Reads one line and then disposes the client, which closes the link without any
                // reply.
                using (var client = listener.AcceptTcpClient())
                    new System.IO.StreamReader(client.GetStream()).ReadLine();
            });
            device.Start();
            ICommunication com = SessionFactory.This.FabCommunication(CommunicationTests.Ethernet(((IPEndPoint)listener.LocalEndpoint).Port, false));
            PollTask task = SessionFactory.This.CreateTaskObject(new[] { "?T" }, com,
                new UserOperation(UserOperation.ExclusiveOperations.ONCE), new AsciiProtocol());

            Assert.True(task.Run().TaskObject.Wait(5000));
            device.Join();
            listener.Stop();
            com.Dispose();

            // The task still ends normally (the Wait above), but with no entry for "?T".
            Assert.Empty(task.DataStore[0]);
        }

        /// <summary>
        /// Checks every 10 ms and fails the test after 5 s.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Counts datagrams until 300 ms go by without one; the SocketException from that timeout
        /// ends the loop. The timeout stays set on the peer afterwards.
        /// </summary>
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
