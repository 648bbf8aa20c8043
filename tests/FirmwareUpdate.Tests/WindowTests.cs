/*
 * Checks the firmware tool window's Load: the port list, the selected port and the package path
 * kept in settings. It reads them from private fields through reflection. Open shows the form and
 * processes pending messages, so Load has run before any check.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ThermalertFWUpdate;
using Xunit;

namespace FirmwareUpdate.Tests
{
    // Reads a private member of the window, as the tests see only what a user sees.
    static class Private
    {
        public static T Get<T>(object owner, string name)
        {
            // Finds only instance fields declared on the owner's runtime type, non-public ones
            // included, and casts the value to T.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }
    }

    public class WindowTests
    {
        static T40FWUpdate Open()
        {
            var form = new T40FWUpdate();
            form.Show(); // raises Load, as Application.Run does
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void LoadListsThePortsAndShowsTheKeptPackageOnlyWhileItExists()
        {
            string package = Path.Combine(Path.GetTempPath(), "window-test-" + Guid.NewGuid() + ".fw");
            File.WriteAllText(package, "");
            // The kept path names an existing empty file, so the first window must show it. After
            // the file is deleted, a second window must show nothing.
            ThermalertFWUpdate.Properties.Settings.Default.LastPathZip = package;
            var form = Open();
            try
            {
                var ports = SerialPort.GetPortNames();
                var box = Private.Get<ComboBox>(form, "comm");
                Assert.Equal(ports, box.Items.Cast<string>().ToArray());
                // The last port is expected to be selected; with no ports, LastOrDefault gives
                // null.
                Assert.Equal(ports.LastOrDefault(), Private.Get<string>(form, "comport"));
                Assert.Equal(package, Private.Get<TextBox>(form, "zipFilelink").Text);
            }
            finally
            {
                form.Hide();
                form.Dispose();
            }

            File.Delete(package);
            form = Open();
            try
            {
                Assert.Equal("", Private.Get<TextBox>(form, "zipFilelink").Text);
            }
            finally
            {
                form.Hide();
                form.Dispose();
            }
        }
    }
}
