/*
 * Unpacks a firmware zip into a temp folder and writes its Intel HEX image to the analog board,
 * over the serial port or, for HARTWIRE units, over the HART port. SIXTWELVEWIRE units also get
 * the zip's S-record image written to the main board. Init must run first, because it fixes
 * wireType and every later step branches on it. Serial exchanges go through UartSendCmd_Single,
 * which writes a frame and then spins until the DataReceived handler has filled current_cmd_answer
 * or a timer clears communicate_well. The chip routines share those two fields and the send and
 * receive modes, and progress goes out in percent through ProgressChanged.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;

using UTIL;
using StingrayHartPortAPI;

namespace StingrayFirmwareUpdateAPI
{
    /// <summary>
    /// Every public method blocks the calling thread, sometimes sleeping for seconds. All of them
    /// share one serial port, one HART port, one FTD2XX handle and the protocol fields below, so
    /// calls on one instance must not overlap.
    /// </summary>
    public class FWupdateAPI
    {
        /// <summary>
        /// Chosen by Init, either passed in or found by ModelReading. FwVersionToUpdateReading,
        /// FirmwareUpdate and UpdateAnalogboardFW all branch on it.
        /// </summary>
        private WIRE_TYPE wireType;
        /// <summary>
        /// Send mode, receive mode and line terminator together decide how UartSendCmd_Single
        /// writes and how RxStringProcess stores answers. Text commands use string mode with CR LF,
        /// bootloader frames use hex mode with no terminator, and each update method puts string
        /// mode back in its finally block.
        /// </summary>
        private STRTOSEND_TYPE strSendType;
        private STRTORECEIVE_TYPE strReceiveType;
        private AppendType AppendtoSend;
        private FT_STATUS ftStatus;
        /// <summary>
        /// Zero means no device is open. Code opens a device only when this is 0, and sets it back
        /// to 0 after FT_Close.
        /// </summary>
        private UInt32 ftHandle;
        /// <summary>
        /// Outcome of the latest serial exchange. It is set true just before a send, and cleared by
        /// the timer, by a failed read or by a failed answer check; every wait loop spins while it
        /// is true.
        /// </summary>
        bool communicate_well;
        /// <summary>
        /// How many characters of current_cmd_answer to wait for. A value of 0 switches the wait to
        /// the other rules in UartSendCmd_Single. Most chip routines set it and then pass it again
        /// as an argument, which the sender copies back.
        /// </summary>
        int desired_answer_bytes_length;
        /// <summary>
        /// Lines of the Intel HEX file for the analog board, filled by UpdateAnalogboardFW or
        /// UpdateHARTboardFW. A one-element array holding "" marks that no file was given.
        /// </summary>
        private string[] File_Lines;
        /// <summary>
        /// Lines of the S-record file for the main board, filled by UpdateMainboardFW, with the
        /// same one-empty-element marker.
        /// </summary>
        private string[] FileMain_Lines;
        /// <summary>
        /// Name of the last file seen by the extraction loops, shared by FwVersionToUpdateReading
        /// and FirmwareUpdate.
        /// </summary>
        private string fileName;
        private string analogFile;
        private string mainFile;
        /// <summary>
        /// Progress bookkeeping for the programming loops. progressMax is the loop length,
        /// progressValue the value of the current step, and progresslastValue the last value
        /// reported, so an event fires only when the value rises; each loop sets progresslastValue
        /// back to 0 when it ends.
        /// </summary>
        int progressMax, progressValue, progresslastValue;

        /// <summary>
        /// The numbers follow declaration order from FT_OK = 0, so they line up with the status
        /// codes the native calls return only while this order is kept.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_NOT_SUPPORTED,
            FT_OTHER_ERROR
        };

        public struct FT_EEPROM_HEADER
        {
            public UInt32 deviceType;   // FTxxxx device type to be programmed
            public UInt16 VendorId;     // 0x0403
            public UInt16 ProductId;    // 0x6014
            public byte SerNumEnable;	// non-zero if serial number to be used
            public UInt16 MaxPower;     // 0 < MaxPower <= 500
            public byte SelfPowered;    // 0 = Bus Powered, 1 = Self Powered
            public byte RemoteWakeup;   // 0 = not capable, 1 = capable
            public byte PullDownEnable; // non-zero if pull down in suspend enabled
        };

        public struct FT_XSERIES_DATA
        {
            public FT_EEPROM_HEADER common;		        // common elements for all device EEPROMs

            public byte ACSlowSlew;	                    // non-zero if AC pins have slow slew
            public byte ACSchmittInput;	                // non-zero if AC pins are Schmitt input
            public byte ACDriveCurrent;	                // valid values are 4mA, 8mA, 12mA, 16mA

            public byte ADSlowSlew;	                    // non-zero if AD pins have slow slew
            public byte ADSchmittInput;	                // non-zero if AD pins are Schmitt input
            public byte ADDriveCurrent;	                // valid values are 4mA, 8mA, 12mA, 16mA

            public byte Cbus0;	                        // Cbus Mux control
            public byte Cbus1;	                        // Cbus Mux control
            public byte Cbus2;	                        // Cbus Mux control
            public byte Cbus3;	                        // Cbus Mux control
            public byte Cbus4;	                        // Cbus Mux control
            public byte Cbus5;    	                    // Cbus Mux control
            public byte Cbus6;	                        // Cbus Mux control

            public byte InvertTXD;	                    // non-zero if invert TXD
            public byte InvertRXD;	                    // non-zero if invert RXD
            public byte InvertRTS;	                    // non-zero if invert RTS
            public byte InvertCTS;	                    // non-zero if invert CTS
            public byte InvertDTR;	                    // non-zero if invert DTR
            public byte InvertDSR;	                    // non-zero if invert DSR
            public byte InvertDCD;	                    // non-zero if invert DCD
            public byte InvertRI;	                    // non-zero if invert RI

            public byte BCDEnable;	                    // Enable battery charger detection
            public byte BCDForceCbusPWREN;		        // asserts the power enable signal on CBUS when charging port detected
            public byte BCDDisableSleep;		        // forces the device never to enter sleep mode

            public UInt16 I2CSlaveAddress;		        // Slave address when used in I2C mode
            public UInt32 I2CDeviceId;		            // Device ID when used in I2C mode
            public byte I2CDisableSchmitt;		        // Disable I2C Schmitt Trigger

            public byte FT1248Cpol;		                // FT1248 clock polarity - clock idle high (1) or clock idle low (0)
            public byte FT1248Lsb;		                // FT1248 data is LSB (1) or MSB (0)
            public byte FT1248FlowControl;		        // FT1248 flow control enable

            public byte RS485EchoSuppress;
            public byte PowerSaveEnable;

            public byte DriverType;
        };

        /// <summary>
        /// Native entry points of the FTD2XX driver library. Device handles are carried as UInt32,
        /// and this class treats 0 as no open handle.
        /// </summary>
        [DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
        private static extern FT_STATUS FT_ListDevices(ref UInt32 pvArg1, ref UInt32 pvArg2, UInt32 dwFlags);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetComPortNumber")]
        private static extern FT_STATUS FT_GetComPortNumber(UInt32 ftHandle, ref Int64 ComPortNumber);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Open")]
        private static extern FT_STATUS FT_Open(UInt32 uiPort, ref UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Close")]
        private static extern FT_STATUS FT_Close(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_CyclePort")]
        private static extern FT_STATUS FT_CyclePort(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_EEPROM_Read")]
        private static extern FT_STATUS FT_EEPROM_Read(UInt32 ftHandle, IntPtr eepromData,
            UInt32 eepromDataSize, Byte[] Manufacture, Byte[] ManufactureID, Byte[] Description, Byte[] SerialNumber);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_EEPROM_Program")]
        private static extern FT_STATUS FT_EEPROM_Program(UInt32 ftHandle, IntPtr eepromData,
            UInt32 eepromDataSize, Byte[] Manufacture, Byte[] ManufactureID, Byte[] Description, Byte[] SerialNumber);

        /// <summary>
        /// set_ADuCchip_mode takes the status of this read-back call, not of the write before it,
        /// as the result of each step.
        /// </summary>
        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetBitMode")]
        private static extern FT_STATUS FT_GetBitMode(UInt32 ftHandle, ref Byte pucMode);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBitMode")]
        private static extern FT_STATUS FT_SetBitMode(UInt32 ftHandle, Byte ucMask, Byte ucEnable);

        /// <summary>
        /// The value 999 means no device was found, and seek_FTDIchip returns it when nothing
        /// matches. UpdateAnalogboardFW keeps the index it found here so that its finally block can
        /// reopen the same device.
        /// </summary>
        private UInt32 uiPort = 999;
        /// <summary>
        /// Answer text of the command in flight. RxStringProcess appends to it on the serial event
        /// thread, and it is cleared at the start of each timed send.
        /// </summary>
        private string current_cmd_answer = "";
        /// <summary>
        /// Raw text of the latest DataReceived chunk, rebuilt on each event.
        /// </summary>
        private string SerialIn = "";
        /// <summary>
        /// HART transport for HARTWIRE units. It and StingrayCommport are set up on the same port
        /// name, so this class closes one before it opens the other.
        /// </summary>
        StingrayHartPortAPI.StingrayHartPort StingrayHartport = new StingrayHartPortAPI.StingrayHartPort();
        private StingrayHartPort.COM_RX_STATUS hart_status;
        /// <summary>
        /// Plain serial port, used for text commands and for both bootloaders.
        /// </summary>
        private SerialPort StingrayCommport = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Reply of the latest HART Com_Send, as a string of two-digit hex pairs that the HART
        /// routines split into bytes.
        /// </summary>
        private string hart_portdata = "";
        private double hart_time_ms;
        /// <summary>
        /// Answer timeout for the serial waits. Its Elapsed handler runs on a pool thread and
        /// clears communicate_well, which ends the spin in UartSendCmd_Single.
        /// </summary>
        private System.Timers.Timer mytimer = new System.Timers.Timer();

        /// <summary>
        /// Reports progress in percent, 0 to 100, with true as the user state. It is raised
        /// synchronously, so handlers run on the thread that is doing the update.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        private void OnChanged(ProgressChangedEventArgs args)
        {
            // The null check keeps an update without subscribers from throwing.
            if (ProgressChanged != null) ProgressChanged(this, args);
        }
        private void CurrentProgressValue(int Percent, Object state)
        {
            OnChanged(new ProgressChangedEventArgs(Percent, state));
        }

        public FWupdateAPI()
        {

        }

        /// <summary>
        /// Prepares the ports for one unit and returns a model string: the unit's own answer when
        /// type is UNKNOWN, otherwise the name of the type. It must run before
        /// FwVersionToUpdateReading and FirmwareUpdate, which read wireType.
        /// </summary>
        public string Init(string comport, WIRE_TYPE type = WIRE_TYPE.UNKNOWN)
        {
            string model_info = "";
            // AutoReset stays on, but OnTimedEvent disables the timer at its first tick, so each
            // wait gets exactly one timeout.
            mytimer.AutoReset = true;
            mytimer.Elapsed += OnTimedEvent;
            // UNKNOWN asks the unit itself. When ModelReading gets an answer it sets wireType and
            // closes the port it used.
            if (type == WIRE_TYPE.UNKNOWN)
                model_info = ModelReading(comport);
            else
            {
                // With a known type nothing is sent. Only the port object that matches the type is
                // configured.
                wireType = type;
                model_info = type.ToString();
                if (type == WIRE_TYPE.HARTWIRE)
                    StingrayHartport.ConfigHartPort(comport);
                else
                    ConfigStingrayUart(comport);
            }
            return model_info;
        }

        /// <summary>
        /// Geometry of the main-board chip as reported by readInfo_KLchip: vector table addresses,
        /// memory block bounds, and erase and write block sizes. erase_KLchip and program_KLchip
        /// read these values, so readInfo_KLchip has to succeed before them in the same run.
        /// </summary>
        private string KLChipInfo = "";
        private UInt32 KLChip_NewVectTblStart, KLChip_OrgVectTblStart, KLChip_memBlock;
        private UInt32[] KLChip_memStart, KLChip_memEnd;
        private UInt32 KLChip_eraseBlockSize, KLChip_writeBlockSize;

        /// <summary>
        /// Reads the firmware versions carried in the file names of a zip without talking to the
        /// unit. The analog version comes from the .hex name; only SIXTWELVEWIRE units get a main
        /// version, from the .srec name, and the other types get an empty string. The temp folder
        /// is removed again at the end.
        /// </summary>
        public void FwVersionToUpdateReading(string zipfile, out string analogVersion, out string mainVersion)
        {
            // The folder name is the zip name minus its last three characters, taken after the
            // last backslash. @"C:\fw\pack.zip" becomes "pack.", so the folder is the temp path
            // plus "pack.".
            string folderName = zipfile.Remove(zipfile.Length - 3, 3);
            folderName = folderName.Substring(folderName.LastIndexOf(@"\") + 1);

            string rootPath = System.IO.Path.GetTempPath() + folderName;

            // An existing folder is emptied first, because ZipFile.ExtractToDirectory throws when
            // a file it would write already exists.
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }//假如没有此文件夹，则创建   
            else
            {
                DeleteFilesInFolder(rootPath);
            }

            ZipFile.ExtractToDirectory(zipfile, rootPath);

            System.IO.DirectoryInfo root = new DirectoryInfo(rootPath);
            // When the zip holds several .hex files, the last one listed wins.
            foreach (System.IO.FileInfo file in root.GetFiles("*.hex"))
            {
                fileName = file.Name;
            }
            // The version is the text between the last lower-case "v" and ".hex", so
            // "abc_v1.2.3.hex" gives "1.2.3". If the name has no "v", LastIndexOf gives -1 and the
            // start becomes 0, so "fw123.hex" gives "fw123".
            analogVersion = fileName.Substring(fileName.LastIndexOf("v") + 1, fileName.IndexOf(".hex") - fileName.LastIndexOf("v") - 1);

            foreach (System.IO.FileInfo file in root.GetFiles("*.srec"))
            {
                fileName = file.Name;
            }

            // Same rule on the .srec name, but only SIXTWELVEWIRE units have a main board to
            // update.
            if (wireType == WIRE_TYPE.SIXTWELVEWIRE)
                mainVersion = fileName.Substring(fileName.LastIndexOf("v") + 1, fileName.IndexOf(".srec") - fileName.LastIndexOf("v") - 1);
            else
                mainVersion = string.Empty;

            // Directory.Delete without the recursive flag needs an empty folder, and
            // DeleteFilesInFolder removes only files, not subfolders.
            DeleteFilesInFolder(rootPath);
            Directory.Delete(rootPath);
        }

        /// <summary>
        /// Probes the unit on comm. It first tries the plain serial port at 9600 baud with "?XU";
        /// if that gets no proper answer, it tries the HART port. It sets wireType from the answer
        /// and returns the answer text, or "unknown" when neither path answers.
        /// </summary>
        private string ModelReading(string comm)
        {
            string model_info = "unknown";
            try
            {
                ConfigStingrayUart(comm);
                // Both port objects can use the same port name, so the HART one is closed before
                // the serial one is opened.
                if (StingrayHartport.IsOpen) StingrayHartport.Close();
                if (!StingrayCommport.IsOpen)
                    StingrayCommport.Open();


                // Text mode with CR LF. The answer must contain "!XU", and the wait ends after 20
                // characters or 1000 ms, since a non-zero length selects the length rule.
                AppendtoSend = AppendType.AppendCRLF;
                strSendType = STRTOSEND_TYPE.STRING_SEND;
                strReceiveType = STRTORECEIVE_TYPE.STRING_DISPLAY;
                UartSendCmd_Single("?XU", "!XU", 20, 1000, 1);
                // One more try on failure, so the serial probe gets two chances before the HART
                // path is taken.
                if (!communicate_well)
                    UartSendCmd_Single("?XU", "!XU", 20, 1000, 1);
                if (communicate_well)
                {
                    model_info = current_cmd_answer;
                    // Regex.Split with a capturing group keeps each "-" as its own element, and
                    // the count of 5 stops after four splits. For "A-B-C-D-1E-F" the array is A,
                    // -, B, -, C, -, D, -, 1E-F, so index 8 holds the rest after the fourth dash
                    // and its first character is the wire digit.
                    Regex regex = new Regex(@"(-)");
                    string[] splitedstring;
                    splitedstring = regex.Split(model_info, 5);
                    string wire_digit = splitedstring[8].Substring(0, 1);
                    // Digit 0 gives TWOWIRE, 1 or 2 gives SIXTWELVEWIRE, and 3 gives FOURWIRE. Any
                    // other digit throws; the catch below turns that into a return of the raw
                    // answer, with wireType left as it was.
                    if (wire_digit == "0")
                        wireType = WIRE_TYPE.TWOWIRE;
                    else if (wire_digit == "1" || wire_digit == "2")
                        wireType = WIRE_TYPE.SIXTWELVEWIRE;
                    else if (wire_digit == "3")
                        wireType = WIRE_TYPE.FOURWIRE;
                    else
                        throw new Exception("Can not recognize the unit!");
                    if (StingrayCommport.IsOpen) StingrayCommport.Close();
                }
                else
                {
                    // No good answer on the plain serial port, so the same query goes out through
                    // the HART port. Only an OK status there marks the unit as HARTWIRE.
                    if (StingrayCommport.IsOpen) StingrayCommport.Close();
                    StingrayHartport.ConfigHartPort(comm);
                    StingrayHartport.Open();
                    hart_status = StingrayHartport.Com_Send("?XU", out hart_portdata, out hart_time_ms);
                    if (hart_status == StingrayHartPort.COM_RX_STATUS.OK)
                    {
                        model_info = hart_portdata;
                        wireType = WIRE_TYPE.HARTWIRE;
                    }
                    else
                        throw new Exception("Unit no response, please check the serial port and baudrate!\n");
                    StingrayHartport.Close();
                }
            }
            catch (Exception)
            {
                // Every failure lands here, including an answer with fewer than four dashes, which
                // puts index 8 out of range. The method returns "unknown" if nothing was read, or
                // the raw serial answer otherwise.
                return model_info;
            }
            return model_info;
        }

        /// <summary>
        /// Timeout handler. Clearing communicate_well ends whichever wait loop is spinning, and
        /// stopping the timer makes it fire only once per wait.
        /// </summary>
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            communicate_well = false;
            mytimer.Enabled = false;
        }

        /// <summary>
        /// Runs on a serial-port thread for each DataReceived event, or from PollReceived. It reads
        /// every byte waiting at that moment and hands the bytes on as text.
        /// </summary>
        private void DataReceivedHandler(
                    object sender,
                    SerialDataReceivedEventArgs e)
        {
            SerialIn = null;
            try
            {
                if (StingrayCommport.BytesToRead > 0)
                {
                    // Each byte becomes the char with the same code, 0 to 255, so the string
                    // carries the raw bytes. Later readers cast the chars back to byte to get
                    // them.
                    Byte[] readdata = new Byte[StingrayCommport.BytesToRead];
                    Int32 readdataLength = StingrayCommport.Read(readdata, 0, readdata.Length);
                    for (int i = 0; i < readdataLength; i++) SerialIn += (char)readdata[i];
                    // RxStringProcess decides, from the current receive mode and wanted length,
                    // how the chunk is added to current_cmd_answer.
                    RxStringProcess(SerialIn);
                }
            }
            catch (Exception)
            {
                // A failed read ends the wait of the command as not answered.
                communicate_well = false;
            }
        }

        // Mono never raises DataReceived, so there the wait loops hand waiting bytes to the handler.
        private static readonly bool onMono = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// The handler never reads its event arguments, so null is passed.
        /// </summary>
        private void PollReceived()
        {
            if (onMono && StingrayCommport.IsOpen && StingrayCommport.BytesToRead > 0)
                DataReceivedHandler(StingrayCommport, null);
        }

        /// <summary>
        /// Deletes the files directly inside dir and ignores any that fail to delete. Subfolders
        /// and their contents are left in place.
        /// </summary>
        private void DeleteFilesInFolder(string dir)
        {
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(d);
                        // File.Delete refuses read-only files, so the attribute is reset first.
                        // The test looks for "ReadOnly" in the attribute names.
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = FileAttributes.Normal;
                        File.Delete(d);
                    }
                    catch
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Full update from a zip. It unpacks the zip the same way as FwVersionToUpdateReading and
        /// writes the .hex image to the analog board, through the HART path for HARTWIRE units.
        /// After a 2 s pause, SIXTWELVEWIRE units also get the .srec image on the main board. The
        /// temp folder is removed whether or not the update succeeds.
        /// </summary>
        public void FirmwareUpdate(string Commport, string zipFile)
        {
            string folderName = zipFile.Remove(zipFile.Length - 3, 3);
            folderName = folderName.Substring(folderName.LastIndexOf(@"\") + 1);

            string rootPath = System.IO.Path.GetTempPath() + folderName;

            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }//假如没有此文件夹，则创建   
            else
            {
                DeleteFilesInFolder(rootPath);
            }

            ZipFile.ExtractToDirectory(zipFile, rootPath);

            System.IO.DirectoryInfo root = new DirectoryInfo(rootPath);
            foreach (System.IO.FileInfo file in root.GetFiles("*.hex"))
            {
                fileName = file.Name;
            }
            // Full paths are kept because the update routines read the files by path.
            analogFile = Path.Combine(rootPath, fileName);

            foreach (System.IO.FileInfo file in root.GetFiles("*.srec"))
            {
                fileName = file.Name;
            }
            mainFile = Path.Combine(rootPath, fileName);

            try
            {
                if (wireType == WIRE_TYPE.HARTWIRE)
                    UpdateHARTboardFW(Commport, analogFile);
                else
                    UpdateAnalogboardFW(Commport, analogFile);

                // Two seconds between the analog and main board updates, in addition to the waits
                // in UpdateAnalogboardFW's finally block.
                Thread.Sleep(2000);

                if (wireType == WIRE_TYPE.SIXTWELVEWIRE)
                    UpdateMainboardFW(Commport, mainFile);
            }
            catch (Exception e)
            {
                // Only the message survives the rethrow. The inner exception's type and stack are
                // not kept.
                throw new Exception(e.Message);
            }
            finally
            {
                DeleteFilesInFolder(rootPath);
                Directory.Delete(rootPath);
            }
        }

        /// <summary>
        /// Sets 9600 baud, 8 data bits, no parity, one stop bit, no handshake, and 2 s read and
        /// write timeouts. The port is closed first because SerialPort refuses a new PortName while
        /// open.
        /// </summary>
        private void ConfigStingrayUart(string stingraycommport)
        {
            if (StingrayCommport.IsOpen) StingrayCommport.Close();
            StingrayCommport.BaudRate = 9600;
            StingrayCommport.PortName = stingraycommport;
            StingrayCommport.Parity = Parity.None;
            StingrayCommport.StopBits = StopBits.One;
            StingrayCommport.DataBits = 8;
            StingrayCommport.Handshake = Handshake.None;
            StingrayCommport.ReadTimeout = 2000;
            StingrayCommport.WriteTimeout = 2000;
            StingrayCommport.WriteBufferSize = 128;
            StingrayCommport.ReadBufferSize = 128;
            if (!onMono) StingrayCommport.ReceivedBytesThreshold = 1; // not implemented by Mono, where 1 is the default anyway
            // From here on, received bytes reach DataReceivedHandler and through it
            // current_cmd_answer.
            StingrayCommport.DataReceived += DataReceivedHandler;
        }

        /// <summary>
        /// Appends a received chunk to current_cmd_answer: as hex text made from its bytes in hex
        /// mode, or unchanged in string mode. With a wanted length, chunks are added only while the
        /// answer is still shorter. A chunk is added whole, so the answer can grow past the wanted
        /// length, and later chunks are dropped.
        /// </summary>
        private void RxStringProcess(string rx)
        {
            if (strReceiveType == STRTORECEIVE_TYPE.HEX_DISPLAY)
            {
                // Chars go back to their byte values, since the handler made one char per byte,
                // and are then shown as hex text.
                string rx_hex = DataPacketTrans.BytesToString(Array.ConvertAll(rx.ToCharArray(), c => (byte)c));
                if (desired_answer_bytes_length == 0)//receive mode immediately
                {
                    current_cmd_answer += rx_hex;
                }
                else if (current_cmd_answer.Length < desired_answer_bytes_length)
                {
                    current_cmd_answer += rx_hex;
                }
            }
            else
            {
                if (desired_answer_bytes_length == 0)
                {
                    current_cmd_answer += rx;
                }
                else if (current_cmd_answer.Length < desired_answer_bytes_length)
                {
                    current_cmd_answer += rx;
                }
            }
        }

        /// <summary>
        /// Writes one command without waiting for an answer, opening the port first if needed. An
        /// empty or null command sends nothing and leaves the port as it is.
        /// </summary>
        private void UartSendCmd_Single(string cmd)
        {
            if (cmd != "" && cmd != null)
            {
                try
                {
                    if (!StingrayCommport.IsOpen)
                        StingrayCommport.Open();
                    if (strSendType == STRTOSEND_TYPE.HEX_SEND)
                    {
                        // The spaces only make the literals readable, so "07 0E 05 ..." and
                        // "070E05..." send the same bytes.
                        string TxStr = cmd.Replace(" ", "");
                        byte[] sendbyte = DataPacketTrans.StringToBytes(TxStr);
                        StingrayCommport.Write(sendbyte, 0, sendbyte.Length);
                    }
                    else
                    {
                        // String mode sends the text followed by the terminator that AppendtoSend
                        // selects; AppendNothing falls to the default case and adds nothing.
                        string appendchar = "";
                        switch (AppendtoSend)
                        {
                            case AppendType.AppendCR:
                                appendchar = "\r";
                                break;
                            case AppendType.AppendLF:
                                appendchar = "\n";
                                break;
                            case AppendType.AppendCRLF:
                                appendchar = "\r\n";
                                break;
                            default:
                                break;
                        }
                        StingrayCommport.Write(cmd + appendchar);
                    }
                }
                catch(Exception exc)
                {
                    // Any open or write error is rethrown with its message only.
                    throw new Exception(exc.Message);
                }
            }
        }

        /// <summary>
        /// Sends cmd and blocks until the answer is complete or ms milliseconds pass, then checks
        /// it. With a non-empty answer_check, the exchange is good only if the answer contains that
        /// text. With an empty answer_check, communicate_well only tells whether the wait ended
        /// before the timer did.
        /// </summary>
        private void UartSendCmd_Single(string cmd, string answer_check, int answer_length, int ms)
        {
            try
            {
                // The answer is cleared and the flag raised before the write, so a reply that
                // arrives while Write is still returning is neither wiped nor missed.
                current_cmd_answer = "";
                communicate_well = true;
                desired_answer_bytes_length = answer_length;
                UartSendCmd_Single(cmd);
                // The timer is armed after the write, so the time limit counts from the end of the
                // write.
                mytimer.Interval = ms;
                mytimer.Enabled = true;

                // String mode with no wanted length waits until a carriage return shows up
                // anywhere in the answer.
                if (desired_answer_bytes_length == 0 && strReceiveType == STRTORECEIVE_TYPE.STRING_DISPLAY)
                {
                    while (communicate_well)
                    {
                        PollReceived();
                        if (current_cmd_answer.Contains("\r"))
                            break;
                    }
                }
                else if (desired_answer_bytes_length == 0 && strReceiveType == STRTORECEIVE_TYPE.HEX_DISPLAY)
                {
                    // Hex receive with no wanted length leaves at once while the answer is still
                    // empty. If text has already arrived, the loop runs until the timer clears the
                    // flag.
                    while (communicate_well)
                    {
                        PollReceived();
                        if (current_cmd_answer == "")
                            break;
                    }
                }
                else
                {
                    // Length rule. erase_flash, for example, wants 1 character, so its wait ends
                    // as soon as any chunk has landed, or at the timeout.
                    while (communicate_well)
                    {
                        PollReceived();
                        if (current_cmd_answer.Length >= desired_answer_bytes_length)
                            break;
                    }
                }
                // Stopped here so a late tick cannot clear the flag of the next exchange.
                mytimer.Enabled = false;

                // The answer only has to contain answer_check somewhere, so an echo or extra bytes
                // around it do not matter.
                if (answer_check != "")
                {
                    if (current_cmd_answer != "" && current_cmd_answer.IndexOf(answer_check) >= 0)
                        communicate_well = true;
                    else
                        communicate_well = false;
                }
            }
            catch(Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// Retries the exchange up to max_times and stops at the first success. communicate_well
        /// holds the last outcome; a max_times of 0 sends nothing and leaves it false.
        /// </summary>
        private void UartSendCmd_Single(string cmd, string answer_check, int answer_length, int ms, int max_times)
        {
            communicate_well = false;
            for (int i = 0; i < max_times; i++)
            {
                UartSendCmd_Single(cmd, answer_check, answer_length, ms);
                if (communicate_well)
                    break;
            }
        }

        private void FtdiProgram(string Commport)
        {
            string info = "";
            try
            {
                if (ftHandle == 0)
                {
                    uiPort = seek_FTDIchip(Int64.Parse(Commport.Replace("COM", "")));
                    if (uiPort == 999)
                        throw new Exception(Commport + " port doesn't contain a FTDI chip. Please choose the right CommPort!\n");
                    ftStatus = FT_Open(uiPort, ref ftHandle);
                    if (ftStatus != FT_STATUS.FT_OK)
                        throw new Exception("Can't connect the FTDI chip @" + Commport + ". Please check the Unit!\n");
                }
                ftStatus = config_FTDI_CBus(ftHandle, 8, 8, 8, 8, out info);
                if (ftStatus != FT_STATUS.FT_OK)
                    throw new Exception("Can't config FTDI CBUS option. Please check the Unit!\n");

                ftStatus = FT_CyclePort(ftHandle);
                if (ftStatus == FT_STATUS.FT_OK)
                {
                    UTIL.UTIL.delay_ms(2000);
                    FT_Close(ftHandle);
                }
                else
                    throw new Exception("FTDI chip has been updated but can't be recycled. Please reconnect the USB cable!\n");

                for (int i = 0; i < 10; i++)
                {
                    UTIL.UTIL.delay_ms(1000);
                    uiPort = seek_FTDIchip(Int64.Parse(Commport.Replace("COM", "")));
                    if (uiPort != 999)
                        break;
                }
                if (uiPort == 999)
                {
                    Commport = "";
                    throw new Exception("  FTDI chip has been updated, but refresh the serial port is failed.\n");
                }
            }
            catch (Exception exc)
            {
                throw new Exception("FTDI program fail. " + exc.Message);
            }
            finally
            {
                if (ftHandle != 0)
                {
                    FT_Close(ftHandle);
                    ftHandle = 0;
                }
            }
        }

        private void FtdiDefault(string Commport)
        {
            string info = "";
            try
            {
                if (ftHandle == 0)
                {
                    uiPort = seek_FTDIchip(Int64.Parse(Commport.Replace("COM", "")));
                    if (uiPort == 999)
                        throw new Exception(Commport + " port doesn't contain a FTDI chip. Please choose the right CommPort!\n");
                    ftStatus = FT_Open(uiPort, ref ftHandle);
                    if (ftStatus != FT_STATUS.FT_OK)
                        throw new Exception("Can't connect the FTDI chip @" + Commport + ". Please check the Unit!\n");
                }
                ftStatus = config_FTDI_CBus(ftHandle, 0, 0, 0, 0, out info);
                if (ftStatus != FT_STATUS.FT_OK)
                    throw new Exception("Can't config FTDI CBUS option. Please check the Unit!\n");

                ftStatus = FT_CyclePort(ftHandle);
                if (ftStatus == FT_STATUS.FT_OK)
                {
                    UTIL.UTIL.delay_ms(2000);
                    FT_Close(ftHandle);
                }
                else
                    throw new Exception("FTDI chip has been updated but can't be recycled. Please reconnect the USB cable!\n");

                for (int i = 0; i < 10; i++)
                {
                    UTIL.UTIL.delay_ms(1000);
                    uiPort = seek_FTDIchip(Int64.Parse(Commport.Replace("COM", "")));
                    if (uiPort != 999)
                        break;
                }
                if (uiPort == 999)
                {
                    Commport = "";
                    throw new Exception("  FTDI chip has been updated, but refresh the serial port is failed.\n");
                }
            }
            catch (Exception exc)
            {
                throw new Exception("FTDI recover fail. " + exc.Message);
            }
            finally
            {
                if (ftHandle != 0)
                {
                    FT_Close(ftHandle);
                    ftHandle = 0;
                }
            }
        }

        /// <summary>
        /// Finds the driver index of the device whose COM port number equals comport. It returns
        /// 999 when the list call fails, the list is empty or nothing matches. Each device is
        /// opened only long enough to ask for its COM number.
        /// </summary>
        private UInt32 seek_FTDIchip(Int64 comport)
        {
            FT_STATUS ftS = FT_STATUS.FT_OTHER_ERROR;
            UInt32 ftH = 0;
            UInt32 ftfindPort = 999;
            UInt32 numDevs = 0;
            UInt32 Flags = 0;

            // Only numDevs is used after this call; it bounds the index loop below.
            ftS = FT_ListDevices(ref numDevs, ref Flags, 0x80000000);
            if (ftS != FT_STATUS.FT_OK || numDevs == 0)
                return ftfindPort;

            Int64 comP = 0;
            // Indexes run from 0 to numDevs - 1. The matching index is what FT_Open later receives
            // as uiPort.
            for (UInt32 uiDev = 0; uiDev < numDevs; uiDev++)
            {
                ftS = FT_Open(uiDev, ref ftH);
                if (ftS == FT_STATUS.FT_OK)
                {
                    ftS = FT_GetComPortNumber(ftH, ref comP);
                    if (comP == comport)
                    {
                        ftfindPort = uiDev;
                        ftS = FT_Close(ftH);
                        break;
                    }
                }
                // Closes a device that did not match. A matching one was already closed above, and
                // the loop was left.
                if (ftH != 0)
                    ftS = FT_Close(ftH);
            }
            return ftfindPort;
        }

        private FT_STATUS config_FTDI_CBus(UInt32 ftHandle, byte cbus0, byte cbus1, byte cbus2, byte cbus3, out string info)
        {
            FT_STATUS ftS = FT_STATUS.FT_OTHER_ERROR;
            info = "";

            byte[] manu = new byte[32];
            byte[] manuId = new byte[16];
            byte[] desc = new byte[64];
            byte[] serl = new byte[16];

            FT_EEPROM_HEADER inEeh = new FT_EEPROM_HEADER();
            inEeh.deviceType = 0x09;//default: 0x09: FT_DEVICE_X_SERIES
            FT_XSERIES_DATA inEep = new FT_XSERIES_DATA();
            inEep.common = inEeh;

            int size = Marshal.SizeOf(inEep);
            IntPtr addr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(inEep, addr, false);

            ftS = FT_EEPROM_Read(ftHandle, addr, (UInt32)size, manu, manuId, desc, serl);
            if (ftS != FT_STATUS.FT_OK)
            {
                info = "  Read FTDI chip EEPROM is failed.\n";
                return ftS;
            }
            info = "  Read FTDI chip EEPROM is successful.\n";

            inEep = (FT_XSERIES_DATA)Marshal.PtrToStructure(addr, typeof(FT_XSERIES_DATA));
            info = info + "  Org: CBUS0=0x" + inEep.Cbus0.ToString("X2") + "; CBUS1=0x" + inEep.Cbus1.ToString("X2") + "; CBUS2=0x" + inEep.Cbus2.ToString("X2") + "; CBUS3=0x" + inEep.Cbus3.ToString("X2") + ".\n";
            if (inEep.Cbus0 == cbus0 && inEep.Cbus1 == cbus1 && inEep.Cbus2 == cbus2 && inEep.Cbus3 == cbus3)
            {
                info = info + "  FTDI CBUS option has been programmed.\n";
                return ftS;
            }
            inEep.Cbus0 = cbus0;
            inEep.Cbus1 = cbus1;
            inEep.Cbus2 = cbus2;
            inEep.Cbus3 = cbus3;
            info = info + "  New: CBUS0=0x" + inEep.Cbus0.ToString("X2") + "; CBUS1=0x" + inEep.Cbus1.ToString("X2") + "; CBUS2=0x" + inEep.Cbus2.ToString("X2") + "; CBUS3=0x" + inEep.Cbus3.ToString("X2") + ".\n";

            Marshal.StructureToPtr(inEep, addr, false);
            ftS = FT_EEPROM_Program(ftHandle, addr, (UInt32)size, manu, manuId, desc, serl);
            if (ftS != FT_STATUS.FT_OK)
            {
                info = info + "  Program FTDI chip EEPROM is failed.\n";
                return ftS;
            }
            info = info + "  Program FTDI chip EEPROM is successful.\n";

            return ftS;
        }

        /// <summary>
        /// Sets the analog chip's mode through FT_SetBitMode. Download mode writes 0xF4, 0xF0 and
        /// 0xF4; normal mode writes 0xFC, 0xF8, 0xFC and then 0x00, with 10 ms between steps. Each
        /// write is followed by a bit mode read, and a failed read ends the sequence with
        /// FT_OTHER_ERROR and a failure text in info.
        /// </summary>
        private FT_STATUS set_ADuCchip_mode(UInt32 ftHandle, bool download_mode, out string info)
        {
            FT_STATUS ftS = FT_STATUS.FT_OTHER_ERROR;
            Byte bit_val = 0;
            Byte org_bit_val = 0;
            if (download_mode)
                bit_val = 0xF4;
            else
                bit_val = 0xFC;
            // ftS is overwritten by the FT_GetBitMode status on the next line, so that status
            // alone decides whether the step passed.
            ftS = FT_SetBitMode(ftHandle, bit_val, 0x20);
            ftS = FT_GetBitMode(ftHandle, ref org_bit_val);
            if (ftS != FT_STATUS.FT_OK)
            {
                if (download_mode)
                    info = "  ADuC chip enter into Download mode is failed.\n";
                else
                    info = "  ADuC chip enter into Normal mode is failed.\n";
                ftS = FT_STATUS.FT_OTHER_ERROR;
                return ftS;
            }
            UTIL.UTIL.delay_ms(10);
            if (download_mode)
                bit_val = 0xF0;
            else
                bit_val = 0xF8;
            ftS = FT_SetBitMode(ftHandle, bit_val, 0x20);
            ftS = FT_GetBitMode(ftHandle, ref org_bit_val);
            if (ftS != FT_STATUS.FT_OK)
            {
                if (download_mode)
                    info = "  ADuC chip enter into Download mode is failed.\n";
                else
                    info = "  ADuC chip enter into Normal mode is failed.\n";
                ftS = FT_STATUS.FT_OTHER_ERROR;
                return ftS;
            }
            UTIL.UTIL.delay_ms(10);
            if (download_mode)
                bit_val = 0xF4;
            else
                bit_val = 0xFC;
            ftS = FT_SetBitMode(ftHandle, bit_val, 0x20);
            ftS = FT_GetBitMode(ftHandle, ref org_bit_val);
            if (ftS != FT_STATUS.FT_OK)
            {
                if (download_mode)
                    info = "  ADuC chip enter into Download mode is failed.\n";
                else
                    info = "  ADuC chip enter into Normal mode is failed.\n";
                ftS = FT_STATUS.FT_OTHER_ERROR;
                return ftS;
            }
            UTIL.UTIL.delay_ms(10);
            if (!download_mode)
            {
                bit_val = 0x00;
                ftS = FT_SetBitMode(ftHandle, bit_val, 0x20);
                ftS = FT_GetBitMode(ftHandle, ref org_bit_val);
                if (ftS != FT_STATUS.FT_OK)
                {
                    info = "  ADuC chip enter into Normal mode is failed.\n";
                    ftS = FT_STATUS.FT_OTHER_ERROR;
                    return ftS;
                }
            }
            if (download_mode)
                info = "  ADuC chip enter into Download mode is successful.\n";
            else
                info = "  ADuC chip enter into Normal mode is successful.\n";
            return ftS;
        }

        /// <summary>
        /// Sends the one-byte frame 08 up to five times, allowing 1 s and waiting for 24 answer
        /// characters each time. It succeeds once the hex answer contains "ADuCM361" in hex form.
        /// On success, info shows the answer turned back into text.
        /// </summary>
        private bool sync_ADuCchip(out string info)
        {
            bool final_ret = false;
            string cmd = "08";
            string desired_str = "ADuCM361";
            string desired_hex_str = DataPacketTrans.StringToHexString(desired_str);
            desired_answer_bytes_length = 24;
            UartSendCmd_Single(cmd, desired_hex_str, desired_answer_bytes_length, 1000, 5);
            if (communicate_well)
            {
                info = "  Synchronization is successful. Received: " + DataPacketTrans.HexStringToString(current_cmd_answer);
                final_ret = true;
            }
            else
                info = "  Synchronization is failed.\n";
            return final_ret;
        }

        /// <summary>
        /// Erases flash through the analog bootloader; info counts 512-byte pages. The frame is 07
        /// 0E 06 45 00, a 3-byte start address, a page count byte and a checksum, which is the
        /// negated sum of every byte after the first two. For (0x01E800, 1) the summed bytes 06 45
        /// 00 01 E8 00 01 give 0x135; the low byte 0x35 negated is 0xCB. Up to three tries of 8 s
        /// are allowed, each needing the byte 06 back.
        /// </summary>
        private bool erase_flash(UInt32 start_address, int page_num, out string info)
        {
            bool final_ret = false;
            string cmd = "07 0E 06 45 00";
            byte[] data_array = { 0x06 };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            byte chksum = 0;
            // Together with the 00 that ends the head, the address takes four bytes, so 0x01E800
            // is sent as 00 01 E8 00.
            cmd = cmd.Replace(" ", "") + start_address.ToString("X6") + page_num.ToString("X2");
            byte[] sendbytes = DataPacketTrans.StringToBytes(cmd);
            for (int i = 0; i < sendbytes.Length - 2; i++)
                chksum += sendbytes[i + 2];
            chksum = (byte)(0 - chksum);
            cmd += chksum.ToString("X2");
            UartSendCmd_Single(cmd, hex_string, desired_answer_bytes_length, 8000, 3);
            if (communicate_well)
            {
                // Start 0 with page count 0 is the mass-erase case. UpdateAnalogboardFW's call
                // with (0, 240) takes the page-count branch.
                if (start_address == 0 && page_num == 0)
                    info = "is successful.\n";
                else
                    info = page_num.ToString() + " pages of 512B is successful.\n";
                final_ret = true;
            }
            else
            {
                if (start_address == 0 && page_num == 0)
                    info = "  Mass Erase is failed.\n";
                else
                    info = "  Erase " + page_num.ToString() + " pages is failed.\n";
            }
            return final_ret;
        }

        private bool program_flash(string protect_address, string version_address, out string info)
        {
            bool final_ret = false;
            string cmd = "";
            string cmd_head = "07 0E";
            byte[] data_array = { 0x06 };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            string temp_string = "";
            byte chksum = 0, line_check_sum;
            int bytes_programmed = 0;
            int bytesHexToSend;
            UInt32 flash_add = 0, flash_segment = 0;
            int version_target_line = -1;

            if (File_Lines.Length == 1 && File_Lines[0] == "")
            {
                info = "  Program flash is failed: No programming file.\n";
                return final_ret;
            }
            if (File_Lines[File_Lines.Length - 1] != ":00000001FF")
            {
                info = "  Program flash is failed: Wrong HEX file format.\n";
                return final_ret;
            }

            int j;
            int line_count4k;
            if (protect_address != "000000")
            {
                for (j = 0; j < File_Lines.Length; j++)
                {
                    if (File_Lines[j].Substring(3, 4) == protect_address.Substring(2, 4))
                        break;
                }
                line_count4k = j + 1;
                for (; j < File_Lines.Length; j++)
                {
                    if (File_Lines[j].Substring(3, 4) == version_address.Substring(2, 4))
                        break;
                }
                version_target_line = j;//find version information line
            }
            else
                line_count4k = File_Lines.Length;
            for (j = 0; j < line_count4k - 2; j++)
            {
                temp_string = File_Lines[j].Replace(":", "");
                byte[] line_bytes = DataPacketTrans.StringToBytes(temp_string);
                line_check_sum = 0;
                for (int i = 0; i < line_bytes.Length - 1; i++) line_check_sum += line_bytes[i];
                line_check_sum = (byte)(0 - line_check_sum);
                if (line_check_sum != line_bytes[line_bytes.Length - 1])
                {
                    info = "  Program flash is failed: Wrong check_sum @ line " + j.ToString() + " of HEX file.\n";
                    return final_ret;
                }
                if (line_bytes[3] == 0)
                {
                    bytes_programmed += line_bytes[0];
                    bytesHexToSend = 5 + line_bytes[0];
                    flash_add = (UInt32)(flash_segment + ((line_bytes[1] << 8) + line_bytes[2]));
                    temp_string = temp_string.Substring(8, temp_string.Length - 10);
                    cmd = cmd_head.Replace(" ", "") + bytesHexToSend.ToString("X2") + "57" + flash_add.ToString("X8") + temp_string;
                    byte[] sendbytes = DataPacketTrans.StringToBytes(cmd);
                    chksum = 0;
                    for (int i = 0; i < sendbytes.Length - 2; i++) chksum += sendbytes[i + 2];
                    chksum = (byte)(0 - chksum);
                    cmd += chksum.ToString("X2");
                    UartSendCmd_Single(cmd, hex_string, desired_answer_bytes_length, 1000);
                    if (!communicate_well)
                        break;
                }
                else if (line_bytes[3] == 2)
                    flash_segment += (UInt32)(((line_bytes[4] << 8) + line_bytes[5]) << 4);
            }
            if (j == line_count4k - 2)
            {
                info = "  Program " + bytes_programmed.ToString() + "B flash is successful.\n";
                final_ret = true;
            }
            else
            {
                info = "  Program flash is failed: Flash address 0x" + flash_add.ToString("X6") + " can't be programmed.\n";
                return final_ret;
            }
            if (protect_address != "000000" && version_address != "")
            {
                final_ret = false;
                if (version_target_line == -1)
                {
                    info = info + "  Program Firmware version is failed.\n";
                    return final_ret;
                }
                bytesHexToSend = 17;
                temp_string = File_Lines[version_target_line].Replace(":", "").Substring(8, 24);
                cmd = cmd_head.Replace(" ", "") + bytesHexToSend.ToString("X2") + "5700" + version_address + temp_string;
                byte[] sendbytes = DataPacketTrans.StringToBytes(cmd);
                chksum = 0;
                for (int i = 0; i < sendbytes.Length - 2; i++) chksum += sendbytes[i + 2];
                chksum = (byte)(0 - chksum);
                cmd += chksum.ToString("X2");
                UartSendCmd_Single(cmd, hex_string, desired_answer_bytes_length, 1000);
                if (communicate_well)
                {
                    info = info + "  Program Firmware version is successful.\n";
                    final_ret = true;
                }
                else
                    info = info + "  Program Firmware version is failed.\n";
            }
            return final_ret;
        }

        /// <summary>
        /// Writes the HEX data records whose start address lies in start_address..end_address, one
        /// frame per record; 0 and 0 mean 0x000000..0x01FFFF. The first pass checks the records in
        /// range and keeps each as count, 8-digit full address and data. The second pass sends
        /// them, wants 06 back within 1 s, and throws at the first frame that gets no answer.
        /// </summary>
        private bool program_flash(UInt32 start_address, UInt32 end_address, out string info)
        {
            bool final_ret = false;
            string cmd_head = "07 0E";
            byte[] data_array = { 0x06 };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            string cmd = "";
            UInt32 flash_add = 0;
            string[] line_valid = new string[File_Lines.Length];
            string temp_string = "";
            byte line_check_sum = 0;
            int bytes_per_line;
            int bytes_programmed = 0;
            int validline_no = 0;
            UInt32 flash_segment = 0;
            byte chksum = 0;

            // A file given as "" leaves the one-empty-line marker. The last line must be exactly
            // the HEX end-of-file record, so a trailing blank line also fails.
            if (File_Lines.Length == 1 && File_Lines[0] == "")
            {
                info = "  Program flash is failed: No programming file.\n";
                return final_ret;
            }
            if (File_Lines[File_Lines.Length - 1] != ":00000001FF")
            {
                info = "  Program flash is failed: Wrong HEX file format.\n";
                return final_ret;
            }

            try
            {
                // 0 and 0 are replaced by the full default range.
                if (start_address == 0 && end_address == 0)
                {
                    start_address = 0x000000;
                    end_address = 0x01FFFF;
                }

                int j;
                for (j = 0; j < File_Lines.Length; j++)
                    line_valid[j] = "";

                for (j = 0; j < File_Lines.Length; j++)
                {
                    // Drops the leading ":". The bytes are then count, address high, address low,
                    // record type, data and checksum.
                    temp_string = File_Lines[j].Remove(0, 1);
                    byte[] line_bytes = DataPacketTrans.StringToBytes(temp_string);
                    if (line_bytes[3] == 0)
                    {
                        // Type 00 is a data record, and its full address is the running segment
                        // base plus its 16-bit offset. In the branches below, type 02 adds its
                        // value times 16 to the base, type 04 adds its value times 65536, and
                        // other types are skipped.
                        flash_add = (UInt32)(flash_segment + ((line_bytes[1] << 8) + line_bytes[2]));

                        // Only the first address of a record is tested against the range, so a
                        // record that starts inside the range is kept whole.
                        if (flash_add >= start_address && flash_add <= end_address)
                        {
                            // HEX checksum: the sum of all bytes except the last, negated, must
                            // equal the last byte. For :00000001FF, 00 00 00 01 sum to 01, and -01
                            // is FF. Only records in range are checked.
                            line_check_sum = 0;
                            for (int i = 0; i < line_bytes.Length - 1; i++) line_check_sum += line_bytes[i];
                            line_check_sum = (byte)(0 - line_check_sum);
                            if (line_check_sum != line_bytes[line_bytes.Length - 1])
                            {
                                info = "  Program flash is failed: Wrong check_sum @ line " + j.ToString() + " of HEX file.\n";
                                return final_ret;
                            }
                            // Stored form: the checksum is cut off, and the 4-digit address and
                            // 2-digit type are replaced by the 8-digit full address. A 16-byte
                            // record at offset E800 under base 0x10000 becomes "10", then
                            // "0001E800", then its 32 data digits.
                            line_valid[validline_no++] = temp_string.Remove(temp_string.Length - 2, 2).Remove(2, 6).Insert(2, flash_add.ToString("X8"));
                        }
                    }
                    else if (line_bytes[3] == 2)
                        flash_segment += (UInt32)(((line_bytes[4] << 8) + line_bytes[5]) << 4);
                    else if (line_bytes[3] == 4)
                        flash_segment += (UInt32)(((line_bytes[4] << 8) + line_bytes[5]) << 16);
                }
                // No record falls in the range, so nothing is sent and the step fails.
                if (validline_no == 0)
                {
                    info = "  Program flash is failed: No valid code for specified address.\n";
                    return final_ret;
                }

                progressMax = validline_no;
                for (j = 0; j < validline_no; j++)
                {
                    // The frame's count byte is the data length plus 5, which covers the byte 57
                    // and the four address bytes. A 16-byte record therefore gives 0x15, and the
                    // checksum then follows the rule in erase_flash.
                    bytes_per_line = Convert.ToInt32(line_valid[j].Substring(0, 2), 16);
                    bytes_programmed += bytes_per_line;
                    bytes_per_line += 5;
                    cmd = cmd_head.Replace(" ", "") + bytes_per_line.ToString("X2") + "57" + line_valid[j].Remove(0, 2);
                    byte[] sendbytes = DataPacketTrans.StringToBytes(cmd);
                    chksum = 0;
                    for (int i = 0; i < sendbytes.Length - 2; i++) chksum += sendbytes[i + 2];
                    chksum = (byte)(0 - chksum);
                    cmd += chksum.ToString("X2");
                    UartSendCmd_Single(cmd, hex_string, desired_answer_bytes_length, 1000);

                    // Progress fills 85 points above the 5 already shown. Up to 85 records jump
                    // straight to 90 percent; more records climb as (j+1)*85/count + 5. With 170
                    // records, the second one reports 6 percent.
                    if (validline_no <= 85)
                        progressValue = 85;
                    else
                        progressValue = (j + 1) * 85 / progressMax;
                    if (progressValue > progresslastValue)
                    {
                        progresslastValue = progressValue;
                        CurrentProgressValue(progressValue + 5, true);
                    }

                    // A frame that gets no 06 back aborts the whole write, and the catch below
                    // rethrows with the message only.
                    if (!communicate_well)
                        throw new Exception("Code write fail!");
                }
                // Reset so that the next programming step starts its progress from zero.
                progresslastValue = 0;
                if (j == validline_no && communicate_well)
                {
                    info = "  Program " + bytes_programmed.ToString() + "B flash is successful.\n";
                    final_ret = true;
                }
                else
                {
                    info = "  Program flash is failed: Flash address 0x" + line_valid[j].Substring(2, 8) + " can't be programmed.\n";
                    return final_ret;
                }
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
            return final_ret;
        }

        private bool verify_flash(out string info)
        {
            info = "";
            return false;
        }

        /// <summary>
        /// Sends the fixed frame 07 0E 05 52 00 00 00 01 A8 and wants 06 back within 1 s. Its last
        /// byte follows the checksum rule of erase_flash: 05 + 52 + 01 = 58, and negated that is
        /// A8.
        /// </summary>
        private bool software_reset(out string info)
        {
            bool final_ret = false;
            string cmd = "07 0E 05 52 00 00 00 01 A8";
            byte[] data_array = { 0x06 };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            UartSendCmd_Single(cmd.Replace(" ", ""), hex_string, desired_answer_bytes_length, 1000);
            if (communicate_well)
            {
                info = "  Software Reset is successful.\n";
                final_ret = true;
            }
            else
                info = "  Software Reset is failed.\n";
            return final_ret;
        }

        private bool program_run(out string info)
        {
            bool final_ret = false;
            string cmd = "07 0E 05 52 00 00 00 00 A9";
            byte[] data_array = { 0x06 };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            UartSendCmd_Single(cmd.Replace(" ", ""), hex_string, desired_answer_bytes_length, 1000);
            if (communicate_well)
            {
                info = "  Program Launch is successful.\n";
                final_ret = true;
            }
            else
                info = "  Program Launch is failed.\n";
            return final_ret;
        }

        /// <summary>
        /// Sends the single byte FC up to six times, allowing 30 ms each, and succeeds when the
        /// answer contains FC.
        /// </summary>
        private bool hookup_KLchip(out string info)
        {
            bool final_ret = false;
            string cmd = "FC";
            byte[] data_array = { 0xFC };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            for (int i = 0; i < 6; i++)
            {
                UartSendCmd_Single(cmd, hex_string, desired_answer_bytes_length, 30);
                if (communicate_well) break;
            }
            if (communicate_well)
            {
                info = "  Kinetis chip enter into Download mode is successful.\n";
                final_ret = true;
            }
            else
                info = "  Kinetis chip enter into Download mode is failed.\n";
            return final_ret;
        }

        /// <summary>
        /// Sends 51 with its CRC, waits up to 200 ms without checking the answer, and always
        /// returns true, so it can run in a finally block after a failure. With the 0xFFFF seed the
        /// CRC of 51 works out to AB24, so the frame is 51 AB 24.
        /// </summary>
        private bool unhook_KLchip(out string info)
        {
            UInt16 crc = 0;
            string cmd = "51";
            desired_answer_bytes_length = 0;
            CRC_ResetCRC(ref crc, 0xFFFF);
            CRC_AddByte(ref crc, Convert.ToByte(cmd, 16));
            cmd += crc.ToString("X4");
            UartSendCmd_Single(cmd, "", desired_answer_bytes_length, 200);
            info = "  Kinetis chip enter into Normal mode is successful.\n";
            return true;
        }

        /// <summary>
        /// Sends FC once with 200 ms to answer. If that fails, it sends up to 15 single 00 bytes,
        /// 200 ms each, and the first answer containing FC ends the method with success.
        /// </summary>
        private bool sync_KLchip(out string info)
        {
            bool final_ret = false;
            string cmd = "FC";
            byte[] data_array = { 0xFC };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 1;
            UartSendCmd_Single(cmd, hex_string, desired_answer_bytes_length, 200);
            if (communicate_well)
            {
                info = "  Synchronization is successful. Received: " + current_cmd_answer + "\n";
                final_ret = true;
            }
            else
            {
                for (int i = 0; i < 15; i++)
                {
                    UartSendCmd_Single("00", hex_string, desired_answer_bytes_length, 200);
                    if (communicate_well)
                    {
                        info = "  Synchronization is successful. Received: " + current_cmd_answer + "\n";
                        final_ret = true;
                        return final_ret;
                    }
                }
                info = "  Synchronization is failed.\n";
            }
            return final_ret;
        }

        /// <summary>
        /// Sends 49 and waits 200 ms for 37 characters. The reply is read in string receive mode,
        /// where each char is one raw byte, and all numbers are big-endian. The low nibble of byte
        /// 0 is the protocol version. Bytes 3 to 6 give the number of memory blocks, and from byte
        /// 7 each block takes 8 bytes: 4 for start and 4 for end. Right after the blocks come new
        /// and old vector table starts, then erase and write block sizes.
        /// </summary>
        private bool readInfo_KLchip(out string info)
        {
            bool ret = false;
            string cmd = "49";
            desired_answer_bytes_length = 37;
            int read_back_ind;
            string tmp_str = "";
            UartSendCmd_Single(cmd, "", desired_answer_bytes_length, 200);
            if (communicate_well)
            {
                KLChipInfo = current_cmd_answer;
                info = "  Bootloader protocol version: 0x" + ((byte)(KLChipInfo[0] & 0x0f)).ToString("X2") + " (";
                // The name text is read from byte 31 up to a zero byte. With one memory block the
                // layout lines up exactly: the block at 7 to 14, the four values at 15 to 30, and
                // the text from 31.
                for (read_back_ind = 31; KLChipInfo[read_back_ind] != 0; read_back_ind++)
                    info += KLChipInfo[read_back_ind];
                info += ")\n";

                // The four bytes are joined as hex digits and parsed, so 00 00 00 01 gives a block
                // count of 1.
                for (int j = 3; j <= 6; j++)
                    tmp_str += ((byte)KLChipInfo[j]).ToString("X2");
                KLChip_memBlock = Convert.ToUInt32(tmp_str, 16);
                KLChip_memStart = new UInt32[KLChip_memBlock];
                KLChip_memEnd = new UInt32[KLChip_memBlock];
                {
                    int i = 0;
                    for (; i < KLChip_memBlock; i++)
                    {
                        tmp_str = ((byte)KLChipInfo[7 + i * 8]).ToString("X2") + ((byte)KLChipInfo[8 + i * 8]).ToString("X2") + ((byte)KLChipInfo[9 + i * 8]).ToString("X2") + ((byte)KLChipInfo[10 + i * 8]).ToString("X2");
                        KLChip_memStart[i] = Convert.ToUInt32(tmp_str, 16);
                        tmp_str = ((byte)KLChipInfo[11 + i * 8]).ToString("X2") + ((byte)KLChipInfo[12 + i * 8]).ToString("X2") + ((byte)KLChipInfo[13 + i * 8]).ToString("X2") + ((byte)KLChipInfo[14 + i * 8]).ToString("X2");
                        KLChip_memEnd[i] = Convert.ToUInt32(tmp_str, 16);
                        info = info + "  Memory block #" + (i + 1).ToString() + ": 0x" + KLChip_memStart[i].ToString("X8") + " - 0x" + KLChip_memEnd[i].ToString("X8") + "\n";
                    }

                    // i now equals the block count, so these reads start right after the last
                    // block's 8 bytes.
                    tmp_str = ((byte)KLChipInfo[7 + i * 8]).ToString("X2") + ((byte)KLChipInfo[8 + i * 8]).ToString("X2") + ((byte)KLChipInfo[9 + i * 8]).ToString("X2") + ((byte)KLChipInfo[10 + i * 8]).ToString("X2");
                    KLChip_NewVectTblStart = Convert.ToUInt32(tmp_str, 16);
                    tmp_str = ((byte)KLChipInfo[11 + i * 8]).ToString("X2") + ((byte)KLChipInfo[12 + i * 8]).ToString("X2") + ((byte)KLChipInfo[13 + i * 8]).ToString("X2") + ((byte)KLChipInfo[14 + i * 8]).ToString("X2");
                    KLChip_OrgVectTblStart = Convert.ToUInt32(tmp_str, 16);
                    tmp_str = ((byte)KLChipInfo[15 + i * 8]).ToString("X2") + ((byte)KLChipInfo[16 + i * 8]).ToString("X2") + ((byte)KLChipInfo[17 + i * 8]).ToString("X2") + ((byte)KLChipInfo[18 + i * 8]).ToString("X2");
                    KLChip_eraseBlockSize = Convert.ToUInt32(tmp_str, 16);
                    tmp_str = ((byte)KLChipInfo[19 + i * 8]).ToString("X2") + ((byte)KLChipInfo[20 + i * 8]).ToString("X2") + ((byte)KLChipInfo[21 + i * 8]).ToString("X2") + ((byte)KLChipInfo[22 + i * 8]).ToString("X2");
                    KLChip_writeBlockSize = Convert.ToUInt32(tmp_str, 16);
                    ret = true;
                }
            }
            else
                info = "  Read out MCU Info is failed. Received: " + current_cmd_answer + "\n";
            return ret;
        }

        /// <summary>
        /// Erases the main-board chip in erase blocks, one frame each: 45, the 4-byte address and a
        /// CRC over both. Start 0 with count 0 walks every memory block from readInfo_KLchip;
        /// otherwise block_num blocks are erased from start_address. Each frame needs a 3-byte
        /// reply within 1 s equal to FC plus the CRC of FC. With the 0xFFFF seed that CRC is CF63,
        /// so the reply must be FC CF 63.
        /// </summary>
        private bool erase_KLchip(UInt32 start_address, int block_num, out string info)
        {
            bool final_ret = false;
            string cmd = "45";
            byte[] data_array = { 0xFC };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 3;
            string cmd_frame = "";
            UInt16 crc = 0;
            UInt32 addr = 0;
            CRC_ResetCRC(ref crc, 0xFFFF);
            CRC_AddByteArray(ref crc, ref data_array, 1);
            hex_string += crc.ToString("X4");
            if (start_address == 0 && block_num == 0)
            {
                int memBlockCnt;
                for (memBlockCnt = 0; memBlockCnt < KLChip_memBlock; memBlockCnt++)
                {
                    addr = KLChip_memStart[memBlockCnt];
                    // Frames per memory block are (end - start + 1) / erase size. A block from
                    // 0x00000000 to 0x0001FFFF with 0x400 erase blocks takes 128 frames.
                    for (int i = 0; i < (KLChip_memEnd[memBlockCnt] - KLChip_memStart[memBlockCnt] + 1) / KLChip_eraseBlockSize; i++)
                    {
                        CRC_ResetCRC(ref crc, 0xFFFF);
                        CRC_AddByte(ref crc, Convert.ToByte(cmd, 16));
                        CRC_AddLong(ref crc, addr);
                        cmd_frame = cmd + addr.ToString("X8") + crc.ToString("X4");
                        UartSendCmd_Single(cmd_frame, "", desired_answer_bytes_length, 1000);
                        if (communicate_well)
                        {
                            // Answers are in string receive mode here, so each char is a raw byte,
                            // and the three bytes are turned into hex to compare with hex_string.
                            string current_cmd_answer_data = ((byte)current_cmd_answer[0]).ToString("X2") + ((byte)current_cmd_answer[1]).ToString("X2") + ((byte)current_cmd_answer[2]).ToString("X2");
                            if (current_cmd_answer_data != hex_string)
                                communicate_well = false;
                        }
                        if (!communicate_well)
                            break;
                        // Each frame moves the address on by one erase block.
                        addr += KLChip_eraseBlockSize;
                    }
                    if (!communicate_well)
                        break;
                }
                if (communicate_well)
                {
                    info = "is successful.\n";
                    final_ret = true;
                }
                else
                    info = "is failed @page #" + (memBlockCnt + 1).ToString() + ".\n";
            }
            else
            {
                addr = start_address;
                int i;
                for (i = 0; i < block_num; i++)
                {
                    CRC_ResetCRC(ref crc, 0xFFFF);
                    CRC_AddByte(ref crc, Convert.ToByte(cmd, 16));
                    CRC_AddLong(ref crc, addr);
                    cmd_frame = cmd + addr.ToString("X8") + crc.ToString("X4");
                    UartSendCmd_Single(cmd_frame, "", desired_answer_bytes_length, 1000);
                    if (communicate_well)
                    {
                        string current_cmd_answer_data = ((byte)current_cmd_answer[0]).ToString("X2") + ((byte)current_cmd_answer[1]).ToString("X2") + ((byte)current_cmd_answer[2]).ToString("X2");
                        if (current_cmd_answer_data != hex_string)
                            communicate_well = false;
                    }
                    if (!communicate_well)
                        break;
                    addr += KLChip_eraseBlockSize;
                }
                if (communicate_well)
                {
                    info = "  Erase " + block_num.ToString() + " blocks of " + KLChip_eraseBlockSize.ToString() + "B is successful.\n";
                    final_ret = true;
                }
                else
                    info = "  Erase " + block_num.ToString() + " blocks is failed @block #" + (i + 1).ToString() + ".\n";
            }
            return final_ret;
        }

        /// <summary>
        /// Writes the S-record image to the main-board chip. It first requires an end record, and
        /// some record in the 1024 bytes from KLChip_NewVectTblStart holding content other than 00
        /// and FF. It then lays the records in range into a buffer padded with 0xFF, marks the
        /// bytes that came from the file, and sends each write block that holds a marked byte as a
        /// 57 frame with CRC.
        /// </summary>
        private bool program_KLchip(UInt32 start_address, UInt32 end_address, out string info)
        {
            bool final_ret = false;
            string cmd = "57";
            byte[] data_array = { 0xFC };
            string hex_string = DataPacketTrans.BytesToString(data_array);
            desired_answer_bytes_length = 3;
            string cmd_frame = "";
            UInt16 crc = 0;
            UInt32 addr = 0;
            CRC_ResetCRC(ref crc, 0xFFFF);
            CRC_AddByteArray(ref crc, ref data_array, 1);
            hex_string += crc.ToString("X4");
            byte[] writebuffer;
            string line_read;
            byte line_read_crc;
            byte[] line_read_data;
            int line_read_data_len;
            int writeBlockLen;
            int valid_byte_num = 0;

            if (FileMain_Lines.Length == 1 && FileMain_Lines[0] == "")
            {
                info = "  Program flash is failed: No programming file.\n";
                return final_ret;
            }
            // S7, S8 and S9 are the S-record end records, so the last line must be one of them.
            if (!FileMain_Lines[FileMain_Lines.Length - 1].StartsWith("S7") && !FileMain_Lines[FileMain_Lines.Length - 1].StartsWith("S8") && !FileMain_Lines[FileMain_Lines.Length - 1].StartsWith("S9"))
            {
                info = "  Program flash is failed: Wrong SREC file format.\n";
                return final_ret;
            }

            int i;
            // Search for content in the vector table window. S1, S2 and S3 records carry 2-, 3-
            // and 4-byte addresses, so their data starts at different string offsets.
            for (i = 0; i < FileMain_Lines.Length; i++)
            {
                line_read = FileMain_Lines[i];
                writeBlockLen = Convert.ToInt32(line_read.Substring(2, 2), 16);
                if (line_read.Substring(0, 2) == "S1")//"S1060040150000FFFFFFFFFFFFFFFFFFFFFF7E"
                {
                    addr = Convert.ToUInt32(line_read.Substring(4, 4), 16);
                    if (addr < KLChip_NewVectTblStart || addr > KLChip_NewVectTblStart + 1023)
                        continue;//has to skip empty entry at after "FILE_TERMINATOR"
                    int cnt;
                    for (cnt = 0; cnt < writeBlockLen - 3; cnt++)
                        if (line_read.Substring(8 + cnt, 2) != "00" && line_read.Substring(8 + cnt, 2) != "FF")
                            break;
                    if (cnt >= writeBlockLen - 3)//invalida array line
                        continue;
                    else
                        break;
                }
                else if (line_read.Substring(0, 2) == "S2")
                {
                    addr = Convert.ToUInt32(line_read.Substring(4, 6), 16);
                    if (addr < KLChip_NewVectTblStart || addr > KLChip_NewVectTblStart + 1023)
                        continue;//has to skip empty entry at after "FILE_TERMINATOR"                    
                    int cnt;
                    for (cnt = 0; cnt < writeBlockLen - 4; cnt++)
                        if (line_read.Substring(10 + cnt, 2) != "00" && line_read.Substring(10 + cnt, 2) != "FF")
                            break;
                    if (cnt >= writeBlockLen - 4)//invalida array line
                        continue;
                    else
                        break;
                }
                else if (line_read.Substring(0, 2) == "S3")
                {
                    addr = Convert.ToUInt32(line_read.Substring(4, 8), 16);
                    if (addr >= KLChip_NewVectTblStart && addr <= KLChip_NewVectTblStart + 1023)
                    {
                        int cnt;
                        for (cnt = 0; cnt < writeBlockLen - 5; cnt++)
                            if (line_read.Substring(12 + cnt, 2) != "00" && line_read.Substring(12 + cnt, 2) != "FF")
                                break;
                        if (cnt < writeBlockLen - 5)
                            break;
                    }
                }
            }
            // The image is rejected before anything is written to the chip.
            if (i == FileMain_Lines.Length)//the file is empty or content without *EXT TBL*
            {
                info = "  Program flash is failed: Wrong programming file (no Vector Table).\n";
                return final_ret;
            }

            // 0 and 0 stand for the whole reported memory, from the start of the first block to
            // the end of the last.
            if (start_address == 0 && end_address == 0)
            {
                start_address = KLChip_memStart[0];
                end_address = KLChip_memEnd[KLChip_memBlock - 1];
            }
            // One byte per address in the range. valid_line holds 1 for each byte taken from the
            // file.
            writebuffer = new byte[end_address - start_address + 1];
            byte[] valid_line = new byte[end_address - start_address + 1];
            for (i = 0; i < (end_address - start_address + 1); i++) { writebuffer[i] = 0xFF; valid_line[i] = 0; }//VALID_ADDR_BYTE = 0xFF

            for (i = 0; i < FileMain_Lines.Length; i++)//parese the S-record file
            {
                if (FileMain_Lines[i].Substring(0, 2) == "S1")
                {
                    addr = Convert.ToUInt32(FileMain_Lines[i].Substring(4, 4), 16);
                    if (addr >= start_address && addr <= end_address)
                    {
                        line_read = FileMain_Lines[i].Remove(0, 2);
                        byte[] line_read_targ = DataPacketTrans.StringToBytes(line_read);
                        // S-record checksum: 0xFF minus the low byte of the sum of count, address
                        // and data bytes must equal the last byte. Only records in range are
                        // checked.
                        line_read_crc = 0;
                        int cnt;
                        for (cnt = 0; cnt < line_read_targ.Length - 1; cnt++) line_read_crc += line_read_targ[cnt];
                        line_read_crc = (byte)(0xFF - line_read_crc);
                        if (line_read_crc != line_read_targ[line_read_targ.Length - 1])
                        {
                            info = "  Program flash is failed: Wrong check_sum @ line " + i.ToString() + " of SERC file.\n";
                            return final_ret;
                        }
                        // The count byte covers address, data and checksum, so an S1 record
                        // carries count - 3 data bytes; a count of 0x13 gives 16. Data running
                        // past end_address is cut off there.
                        line_read_data_len = line_read_targ[0] - 3;
                        if (addr + line_read_data_len - 1 > end_address)
                            line_read_data_len = (int)(end_address - addr) + 1;
                        for (cnt = 0; cnt < line_read_data_len; cnt++)
                        {
                            // The buffer index is the offset from start_address. S1 data starts at
                            // byte 3 because byte 0 is the count and bytes 1 and 2 are the
                            // address.
                            writebuffer[(addr - start_address) + cnt] = line_read_targ[cnt + 3];
                            valid_line[(addr - start_address) + cnt] = 1;
                        }
                    }
                }
                else if (FileMain_Lines[i].Substring(0, 2) == "S2")
                {
                    addr = Convert.ToUInt32(FileMain_Lines[i].Substring(4, 6), 16);
                    if (addr >= start_address && addr <= end_address)
                    {
                        line_read = FileMain_Lines[i].Remove(0, 2);
                        byte[] line_read_targ = DataPacketTrans.StringToBytes(line_read);
                        line_read_crc = 0;
                        int cnt;
                        for (cnt = 0; cnt < line_read_targ.Length - 1; cnt++) line_read_crc += line_read_targ[cnt];
                        line_read_crc = (byte)(0xFF - line_read_crc);
                        if (line_read_crc != line_read_targ[line_read_targ.Length - 1])
                        {
                            info = "  Program flash is failed: Wrong check_sum @ line " + i.ToString() + " of SERC file.\n";
                            return final_ret;
                        }
                        // S2 records have a 3-byte address, so the data starts one byte later and
                        // the length is count - 4.
                        line_read_data_len = line_read_targ[0] - 4;
                        if (addr + line_read_data_len - 1 > end_address)
                            line_read_data_len = (int)(end_address - addr) + 1;
                        for (cnt = 0; cnt < line_read_data_len; cnt++)
                        {
                            writebuffer[(addr - start_address) + cnt] = line_read_targ[cnt + 4];
                            valid_line[(addr - start_address) + cnt] = 1;
                        }
                    }
                }
                else if (FileMain_Lines[i].Substring(0, 2) == "S3")
                {
                    addr = Convert.ToUInt32(FileMain_Lines[i].Substring(4, 8), 16);
                    if (addr >= start_address && addr <= end_address)
                    {
                        line_read = FileMain_Lines[i].Remove(0, 2);
                        byte[] line_read_targ = DataPacketTrans.StringToBytes(line_read);
                        line_read_crc = 0;
                        int cnt;
                        for (cnt = 0; cnt < line_read_targ.Length - 1; cnt++) line_read_crc += line_read_targ[cnt];
                        line_read_crc = (byte)(0xFF - line_read_crc);
                        if (line_read_crc != line_read_targ[line_read_targ.Length - 1])
                        {
                            info = "  Program flash is failed: Wrong check_sum @ line " + i.ToString() + " of SERC file.\n";
                            return final_ret;
                        }
                        // S3 records have a 4-byte address, so the length is count - 5.
                        line_read_data_len = line_read_targ[0] - 5;
                        if (addr + line_read_data_len - 1 > end_address)
                            line_read_data_len = (int)(end_address - addr) + 1;
                        for (cnt = 0; cnt < line_read_data_len; cnt++)
                        {
                            writebuffer[(addr - start_address) + cnt] = line_read_targ[cnt + 5];
                            valid_line[(addr - start_address) + cnt] = 1;
                        }
                    }
                }
            }
            // At least one byte from the file must lie in the range, or nothing is sent.
            for (i = 0; i < (end_address - start_address + 1); i++)
                if (valid_line[i] != 0)
                    break;
            if (i == (end_address - start_address + 1))//don't found valid data in the checked region
            {
                info = "  Program flash is failed: No valid code for specified address.\n";
                return final_ret;
            }

            // Loop length in whole write blocks. Progress is measured against this count.
            progressMax = (int)((end_address - start_address + 1) / KLChip_writeBlockSize);

            line_read_data = new byte[KLChip_writeBlockSize];
            for (i = 0; i < (end_address - start_address + 1) / KLChip_writeBlockSize; i++)
            {
                int cnt;
                // A block with no byte from the file is skipped and sends nothing.
                for (cnt = 0; cnt < KLChip_writeBlockSize; cnt++)
                    if (valid_line[i * KLChip_writeBlockSize + cnt] != 0)
                        break;
                if (cnt != KLChip_writeBlockSize )
                {
                    // A block that is sent goes out whole, gaps padded with 0xFF, but
                    // valid_byte_num counts only the bytes that came from the file.
                    addr = start_address + (UInt32)i * KLChip_writeBlockSize;
                    for (cnt = 0; cnt < KLChip_writeBlockSize; cnt++)
                    {
                        line_read_data[cnt] = writebuffer[i * KLChip_writeBlockSize + cnt];
                        if (valid_line[i * KLChip_writeBlockSize + cnt] == 1)
                            valid_byte_num++;
                    }
                    // The CRC covers, in order, the byte 57, four address bytes high first, the
                    // size byte and the data, with the 0xFFFF seed, and it closes the frame.
                    CRC_ResetCRC(ref crc, 0xFFFF);
                    CRC_AddByte(ref crc, Convert.ToByte(cmd, 16));
                    CRC_AddLong(ref crc, addr);
                    CRC_AddByte(ref crc, (byte)KLChip_writeBlockSize);
                    CRC_AddByteArray(ref crc, ref line_read_data, (int)KLChip_writeBlockSize);
                    cmd_frame = cmd + addr.ToString("X8") + KLChip_writeBlockSize.ToString("X2");
                    for (cnt = 0; cnt < KLChip_writeBlockSize; cnt++)
                        cmd_frame += line_read_data[cnt].ToString("X2");
                    cmd_frame += crc.ToString("X4");
                    UartSendCmd_Single(cmd_frame, "", desired_answer_bytes_length, 1000);

                    // Progress works as in program_flash but out of 90. Up to 90 blocks jump
                    // straight to 95 percent; more climb as (i+1)*90/blocks + 5, and skipped
                    // blocks report nothing.
                    if (progressMax <= 90)
                        progressValue = 90;
                    else
                        progressValue = (i + 1) * 90 / progressMax;
                    if (progressValue > progresslastValue)
                    {
                        progresslastValue = progressValue;
                        CurrentProgressValue(progressValue + 5, true);
                    }

                    if (communicate_well)
                    {
                        string current_cmd_answer_data = ((byte)current_cmd_answer[0]).ToString("X2") + ((byte)current_cmd_answer[1]).ToString("X2") + ((byte)current_cmd_answer[2]).ToString("X2");
                        if (current_cmd_answer_data != hex_string)
                            communicate_well = false;
                    }
                    if (!communicate_well)
                        break;
                }
            }
            progresslastValue = 0;

            // Success needs the loop to have passed every block with the last exchange good. On
            // failure, info names the address of the last block tried.
            if (i == (end_address - start_address + 1) / KLChip_writeBlockSize && communicate_well)
            {
                info = "  Program " + valid_byte_num.ToString() + "B flash is successful.\n";
                final_ret = true;
            }
            else
            {
                info = "  Program flash is failed: Flash address 0x" + addr.ToString("X8") + " can't be programmed.\n";
                return final_ret;
            }
            return final_ret;
        }

        #region CRC
        private void CRC_AddString(ref UInt16 pCrc, ref string str)
        {
            for (int i = 0; i < str.Length - 1; i++)
            {
                if (str[i] == 0)
                    return;
                CRC_AddByte(ref pCrc, (byte)str[i]);
            }
        }

        /// <summary>
        /// Feeds the first size bytes of data into the CRC, one at a time.
        /// </summary>
        private void CRC_AddByteArray(ref UInt16 pCrc, ref byte[] data, int size)
        {
            for (int i = 0; i < size; i++)
            {
                CRC_AddByte(ref pCrc, data[i]);
            }
        }

        /// <summary>
        /// Feeds a 32-bit value high byte first, in the same order as the 8-digit address in the
        /// frames.
        /// </summary>
        private void CRC_AddLong(ref UInt16 pCrc, UInt32 data)
        {
            CRC_AddByte(ref pCrc, (byte)((data >> 24) & 0xFF));
            CRC_AddByte(ref pCrc, (byte)((data >> 16) & 0xFF));
            CRC_AddByte(ref pCrc, (byte)((data >> 8) & 0xFF));
            CRC_AddByte(ref pCrc, (byte)((data) & 0xFF));
        }

        private void CRC_Add3Bytes(ref UInt16 pCrc, UInt32 data)
        {
            CRC_AddByte(ref pCrc, (byte)((data >> 16) & 0xFF));
            CRC_AddByte(ref pCrc, (byte)((data >> 8) & 0xFF));
            CRC_AddByte(ref pCrc, (byte)((data) & 0xFF));
        }

        private void CRC_AddWord(ref UInt16 pCrc, UInt16 data)
        {
            CRC_AddByte(ref pCrc, (byte)((data >> 8) & 0xFF));
            CRC_AddByte(ref pCrc, (byte)((data) & 0xFF));
        }

        /// <summary>
        /// One byte-wise step of a CRC-16, most significant bit first. quick is xored in at shifts
        /// 0, 5 and 12 (5 plus 7), matching the polynomial x^16 + x^12 + x^5 + 1. Example with seed
        /// FFFF and byte FC: temp is 03, and the result is FF00 ^ 0003 ^ 0060 ^ 3000 = CF63.
        /// </summary>
        private void CRC_AddByte(ref UInt16 pCrc, byte data)
        {
            UInt16 temp, quick;
            UInt16 crc = pCrc;
            temp = (UInt16)(((crc >> 8) ^ data));
            crc <<= 8;
            quick = (UInt16)(temp ^ (temp >> 4));
            crc ^= quick;
            quick <<= 5;
            crc ^= quick;
            quick <<= 7;
            crc ^= quick;
            pCrc = crc;
        }

        private void CRC_ResetCRC(ref UInt16 pCrc, UInt16 seed)
        {
            pCrc = seed;
        }

        private UInt16 CRC_GetCRC(ref UInt16 pCrc)
        {
            return pCrc;
        }
        #endregion

        public void UpdateAnalogboardFW(string Commport, string file)
        {
            string info = "";
            try
            {
                // With an empty path the one-empty-line marker is kept, and program_flash turns it
                // into a "No programming file" failure.
                if (file != "")
                    File_Lines = UTIL.UTIL.ReadTextDataFile(file);
                else
                    File_Lines = new string[] { "" };

                if (wireType== WIRE_TYPE.TWOWIRE)
                {
                    if (StingrayCommport.IsOpen)
                        StingrayCommport.Close();

                    // An open handle is reused; otherwise the device behind this COM port is found
                    // and opened.
                    if (ftHandle == 0)
                    {
                        uiPort = seek_FTDIchip(Int64.Parse(Commport.Replace("COM", "")));
                        if (uiPort == 999)
                            throw new Exception(Commport + " port doesn't contain a FTDI chip. Please choose the right CommPort!\n");
                        ftStatus = FT_Open(uiPort, ref ftHandle);
                        if (ftStatus != FT_STATUS.FT_OK)
                            throw new Exception("Can't connect the FTDI chip @" + Commport + ". Please check the Unit!\n");
                    }
                }
                if (wireType == WIRE_TYPE.TWOWIRE)
                {
                    ftStatus = set_ADuCchip_mode(ftHandle, true, out info);
                    if (ftStatus != FT_STATUS.FT_OK)
                        throw new Exception("Can't config FTDI BitMode, please click <FTDI Prog> button to reprogram FTDI!\n");
                    FT_Close(ftHandle); //close the com devic befor comport is created !
                    ftHandle = 0;
                    CurrentProgressValue(2, true);
                }
                if (wireType == WIRE_TYPE.SIXTWELVEWIRE)// have to switch to bootloader mode before switch ADuC chip into Download mode
                {
                    // The reply must contain "@BURT" within 1000 ms; otherwise the update stops
                    // before any flash is touched.
                    UartSendCmd_Single("@BUR", "@BURT", 0, 1000);
                    if (!communicate_well)
                        throw new Exception("Can't config ADuC chip, please wait for 10sec OR click <Program Main FW> button to reprogram KL16 chip!\n");
                    if (StingrayCommport.IsOpen)
                        StingrayCommport.Close();
                }

                StingrayCommport.PortName = Commport;
                // TWOWIRE runs the bootloader at 115200 baud and SIXTWELVEWIRE at 38400. Other
                // types keep the current rate.
                if (wireType == WIRE_TYPE.TWOWIRE)
                    StingrayCommport.BaudRate = 115200;
                else if (wireType == WIRE_TYPE.SIXTWELVEWIRE)
                    StingrayCommport.BaudRate = 38400;
                // Bootloader frames are raw bytes, so hex send with no terminator is used, with
                // hex receive so answers can be matched as hex text.
                AppendtoSend = AppendType.AppendNothing;
                strSendType = STRTOSEND_TYPE.HEX_SEND;
                strReceiveType = STRTORECEIVE_TYPE.HEX_DISPLAY;
                if (!StingrayCommport.IsOpen)
                    StingrayCommport.Open();

                bool ret = sync_ADuCchip(out info);
                CurrentProgressValue(3, true);
                if (!ret)
                {
                    if (wireType == WIRE_TYPE.TWOWIRE)
                        throw new Exception("Can't config FTDI BitMode, please click <FTDI Prog> button to reprogram FTDI!\n");
                    else
                        throw new Exception("Synchronization failed, please check the Unit and re-click <Program> button!\n");
                }
                // 240 pages of 512 bytes are 0x1E000 bytes, so the erase from 0 clears
                // 0x000000..0x01DFFF, exactly the range programmed next.
                ret = erase_flash(0, 240, out info);
                CurrentProgressValue(5, true);
                if (!ret)
                    throw new Exception("Erase Non-const Area failed, please check the Unit and re-click <Program> button!\n");
                ret = program_flash(0x000000, 0x01DFFF, out info);
                if (!ret)
                    throw new Exception("Program w/o const failed, please check the Unit and re-click <Program> button!\n");
                // Next, the page at 0x01E800 is erased and only records in 0x01E800..0x01EFFF are
                // written. Each step throws on failure, so no later step runs after a failed one.
                ret = erase_flash(0x01E800, 1, out info);
                if (!ret)
                    throw new Exception("Erase FWversion Area failed, please check the Unit and re-click <Program> button!\n");
                ret = program_flash(0x01E800, 0x01EFFF, out info);
                if (!ret)
                    throw new Exception("Program w/o const failed, please check the Unit and re-click <Program> button!\n");
                ret = software_reset(out info);
                if (!ret)
                    throw new Exception("Reset Unit failed, please check the Unit and re-click <Program> button!\n");
                // 91 percent here; the finally block adds 93, 95, 97 and 100.
                CurrentProgressValue(91, true);
            }
            catch (Exception exc)
            {
                throw new Exception("Update analog firmware Fail. " + exc.Message);
            }
            finally
            {
                // Runs on success and on failure, and restores the text mode and 9600 baud used by
                // the text commands.
                StingrayCommport.BaudRate = 9600;
                AppendtoSend = AppendType.AppendCRLF;
                strSendType = STRTOSEND_TYPE.STRING_SEND;
                strReceiveType = STRTORECEIVE_TYPE.STRING_DISPLAY;
                if(StingrayCommport.IsOpen)
                    StingrayCommport.Close();
                if (wireType == WIRE_TYPE.TWOWIRE)
                {
                    if (ftHandle == 0)
                    {
                        // The handle was closed before the transfer, so the device is reopened at
                        // the index kept in uiPort.
                        ftStatus = FT_Open(uiPort, ref ftHandle);
                        if (ftStatus != FT_STATUS.FT_OK)
                            throw new Exception("Can't find a Serial port with FTDI chip!\n");
                    }

                    // Normal-mode sequence. A failure here still throws, even though the flash may
                    // already be written.
                    ftStatus = set_ADuCchip_mode(ftHandle, false, out info);
                    if (info.Contains("failed"))
                        info += "  Whereas firmware has been written, please restart the Unit.\n";
                    if (ftStatus != FT_STATUS.FT_OK)
                        throw new Exception("Can't config FTDI BitMode, please click <FTDI Prog> button to reprogram FTDI!\n");
                    FT_Close(ftHandle);
                    ftHandle = 0;
                }
                // Three 3-second pauses, each followed by a progress step.
                Thread.Sleep(3000);
                CurrentProgressValue(93, true);
                Thread.Sleep(3000);
                CurrentProgressValue(95, true);
                Thread.Sleep(3000);
                CurrentProgressValue(97, true);

                // An empty command sends nothing, so this only waits, up to 6000 ms, for an answer
                // containing "#XI". The outcome is not checked.
                UartSendCmd_Single("", "#XI", 0, 6000);
                if (StingrayCommport.IsOpen)
                    StingrayCommport.Close();
                CurrentProgressValue(100, true);
            }
        }

        /// <summary>
        /// Writes the .srec image to the main-board chip. It opens the serial port at 9600 baud in
        /// hex mode, wakes the bootloader with hookup_KLchip and sync_KLchip, reads the chip
        /// geometry, erases all memory blocks and programs the whole image. The finally block
        /// always sends the leave command, closes the port and restores text mode.
        /// </summary>
        public void UpdateMainboardFW(string Commport, string file)
        {
            string info = "";
            try
            {
                CurrentProgressValue(0, true);
                if (file != "")
                    FileMain_Lines = UTIL.UTIL.ReadTextDataFile(file);
                else
                    FileMain_Lines = new string[] { "" };
                CurrentProgressValue(2, true);

                if (StingrayCommport.IsOpen)
                    StingrayCommport.Close();
                StingrayCommport.BaudRate = 9600;
                AppendtoSend = AppendType.AppendNothing;
                strSendType = STRTOSEND_TYPE.HEX_SEND;
                strReceiveType = STRTORECEIVE_TYPE.HEX_DISPLAY;
                if (!StingrayCommport.IsOpen)
                    StingrayCommport.Open();

                bool ret = hookup_KLchip(out info);
                if (!ret)
                    throw new Exception("Can't hook-up KL16 chip, please check the Unit and re-click <Program> button!\n");
                ret = sync_KLchip(out info);
                if (!ret)
                    throw new Exception("Synchronization failed, please check the Unit and re-click <Program> button!\n");

                // Sends stay hex, but answers switch to string mode, because readInfo_KLchip,
                // erase_KLchip and program_KLchip read raw bytes from the answer chars. The port
                // is closed and reopened around the change.
                if (StingrayCommport.IsOpen)
                    StingrayCommport.Close();
                AppendtoSend = AppendType.AppendNothing;
                strSendType = STRTOSEND_TYPE.HEX_SEND;
                strReceiveType = STRTORECEIVE_TYPE.STRING_DISPLAY;
                if (!StingrayCommport.IsOpen)
                    StingrayCommport.Open();
                ret = readInfo_KLchip(out info);
                if (!ret)
                    throw new Exception("Read out MCU info failed, please re-connect the Unit and re-click <Program> button!\n");
                CurrentProgressValue(3, true);
                // (0, 0) selects mass erase here, and the full reported memory range in
                // program_KLchip; both rely on the values from readInfo_KLchip.
                ret = erase_KLchip(0, 0, out info);
                CurrentProgressValue(5, true);
                if (!ret)
                    throw new Exception("Mass Erase failed, please check the Unit and re-click <Program> button!\n");
                ret = program_KLchip(0, 0, out info);
                if (!ret)
                    throw new Exception("Program All failed, please check the Unit and re-click <Program> button!\n");
            }
            catch (Exception exc)
            {
                throw new Exception("Update main firmware fail. " + exc.Message);
            }
            finally
            {
                // Runs even after a failure; unhook_KLchip reports success whatever the chip
                // answers.
                unhook_KLchip(out info);
                if (StingrayCommport.IsOpen)
                    StingrayCommport.Close();
                StingrayCommport.BaudRate = 9600;
                AppendtoSend = AppendType.AppendCRLF;
                strSendType = STRTOSEND_TYPE.STRING_SEND;
                strReceiveType = STRTORECEIVE_TYPE.STRING_DISPLAY;

                CurrentProgressValue(100, true);
            }
        }

        /// <summary>
        /// HARTWIRE path for the analog board. It opens the HART port, shakes hands, erases and
        /// programs 0x003000..0x01DFFF, erases and programs the page at 0x01E800, and sends the
        /// completion command. Progress is reported as 2, 7, 98 and 100 percent between steps, and
        /// the HART port is closed on every exit.
        /// </summary>
        private void UpdateHARTboardFW(string Commport, string file)
        {
            try
            {
                if (file != "")
                    File_Lines = UTIL.UTIL.ReadTextDataFile(file);
                else
                    File_Lines = new string[] { "" };


                StingrayHartport.Open();
                bool ret = HART_ShakehandsFlash(out string info);
                if (!ret)
                    throw new Exception("Shakehands with Unit failed, please check the Unit and re-click <download> button!\n");
                CurrentProgressValue(2, true);
                // 216 pages of 512 bytes are 0x1B000 bytes, so the erase from 0x3000 reaches
                // 0x1DFFF, the end of the range programmed next. Memory below 0x3000 is not
                // erased.
                ret = HART_EraseFlash(0x00003000, 216, out info);
                if (!ret)
                    throw new Exception("Erase Non-const Area failed, please check the Unit and re-click <download> button!\n");
                CurrentProgressValue(7, true);
                ret = HART_ProgramFlash(0x00003000, 0x0001DFFF, out info);
                if (!ret)
                    throw new Exception("Program w/o const failed, please check the Unit and re-click <download> button!\n");
                ret = HART_EraseFlash(0x0001E800, 1, out info);
                if (!ret)
                    throw new Exception("Erase FWversion Area failed, please check the Unit and re-click <download> button!\n");
                ret = HART_ProgramFlash(0x0001E800, 0x0001EFFF, out info);
                if (!ret)
                    throw new Exception("Program w/o const failed, please check the Unit and re-click <download> button!\n");
                CurrentProgressValue(98, true);
                ret = HART_UpgradeComplete(out info);
                if (!ret)
                    throw new Exception("Reset Unit failed, please check the Unit and re-click <download> button!\n");
                CurrentProgressValue(100, true);

            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
            finally
            {
                StingrayHartport.Close();
            }

        }

        //Hart wire part program
        private bool HART_ShakehandsFlash(out string info)
        {
            // Sends 00 until byte 11 of the reply is 0. A bad or missing reply counts one error,
            // and five errors throw. Each failed round waits 2 s: 1 s in its branch and 1 s at the
            // end of the loop.
            bool ret = false;
            byte[] hart_re_targ;
            string cmd = "00";
            uint errcounter=0;

            info = "";
            while (true)
            {
                hart_status = StingrayHartport.Com_Send(cmd, true, out hart_portdata, out hart_time_ms);
                if (hart_status == StingrayHartPort.COM_RX_STATUS.OK)
                {
                    // Com_Send returns the reply as hex pairs; they are parsed into bytes so that
                    // fixed positions can be read.
                    List<String> hart_re = new List<String>();
                    for (int i = 0; i < hart_portdata.Length; i += 2)
                        hart_re.Add(hart_portdata.Substring(i, 2));
                    hart_re_targ = new byte[hart_re.Count];
                    for (int i = 0; i < hart_re_targ.Length; i++)
                        hart_re_targ[i] = Convert.ToByte(hart_re[i], 16);
                    if (hart_re_targ[11] == 0)
                    {
                        info = "  Shakehands with Unit is successful.\n";
                        ret = true;
                        break;
                    }
                    else
                    {
                        errcounter++;
                        Thread.Sleep(1000);
                        if(errcounter >= 5)
                            throw new Exception("Unit no response in upgrade process, please restart the firmware upgrade process!\n");
                    }
                }
                else
                {
                    errcounter++;
                    Thread.Sleep(1000);
                    if (errcounter >= 5)
                        throw new Exception("Unit no response in upgrade process, please restart the firmware upgrade process!\n");
                }
                Thread.Sleep(1000);
            }
            return ret;
        }

        /// <summary>
        /// Erases through the HART bootloader with 01, an 8-digit address and a 2-digit page count,
        /// so (0x3000, 216) gives "0100003000D8". The reply must have byte 11 equal to 1. Five
        /// failed rounds, 1 s apart, throw.
        /// </summary>
        private bool HART_EraseFlash(UInt32 start_address, int page_num, out string info)
        {
            bool ret = false;
            string cmd = "";
            string cmd_head = "01";
            byte[] hart_re_targ;
            uint errcounter = 0;
            info = "";
            // 0 and 0 are replaced by the default region of 216 pages from 0x3000.
            if (start_address == 0 && page_num == 0)
            {
                start_address = 0x00003000;
                page_num = 216;
            }
            cmd = cmd_head + start_address.ToString("X8") + page_num.ToString("X2");

            while (true)
            {
                hart_status = StingrayHartport.Com_Send(cmd, true, out hart_portdata, out hart_time_ms);
                if (hart_status == StingrayHartPort.COM_RX_STATUS.OK)
                {
                    List<String> hart_re = new List<String>();
                    for (int i = 0; i < hart_portdata.Length; i += 2)
                        hart_re.Add(hart_portdata.Substring(i, 2));
                    hart_re_targ = new byte[hart_re.Count];
                    for (int i = 0; i < hart_re_targ.Length; i++)
                        hart_re_targ[i] = Convert.ToByte(hart_re[i], 16);
                    if (hart_re_targ[11] == 1)
                    {
                        if (start_address == 0 && page_num == 0)
                            info = "Mass Erase is successful.\n";
                        else
                            info = page_num.ToString() + " pages of 512B is successful.\n";
                        ret = true;
                        break;
                    }
                    else
                    {
                        errcounter++;
                        Thread.Sleep(1000);
                        if (errcounter >= 5)
                            throw new Exception("Unit no response, please restart the firmware upgrade process!\n");
                    }
                }
                else
                {
                    errcounter++;
                    Thread.Sleep(1000);
                    if (errcounter >= 5)
                        throw new Exception("Unit no response, please restart the firmware upgrade process!\n");
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes the HEX records in range through the HART bootloader in blocks. Records are
        /// collected as in program_flash, and consecutive full-length records are packed into
        /// blocks. A header block 0 carrying the block count is sent before blocks 1 to n. Each
        /// block needs a reply with byte 11 equal to 2 that echoes its number; five failed rounds,
        /// 1 s apart, throw.
        /// </summary>
        private bool HART_ProgramFlash(UInt32 start_address, UInt32 end_address, out string info)
        {
            bool ret = false;
            int j, line_count = 0, block_index, block_number=0;
            int bytes_sent = 0;
            int sendtimes = 0;
            int bytes_per_line = 0;
            byte[] hart_re_targ;
            byte[] line_bytes;
            byte chksum = 0;
            string[] line_valid = new string[File_Lines.Length];
            string[] block_txstr = new string[File_Lines.Length];
            string hex_line, block_cmd;
            string cmd_head = "02";
            UInt32 flash_add = 0;
            UInt32 flash_segment = 0;
            info = "";
            if (File_Lines.Length == 1 && File_Lines[0] == "")
            {
                info = "  Program flash is failed: No programming file.\n";
                return ret;
            }
            if (File_Lines[File_Lines.Length - 1] != ":00000001FF")
            {
                info = "  Program flash is failed: Wrong HEX file format.\n";
                return ret;
            }
            // 0 and 0 mean the range 0x3000..0x1FFFF.
            if (start_address == 0 && end_address == 0)
            {
                start_address = 0x00003000;
                end_address = 0x0001FFFF;
            }
            for (j = 0; j < File_Lines.Length; j++)
                line_valid[j] = "";

            for (j = 0; j < File_Lines.Length; j++)
            {
                hex_line = File_Lines[j].Remove(0, 1);//remove ":"
                line_bytes = DataPacketTrans.StringToBytes(hex_line);
                if (line_bytes[3] == 0)
                {
                    flash_add = (UInt32)(flash_segment + ((line_bytes[1] << 8) + line_bytes[2]));
                    if (flash_add >= start_address && flash_add <= end_address)
                    {
                        chksum = 0;
                        for (int i = 0; i < line_bytes.Length - 1; i++) chksum += line_bytes[i];
                        chksum = (byte)(0 - chksum);
                        if (chksum != line_bytes[line_bytes.Length - 1])
                        {
                            info = "  Program flash is failed: Wrong check_sum @ line " + j.ToString() + " of HEX file.\n";
                            return ret;
                        }
                        // Same stored form as in program_flash: count, 8-digit full address and
                        // data, with the checksum removed.
                        line_valid[line_count++] = hex_line.Remove(hex_line.Length - 2, 2).Remove(2, 6).Insert(2, flash_add.ToString("X8"));
                    }
                }
                else if (line_bytes[3] == 2)
                    flash_segment += (UInt32)(((line_bytes[4] << 8) + line_bytes[5]) << 4);
                else if (line_bytes[3] == 4)
                    flash_segment += (UInt32)(((line_bytes[4] << 8) + line_bytes[5]) << 16);
            }
            if (line_count == 0)
            {
                info = "  Program flash is failed: No valid code for specified address.\n";
                return ret;
            }
            // The length of the first kept record sets the block shape. With 16-byte records, 128
            // / 16 gives 8 records per block.
            bytes_per_line = Convert.ToInt32(line_valid[0].Substring(0, 2),16);
            for (j = 0; j < line_count; )
            {
                block_cmd = "";
                byte batchsize = 0;
                // A record joins the current block only if it is as long as the first one and
                // starts where the previous one ended; otherwise it starts the next block. The
                // block text is 02, the 4-digit block number, the first record's address, and then
                // each record's data.
                for (int i = 0; i < 128 / bytes_per_line; i++)//allow max 128 payload
                {
                    if (i == 0)
                    {
                        block_number++;
                        block_cmd = cmd_head + block_number.ToString("X4") + line_valid[j].Remove(0, 2);
                        batchsize++;
                        // When the first record of a block is the last kept record, the block
                        // holds that record alone.
                        if (j == line_count-1)
                            break;
                    }
                    else
                    {
                        if (j + i > line_count - 1)
                            break;
                        byte line_datalength = Convert.ToByte(line_valid[j + i].Substring(0, 2), 16);
                        if (line_datalength < bytes_per_line || Convert.ToInt32(line_valid[j + i - 1].Substring(2, 8), 16) + bytes_per_line != Convert.ToInt32(line_valid[j + i].Substring(2, 8), 16))
                            break;
                        // Removing the first 10 digits drops the count and the address, so later
                        // records add only their data.
                        block_cmd = block_cmd + line_valid[j + i].Remove(0, 10);
                        batchsize++;
                    }
                }
                // Blocks fill slots 1 to n. Slot 0 is filled afterwards with the header.
                block_txstr[++sendtimes] = block_cmd;
                j += batchsize;
            }
            // Header block 0 is 02, block number 0000, address 00000000 and the block count. 300
            // contiguous 16-byte records give 38 blocks, 37 of 8 records and one of 4, so the
            // header ends in 0026.
            block_txstr[0] = cmd_head + "000000000000" + sendtimes.ToString("X4");
            progressMax = sendtimes;
            UInt32 errcounter = 0;
            for (block_index = 0; block_index <= sendtimes; block_index++)
            {
                // Progress on top of the 7 percent already shown. Up to 90 blocks jump straight to
                // 97; more climb as index*90/blocks + 7.
                if (sendtimes <= 90)
                    progressValue = 90;
                else
                    progressValue = block_index * 90 / progressMax;
                block_cmd = block_txstr[block_index];
                block_number = Convert.ToInt32(block_cmd.Substring(2, 4), 16);
                errcounter = 0;
                while (true)
                {
                    hart_status = StingrayHartport.Com_Send(block_cmd, true, out hart_portdata, out hart_time_ms);
                    if (hart_status == StingrayHartPort.COM_RX_STATUS.OK)
                    {
                        List<String> hart_re = new List<String>();
                        for (int i = 0; i < hart_portdata.Length; i += 2)
                            hart_re.Add(hart_portdata.Substring(i, 2));
                        hart_re_targ = new byte[hart_re.Count];
                        for (int i = 0; i < hart_re_targ.Length; i++)
                            hart_re_targ[i] = Convert.ToByte(hart_re[i], 16);
                        // Bytes 9 and 10 echo the block number, high byte first, and it must match
                        // the number in this block's text.
                        block_number = (hart_re_targ[9] << 8) + hart_re_targ[10];
                        if (hart_re_targ[11] == 2 && block_number == (Convert.ToInt32(block_txstr[block_index].Substring(2, 4), 16)))
                        {
                            // Counts every byte of the block text, header fields included, for the
                            // size shown in info.
                            bytes_sent += block_cmd.Length / 2;
                            if (progressValue > progresslastValue)
                            {
                                progresslastValue = progressValue;
                                CurrentProgressValue(progressValue + 7, true);
                            }
                            break;
                        }
                        else
                        {
                            errcounter++;
                            Thread.Sleep(1000);
                            if (errcounter >= 5)
                                throw new Exception("Unit no response in upgrade process, please restart the firmware upgrade process!\n");
                        }
                    }
                    else
                    {
                        errcounter++;
                        Thread.Sleep(1000);
                        if (errcounter >= 5)
                            throw new Exception("Unit no response in upgrade process, please restart the firmware upgrade process!\n");
                    }
                }
            }
            progresslastValue = 0;
            // The loop ends normally only after slot n has been acknowledged, which leaves
            // block_index at sendtimes + 1.
            if (block_index == sendtimes + 1)
            {
                info = "  Program " + bytes_sent.ToString() + "B flash is successful.\n";
                ret = true;
            }
            else
            {
                info = "  Program flash is failed: Flash address 0x" + block_txstr[block_index].Substring(2, 8) + " can't be programmed.\n";
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Sends 03 until byte 11 of the reply is 3. Five failed rounds, 1 s apart, throw.
        /// </summary>
        private bool HART_UpgradeComplete(out string info)
        {
            bool ret = false;
            byte[] hart_re_targ;
            string cmd = "03";

            info = "";
            hart_status = StingrayHartPort.COM_RX_STATUS.NACK;
            uint errcounter = 0;
            while (true)
            {
                hart_status = StingrayHartport.Com_Send(cmd, true, out hart_portdata, out hart_time_ms);
                if (hart_status == StingrayHartPort.COM_RX_STATUS.OK)
                {
                    List<String> hart_re = new List<String>();
                    for (int i = 0; i < hart_portdata.Length; i += 2)
                        hart_re.Add(hart_portdata.Substring(i, 2));
                    hart_re_targ = new byte[hart_re.Count];
                    for (int i = 0; i < hart_re_targ.Length; i++)
                        hart_re_targ[i] = Convert.ToByte(hart_re[i], 16);
                    if (hart_re_targ[11] == 3)
                    {
                        info = "  End Upgrade firemware is successful.\n";
                        ret = true;
                        break;
                    }
                    else
                    {
                        errcounter++;
                        Thread.Sleep(1000);
                        if (errcounter >= 5)
                            throw new Exception("Unit no response in upgrade process, please restart the firmware upgrade process!\n");
                    }
                }
                else
                {
                    errcounter++;
                    Thread.Sleep(1000);
                    if (errcounter >= 5)
                        throw new Exception("Unit no response in upgrade process, please restart the firmware upgrade process!\n");
                }
            }
            return ret;
        }
    }
}
