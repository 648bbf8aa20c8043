using Microsoft.Win32;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// A serial port of this machine with a description: its name and, where Windows lists one,
    /// the device behind it (e.g. "COM3 (\Device\VCP0)").
    /// </summary>
    public class COMPortInfo
    {
        /// <summary>
        /// A port is listed when its description contains one of these keys...
        /// </summary>
        public static string[] IncludeKeys = new string[0];
        /// <summary>
        /// ...and none of these.
        /// </summary>
        public static string[] ExcludeKeys = new string[0];

        public string Name { get; set; }
        public string Description { get; set; }

        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            List<COMPortInfo> result = new List<COMPortInfo>();
            using (RegistryKey devices = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                foreach (string port in SerialPort.GetPortNames())
                {
                    string description = port;
                    if (devices != null)
                    {
                        string device = devices.GetValueNames().FirstOrDefault(o => port.Equals(devices.GetValue(o)));
                        if (device != null)
                            description = port + " (" + device + ")";
                    }
                    if (IncludeKeys.Any(k => description.Contains(k)) && !ExcludeKeys.Any(k => description.Contains(k)))
                        result.Add(new COMPortInfo() { Name = port, Description = description });
                }
            }
            return result;
        }
    }
}
