using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Threading;
using System.Text.RegularExpressions;

namespace StingrayHartPortAPI
{
    /// <summary>
    /// Wraps one serial port used as a HART modem link. Every Com_Send blocks the caller in a spin
    /// loop until the receive handler or the timeout timer changes shared state, so calls must not
    /// overlap on one instance.
    /// </summary>
    public class StingrayHartPort
    {
        bool ReceiveEnabled = false;
        bool ReceiveDataFormat_Char = false;
        bool ReadLineComplete = false;
        int ansOffset = 0;
        int ansReadCount = 0;
        /// <summary>
        /// Receive status of this port's Com_Send; each instance has its own.
        /// </summary>
        COM_RX_STATUS com_rx_status = COM_RX_STATUS.NACK;
        bool isconfigured = false;

        public COM_RX_STATUS Com_rx_status
        {
            get { return com_rx_status; }
            set { com_rx_status = value; }
        }
        public bool Connect()
        {
            return true;
        }
        public bool IsOpen
        {
            get { return HartPort.IsOpen; }
        }
        public enum COM_RX_STATUS
        {
            NACK = 0x00,
            OK = 0x01,
            TIME_OUT = 0x02,
            ANSWER_ERR = 0x03
        }
        /// <summary>
        /// Hart塊
        /// </summary>
        SerialPort HartPort = new SerialPort();
        /// <summary>
        /// 讀取到的答案
        /// </summary>
        string current_answer = "";
        /// <summary>
        /// 逾時計數器
        /// </summary>
        System.Timers.Timer tmr_time_out = new System.Timers.Timer();
        /// <summary>
        /// Receive buffer for one reply. The data handler reads at most 100 bytes, so anything
        /// beyond that stays in the driver until the next read.
        /// </summary>
        byte[] ansByte = new byte[100];
        char[] ansChar = new char[100];
        /// <summary>
        /// Stingray HartPort API 類別
        /// </summary>
        public StingrayHartPort()
        {
        }


        /// <summary>
        /// 取得計算機可使用的通訊埠清單
        /// </summary>
        /// <returns></returns>
        public List<string> GetPortNames()
        {
            return SerialPort.GetPortNames().ToList();
        }

        /// <summary>
        /// 得到可使用的Parity設定
        /// </summary>
        /// <returns></returns>
        public List<string> GetParitys()
        {
            List<string> strList = new List<string>();
            foreach (string str in Enum.GetNames(typeof(Parity)))
            {
                strList.Add(str);
            }
            return strList;
        }

