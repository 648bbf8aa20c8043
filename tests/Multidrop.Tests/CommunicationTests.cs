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
            Assert.Equal("!XUDeviceSimulator", Exchange(SimulatorConfiguration.DefaultConfiguration(), "?XU"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcpPeer = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line = reader.ReadLine();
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
                    string line = Encoding.ASCII.GetString(udpPeer.Receive(ref from)).TrimEnd();
                    byte[] reply = Encoding.ASCII.GetBytes("!" + line.Substring(1) + "42\r\n");
                    udpPeer.Send(reply, reply.Length, from);
                });
                peer.Start();
                Assert.Equal("!T42", Exchange(Ethernet(((IPEndPoint)udpPeer.Client.LocalEndPoint).Port, true), "?T"));
                peer.Join();
            }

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
            Assert.Equal(Tuple.Create(-50.0, 1800.0), device.DeviceTemperatureBoundaries[0]);
        }

        [Fact]
        public void UnknownIdsFallBackByLevenshteinDistanceAndToTheFallbackDevice()
        {
            var nearest = new ProtocolCommands(Raylib.Multidrop.model.ProtocolType.@default);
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
            GenericDeviceInterface.ForceFallbackDevice = true;
            try
            {
                Assert.True(device.EstablishConnection(com).Result);
            }
            finally
            {
                GenericDeviceInterface.ForceFallbackDevice = false;
            }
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
                Assert.Equal("!E0.95", box.Get(CommandName.Emissivity));
                Assert.Equal("!E0.9", box.Set(CommandName.Emissivity, "0.9"));
                Assert.Equal(0.9, box.GetDoubleFromDevice(CommandName.Emissivity));

                Assert.Throws<UnknownDeviceCommandException>(() => box.Get(CommandName.Slope));
                Assert.Throws<HeadIDNotAssignedException>(() => box.Get(CommandName.Emissivity, 1));
                Assert.Equal(-1, box.Protocol.HeadID);
            }
        }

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
            config.ReadTimeout = config.ConnectTimeout = 2000;
            return config;
        }
    }

    // A device on a pseudo-terminal: answers CR LF ended lines through the simulator, only at 9600
    // baud and, with addresses of 0 or more (a multidrop bus), only to lines prefixed with one of them.
    // Mono opens the port only with LD_PRELOAD=stubs/DeviceStandIn/libptyshim.so.
    sealed class PtyDevice : IDisposable
    {
        const uint B9600 = 13;
        public readonly string PortName;
        readonly int master, slave;
        readonly int[] addresses;
        readonly Thread thread;
        volatile bool stop;

        public PtyDevice(params int[] addresses)
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("libptyshim.so") < 0)
                throw new InvalidOperationException("Run the tests with LD_PRELOAD=<repo>/stubs/DeviceStandIn/libptyshim.so (Mono cannot open a pty without it).");
            this.addresses = addresses;
            master = posix_openpt(2 | 0x100);
            grantpt(master);
            unlockpt(master);
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(PortName, 2 | 0x100); // keeps the terminal and its settings while ports come and go
            thread = new Thread(Serve);
            thread.Start();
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
                if (poll(pollfd, 1, 20) <= 0) continue;
                int n = read(master, buffer, buffer.Length);
                line.Append(Encoding.ASCII.GetString(buffer, 0, Math.Max(n, 0)));
                string text = line.ToString();
                int end = text.IndexOf("\r\n");
                if (end < 0) continue;
                line.Remove(0, end + 2);
                text = text.Substring(0, end);
                tcgetattr(slave, termios);
                string prefix = addresses[0] < 0 ? "" : addresses.Select(a => a.ToString("000")).FirstOrDefault(text.StartsWith);
                if (cfgetospeed(termios) != B9600 || prefix == null) continue;
                simulator.WriteLine(text.Substring(prefix.Length));
                byte[] reply = Encoding.ASCII.GetBytes(prefix + simulator.ReadLine() + "\r\n");
                write(master, reply, reply.Length);
            }
        }

        public void Dispose()
        {
            stop = true;
            thread.Join();
            close(slave);
            close(master);
        }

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
