using Raylib.Multidrop.model;
using System;
using System.IO.Ports;

namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// A line based link to a device (serial, TCP, UDP or the simulator). Open it, write a command
    /// line, read the reply line and close it; disposing closes it too.
    /// </summary>
    public interface ICommunication : IPhysicalDeviceID, IDisposable
    {
        string Name { get; set; }
        ProtocolType Type { get; }
        IConnectionConfiguration CommunicationConfiguration { get; }

        bool IsOpen();
        bool OpenConnection();
        bool CloseConnection();

        void WriteLine(string line);
        string ReadLine();

        void UpdateConfiguration(IConnectionConfiguration newConf);

        /// <summary>
        /// The port behind a serial link; null for every other kind of link.
        /// </summary>
        SerialPort SerialPort { get; }
    }
}
