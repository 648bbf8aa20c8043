/*
 * Serial-port connection settings extend the connection configuration with port parameters, deep
 * cloning and multidrop addressing, and Apply takes a SerialPort.
 */
using Raylib.Multidrop.engine;
using System.IO.Ports;
using System.Text;

namespace Raylib.Multidrop.model {
    public interface ISerialPortConfiguration : IConnectionConfiguration, IDeepClone, IMultidrop {

        /// <summary>
        /// PollPause, Name and Description are re-declared with new, so they hide the inherited
        /// members that have the same signature.
        /// </summary>
        new int PollPause { get; set; }
        int BaudRate { get; set; }
        int DataBits { get; set; }
        bool DtrEnable { get; set; }
        Encoding Encoding { get; set; }
        Parity Parity { get; set; }
        string PortName { get; set; }
        int ReadTimeOut { get; set; }
        bool RtsEnable { get; set; }
        StopBits StopBits { get; set; }
        int WriteTimeOut { get; set; }
        new string Name { get; set; }
        new string Description { get; set; }

        void Apply(SerialPort sp);
    }
}
