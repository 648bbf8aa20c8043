/*
 * Checks whether a connected device is this updater's type and writes hex firmware to it, using
 * the connection and interface inherited from HexFileDeviceUpdater. The device type comes from a
 * two-character code inside the serial number. A firmware update connects and enters calibration
 * mode with a password. When the device reports a "GD" CPU, it may rewrite "%APP" and wait or
 * reconnect, then re-enters calibration mode before streaming the data. Calibration mode is
 * entered before the "%CPU" query and before the write.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.exceptions;
using System.IO;

namespace Raylib.Multidrop.components
{
     public class EnduranceUpdater : HexFileDeviceUpdater
    {
        public static string ENDURANCE_SERIAL_NUMBER_DEVICE_CODE_ENDURANCE = "00";

        public static string CALIBRATION_MODE = "CC";
        public static string CALIBRATION_MODE_PASSWORD = "<calibration-password>";

        public EnduranceUpdater(ICommunication com, EstablishedDevice esta)
            : base(com, esta) { }

        public override bool CheckIfDeviceTypeIsCompatible()
        {
            connectIfNecessary();
            string serialnumber = iface.Get(CommandName.Serialnumber);

            if (iface.Protocol.ExtractResult(ref serialnumber, iface.GetCommandString(CommandName.Serialnumber)))
            {
                // The device code is taken from the two characters at positions 4 and 5 of the
                // extracted serial number.
                if(serialnumber.Substring(4,2).Contains(ENDURANCE_SERIAL_NUMBER_DEVICE_CODE_ENDURANCE))
                {
                    return true;
                }
            }

            try
            {
                if (serialnumber.Length > 3)
                {
                    // Fallback: drop the first three characters, parse the rest as decimal and
                    // check characters 4–5 of its uppercase hex form. For example, "ABC1048576"
                    // gives 1048576 = 0x100000, hex "100000", and characters 4–5 are "00", which
                    // matches.
                    serialnumber = serialnumber.Substring(3, serialnumber.Length - 3);
                    int serialAsInteger;

                    if (int.TryParse(serialnumber, out serialAsInteger))
                    {
                        if (serialAsInteger.ToString("X").Substring(4, 2).Contains(ENDURANCE_SERIAL_NUMBER_DEVICE_CODE_ENDURANCE))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e) { }
            // Reached when neither check matches, or when an exception in the fallback was
            // swallowed, such as a hex string shorter than six characters.
            return false;
        }

        public virtual void UpdateFirmware(Stream firmwareUpdateStream, bool pollPause = false)
        {
            connectIfNecessary();
            switchDeviceIntoCalibrationMode();
            // The GD handling may have closed and reopened the connection or waited, so
            // calibration mode is entered again before writing.
            if (handleGigaDevice())
            {
                switchDeviceIntoCalibrationMode();
            }
            WriteToDevice(firmwareUpdateStream, pollPause);
        }

        public bool IsGigadevice()
        {
            connectIfNecessary();
            switchDeviceIntoCalibrationMode();
            // Is GD-Device
            string resultGigaDevice = iface.Get("%CPU");
            return resultGigaDevice == "!%CPUGD";
        }

        private bool handleGigaDevice()
        {
            // Is GD-Device
            string resultGigaDevice = iface.Get("%CPU");
            if (resultGigaDevice == "!%CPUGD")
            {
                resultGigaDevice = iface.Get("%APP");
                if (resultGigaDevice.Contains("0802"))
                {
                    iface.Set("%APP", "08120000");
                    // Ethernet connections are closed, then reopened after a 4000 ms delay. Other
                    // connection types only wait the same time.
                    if (iface.Type == ProtocolType.Ethernet || iface.Type == ProtocolType.EthernetTCP)
                    {
                        iface.CloseConnection();
                        Task.Delay(4000).Wait();
                        iface.OpenConnection();
                    }
                    else
                    {
                        Task.Delay(4000).Wait();
                    }
                }

                // True for any GD CPU, even when "%APP" did not contain "0802" and was left
                // unchanged.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restarts the device with command "RST"
        /// </summary>
        public void RestartDevice()
        {
            iface.WriteLine(iface.Protocol.SetString("RST", ""));
            // Waits up to 35000 for a reply, and only a line containing "!RST" counts as success.
            string response = comHelper.ReadLineWithVariableTimeout(iface, 35000);
            if (!response.Contains("!RST"))
            {
                throw new DeviceRestartException("Firmware restart failed");
            }
        }

        private string switchDeviceIntoCalibrationMode()
        {
            int attempt = 0;
            string casGet = string.Empty;
            do
            {
                try
                {
                    string response = string.Empty;

                    response = iface.Set(CALIBRATION_MODE, CALIBRATION_MODE_PASSWORD);
                    // Setting attempt to int.MaxValue - 1 lets finally raise it to int.MaxValue,
                    // which ends the loop and marks success.
                    if (response.Contains(CALIBRATION_MODE))
                        attempt = int.MaxValue - 1;

                }
                catch (TimeoutException e)
                {
                    // Timeouts are logged and retried, giving at most four tries. Other exceptions
                    // leave the method.
                    Console.WriteLine("Error reaching device for burnid. retry " + (attempt + 1));
                }
                finally
                {
                    attempt++;
                }
            }
            while (attempt <= 3);

            // Any value other than int.MaxValue means all four tries ended without a response
            // containing "CC".
            if (attempt != int.MaxValue)
                throw new DeviceCommunicationError("switching device into flashmode failed");

            // casGet is never assigned, so this returns an empty string.
            return casGet;
        }

        public string GetAnalogFirmwareVersion()
        {
            connectIfNecessary();
            return iface.GetStringFromDevice("XRA");
        }
    }
}
