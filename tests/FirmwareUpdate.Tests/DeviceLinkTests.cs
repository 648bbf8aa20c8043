using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StingrayFirmwareUpdateAPI;
using StingrayHartPortAPI;
using ThermalertFWUpdate;
using Xunit;

namespace FirmwareUpdate.Tests
{
    // The tool's talk jobs against the device stand-in: serial text, HART framing, model reading.
    public class DeviceLinkTests
    {
        /// <summary>
        /// DoEvents pumps the messages queued by Show once, so the port list is already filled when
        /// a test reads it; a null port keeps whatever selection the form made.
        /// </summary>
        static T40FWUpdate Open(string port)
        {
            var form = new T40FWUpdate();
            form.Show();
            Application.DoEvents();
            if (port != null)
                Private.Get<ComboBox>(form, "comm").SelectedItem = port;
            return form;
        }

        /// <summary>
        /// The answer is read as soon as PerformClick returns, so this relies on the click handler
        /// writing UnitResponse before returning.
        /// </summary>
        static string Send(T40FWUpdate form, string command)
        {
            Private.Get<TextBox>(form, "UnitCommand").Text = command;
            Private.Get<Button>(form, "Send").PerformClick();
            return Private.Get<TextBox>(form, "UnitResponse").Text;
        }

        /// <summary>
        /// An exception thrown inside the method comes out wrapped in TargetInvocationException,
        /// and a name with several non-public overloads makes GetMethod throw
        /// AmbiguousMatchException.
        /// </summary>
        static void Call(object owner, string method, params object[] args)
        {
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        [Fact]
        public void PortBoxListsTheStandInAndChoosingItSetsThePort()
        {
            using (new StandIn("4wire", "/dev/ttyUSB41"))
            {
                var form = Open(null);
                var box = Private.Get<ComboBox>(form, "comm");
                Assert.Contains("/dev/ttyUSB41", box.Items.Cast<string>());
                // Clearing first makes the next line a real change, so the selection handler runs
                // even if the form had already picked this port.
                box.SelectedItem = null;
                box.SelectedItem = "/dev/ttyUSB41";
                Assert.Equal("/dev/ttyUSB41", Private.Get<string>(form, "comport"));
                form.Dispose();
            }
        }

        [Fact]
        public void DotsButtonShowsAndHidesTheCommandPanel()
        {
            var form = Open(null);
            int height = form.Height;
            var dots = Private.Get<Button>(form, "advOptions");
            dots.PerformClick();
            // The command panel adds exactly 161 pixels, and the second click must restore the
            // starting height with no drift.
            Assert.Equal(height + 161, form.Height);
            dots.PerformClick();
            Assert.Equal(height, form.Height);
            form.Dispose();
        }

        [Fact]
        public void SendShowsTheUnitsAnswerAndCloseComReleasesThePort()
        {
            // The --analog-rev switch sets the revision that comes back in the XRA answer; on this
            // plain link answers keep their CR LF.
            using (new StandIn("612wire", "/dev/ttyUSB42", "--analog-rev 1.02.03.04"))
            {
                var form = Open("/dev/ttyUSB42");
                Assert.Equal("!XUT40-LT-10C-F1-1\r\n", Send(form, "?XU"));
                Assert.Equal("!XRA1.02.03.04\r\n", Send(form, "XRA"));
                Assert.Equal("*Syntax Error\r\n", Send(form, "XYZ"));
                Assert.False(Private.Get<Button>(form, "FWupdate").Enabled);
                Private.Get<Button>(form, "Close").PerformClick();
                Assert.False(Private.Get<System.IO.Ports.SerialPort>(form, "curr_port").IsOpen);
                Assert.True(Private.Get<Button>(form, "FWupdate").Enabled);
                Assert.False(Private.Get<Button>(form, "Close").Enabled);
                form.Dispose();
            }
        }

        [Fact]
        public void SendWithHartTickedGoesThroughTheHartFrame()
        {
            using (new StandIn("hart", "/dev/ttyUSB43"))
            {
                var form = Open("/dev/ttyUSB43");
                Private.Get<CheckBox>(form, "HARTSelect").Checked = true;
                // Through the HART frame the same answers arrive without the CR LF that the plain
                // link shows.
                Assert.Equal("!XUT40-LT-10C-F1-6", Send(form, "?XU"));
                Assert.Equal("*Syntax Error", Send(form, "XR"));
                Private.Get<Button>(form, "Close").PerformClick();
                Assert.False(Private.Get<StingrayHartPort>(form, "hart_port").IsOpen);
                form.Dispose();
            }
        }

        [Fact]
        public void DownloadReadsTheModelAndTheHartBoxFollowsTheWireDigit()
        {
            using (new StandIn("612wire", "/dev/ttyUSB44"))
            {
                var form = Open("/dev/ttyUSB44");
                Private.Get<CheckBox>(form, "HARTSelect").Checked = true;
                Call(form, "InitFWUpdate", "/dev/ttyUSB44");
                Assert.Equal("HARTWIRE", Private.Get<string>(form, "modelname")); // ticked: the tool names the link only
                // Unticked, the model is read over the plain link and shown with its CR LF; its
                // last digit, 1 in T40-LT-10C-F1-1, becomes wiretype and leaves the HART box
                // unticked.
                Private.Get<CheckBox>(form, "HARTSelect").Checked = false;
                Call(form, "InitFWUpdate", "/dev/ttyUSB44");
                Assert.Equal("T40-LT-10C-F1-1\r\n", Private.Get<Label>(form, "modelnameShow").Text);
                Assert.False(Private.Get<CheckBox>(form, "HARTSelect").Checked);
                Assert.Equal("1", Private.Get<string>(form, "wiretype"));
                form.Dispose();
            }
            using (new StandIn("hart", "/dev/ttyUSB45"))
            {
                var form = Open("/dev/ttyUSB45");
                Call(form, "InitFWUpdate", "/dev/ttyUSB45");
                Assert.Equal("T40-LT-10C-F1-6", Private.Get<Label>(form, "modelnameShow").Text);
                Assert.True(Private.Get<CheckBox>(form, "HARTSelect").Checked);
                form.Dispose();
            }
        }

        [Fact]
        public void ModelIsReadOverHartOnThePortChosenAfterOneThatDoesNotAnswer()
        {
            using (new StandIn("4wire", "/dev/ttyUSB48", "--silent"))
            using (new StandIn("hart", "/dev/ttyUSB49"))
            {
                var form = Open("/dev/ttyUSB48");
                Call(form, "InitFWUpdate", "/dev/ttyUSB48");
                Assert.Equal("nown", Private.Get<Label>(form, "modelnameShow").Text); // "unknown" less its first three letters
                Private.Get<ComboBox>(form, "comm").SelectedItem = "/dev/ttyUSB49";
                Call(form, "InitFWUpdate", "/dev/ttyUSB49");
                Assert.Equal("T40-LT-10C-F1-6", Private.Get<Label>(form, "modelnameShow").Text);
                form.Dispose();
            }
        }

        [Fact]
        public void HartFramesCarryLengthAndXorChecksumAndTheFlashAnswerIsRead()
        {
            // For ?XU (3F 58 55), five FF and then 02 80 A1 are followed by the length 03, the
            // bytes and 12, which is 02^80^A1^03^3F^58^55; data frames use A2 (length 06 and
            // checksum CF here), and empty data gives no frame.
            Assert.Equal("FF FF FF FF FF 02 80 A1 03 3F 58 55 12 ", StingrayHartPort.Translate_to_hart_cmd("?XU"));
            Assert.Equal("FF FF FF FF FF 02 80 A2 06 01 00 00 30 00 D8 CF ", StingrayHartPort.Translate_to_hart_data("0100003000D8"));
            Assert.Equal("", StingrayHartPort.Translate_to_hart_data(""));
            using (new StandIn("hart", "/dev/ttyUSB46"))
            {
                var hart = new StingrayHartPort();
                hart.ConfigHartPort("/dev/ttyUSB46");
                hart.Open();
                string answer;
                double ms;
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.OK, hart.Com_Send("03", true, out answer, out ms));
                // The reply keeps this layout with 06 in place of 02, and 24 checks out as
                // 06^80^A2^03^00^00^03.
                Assert.Equal("FFFFFFFFFF0680A20300000324", answer); // 13 bytes: counter 0000, step 03, XOR
                hart.Close();
            }
        }