        /// <summary>
        /// 得到可使用的StopBits設定
        /// </summary>
        /// <returns></returns>
        public List<string> GetStopBits()
        {
            List<string> strList = new List<string>();
            foreach (string str in Enum.GetNames(typeof(StopBits)))
            {
                strList.Add(str);
            }
            return strList;
        }
        public void Open()
        {
            if (HartPort.IsOpen == false)
            {
                try
                {
                    HartPort.Open();
                    ReceiveEnabled = true;
                }
                catch (IOException ex)
                {
                    throw ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public void Close()
        {
            if (HartPort.IsOpen == true)
            {
                HartPort.Close();
            }
            ReceiveEnabled = false;
        }

        /// <summary>
        /// Configures the serial port.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        public void ConfigHartPort(string portName)
        {
            if (HartPort.IsOpen == true)
            {
                HartPort.Close();
            }
            HartPort.PortName = portName;
            // Link settings are fixed at 1200 baud, 8 data bits, odd parity and one stop bit.
            HartPort.BaudRate = 1200;
            HartPort.DataBits = 8;
            HartPort.Parity = Parity.Odd;
            HartPort.StopBits = StopBits.One;
            HartPort.Handshake = Handshake.None;
            HartPort.RtsEnable = false;
            HartPort.DtrEnable = false;
            // A threshold of 1 raises DataReceived on the first byte, so a reply may arrive across
            // several handler calls.
            if (!onMono) HartPort.ReceivedBytesThreshold = 1; // not implemented by Mono, where 1 is the default anyway
            HartPort.ReadBufferSize = 512;
            HartPort.WriteBufferSize = 2048;
            HartPort.ReadTimeout = 3000;
            HartPort.WriteTimeout = 3000;
            HartPort.NewLine = "\r\n";
            // The handler is added on the first call only; added twice, it would read each reply twice.
            if (isconfigured)
            {
                return;
            }
            isconfigured = true;
            HartPort.DataReceived += new SerialDataReceivedEventHandler(HartPort_DataReceived);
        }

        /// <summary>
        /// 轉換成實際HART通訊的CMD
        /// </summary>
        /// <param name="cmd">原始指令</param>
        /// <returns>轉換後的指令</returns>
        public static string Translate_to_hart_data(string cmd)
        {
            // Builds a frame from a hex payload. cmd holds two hex digits per byte; an odd
            // trailing digit is dropped from the data but still counts in the length byte.
            int index = 0;
            string send_ch = "";
            string preamble = "";
            string payload = "";
            byte send_checksum;
            byte frame_byte;
            string str_preamble = "FFFFFFFFFF";     //preamble預設5個0xFF
            string delimiter = "02";            //delimiter
            string address = "80";              //address
            string hart_command_code = "A2";    //command
            try
            {
                // An empty cmd returns an empty string, and Send then writes zero bytes.
                if (cmd.Length > 0) //cmd必須加入位元資料數
                {
                    // Takes Substring(index, 2) with index stepping by 1 over five steps. That
                    // only works because every character of the preamble is 'F', and it gives five
                    // FF bytes.
                    for (index = 0; index < str_preamble.Length / 2; index++)                   //只允許只有0或5個0xFF的前置碼
                    {
                        preamble = preamble + str_preamble.Substring(index, 2) + " ";
                    }
                    // The length byte is cmd.Length / 2. Example: cmd "1A2B" gives "02 80 A2 02 1A
                    // 2B ".
                    send_ch = delimiter + " " + address + " " + hart_command_code + " " + string.Format("{0:X2}", (cmd.Length / 2)) + " ";
                    for (index = 0; index < cmd.Length; index += 2)
                    {
                        payload = payload + cmd.Substring(index, 2) + " ";
                    }
                    send_ch += payload;
                    //checksum
                    string[] send_checksum_array;
                    // The trailing space is removed before splitting so no empty token reaches
                    // Convert.ToByte.
                    string checksum_target = send_ch.Remove(send_ch.Length - 1, 1);
                    send_checksum_array = checksum_target.Split(' ');
                    // The checksum is the XOR of every byte from the delimiter through the last
                    // data byte; the preamble is left out. Example: 02^80^A2^02^1A^2B = 13, so the
                    // frame ends with "13 ".
                    send_checksum = 0x00;
                    for (index = 0; index < send_checksum_array.Length; index++)
                    {
                        frame_byte = Convert.ToByte(send_checksum_array[index], 16);
                        send_checksum = (byte)(send_checksum ^ frame_byte);
                    }
                    //checksum
                    send_ch = preamble + send_ch.ToUpper() + send_checksum.ToString("X2") + " ";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return send_ch;
        }

        /// <summary>
        /// 轉換成實際HART通訊的CMD
        /// </summary>
        /// <param name="cmd">原始指令</param>
        /// <returns>轉換後的指令</returns>
        public static string Translate_to_hart_cmd(string cmd)
        {
            // Builds the same frame from text. Each character's code becomes one data byte, and
            // the length byte is the character count.
            int index = 0;
            string send_ch = "";
            string preamble = "";
            char[] chars = cmd.ToCharArray();
            byte send_checksum;
            byte frame_byte;
            string str_preamble = "FFFFFFFFFF";     //preamble預設5個0xFF
            string delimiter = "02";            //delimiter
            string address = "80";              //address
            string hart_command_code = "A1";    //command
            try
            {
                if (cmd.Length > 0) //cmd必須加入位元資料數
                {
                    for (index = 0; index < str_preamble.Length / 2; index++)                   //只允許只有0或5個0xFF的前置碼
                    {
                        preamble = preamble + str_preamble.Substring(index, 2) + " ";
                    }
                    send_ch = delimiter + " " + address + " " + hart_command_code + " " + string.Format("{0:X2}", cmd.Length) + " ";
                    for (index = 0; index < chars.Length; index++)
                    {
                        // Convert.ToString(char, 16) gives the code in hex. For codes above 0xFF
                        // it yields more than two digits, which makes Convert.ToByte throw in the
                        // checksum loop.
                        send_ch = send_ch + Convert.ToString(chars[index], 16).PadLeft(2, '0') + " ";
                    }
                    //checksum
                    string[] send_checksum_array;
                    string checksum_target = send_ch.Remove(send_ch.Length - 1, 1);
                    send_checksum_array = checksum_target.Split(' ');
                    send_checksum = 0x00;
                    for (index = 0; index < send_checksum_array.Length; index++)
                    {
                        frame_byte = Convert.ToByte(send_checksum_array[index], 16);
                        send_checksum = (byte)(send_checksum ^ frame_byte);
                    }
                    //checksum
                    send_ch = preamble + send_ch.ToUpper() + send_checksum.ToString("X2") + " ";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return send_ch;
        }

        /// <summary>
        /// 發送通訊埠資料。
        /// </summary>
        /// <param name="data">字串格式的資料</param>
        /// <param name="isHex">是否為16進位顯示</param>
        private void Send(string data, bool isHex)
        {
            try
            {
                // If the port is closed nothing is written and no exception is raised. The caller
                // then waits until the timer fires.
                if (HartPort.IsOpen == true)
                {
                    string frame;
                    if (isHex == true)
                    {
                        //Hex格式
                        frame = Translate_to_hart_data(data);
                    }
                    else
                    {
                        //Char格式
                        frame = Translate_to_hart_cmd(data);
                    }
                    // Spaces are removed so the string becomes a flat run of hex digit pairs. Each
                    // pair becomes one byte on the wire.
                    frame = frame.Replace(" ", "");
                    // An odd digit count would leave half a byte at the end, so the last digit is
                    // dropped.
                    if (frame.Length % 2 == 1)
                    {
                        frame = frame.Remove(frame.Length - 1, 1);
                    }
                    //一個byte對應兩個char
                    List<string> hexPairs = new List<string>();
                    for (int i = 0; i < frame.Length; i += 2)
                        hexPairs.Add(frame.Substring(i, 2));
                    //產生要寫到序列埠上的資料
                    byte[] cmdData = new byte[hexPairs.Count];
                    for (int i = 0; i < cmdData.Length; i++)
                    {
                        cmdData[i] = (byte)(Convert.ToInt32(hexPairs[i], 16));
                    }
                    //寫到HART port
                    HartPort.Write(cmdData, 0, cmdData.Length);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="answer_check">要檢查的答案字串</param>
        /// <param name="tx_times">傳送的次數：當收到答案＝答案答案檢查值，代表已收到答案，而不繼續傳送</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, string answer_check, int timeOut, int tx_times, out string answer, out double time_ms)
        {
            // Retry wrapper for text (non-hex) commands. It stops at the first OK. With tx_times
            // of 0 or less it sends nothing and returns NACK.
            COM_RX_STATUS status = COM_RX_STATUS.NACK;
            answer = "";
            time_ms = 0;
            for (int i = 0; i < tx_times; i++)
            {
                status = Com_Send(cmd, false, answer_check, timeOut, out answer, out time_ms);
                if (status == COM_RX_STATUS.OK)
                {
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="isHex">資料格-是否為16位元</param>
        /// <param name="answer_check">要檢查的答案格式</param>
        /// <param name="tx_times">傳送次數：當收到答案＝答案答案檢查值，代表已收到答案，而不繼續傳送</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, bool isHex, string answer_check, int timeOut, int tx_times, out string answer, out double time_ms)
        {
            // Retry wrapper with a selectable format. answer and time_ms come from the last
            // attempt only.
            COM_RX_STATUS status = COM_RX_STATUS.NACK;
            answer = "";
            time_ms = 0;
            for (int i = 0; i < tx_times; i++)
            {
                status = Com_Send(cmd, isHex, answer_check, timeOut, out answer, out time_ms);
                if (status == COM_RX_STATUS.OK)
                {
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, out string answer, out double time_ms)
        {
            // Text command, no answer check, 2000 ms timeout.
            return Com_Send(cmd, false, "", 2000, out answer, out time_ms);
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="isHex">資料格式-是否為16位元</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, bool isHex, out string answer, out double time_ms)
        {
            // Default timeout is 3000 ms.
            return Com_Send(cmd, isHex, "", 3000, out answer, out time_ms);
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="timeOut">逾時值：當送出cmd後，若逾時都沒有收到答案，就視為傳輸逾時</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, int timeOut, out string answer, out double time_ms)
        {
            // Hex command with the given timeout.
            return Com_Send(cmd, true, "", timeOut, out answer, out time_ms);
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="isHex">資料格式-是否為16位元</param>
        /// <param name="timeOut">逾時值：當送出cmd後，若逾時都沒有收到答案，就視為傳輸逾時</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, bool isHex, int timeOut, out string answer, out double time_ms)
        {
            return Com_Send(cmd, isHex, "", timeOut, out answer, out time_ms);
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="answer_check">要檢查的答案字串</param>
        /// <param name="timeOut">逾時值：當送出cmd後，若逾時都沒有收到答案，就視為傳輸逾時</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, string answer_check, int timeOut, out string answer, out double time_ms)
        {
            // Hex command. A reply that does not contain answer_check gives ANSWER_ERR.
            return Com_Send(cmd, true, answer_check, timeOut, out answer, out time_ms);
        }

        /// <summary>
        /// 傳送byte至HART通訊埠
        /// </summary>
        /// <param name="cmd">要傳送的cmd</param>
        /// <param name="isHex">資料格式-是否為16位元</param>
        /// <param name="answer_check">要檢查的答案字串</param>
        /// <param name="timeOut">逾時值：當送出cmd後，若逾時都沒有收到答案，就視為傳輸逾時</param>
        /// <param name="answer">收到的答案</param>
        /// <param name="time_ms">程式執行時間(毫秒)</param>
        /// <returns>接收狀態</returns>
        public COM_RX_STATUS Com_Send(string cmd, bool isHex, string answer_check, int timeOut, out string answer, out double time_ms)
        {
            // Core send-and-wait. Status, answer and receive state are reset and bytes still
            // waiting from an earlier reply are dropped before sending, so a stale OK, line or
            // reply cannot end the wait early or become part of this answer.
            com_rx_status = COM_RX_STATUS.NACK;
            current_answer = "";
            ReadLineComplete = false;
            ansOffset = 0;
            ansReadCount = 0;
            if (HartPort.IsOpen)
                HartPort.DiscardInBuffer();
            tmr_time_out.Enabled = true;
            tmr_time_out.Interval = timeOut;
            tmr_time_out.AutoReset = false;
            // A new Elapsed handler is added on every call and never removed. Each timeout then
            // runs the handler once per earlier call; the effect is the same, but the list keeps
            // growing.
            tmr_time_out.Elapsed += new ElapsedEventHandler(tmr_time_out_Elapsed);
            DateTime dtStart = DateTime.Now;
            try
            {
                if (isHex == true)
                {
                    //Hex格式
                    ReceiveDataFormat_Char = false;
                    Send(cmd, true);
                }
                else
                {
                    //Char格式
                    ReceiveDataFormat_Char = true;
                    Send(cmd, false);
                }
            }
            catch (Exception)
            {
                current_answer = "";
                // A failed write is reported as TIME_OUT, so the wait loops below exit at once.
                com_rx_status = COM_RX_STATUS.TIME_OUT;
            }
            if (isHex == true)
            {
                // Busy-waits on fields that the serial and timer threads change. It relies on
                // those fields being re-read on each pass. The frame is complete at 13 bytes and
                // at its length byte (index 8) plus the 10 bytes of preamble, header and checksum.
                do
                {
                    PollReceived();
                }
                while (!(ansReadCount >= 13 && ansReadCount >= 10 + ansByte[8] || com_rx_status == COM_RX_STATUS.TIME_OUT));

                if (com_rx_status != COM_RX_STATUS.TIME_OUT)
                {
                    if (ansReadCount < 13)
                    {
                        // Unreachable in practice: the loop exits only at 13 or more bytes or on
                        // TIME_OUT.
                        com_rx_status = COM_RX_STATUS.ANSWER_ERR;
                    }
                    else
                    {
                        com_rx_status = COM_RX_STATUS.OK;
                        for (int i = 0; i < ansReadCount; i++)
                        {
                            // Example: bytes 06 80 gives "0680".
                            current_answer += ansByte[i].ToString("X2");
                        }
                        answer = current_answer;
                    }
                }
            }
            else
            {
                // In text mode the handler puts the line straight into current_answer and leaves
                // ansReadCount at 0, so this loop adds nothing. The line is then trimmed directly.
                do
                {
                    PollReceived();
                }
                while (!(ReadLineComplete == true || com_rx_status == COM_RX_STATUS.TIME_OUT));

                if (com_rx_status != COM_RX_STATUS.TIME_OUT)
                {
                    com_rx_status = COM_RX_STATUS.OK;
                    for (int i = 0; i < ansReadCount; i++)
                    {
                        ansChar[i] = (char)ansByte[i];
                        current_answer += ansChar[i];
                    }
                    ReadLineComplete = false;
                    // Drops the first 9 characters and the last one. A line shorter than 10
                    // characters is no frame and gives ANSWER_ERR.
                    if (current_answer.Length < 10)
                        com_rx_status = COM_RX_STATUS.ANSWER_ERR;
                    else
                    {
                        current_answer = current_answer.Remove(0, 9);//remove preamble
                        current_answer = current_answer.Remove(current_answer.Length - 1, 1);//remove checksum
                    }
                }
            }
            if (com_rx_status == COM_RX_STATUS.OK && !string.IsNullOrEmpty(answer_check) && current_answer.IndexOf(answer_check) < 0)
                com_rx_status = COM_RX_STATUS.ANSWER_ERR;
            // The timer is stopped only after the wait. If it fires in between, it can set
            // TIME_OUT for the next call after that call has reset the status.
            tmr_time_out.Enabled = false;
            time_ms = (DateTime.Now - dtStart).TotalMilliseconds;
            answer = current_answer;
            // Clears the receive state. Bytes that arrive after this point are dropped when the
            // next command starts.
            ansOffset = 0;
            ansReadCount = 0;
            Array.Clear(ansByte, 0, ansByte.Length);
            Array.Clear(ansChar, 0, ansByte.Length);
            return com_rx_status;
        }
        // Mono never raises DataReceived, so there the wait loops hand waiting bytes to the handler.
        static readonly bool onMono = Type.GetType("Mono.Runtime") != null;
        void PollReceived()
        {
            if (onMono && HartPort.IsOpen && HartPort.BytesToRead > 0)
                HartPort_DataReceived(HartPort, null);
        }
        private void tmr_time_out_Elapsed(object sender, ElapsedEventArgs e)
        {
            com_rx_status = COM_RX_STATUS.TIME_OUT;
        }
        private void HartPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (ReceiveEnabled == true)
            {
                // A failed read leaves the reply unread, and the wait ends on its timeout.
                try
                {
                    if (ReceiveDataFormat_Char == true)
                    {
                        current_answer = HartPort.ReadLine();
                        ReadLineComplete = true;
                    }
                    else
                    {
                        int readCount = HartPort.Read(ansByte, ansOffset, ansByte.Length - ansOffset);
                        ansOffset += readCount;
                        ansReadCount += readCount;
                        // The sleep gives the rest of the frame time to arrive, since a 13-byte reply
                        // at 1200 baud takes about 110 ms.
                        Thread.Sleep(150);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Strips every character that is not a digit, '-', '?' or '.'. Example: "12.5mA" gives
        /// 12.5. Input with no digits, such as a lone sign or dot, returns 0. A leftover '?' fails
        /// the pattern, which also returns 0.
        /// </summary>
        public static double GetNumberDouble(String str)
        {
            double result = 0;
            if (str != null && str != string.Empty)
            {
                str = Regex.Replace(str, @"[^-?\d.\d]", "");
                if (Regex.IsMatch(str, @"^[+-]?(?=[.]?\d)\d*[.]?\d*$"))
                {
                    if (str != null && str != string.Empty)
                    {
                        result = double.Parse(str);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Keeps digits, '-', '?' and '*'. Example: "ID-42" gives -42; input with no digits gives 0.
        /// A value out of int range makes int.Parse throw.
        /// </summary>
        public static int GetNumberInt32(String str)
        {
            int result = 0;
            if (str != null && str != string.Empty)
            {
                str = Regex.Replace(str, @"[^-?\d*]", "");
                if (Regex.IsMatch(str, @"^[+-]?\d+$"))
                {
                    if (str != null && str != string.Empty)
                    {
                        result = int.Parse(str);
                    }
                }
            }
            return result;
        }
    }
}
