/*
 * A single form updates device firmware over a COM port. At startup it lists the ports and
 * restores saved file paths, and the port combo and HART box set comport and wiretype. Clicking
 * download asks fwupAPI.Init for the model string, which sets wiretype, then reads the current
 * revisions through serialsend and closes both local ports. It shows the old revisions next to the
 * new ones read from the .fw file and, on confirmation, calls fwupAPI.FirmwareUpdate. serialsend
 * opens either the HART port or a plain SerialPort, closing the other, and toggles the CloseCOM
 * and download buttons; fwupAPI reports progress through an event.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using StingrayFirmwareUpdateAPI;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using StingrayHartPortAPI;
namespace ThermalertFWUpdate
{
    public partial class T40FWUpdate : Form
    {
        //defined construct
        private String comport;
        /// <summary>
        /// Set by the file dialogs and the board-specific update handlers, which re-read it from
        /// their text boxes before use.
        /// </summary>
        private string firmwareFile;   
        private StingrayFirmwareUpdateAPI.FWupdateAPI fwupAPI = new FWupdateAPI();
        /// <summary>
        /// Path of the .fw package; FWupdate_Click reloads it from the saved LastPathZip setting
        /// rather than from the text box.
        /// </summary>
        private string zipfile;
        //serial 
        private SerialPort curr_port = new SerialPort();
        /// <summary>
        /// Chooses the line terminator serialsend appends on the plain serial path; the constructor
        /// sets CR+LF.
        /// </summary>
        private AppendType AppendtoSend;
        private string modelname;
        //hart
        private StingrayHartPort hart_port = new StingrayHartPort();
        /// <summary>
        /// Status returned by the last HART Com_Send call.
        /// </summary>
        private StingrayHartPortAPI.StingrayHartPort.COM_RX_STATUS hart_status;
        private string hart_portdata = "";
        private double hart_time_ms;
        /// <summary>
        /// One-character code that selects the transport in serialsend: "6" routes through
        /// hart_port, anything else through curr_port. It is taken from the model string in
        /// InitFWUpdate or set by the HART checkbox.
        /// </summary>
        private string wiretype = "";

        

        
        //construct T40FWupdate
        public T40FWUpdate()
        {
            InitializeComponent();
            this.AppendtoSend = AppendType.AppendCRLF;
            // Subscribed once, so every progress report from any fwupAPI update call drives the
            // progress bar.
            fwupAPI.ProgressChanged += new EventHandler<ProgressChangedEventArgs>(fwupAPI_ProgressChanged);
        }

        //Process bar
        private void fwupAPI_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // The bar is updated through Invoke so that events raised off the UI thread still
            // touch the control on the form's thread.
            progressBar.Parent.Invoke(new MethodInvoker(delegate() { progressBar.Value = args.ProgressPercentage; }));
            if (args.ProgressPercentage != 0)
            {
                lbStatus.Text = progressBar.Value.ToString() + "%";
            }
            // At 100 this overwrites the "100%" text set just above.
            if (args.ProgressPercentage == 100)
            {
                lbStatus.Text = "Successful";
            }
            // Pumps the message loop so the bar and label repaint while the update call is still
            // running.
            Application.DoEvents();
        }
        //COM initial
        private void ComInitial()
        {
            comm.Items.Clear();
            // After the loop, the combo text and comport hold the last name returned; with no
            // ports, comport keeps its previous value (null at startup).
            string[] PortList = SerialPort.GetPortNames();
            foreach (string portName in PortList)
            {
                comm.Items.Add(portName);
                comm.Text = portName;
                this.comport = portName;
            }
        }
        //FW update initial
        private void InitFWUpdate(string comport)
        {
            // The checkbox picks the wire type passed to Init, so the HART box must be set
            // correctly before a download starts.
            if (HARTSelect.Checked)
            {
                modelname = fwupAPI.Init(comport,WIRE_TYPE.HART_UNIT);

            }
            else
            {
                modelname = fwupAPI.Init(comport,WIRE_TYPE.SERIAL_PORT);
            }

            if (modelname != null && modelname.Length > 0)
            {
                // If Init returns the HART_UNIT enum name, the method returns early and leaves the
                // model label and wiretype as they were.
                if (modelname == WIRE_TYPE.HART_UNIT.ToString())
                {
                    return;

                }
                else
                {
                    // The first three characters are dropped for display.
                    modelnameShow.Text = modelname.Substring(3);
                    // wiretype is the last character before any trailing CR+LF; for example
                    // "abcX6" gives "6", and "abcX6\r\n" (length 7) gives index 4, also "6".
                    if (modelname.IndexOf("\r\n") == -1)
                    {
                        wiretype = modelname.Substring(modelname.Length-1, 1);
                    }
                    else
                    {
                        wiretype = modelname.Substring(modelname.Length - 3, 1);
                    }
                    // Changing Checked fires HARTSelect_CheckedChanged, which overwrites wiretype
                    // with "6" or empty; for example a "1" from a unit while HART was checked ends
                    // up as empty.
                    if (wiretype.Contains("6"))
                    {
                        HARTSelect.Checked = true;
                    }
                    else
                    {
                        HARTSelect.Checked = false;
                    }
                }
            }
            else
            {
                modelnameShow.Text = "unknown";
            }
        }

        //Close form
        private void T40FWUpdate_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Environment.Exit terminates the process here.
            Environment.Exit(Environment.ExitCode);
            this.Dispose();
            base.Close();
        }
        //input information
        private void T40FWUpdate_Load(object sender, EventArgs e)
        {
            // The port stays closed until the first command, so CloseCOM starts disabled, and the
            // hidden per-board controls are disabled too.
            Close.Enabled = false;
            analoglink.Enabled = false;
            mainlink.Enabled = false;
            openAnalogfile.Enabled = false;
            openfile.Enabled = false;
            updateanalogB.Enabled = false;
            updatemainB.Enabled = false;
 

            ComInitial();
            // Each saved path is restored only if the file still exists; a path that FileInfo
            // rejects throws, and the catch leaves that text box empty.
            try
            {
                FileInfo lastAnalogFile = new FileInfo(Properties.Settings.Default.LastPathAnalog);
                if (lastAnalogFile.Exists)
                {
                    this.analoglink.Text = Properties.Settings.Default.LastPathAnalog;
                }
            }
            catch (Exception ex)
            { }
            try
            {
                FileInfo lastMainFile = new FileInfo(Properties.Settings.Default.LastPathMain);
                if (lastMainFile.Exists)
                {
                    this.mainlink.Text = Properties.Settings.Default.LastPathMain;

                }
            }
            catch (Exception ex)
            { }
            try
            {
                FileInfo lastZipFile = new FileInfo(Properties.Settings.Default.LastPathZip);
                if (lastZipFile.Exists)
                {
                    this.zipFilelink.Text = Properties.Settings.Default.LastPathZip;
                }
            }
            catch (Exception ex)
            { }
        }
        //serial communication
        private void serialsend(string cmd, out string ans)
        {
            // Only one of the two port objects is kept open: each branch closes the other before
            // using its own, since both address the same comport.
            if (wiretype == "6")//standard HART
            {
                if (curr_port.IsOpen)
                    curr_port.Close();
                if (hart_port.IsOpen == false)
                {
                    // Opening a port disables download and enables CloseCOM, so the user must
                    // close the port before downloading.
                    hart_port.ConfigHartPort(comport);
                    hart_port.Open();
                    Close.Enabled = true;
                    FWupdate.Enabled = false;
                }
                // The reply text comes back through hart_portdata, and the elapsed time goes into
                // hart_time_ms.
                hart_status = hart_port.Com_Send(cmd, out hart_portdata, out hart_time_ms);
                ans = hart_portdata;
            

            }
            else
            {
                if (hart_port.IsOpen)
                    hart_port.Close();
                if (curr_port.IsOpen == false)
                {
                    //open comport initial  
                    curr_port.BaudRate = 9600;
                    // Fixed settings are 9600 baud, 8 data bits, no parity, one stop bit, no
                    // handshake, and 2-second read and write timeouts.
                    curr_port.PortName = comport;
                    curr_port.Parity = System.IO.Ports.Parity.None;
                    curr_port.StopBits = StopBits.One;
                    curr_port.DataBits = 8;
                    curr_port.Handshake = Handshake.None;
                    curr_port.ReadTimeout = 2000;
                    curr_port.WriteTimeout = 2000;
                    curr_port.WriteBufferSize = 128;
                    curr_port.ReadBufferSize = 128;
                    if (Type.GetType("Mono.Runtime") == null) curr_port.ReceivedBytesThreshold = 1; // not implemented by Mono
                    curr_port.Open();
                    Close.Enabled = true;
                    FWupdate.Enabled = false;
                }
                ans = null;
                // An unlisted AppendType sends the command with no terminator.
                string PostStr = "";
                switch (this.AppendtoSend)
                {
                    case AppendType.AppendCR:
                        PostStr = "\r";
                        break;
                    case AppendType.AppendLF:
                        PostStr = "\n";
                        break;
                    case AppendType.AppendCRLF:
                        PostStr = "\r\n";
                        break;
                    default:
                        break;
                }
                // Write to port.
                curr_port.Write(cmd + PostStr);
                // Wait for port to answer.
                System.Threading.Thread.Sleep(100);
                // Output answer.
                ans = curr_port.BytesToRead > 0 ? curr_port.ReadExisting() : ""; // Mono's ReadExisting waits ReadTimeout and throws when nothing came
        
            }
        }

        //Send command
        private void Send_Click(object sender, EventArgs e)
        {
            String ans;
            serialsend(UnitCommand.Text, out ans);
            // A reply that has not arrived within the 100 ms wait shows as an empty response.
            UnitResponse.Text = ans;
        }
      
        private void Close_Click(object sender, EventArgs e)
        {
            // Closes whichever port serialsend left open and re-enables download.
            if (curr_port.IsOpen)
            {
                curr_port.Close();
            }
            if (hart_port.IsOpen)
            {
                hart_port.Close();
            }
            Close.Enabled = false;
            FWupdate.Enabled = true;
        }
        private void openfile_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Title = "Main Firmware Select";
            fileDlg.InitialDirectory = Path.GetDirectoryName(mainlink.Text);
             fileDlg.Filter = "Srec Files (*.srec)|*.srec|All Files (*.*)|*.*|Hex Files (*.hex)|*.hex";
            fileDlg.FilterIndex = 1;
            fileDlg.RestoreDirectory = true;
            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                mainlink.Text = fileDlg.FileName;
                // Saving at once lets T40FWUpdate_Load restore this path on the next start if the
                // file still exists.
                Properties.Settings.Default.LastPathMain = fileDlg.FileName;
                firmwareFile = fileDlg.FileName;
                Properties.Settings.Default.Save();
            }


        }
        private void openAnalogfile_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Title = "Analog Firmware Select";
             fileDlg.InitialDirectory = Path.GetDirectoryName(analoglink.Text);
            fileDlg.Filter = "Hex Files (*.hex)|*.hex|All Files (*.*)|*.*";
            fileDlg.FilterIndex = 1;
            fileDlg.RestoreDirectory = true;
            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                analoglink.Text = fileDlg.FileName;
                Properties.Settings.Default.LastPathAnalog = fileDlg.FileName;
                firmwareFile = fileDlg.FileName;
                Properties.Settings.Default.Save();
            }
        }
        private void zipSelect_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Title = ".fw Select";
            fileDlg.InitialDirectory = zipFilelink.Text;
            fileDlg.Filter = "fw Files (*.fw)|*.fw|All Files (*.*)|*.*";
            fileDlg.FilterIndex = 1;
            fileDlg.RestoreDirectory = true;
            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                zipFilelink.Text = fileDlg.FileName;
                Properties.Settings.Default.LastPathZip = fileDlg.FileName;
                this.zipfile = fileDlg.FileName;
                Properties.Settings.Default.Save();
            }
   
        }
        private void updateanalogB_Click(object sender, EventArgs e)
        {
            try
            {
                // Init runs again before each board update so the model string and wiretype
                // reflect the connected unit.
                InitFWUpdate(this.comport);
                firmwareFile = analoglink.Text;
                fwupAPI.UpdateAnalogboardFW(this.comport, firmwareFile);
            }
            catch (Exception ex)
            {
                lbStatus.Text = "Fail";
                throw new Exception(ex.Message);
            }
            finally
            {
                MessageBox.Show("Firmware upgrade completely!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.FWupdate.Enabled = true;
                this.Close.Enabled = true;
            }
        }
        private void updatemainB_Click(object sender, EventArgs e)
        {
            try
            {
                InitFWUpdate(this.comport);
                firmwareFile = mainlink.Text;
                fwupAPI.UpdateMainboardFW(this.comport, firmwareFile);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                MessageBox.Show("Firmware upgrade completely!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.FWupdate.Enabled = true;
                this.Close.Enabled = true;
            }
        }
        private void FWupdate_Click(object sender, EventArgs e)
        {
            // Run before the revision reads because it sets wiretype, which picks the transport in
            // serialsend and decides whether the main revision is read.
            InitFWUpdate(this.comport);
            this.zipfile = Properties.Settings.Default.LastPathZip;
            string strAnalog = "";
            string strMain = "";
            try
            {
                try
                {
                    // The analog reply keeps characters 4 to 13; a reply shorter than 14
                    // characters throws, and the inner catch leaves the raw or empty text for the
                    // dialog.
                    serialsend("XRA", out strAnalog);
                    if (strAnalog != "")
                      strAnalog = strAnalog.Substring(4, 10);
                    // The main revision is read only for wire types "1" and "2", and is trimmed
                    // only when the reply starts with '!', keeping characters 3 to 12.
                    if (wiretype == "1" || wiretype == "2")
                    {
                        serialsend("XR",out strMain);  //read main firmware revno
                        if (strMain != "" && strMain.IndexOf('!') == 0)
                            strMain = strMain.Substring(3, 10);
                    }
                }
                catch (Exception e1)
                {
                }
                // Both local ports are released before fwupAPI receives the same comport name for
                // reading and updating.
                if (curr_port.IsOpen)
                     curr_port.Close();
                if (hart_port.IsOpen)
                     hart_port.Close();
                //if zip is soft revision, get software version2 by selecting .zip file
    
                string str_fw_rev_analog, str_fw_rev_main;
                // The new analog and main revisions are read from the .fw file itself, so they
                // show before the user confirms.
                fwupAPI.FwVersionToUpdateReading(zipfile, out str_fw_rev_analog, out str_fw_rev_main);
                DialogResult dialogresult;

                dialogresult = MessageBox.Show("Current analog: " + strAnalog + "\r\nCurrent main:     " + strMain + "\r\nNew analog: " + str_fw_rev_analog + "\r\nNew main:     " + str_fw_rev_main, "FW version info", MessageBoxButtons.YesNo);
                if (dialogresult == DialogResult.Yes)
                { fwupAPI.FirmwareUpdate(this.comport, zipfile);
                }
                else
                { Close.Enabled = false;
                  // The finally block still runs after this return, so Close ends up enabled as
                  // well.
                  FWupdate.Enabled = true;
                  return;
                }
                MessageBox.Show("Firmware upgrade completely!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure in the version read from the file or in the update lands here, and
                // the buttons are reset in finally.
                MessageBox.Show(ex.Message);
                lbStatus.Text = "Error";
                MessageBox.Show("Firmware upgrade failed!\n"+ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                FWupdate.Enabled = true;
                Close.Enabled = true;
            }
        }
        /// <summary>
        /// Tracks whether the form is grown to show the command and response area below the status
        /// strip.
        /// </summary>
        bool expanded = false;
        private void advOptions_Click(object sender, EventArgs e)
        {
            // The fixed 161-pixel step undoes itself on every second click, as long as nothing
            // else changes Height.
            if (expanded)
                this.Height -= 161;
            else
                this.Height += 161;
            expanded = !expanded;
        }

        private void HARTSelect_CheckedChanged(object sender, EventArgs e)
        {
            if (HARTSelect.Checked)
            {
                // Checking the box forces the HART path in serialsend; unchecking clears wiretype,
                // so the plain serial path is used until InitFWUpdate sets a new code.
                wiretype = "6";

            }
            else
            {
                wiretype = string.Empty;
            }
        }

        private void comm_SelectedValueChanged(object sender, EventArgs e)
        {
            // `as string` yields null when nothing is selected, and comport then stays null until
            // a port is picked.
            comport = comm.SelectedItem as string; 
        }
    }
}