        [Fact]
        public void HartCommandsCheckTheAnswerAndAreNotEndedOrFilledByAnotherCommandsReply()
        {
            using (new StandIn("hart", "/dev/ttyUSB61", "--hart-gap 300")) // answers come 300 ms late, their last 3 bytes 300 ms later
            using (new StandIn("hart", "/dev/ttyUSB62", "--silent"))
            {
                var hart = new StingrayHartPort();
                hart.ConfigHartPort("/dev/ttyUSB61");
                hart.Open();
                string answer;
                double ms;
                // The expected answer is compared on every try.
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.ANSWER_ERR, hart.Com_Send("?XU", "!XRA", 3000, 2, out answer, out ms));
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.OK, hart.Com_Send("?XU", "!XU", 3000, 1, out answer, out ms));
                Assert.Equal("!XUT40-LT-10C-F1-6", answer);
                // A line that completes after its command timed out does not end the next command's wait.
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.TIME_OUT, hart.Com_Send("?XU", false, 450, out answer, out ms));
                // The 450 ms limit ends before the late line completes at about 600 ms (300 +
                // 300), and this call must wait for its own full answer instead of returning on
                // that leftover.
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.OK, hart.Com_Send("?XU", false, 3000, out answer, out ms));
                Assert.Equal("!XUT40-LT-10C-F1-6", answer);
                // A timeout on another port does not end this port's wait.
                var other = new StingrayHartPort();
                other.ConfigHartPort("/dev/ttyUSB62");
                other.Open();
                string result = null;
                var waiting = new Thread(() =>
                {
                    string a;
                    double t;
                    result = hart.Com_Send("?XU", false, 3000, out a, out t) + " " + a;
                });
                waiting.Start();
                // The pause starts the thread's 3000 ms wait before the other port's 100 ms limit
                // runs out at about 200 ms, well before this port's answer at about 600 ms.
                Thread.Sleep(100);
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.TIME_OUT, other.Com_Send("?XU", false, 100, out answer, out ms));
                // result is written on the thread and read only after Join, which makes the write
                // visible here.
                waiting.Join();
                Assert.Equal("OK !XUT40-LT-10C-F1-6", result);
                other.Close();
                // A hex reply that came after its command timed out is not read as the next command's reply.
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.TIME_OUT, hart.Com_Send("00", true, 150, out answer, out ms));
                // The late reply is complete by about 600 ms, so the sleep puts it in the buffer
                // before 03 is sent; 03 must still get its own frame.
                Thread.Sleep(700);
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.OK, hart.Com_Send("03", true, 3000, out answer, out ms));
                Assert.Equal("FFFFFFFFFF0680A20300000324", answer);
                // The tail of a late line, shorter than a frame, is a wrong answer.
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.TIME_OUT, hart.Com_Send("?XU", false, 150, out answer, out ms));
                // This sends the next ?XU at about 450 ms, between the late line's body and its
                // last 3 bytes at about 600 ms, so its wait sees only that tail.
                Thread.Sleep(300);
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.ANSWER_ERR, hart.Com_Send("?XU", false, 3000, out answer, out ms));
                hart.Close();
            }
        }

        [Fact]
        public void AUnitThatDoesNotAnswerReadsAsUnknownAndTimesOut()
        {
            using (new StandIn("4wire", "/dev/ttyUSB47", "--silent"))
            {
                Assert.Equal("unknown", new FWupdateAPI().Init("/dev/ttyUSB47"));
                var hart = new StingrayHartPort();
                hart.ConfigHartPort("/dev/ttyUSB47");
                hart.Open();
                string answer;
                double ms;
                Assert.Equal(StingrayHartPort.COM_RX_STATUS.TIME_OUT, hart.Com_Send("?XU", out answer, out ms));
                hart.Close();
                var form = Open("/dev/ttyUSB47");
                // Through the form, a silent unit leaves the response box empty, with no error
                // text.
                Assert.Equal("", Send(form, "?XU"));
                form.Dispose();
            }
        }
    }
}
