using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using StingrayFirmwareUpdateAPI;
using Xunit;

namespace FirmwareUpdate.Tests
{
    // The download job through FWupdateAPI, as the tool's "download" drives it, against the device stand-in.
    public class FirmwareDownloadTests
    {
        /// <summary>
        /// Read once, when the class is first used; Package and Image both take these texts, so the
        /// flashed data and the expected flash always match.
        /// </summary>
        static readonly string Hex = File.ReadAllText(StandIn.Data("T40_analog_v1.2.3.hex"));
        static readonly string Srec = File.ReadAllText(StandIn.Data("T40_main_v4.5.6.srec"));

        // A .fw package: a zip with the analog board's HEX file and the main board's S-record file.
        internal static string Package(string hex)
        {
            // The "N" format writes the Guid as 32 hex digits with no dashes, which gives each
            // package its own file name.
            string path = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N") + ".fw");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The entry names are fixed, and only the analog HEX text varies, so a test can
                // corrupt or resize it while the main board keeps Srec. Each writer is disposed
                // inside the archive's using block, so its text is in the entry before the zip is
                // closed.
                foreach (var file in new[] { Tuple.Create("T40_analog_v1.2.3.hex", hex), Tuple.Create("T40_main_v4.5.6.srec", Srec) })
                    using (var writer = new StreamWriter(zip.CreateEntry(file.Item1).Open()))
                        writer.Write(file.Item2);
            }
            return path;
        }

        // The flash a unit holds after taking these HEX (type 00/02) or S1 records into erased memory at `start`.
        static byte[] Image(string records, int size, int start)
        {
            // Flash starts erased, with every byte 0xFF. With empty records the buffer stays all
            // 0xFF, which is what a main board that received no S-records must hold.
            var flash = Enumerable.Repeat((byte)0xFF, size).ToArray();
            // This base is added to each type 00 record that follows; only a type 02 record
            // changes it.
            int segment = 0;
            foreach (string line in records.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A HEX line has one leading ':' and an S-record two characters such as "S1". The
                // rest of the line is pairs of hex digits turned into bytes, and b[0] is the count
                // in both formats.
                int skip = line[0] == ':' ? 1 : 2;
                byte[] b = Enumerable.Range(0, (line.Length - skip) / 2).Select(i => Convert.ToByte(line.Substring(skip + 2 * i, 2), 16)).ToArray();
                // This is a big-endian 16-bit address in both formats. For example, a UnitSizedHex
                // line that starts with :103000 gives 0x30 << 8 + 0x00 = 0x3000.
                int address = (b[1] << 8) + b[2];
                // Type 02 sets the segment from two data bytes shifted left by four: data 10 00
                // gives 0x10000. Type 00 copies b[0] bytes from b[4]. The S1 count includes two
                // address bytes and one checksum byte, so a count of 0x13 copies 16 bytes from
                // b[3]. Every other record is skipped.
                if (line[0] == ':' && b[3] == 2)
                    segment = ((b[4] << 8) + b[5]) << 4;
                else if (line[0] == ':' && b[3] == 0)
                    Array.Copy(b, 4, flash, segment + address - start, b[0]);
                else if (line.StartsWith("S1"))
                    Array.Copy(b, 3, flash, address - start, b[0] - 3);
            }
            return flash;
        }

        /// <summary>
        /// newMain is the main board version the package should report for this kind of unit; an
        /// empty string means none.
        /// </summary>
        [Theory]
        [InlineData("4wire", "/dev/ttyUSB51", "")]
        [InlineData("612wire", "/dev/ttyUSB52", "4.5.6")]
        [InlineData("hart", "/dev/ttyUSB53", "")]
        [InlineData("2wire", "COM5", "")] // FTDI path: ./COM5 and ./FTD2XX.pins in the working directory
        public void DownloadFlashesThePackageIntoEachKindOfUnit(string kind, string port, string newMain)
        {
            using (var unit = new StandIn(kind, port, kind == "2wire" ? "--ftdi 5" : ""))
            {
                var api = new FWupdateAPI();
                var progress = new List<int>();
                api.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                string package = Package(Hex), analog, main;
                api.Init(port);
                api.FwVersionToUpdateReading(package, out analog, out main);
                Assert.Equal("1.2.3", analog);
                Assert.Equal(newMain, main); // the main board's revision only for 6/12-wire units
                api.FirmwareUpdate(port, package);
                // The last report must be 100 and no report may exceed it.
                Assert.Equal(100, progress.Last());
                Assert.Equal(100, progress.Max());
                // Analog flash is 0x20000 bytes from address 0. Main flash is 0xC000 bytes from
                // 0x4000, so a record at 0x4000 lands at index 0. Only the 612wire unit expects
                // S-records; every other kind must leave main flash erased.
                Assert.Equal(Image(Hex, 0x20000, 0), unit.Analog);
                Assert.Equal(Image(kind == "612wire" ? Srec : "", 0xC000, 0x4000), unit.Main);
                File.Delete(package);
            }
        }

