/*
 * Covers recording files end to end. RecordingThread writes polled sessions to a tab-separated
 * file and rotates it; DataRecorder writes headers and rows directly; ImportThread reads such
 * files back into DataSessions; ExportThread writes stored sessions at a fixed interval. Values
 * are checked by importing the written file and running each column's stream through a simple
 * parser pipeline in import mode. The tests change the temperature unit setting and
 * ResponsePipelineFactory.PipelineFlags and read the application log, hence the "Pipeline state"
 * collection. A second class round-trips a DeviceParameterSaveFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using Xunit;

namespace Multidrop.Tests
{
    [Collection("Pipeline state")]
    public class RecordingTests
    {
        /// <summary>
        /// Builds pipelines the way the workspace does for its callers.
        /// </summary>
        class PipelineProvider : IPipelineProvider
        {
            /// <summary>
            /// The flags are set on the factory and stay set after this returns, so they also apply
            /// to pipelines other code builds afterwards.
            /// </summary>
            public ChainOfResponsibility<ResponsePipelineData> GetPipelineFor(IConnectionConfiguration config, CommandDeclaration commandDeclaration, PipelineFlags flags)
            {
                ResponsePipelineFactory.PipelineFlags = flags;
                return ResponsePipelineFactory.CreateUnitCorrectedPipeline();
            }

            /// <summary>
            /// Returns the same unit-corrected pipeline the plain request gets.
            /// </summary>
            public ChainOfResponsibility<ResponsePipelineData> GetNoTempCompensatedPipelineFor(IConnectionConfiguration config, CommandDeclaration commandDeclaration, PipelineFlags flags)
            {
                return GetPipelineFor(config, commandDeclaration, flags);
            }
        }

        /// <summary>
        /// One "?T" entry whose return type is temperature; the stream is marked Celsius, and the
        /// device name ends up in the first header line.
        /// </summary>
        static DataSession<CommunicationData> temperatureSession(ICollection<ResponseData> stream, string device = "dev")
        {
            stream.SetUnitForCollection(Units.Celcius);
            return new DataSession<CommunicationData> {
                new CommunicationData {
                    CommandDeclaration = new CommandDeclaration { ascii_cmd = new CommandDeclarationAscii_cmd { Value = "T", return_typeSpecified = true, return_type_physical = type_physical.Temperature } },
                    ConnectionConfig = new ImportedDeviceConfiguration { Name = device },
                    CommandString = "?T",
                    Protocol = new AsciiProtocol(),
                    DataStream = stream
                } };
        }

        /// <summary>
        /// A folder of its own, so a rotated file can be found by listing what else is there.
        /// </summary>
        static string newFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void assertRecording(string file, bool withRows)
        {
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("\tdev", lines[0]);
            Assert.EndsWith("\t?T", lines[1]);
            Assert.Equal("Time\t" + Units.Celcius.Abbreviation, lines[2]);
            Assert.Equal(withRows, lines.Length > 3);
            Assert.All(lines.Skip(3), l => Assert.Matches(@"^\d\d:\d\d:\d\d\S\d{3}\t23\S40$", l));
        }

        [Fact]
        public async Task PolledDataIsRecordedAndTheFileRotatedAtTheSetTime()
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            string dir = newFolder();
            // Rotation goes by hour and minute, so it happens at the start of the next minute.
            var rc = new RecorderConfiguration { RecordFileName = Path.Combine(dir, "log.txt"), RecordingInterval = 20, RotateLogFile = true, LogRotationInterval = DateTime.Now.AddMinutes(1) };
            var stream = new CircularBuffer<ResponseData>(1000, true);
            var session = temperatureSession(stream);
            // The provider hands RecordingThread pipelines built as the workspace builds them.
            var recording = RecordingThread.New(rc, new PipelineProvider()).Start(new[] { session });

            var rotated = new string[0];
            // Twenty more replies after the rotation, so the new file gets rows too.
            int afterRotation = 0;
            // The short-circuit means afterRotation only counts once a rotated file has appeared,
            // so the loop ends 20 replies after the rotation.
            for (int i = 0; rotated.Length == 0 || afterRotation++ < 20; i++)
            {
                // The recording thread reads the same buffer while this adds to it.
                lock (stream)
                {
                    // Timestamps are microseconds since the session start: 50 ms later becomes
                    // 50000.
                    stream.Add(new ResponseData("!T23.4", (DateTime.Now - session.SessionStart).TotalMilliseconds * 1000));
                }
                Thread.Sleep(50);
                // Any file other than log.txt is the one rotated away.
                rotated = Directory.GetFiles(dir).Where(f => !f.EndsWith(Path.DirectorySeparatorChar + "log.txt")).ToArray();
                // 1500 rounds of at least 50 ms each is over a minute, past the set rotation time.
                Assert.True(i < 1500, "no rotation");
            }
            // The files are read only after Stop completes.
            await recording.Stop();

            assertRecording(Assert.Single(rotated), true);
            assertRecording(rc.RecordFileName, true);
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecordedFileIsImportedWithTheSameValues(bool includeDate)
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            string dir = newFolder();
            var rc = new RecorderConfiguration { RecordFileName = Path.Combine(dir, "log.txt") };
            // Today at 10:00, so the rows stay within one day.
            var start = DateTime.Now.Date.AddHours(10);
            using (var recorder = new DataRecorder(File.Create(rc.RecordFileName)))
            {
                // Two columns for one device with different commands and units; StartTime becomes
                // the imported session's start.
                recorder.FileHeaders = new DataRecorder.Headers { DeviceNameHeaders = new[] { "dev", "dev" }, CommandHeaders = new[] { "?T", "?1T" }, Unit = new[] { "°C", "°F" }, StartTime = start };
                recorder.WriteFileHeaders();
                for (int i = 0; i < 3; i++)
                {
                    // Rows 1.5 s apart, so the imported timestamps are 0, 1500000 and 3000000 µs.
                    var time = start.AddMilliseconds(1500 * i);
                    recorder.WriteData(new DataRecorder.LineData {
                        TimeString = includeDate ? string.Format(CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0} {1:HH:mm:ss.fff}"), time.ToShortDateString(), time)
                            : string.Format(CultureTools.ConvertMilisecondTimeStringToExcelCompatible("{0:HH:mm:ss.fff}"), time),
                        Values = new[] { 20.5 + i, 100.5 - i }, Formatting = new[] { DataRecorder.LineData.DEFAULT, DataRecorder.LineData.DEFAULT } });
                }
            }

            var sessions = new List<DataSession<CommunicationData>>();
            // Start fills the list; Wait blocks until the import is done.
            using (var importer = ImportThread.ImportDataLog(rc).Start(sessions))
            {
                importer.Wait();
            }

            var session = Assert.Single(sessions);
            Assert.Equal(start, session.SessionStart);
            // Import mode is set around the parsing and cleared after it.
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.IMPORT_MODE;
            var values = session.Select(data => {
                var pipeline = ResponsePipelineFactory.CreateSimpleParserPipeline();
                var request = new ResponsePipelineData { Protocol = data.Protocol, RawCommand = data.CommandDeclaration.ascii_cmd.Value };
                // One request is reused, and DResult is read right after each HandleRequest;
                // Invariant formatting keeps the decimal point.
                return data.DataStream.Select(r => { request.Response = r; pipeline.HandleRequest(request); return FormattableString.Invariant($"{request.DResult}@{r.Timestamp}"); }).ToArray();
            }).ToArray();
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            Assert.Equal(new[] { "dev", "dev" }, session.Select(d => d.ConnectionConfig.Name));
            // Each column keeps the unit from its header.
            Assert.Equal(new[] { Units.Celcius, Units.Fahrenheit }, session.Select(d => d.DataStream.GetUnitForCollection()));
            Assert.Equal(new[] { "20.5@0", "21.5@1500000", "22.5@3000000" }, values[0]);
            Assert.Equal(new[] { "100.5@0", "99.5@1500000", "98.5@3000000" }, values[1]);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The application log's entries.
        /// </summary>
        class LogEntries : Log
        {
            public readonly List<LogEntry> Entries = new List<LogEntry>();
            /// <summary>
            /// Entries can arrive from import or recorder threads, hence the lock here and where
            /// the tests read.
            /// </summary>
            protected override void WriteLine(LogEntry e) { lock (Entries) { Entries.Add(e); } }
        }

        /// <summary>
        /// With resolver set, a ResolveCommandEnum handler that resolves nothing is attached, to
        /// show the import falls back as it does with no handler.
        /// </summary>
        static List<DataSession<CommunicationData>> import(string file, bool resolver)
        {
            var sessions = new List<DataSession<CommunicationData>>();
            var importer = ImportThread.ImportDataLog(new RecorderConfiguration { RecordFileName = file });
            if (resolver)
            {
                // A resolver that knows none of the columns.
                importer.ResolveCommandEnum += (o, e) => { };
            }
            using (importer.Start(sessions))
            {
                importer.Wait();
            }
            return sessions;
        }

        [Fact]
        public void ImportKeepsTheLaterBlocksAfterALineItCannotReadAndTheColumnsNoResolverKnows()
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            string dir = newFolder();
            string file = Path.Combine(dir, "log.txt");
            var log = new LogEntries();
            var start = DateTime.Now.Date.AddHours(10);
            // Two recordings appended to one file; the first has a line whose time cannot be read.
            using (var recorder = new DataRecorder(File.Create(file)))
            {
                // Two header blocks in one file; the first has the unreadable "--:--" line between
                // two good ones. The block starting at 11 gets a start time an hour later.
                foreach (var block in new[] { new[] { "10:00:00.000", "--:--", "10:00:01.000" }, new[] { "11:00:00.000", "11:00:01.000" } })
                {
                    recorder.FileHeaders = new DataRecorder.Headers { DeviceNameHeaders = new[] { "dev" }, CommandHeaders = new[] { "?T" }, Unit = new[] { "°C" }, StartTime = start.AddHours(block[0].StartsWith("11") ? 1 : 0) };
                    recorder.WriteFileHeaders();
                    foreach (string time in block)
                    {
                        // The recorder's decimal separator is put in, so the good lines read back;
                        // "--:--" has no dot and stays unreadable.
                        recorder.WriteData(new DataRecorder.LineData { TimeString = time.Replace(".", CultureTools.GetDecimalSeperator()), Values = new[] { 20.5 }, Formatting = new[] { DataRecorder.LineData.DEFAULT } });
                    }
                }
            }

            foreach (bool resolver in new[] { false, true })
            {
                var sessions = import(file, resolver);
                Assert.Equal(new[] { start, start.AddHours(1) }, sessions.Select(s => s.SessionStart));
                // The first block keeps only its 10:00:00 row: the row after the bad line is lost,
                // while the next block is read in full.
                Assert.Equal(new[] { 1, 2 }, sessions.Select(s => s[0].DataStream.Count));
                // With or without the empty resolver, the column keeps its "?T" command.
                Assert.All(sessions, s => Assert.Equal("?T", s[0].CommandDeclaration.ascii_cmd.Value));
            }
            lock (log.Entries)
            {
                // The message names the file that could not be read.
                Assert.Contains(log.Entries, e => e.Message == string.Format(Raylib.Multidrop.Properties.Strings.LogLineErrorReadingLogFile, file));
            }
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ExportedFileHoldsTheValueClosestToEachRowTime(bool includeDate)
        {
            Raylib.Multidrop.Properties.Settings.Default.TemperatureUnit = "C";
            string dir = newFolder();
            // One exported row every 500 ms.
            var rc = new RecorderConfiguration { RecordFileName = Path.Combine(dir, "export.txt"), RecordingInterval = 500, IncludeDateInTimeColumn = includeDate };
            // With the date in the time column, the rows run past midnight.
            var start = includeDate ? DateTime.Now.Date.AddDays(1).AddSeconds(-1) : DateTime.Now.Date.AddHours(10);
            var stream = new CircularBuffer<ResponseData>(1000, true);
            var session = temperatureSession(stream);
            session.SessionStart = start;
            // A second device whose session started 500 ms later.
            var later = new CircularBuffer<ResponseData>(1000, true);
            var laterSession = temperatureSession(later, "dev2");
            // Its samples fall at 500, 750, …, 1500 ms after the first session's start.
            laterSession.SessionStart = start.AddMilliseconds(500);
            // An emissivity track has no column in the file.
            session.Insert(0, new CommunicationData {
                CommandDeclaration = new CommandDeclaration { ascii_cmd = new CommandDeclarationAscii_cmd { Value = "E" } },
                ConnectionConfig = session[0].ConnectionConfig, CommandString = "?E", Protocol = new AsciiProtocol(), DataStream = new CircularBuffer<ResponseData>(1000, true) });
            // A single emissivity reply; the export writes no column for it.
            session[0].DataStream.Add(new ResponseData("!E0.95", 0));
            // Samples every 250 ms, exported every 500 ms.
            for (int i = 0; i < 5; i++)
            {
                // Samples at 0, 250, 500, 750 and 1000 ms: 20.5 up to 24.5.
                stream.Add(new ResponseData(FormattableString.Invariant($"!T{20.5 + i}"), 250000 * i));
                later.Add(new ResponseData(FormattableString.Invariant($"!T{30.5 + i}"), 250000 * i));
            }
            // Both sessions go into one file, which starts at the earlier start.
            var export = ExportThread.ExportDataSession(rc).Start(new[] { session, laterSession });
            // Waiting inside Task.Run lets a hung export fail the test after 10 s instead of
            // blocking it.
            Assert.True(Task.Run(() => export.Wait()).Wait(10000), "export did not end");
            await export.Stop();
            export.Dispose();

            var sessions = import(rc.RecordFileName, false);
            var exported = Assert.Single(sessions);
            Assert.Equal(start, exported.SessionStart);
            Assert.Equal(new[] { "dev", "dev2" }, exported.Select(d => d.ConnectionConfig.Name));
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.IMPORT_MODE;
            var pipeline = ResponsePipelineFactory.CreateSimpleParserPipeline();
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var columns = exported.Select(data => {
                var request = new ResponsePipelineData { Protocol = data.Protocol, RawCommand = data.CommandDeclaration.ascii_cmd.Value };
                return data.DataStream.Select(r => { request.Response = r; pipeline.HandleRequest(request); return FormattableString.Invariant($"{request.DResult}@{r.Timestamp}"); }).ToArray();
            }).ToArray();
            // Rows at 0, 500, 1000 and 1500 ms: the first column's samples at 0, 500 and 1000 give
            // 20.5, 22.5 and 24.5; at 1500 the closest sample is still 24.5 from 1000.
            Assert.Equal(new[] { "20.5@0", "22.5@500000", "24.5@1000000", "24.5@1500000" }, columns[0]);
            // The later session's samples sit at 500 + 250·i ms: 30.5 serves both 0 and 500, 32.5
            // is at 1000, and 34.5 at 1500.
            Assert.Equal(new[] { "30.5@0", "30.5@500000", "32.5@1000000", "34.5@1500000" }, columns[1]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ARecordingWhoseLastWriteFailsIsReportedInTheLog()
        {
            var log = new LogEntries();
            string file = Path.GetTempFileName();
            // Opened for writing only and handed to the recorder, which does not own its closing
            // here.
            var stream = File.Open(file, FileMode.Create, FileAccess.Write, FileShare.Read);
            var recorder = new DataRecorder(stream);
            // The row is still buffered in the recorder when the stream is closed on the next
            // line.
            recorder.WriteData(new DataRecorder.LineData { TimeString = "10:00:00.000", Values = new[] { 20.5 }, Formatting = new[] { DataRecorder.LineData.DEFAULT } });
            // The file is gone before the buffered line reaches it.
            stream.Dispose();
            // Disposing writes the buffered row to the closed stream; the failure shows up as an
            // ERROR log entry, and Dispose does not throw.
            recorder.Dispose();
            lock (log.Entries)
            {
                Assert.Contains(log.Entries, e => e.LogLevel == LogEntry.LEVEL.ERROR && e.Message == Raylib.Multidrop.Properties.Strings.LogLineErrorWritingLogfile);
            }
            File.Delete(file);
        }
    }

    public class DeviceParameterSaveFileTests
    {
        [Fact]
        public void DeviceParametersAreSavedAndLoadedBack()
        {
            string file = Path.GetTempFileName();
            var saved = new DeviceParameterSaveFile {
                DeviceParameters = new List<Tuple<CommandName, string>> { Tuple.Create(CommandName.Serialnumber, "1234"), Tuple.Create(CommandName.ErrorCode, "0") },
                HeadParameters = new[] { new List<Tuple<CommandName, string>> { Tuple.Create(CommandName.DeviceInternalTemperature, "25.5") } } };
            // SaveData and LoadData report success as a bool instead of throwing.
            Assert.True(saved.SaveData(file));

            var loaded = new DeviceParameterSaveFile();
            Assert.True(loaded.LoadData(file));
            // Tuples compare by value, so the lists are checked element by element.
            Assert.Equal(saved.DeviceParameters, loaded.DeviceParameters);
            Assert.Equal(saved.HeadParameters, loaded.HeadParameters);
            File.Delete(file);
            // With the file gone, LoadData returns false.
            Assert.False(loaded.LoadData(file));
        }
    }
}
