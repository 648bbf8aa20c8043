/*
 * Tests the Multidrop communication layer against loopback peers: the simulator link, a TCP
 * listener and a UDP client on ports the system picks, and PtyDevice. Links come from
 * SessionFactory.This.FabCommunication. EstablishedDevice identifies the unit and loads its
 * command declarations, and GenericDeviceInterface then gets and sets values by CommandName. The
 * static state these tests change is reset in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.exceptions;
using Raylib.Multidrop.model;
using Xunit;

namespace Multidrop.Tests
{
    // Links made by SessionFactory.FabCommunication, identification, the fallback declarations
    // and Get/Set by command name. SessionFactory is a singleton, so these run one at a time.
    [Collection("SessionFactory")]
    public class CommunicationTests
    {
        [Fact]
        public void FabCommunicationOpensSimulatorTcpUdpAndSerialLinks()
        {
            // The simulator link answers ?XU with its identification, with no peer involved.
            Assert.Equal("!XUDeviceSimulator", Exchange(SimulatorConfiguration.DefaultConfiguration(), "?XU"));

            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcpPeer = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line = reader.ReadLine();
                    // The peer serves one line: it swaps the leading ? for ! and appends 42, so ?T
                    // comes back as !T42.
                    byte[] reply = Encoding.ASCII.GetBytes("!" + line.Substring(1) + "42\r\n");
                    client.GetStream().Write(reply, 0, reply.Length);
                }
            });
            tcpPeer.Start();
            Assert.Equal("!T42", Exchange(Ethernet(((IPEndPoint)listener.LocalEndpoint).Port, false), "?T"));
            tcpPeer.Join();
            listener.Stop();

            using (var udpPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var peer = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // TrimEnd drops the line ending, and the reply goes back to the sender's
                    // endpoint.
                    string line = Encoding.ASCII.GetString(udpPeer.Receive(ref from)).TrimEnd();
                    byte[] reply = Encoding.ASCII.GetBytes("!" + line.Substring(1) + "42\r\n");
                    udpPeer.Send(reply, reply.Length, from);
                });
                peer.Start();
                Assert.Equal("!T42", Exchange(Ethernet(((IPEndPoint)udpPeer.Client.LocalEndPoint).Port, true), "?T"));
                peer.Join();
            }

            // An address of -1 turns off the bus prefix, so the pty answers plain lines.
            using (var device = new PtyDevice(-1))
            {
                SerialPortConfiguration serial = SerialPortConfiguration.DefaultConfiguration();
                serial.PortName = device.PortName;
                Assert.Equal("!XR1.0", Exchange(serial, "?XR"));
            }
        }

        [Fact]
        public void EstablishConnectionIdentifiesTheSimulatorAndLoadsItsCommands()
        {
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            var device = new EstablishedDevice();

            // Identification fills BoxID, serial number and firmware, and also writes the
            // identified id into the link's configuration as DeviceUID.
            Assert.True(device.EstablishConnection(com).Result);

            Assert.Equal("DeviceSimulator", device.BoxID);
            Assert.Equal("1.0", device.BoxSerialnumber);
            Assert.Equal("00000000", device.BoxFirmware);
            Assert.Equal("DeviceSimulator", com.CommunicationConfiguration.DeviceUID);
            Assert.Equal("DeviceSimulator", device.BoxProtocol.DeviceDeclaration.device_id);
            Assert.Equal(100, device.PollInterval);
            // Its own commands and those of the included FALLBACK_DEVICE declaration.
            var commands = device.GetCommandListBox().Select(c => c.cmd_id).ToList();
            Assert.Contains(CommandName.Emissivity, commands);
            Assert.Contains(CommandName.Targettemperature, commands);
            Assert.Equal(GlobalSettings.CelciusUnit, device.TemperatureUnit);
            // Head 0's temperature range is -50 to 1800.
            Assert.Equal(Tuple.Create(-50.0, 1800.0), device.DeviceTemperatureBoundaries[0]);
        }

        [Fact]
        public void UnknownIdsFallBackByLevenshteinDistanceAndToTheFallbackDevice()
        {
            var nearest = new ProtocolCommands(Raylib.Multidrop.model.ProtocolType.@default);
            // DeviceSimulatr is one letter short of DeviceSimulator, and it still loads that
            // declaration.
            Assert.True(nearest.LoadBasicCommunicationCommands("DeviceSimulatr", "0"));
            Assert.Equal("DeviceSimulator", nearest.DeviceDeclaration.device_id);

            var other = new ProtocolCommands(Raylib.Multidrop.model.ProtocolType.@default);
            Assert.True(other.LoadBasicCommunicationCommands("FALLBACK", "0"));
            Assert.Equal("FALLBACK_DEVICE", other.DeviceDeclaration.device_id);
            // Every unit answers emissivity and the device adjustment gain and offset.
            Assert.Equal(3, other.protocolCommands.Count(c => c.cmd_id == CommandName.Emissivity || c.cmd_id == CommandName.SensorGain || c.cmd_id == CommandName.SensorOffset));

            // Forced: the identified id stays in the configuration, the fallback commands are loaded.
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            var device = new EstablishedDevice();
            // This switch is static; the finally block resets it so later tests load the
            // identified declaration again.
            GenericDeviceInterface.ForceFallbackDevice = true;
            try
            {
                Assert.True(device.EstablishConnection(com).Result);
            }
            finally
            {
                GenericDeviceInterface.ForceFallbackDevice = false;
            }
            // The declaration is the fallback one, while DeviceUID still names the identified
            // unit.
            Assert.Equal("FALLBACK_DEVICE", device.BoxProtocol.DeviceDeclaration.device_id);
            Assert.Equal("DeviceSimulator", com.CommunicationConfiguration.DeviceUID);
        }

        [Fact]
        public void GenericDeviceInterfaceGetsAndSetsByCommandName()
        {
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            var device = new EstablishedDevice();
            Assert.True(device.EstablishConnection(com).Result);

            using (var box = new GenericDeviceInterface(com, device))
            {
                // Get and Set return the raw reply. The double read afterwards shows the simulator
                // kept 0.9.
                Assert.Equal("!E0.95", box.Get(CommandName.Emissivity));
                Assert.Equal("!E0.9", box.Set(CommandName.Emissivity, "0.9"));
                Assert.Equal(0.9, box.GetDoubleFromDevice(CommandName.Emissivity));

                // Slope is not among the loaded commands, and head 1 is not assigned. The refused
                // call leaves the protocol's HeadID at -1.
                Assert.Throws<UnknownDeviceCommandException>(() => box.Get(CommandName.Slope));
                Assert.Throws<HeadIDNotAssignedException>(() => box.Get(CommandName.Emissivity, 1));
                Assert.Equal(-1, box.Protocol.HeadID);
            }
        }

        [Fact]
        public void ConnectGivesUpOnASilentHandshakeAndEstablishesOnTheNextConnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Each accepted client is kept so the finally block can close it, which ends that
            // client's serving thread.
            var clients = new System.Collections.Concurrent.ConcurrentBag<TcpClient>();
            // The first connection answers identification only and then stays silent; later ones
            // answer everything.
            var peer = new Thread(() =>
            {
                try
                {
                    // Accepts until listener.Stop makes AcceptTcpClient throw SocketException,
                    // which ends this thread quietly.
                    for (int connection = 0; ; connection++)
                    {
                        var client = listener.AcceptTcpClient();
                        clients.Add(client);
                        // A copy for each connection: without it, the lambda would capture the
                        // shared loop variable and read its later value.
                        int served = connection;
                        new Thread(() =>
                        {
                            // Each connection gets its own simulator, so no state carries over
                            // from the silent connection.
                            var simulator = new DeviceSimulatorCommunicationImp();
                            try
                            {
                                var reader = new StreamReader(client.GetStream());
                                for (string line; (line = reader.ReadLine()) != null;)
                                {
                                    // The first connection drops every line that does not start
                                    // with ?X, so identification works but nothing after it is
                                    // answered.
                                    if (served == 0 && !line.StartsWith("?X")) continue;
                                    simulator.WriteLine(line);
                                    byte[] reply = Encoding.ASCII.GetBytes(simulator.ReadLine() + "\r\n");
                                    client.GetStream().Write(reply, 0, reply.Length);
                                }
                            }
                            catch (Exception) { }
                        }).Start();
                    }
                }
                catch (SocketException) { }
            });
            peer.Start();
            EthernetConfiguration config = Ethernet(((IPEndPoint)listener.LocalEndpoint).Port, false);
            config.ReadTimeout = 0;
            try
            {
                using (var device = new GenericDeviceInterface(config))
                {
                    // Runs on a task with a 10000 ms limit, so a Connect that hangs fails the test
                    // instead of blocking it.
                    var first = System.Threading.Tasks.Task.Run(() => device.Connect());
                    Assert.True(first.Wait(10000));
                    Assert.False(first.Result);
                    Assert.Null(device.EstablishedDevice);
                    // Without an established device, Get throws a plain Exception with this
                    // message.
                    Assert.Equal("Device not connected exception.", Assert.Throws<Exception>(() => device.Get(CommandName.Emissivity, 1)).Message);

                    Thread.Sleep(500);
                    // This Connect opens a new connection, with served == 1, which answers every
                    // line.
                    Assert.True(device.Connect());
                    Assert.True(device.EstablishedDevice.Established);
                    Assert.Equal("!E0.95", device.Get(CommandName.Emissivity, -1));
                }
            }
            finally
            {
                listener.Stop();
                foreach (var client in clients) client.Close();
                peer.Join();
            }
        }

        [Fact]
        public void MultidropAddressesUpTo999AreSentWithThreeDigits()
        {
            // Only lines prefixed with 123 are answered, and each reply keeps that prefix.
            using (var bus = new PtyDevice(123))
            {
                SerialPortConfiguration serial = bus.BusPort(123);
                using (var device = new GenericDeviceInterface(serial))
                {
                    Assert.True(device.Connect());
                    // The poll string puts the address, as three digits, in front of the query.
                    Assert.Equal("123?E", device.Protocol.PollString("E"));
                    Assert.Equal("123!E0.95", device.Get(CommandName.Emissivity));
                }
            }
            // A bus reply with leading NUL characters still shows its error prefix.
            Assert.True(new AsciiProtocol(123, -1).IsError("\0\0123*Syntax error"));

            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma. The expected 0.9 shows SetCommand
            // writes a point regardless of the thread culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("1E=0.9", new AsciiProtocol().SetCommand(1, "E", 0.9f));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SteppedAndRebuiltDevicesReportTheirIdentification()
        {
            // Stopped before the parameters and resumed: the identification still counts.
            ICommunication com = SessionFactory.This.FabCommunication(SimulatorConfiguration.DefaultConfiguration());
            var device = new EstablishedDevice();
            // MORE_DEVICE_PARAMETERS ends the steps partway with success, and the second call
            // continues to DONE on the same object.
            Assert.True(device.EstablishConnection(com, EstablishedDevice.StateControl.MORE_DEVICE_PARAMETERS).Result);
            Assert.True(device.EstablishConnection(com, EstablishedDevice.StateControl.DONE).Result);
            Assert.True(device.Established);
            Assert.Equal(Tuple.Create(-50.0, 1800.0), device.DeviceTemperatureBoundaries[0]);

            // A unit that does not identify itself ends the steps as not established.
            var silent = new SimulatorConfiguration("Unnamed sim");
            // Removing the XU entries from the stored responses leaves the simulator with no
            // identification reply.
            silent.ResponseStorage.RemoveAll(o => o.Item1 == "XU");
            var unknown = new EstablishedDevice();
            Assert.False(unknown.EstablishConnection(SessionFactory.This.FabCommunication(silent), EstablishedDevice.StateControl.DONE).Result);
            Assert.False(unknown.Established);

            // Rebuilt from stored fingerprints: established, and a head it does not have is refused.
            var rebuilt = new PreviouslyEstablishedDevice("DeviceSimulator", "0", Raylib.Multidrop.model.ProtocolType.@default, new System.Collections.Generic.List<Tuple<int, string, string>>());
            Assert.True(rebuilt.Established);
            using (var box = new GenericDeviceInterface(com, rebuilt))
            {
                Assert.Equal("!E0.95", box.Get(CommandName.Emissivity));
                Assert.Throws<HeadIDNotAssignedException>(() => box.Get(CommandName.Emissivity, 2));
            }
        }

        [Fact]
        public void ReadConfigurationIsWrittenBackOverTheReadLink()
        {
            var device = new SimulatorConfiguration("Written sim");
            try
            {
                // Runs LoadDeviceConfig for this device; .Result waits for it, and the cast gives
                // the configuration that was read.
                var read = (DeviceConfiguration)Raylib.Multidrop.ViewModels.Workspace.S.TryToStopPollAndInvokeFunction(device, Raylib.Multidrop.ViewModels.Workspace.S.LoadDeviceConfig).Result;
                // The stored emissivity changes after the read, so only a write can bring 0.95
                // back.
                device.ResponseStorage[device.ResponseStorage.FindIndex(o => o.Item1 == "E")] = Tuple.Create("E", "0.50");
                // A link left from an earlier session of another device.
                SessionFactory.This.Comu = SessionFactory.This.FabCommunication(new SimulatorConfiguration("Other sim"));

                // The write gets 5000 ms. The checks show it reached Written sim, not the Other
                // sim link left in Comu.
                Assert.True(read.WriteDeviceConfiguration().Wait(5000));

                Assert.Equal("0.95", device.ResponseStorage.Single(o => o.Item1 == "E").Item2);
                Assert.Equal("C", device.ResponseStorage.Single(o => o.Item1 == "U").Item2);

                // No value sends the plain Set command, and the reply decides the result.
                CommunicationData emissivity = read.DeviceData.Single(o => o.CommandDeclaration.cmd_id == CommandName.Emissivity);
                // The parameter here is emissivity, taken from the data that was read.
                Assert.False(new IParamWriterImplementation(Raylib.Multidrop.ViewModels.Workspace.S).WriteParameter(emissivity, (string)null).Result);
            }
            finally
            {
                // Clearing Comu and the cached established device keeps this device out of later
                // tests.
                SessionFactory.This.Comu = null;
                Raylib.Multidrop.ViewModels.Workspace.S.ClearEstablishedDeviceCache(device);
            }
        }

        [Fact]
        public void ConfigurationOfABusDeviceIsWrittenBackToItsAddress()
        {
            using (var bus = new PtyDevice(7))
            {
                SerialPortConfiguration serial = bus.BusPort(7);
                try
                {
                    var read = (DeviceConfiguration)Raylib.Multidrop.ViewModels.Workspace.S.TryToStopPollAndInvokeFunction(serial, Raylib.Multidrop.ViewModels.Workspace.S.LoadDeviceConfig).Result;
                    // Writing the whole box configuration gets up to 30000 ms.
                    Assert.True(read.WriteBoxConfiguration().Wait(30000));

                    // A reply with the 007 prefix shows emissivity was sent to address 7, written
                    // as three digits.
                    Assert.Contains("007!E0.95", read.WriteData.DataStore.SelectMany(d => d).Select(d => d.Response));
                }
                finally
                {
                    // Comu is disposed and cleared in the finally block, before the using block
                    // disposes the PtyDevice.
                    SessionFactory.This.Comu.Dispose();
                    SessionFactory.This.Comu = null;
                    Raylib.Multidrop.ViewModels.Workspace.S.ClearEstablishedDeviceCache(serial);
                }
            }
        }

        /// <summary>
        /// Opens a link, sends one line and returns the first reply line; the link is disposed
        /// before the method returns.
        /// </summary>
        static string Exchange(IConnectionConfiguration config, string line)
        {
            using (ICommunication com = SessionFactory.This.FabCommunication(config))
            {
                Assert.True(com.OpenConnection());
                com.WriteLine(line);
                return com.ReadLine();
            }
        }

        internal static EthernetConfiguration Ethernet(int port, bool udp)
        {
            EthernetConfiguration config = EthernetConfiguration.DefaultConfiguration();
            config.Port = port;
            config.UDP = udp;
            // The chained assignment sets both timeouts to 2000.
            config.ReadTimeout = config.ConnectTimeout = 2000;
            return config;
        }
    }

    // A device on a pseudo-terminal: answers CR LF ended lines through the simulator, only at 9600
    // baud and, with addresses of 0 or more (a multidrop bus), only to lines prefixed with one of them.
    // Mono opens the port only with LD_PRELOAD=stubs/DeviceStandIn/libptyshim.so.
    sealed class PtyDevice : IDisposable
    {
        /// <summary>
        /// Compared with the output speed read back from the terminal settings; a line sent at any
        /// other speed gets no reply.
        /// </summary>
        const uint B9600 = 13;
        public readonly string PortName;
        readonly int master, slave;
        readonly int[] addresses;
        readonly Thread thread;
        /// <summary>
        /// Set by Dispose and read by the serving thread; volatile makes each change visible to
        /// that thread.
        /// </summary>
        volatile bool stop;

        public PtyDevice(params int[] addresses)
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("libptyshim.so") < 0)
                throw new InvalidOperationException("Run the tests with LD_PRELOAD=<repo>/stubs/DeviceStandIn/libptyshim.so (Mono cannot open a pty without it).");
            this.addresses = addresses;
            // Opens a new pseudo-terminal master, then grants and unlocks it so its slave side can
            // be opened. ptsname gives the slave's path, which becomes PortName.
            master = posix_openpt(2 | 0x100);
            grantpt(master);
            unlockpt(master);
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(PortName, 2 | 0x100); // keeps the terminal and its settings while ports come and go
            // The thread starts last, once the descriptors and PortName are set.
            thread = new Thread(Serve);
            thread.Start();
        }

        /// <summary>
        /// The port's configuration for the bus device at this address.
        /// </summary>
        public SerialPortConfiguration BusPort(int address)
        {
            // A default serial configuration on this pty with multidrop on. An address the device
            // was not created with gets no reply.
            SerialPortConfiguration serial = SerialPortConfiguration.DefaultConfiguration();
            serial.PortName = PortName;
            serial.MultidropEnabled = true;
            serial.MultidropAddress = address;
            return serial;
        }

        void Serve()
        {
            var simulator = new DeviceSimulatorCommunicationImp();
            var line = new StringBuilder();
            var buffer = new byte[256];
            var termios = new byte[64];
            var pollfd = new short[] { (short)master, 0, 1, 0 }; // struct pollfd { int fd; short events = POLLIN; short revents; }
            while (!stop)
            {
                // Waits at most 20 ms for input, so the loop checks stop often and the Join in
                // Dispose returns soon.
                if (poll(pollfd, 1, 20) <= 0) continue;
                int n = read(master, buffer, buffer.Length);
                // A failed read returns -1, and Math.Max turns that into nothing appended.
                line.Append(Encoding.ASCII.GetString(buffer, 0, Math.Max(n, 0)));
                string text = line.ToString();
                // Bytes gather until a CR LF arrives; the line is then taken out, and anything
                // after it stays for later.
                int end = text.IndexOf("\r\n");
                if (end < 0) continue;
                line.Remove(0, end + 2);
                text = text.Substring(0, end);
                // Read for each line from the slave side, where the port under test set its speed.
                tcgetattr(slave, termios);
                // With a negative first address, every line is answered with no prefix. Otherwise
                // the prefix is the first address, as three digits (7 gives 007), that starts the
                // line, or null when none does.
                string prefix = addresses[0] < 0 ? "" : addresses.Select(a => a.ToString("000")).FirstOrDefault(text.StartsWith);
                if (cfgetospeed(termios) != B9600 || prefix == null) continue;
                simulator.WriteLine(text.Substring(prefix.Length));
                // The simulator sees the line without its prefix, and the reply gets the prefix
                // back, so 007?E is answered with 007!E0.95.
                byte[] reply = Encoding.ASCII.GetBytes(prefix + simulator.ReadLine() + "\r\n");
                write(master, reply, reply.Length);
            }
        }

        public void Dispose()
        {
            // The thread is stopped and joined before the descriptors are closed, so Serve never
            // reads a closed one.
            stop = true;
            thread.Join();
            close(slave);
            close(master);
        }

        /// <summary>
        /// Direct libc calls for the pseudo-terminal. The termios buffer is raw bytes that
        /// tcgetattr fills and cfgetospeed reads.
        /// </summary>
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int poll(short[] fds, int count, int timeout);
        [DllImport("libc")] static extern int read(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int write(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern uint cfgetospeed(byte[] termios);
    }
}