        // A unit's analog image: 163 lines of 16 bytes at 0x3000, a count that is no multiple of 85, and the version.
        static string UnitSizedHex()
        {
            // Line n holds the bytes n to n+15 at 0x3000 + 16n. The last line, n = 162, sits at
            // 0x3A20, so the image covers 2608 bytes.
            var lines = Enumerable.Range(0, 163).Select(n =>
            {
                var b = new List<byte> { 16, (byte)((0x3000 + 16 * n) >> 8), (byte)(16 * n), 0 };
                b.AddRange(Enumerable.Range(0, 16).Select(k => (byte)(n + k)));
                // The checksum makes all bytes of the record sum to 0 mod 256. For n = 0 the sum
                // is 16 + 0x30 + 120 = 184, so the checksum is 72 (0x48).
                b.Add((byte)-b.Sum(x => x));
                return ":" + string.Concat(b.Select(x => x.ToString("X2"))) + "\r\n";
            });
            // Everything from the first record with count 02 onward is appended unchanged.
            return string.Concat(lines) + Hex.Substring(Hex.IndexOf(":02")); // the version record and the end
        }

        [Fact]
        public void ProgressOfUnitSizedImagesStaysInTheBarDownloadAfterDownload()
        {
            using (var unit = new StandIn("612wire", "/dev/ttyUSB57"))
            {
                var api = new FWupdateAPI();
                var progress = new List<int>();
                api.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                string hex = UnitSizedHex(), package = Package(hex);
                api.Init("/dev/ttyUSB57");
                api.FirmwareUpdate("/dev/ttyUSB57", package);
                // The list is copied here because Clear empties the list the handler keeps
                // filling.
                var first = progress.ToList();
                progress.Clear();
                // The same api object runs a second full download. Equal lists mean it reports the
                // same percentages in the same order, with nothing counted in the first run
                // carried over.
                api.FirmwareUpdate("/dev/ttyUSB57", package);
                Assert.Equal(100, first.Max());
                Assert.Equal(first, progress); // the main board's bar moves again in the second download
                Assert.Equal(Image(hex, 0x20000, 0), unit.Analog);
                File.Delete(package);
            }
        }

        [Fact]
        public void AHartUnitThatRefusesSeveralBlocksOnceEachIsStillFlashed()
        {
            using (var unit = new StandIn("hart", "/dev/ttyUSB58", "--refuse-every 4"))
            {
                var api = new FWupdateAPI();
                string hex = UnitSizedHex(), package = Package(hex);
                api.Init("/dev/ttyUSB58");
                api.FirmwareUpdate("/dev/ttyUSB58", package);
                Assert.Equal(Image(hex, 0x20000, 0), unit.Analog);
                File.Delete(package);
            }
        }

        /// <summary>
        /// Assert.Throws demands exactly the Exception type, not a subclass, and each message must
        /// name the step that failed.
        /// </summary>
        [Fact]
        public void UpdateFailsOnABadChecksumAMissingAcknowledgeAndAFailedSync()
        {
            using (new StandIn("hart", "/dev/ttyUSB54"))
            {
                var api = new FWupdateAPI();
                api.Init("/dev/ttyUSB54");
                // Changing the last digit of the line that ends in 626978 leaves that record's
                // checksum wrong.
                string package = Package(Hex.Replace("626978\r\n", "626979\r\n"));
                var e = Assert.Throws<Exception>(() => api.FirmwareUpdate("/dev/ttyUSB54", package));
                Assert.Contains("Program w/o const failed", e.Message);
                File.Delete(package);
            }
            using (new StandIn("612wire", "/dev/ttyUSB55", "--ack-limit 0"))
            {
                var api = new FWupdateAPI();
                api.Init("/dev/ttyUSB55");
                // The main board update is called directly with the S-record test file, with no
                // package.
                var e = Assert.Throws<Exception>(() => api.UpdateMainboardFW("/dev/ttyUSB55", StandIn.Data("T40_main_v4.5.6.srec")));
                Assert.Contains("Program All failed", e.Message);
            }
            using (new StandIn("4wire", "/dev/ttyUSB56", "--chip ADuCM360"))
            {
                var api = new FWupdateAPI();
                api.Init("/dev/ttyUSB56");
                var e = Assert.Throws<Exception>(() => api.UpdateAnalogboardFW("/dev/ttyUSB56", StandIn.Data("T40_analog_v1.2.3.hex")));
                Assert.Contains("Synchronization failed", e.Message);
            }
        }
    }
}
