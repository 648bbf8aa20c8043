using System;
using System.IO.Ports;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// Serial settings of a HART modem: 1200 baud, 8 data bits, odd parity, one stop bit, no
    /// modem lines and 3 s timeouts.
    /// </summary>
    [Serializable]
    public class HartPortConfiguration : SerialPortConfiguration
    {
        public HartPortConfiguration()
        {
            BaudRate = 1200;
            Parity = Parity.Odd;
            ReadTimeOut = WriteTimeOut = 3000;
        }

        public static new HartPortConfiguration DefaultConfiguration()
        {
            return withDefaults(new HartPortConfiguration());
        }
    }
}
