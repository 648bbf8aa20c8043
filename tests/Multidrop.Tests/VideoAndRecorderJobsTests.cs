using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.events;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using Xunit;

namespace Multidrop.Tests
{
    // The video pane's recording (ffmpeg through the NReco stand-in; needs Debian's ffmpeg) and the
    // chart tracks that video and log review draw.
    [Collection("Pipeline state")]
    public class VideoAndRecorderJobsTests
    {
        /// <summary>
        /// The UI thread the decoder posts decoded frames to; there is none here, so posts are counted only.
        /// </summary>
        class CountingContext : SynchronizationContext
        {
            public int Posts;
            public override void Post(SendOrPostCallback d, object state) { Interlocked.Increment(ref Posts); }
        }

        /// <summary>
        /// A camera on 127.0.0.1: an MJPEG stream of the frames, each sent 200 ms after the last one was
        /// decoded, then the end of the stream. The second frame waits for the recording, so the
        /// recorder's frame rate limit drops none.
        /// </summary>
        static void serve(TcpListener listener, byte[] frame, int count, Func<bool> recording, Func<int> decoded)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                var request = new StreamReader(stream, Encoding.ASCII);
                while (request.ReadLine() != string.Empty) { }
                byte[] header = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                stream.Write(header, 0, header.Length);
                for (int i = 0; i < count; i++)
                {
                    byte[] part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + frame.Length + "\r\n\r\n");
                    stream.Write(part, 0, part.Length);
                    stream.Write(frame, 0, frame.Length);
                    stream.Write(new byte[] { 13, 10 }, 0, 2);
                    SpinWait.SpinUntil(recording, 10000);
                    SpinWait.SpinUntil(() => decoded() > i, 10000);
                    Thread.Sleep(200);
                }
            }
        }

        static byte[] jpegFrame()
        {
            using (var image = new Bitmap(32, 24))
            using (var jpeg = new MemoryStream())
            {
                image.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }

        /// <summary>
        /// As VideoViewModel starts a stream with recording on: the recorder is made on the UI
        /// thread and SegmentedVideoRecording asks it for the file before the first frame.
        /// </summary>
        static MjpegRecorder recorderOnTheUiThread(CountingContext ui)
        {
            SynchronizationContext test = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            var recorder = new MjpegRecorder(DataModel.S.DataRecorderConfiguration.MaxVideoFPS, FileMetaData.GetVideoComment(0.02, 0.4, 0.6));
            SynchronizationContext.SetSynchronizationContext(test);
            return recorder;
        }

        static MjpegRecorder.State stream(TcpListener listener)
        {
            return new MjpegRecorder.State { StreamUri = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/camera?action=stream"), CancelToken = CancellationToken.None };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StreamIsRecordedFromItsFirstFrameWithTheCrosshairComment(bool disposeRecorder)
        {
            string video = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            byte[] frame = jpegFrame();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var ui = new CountingContext();
            var recorder = recorderOnTheUiThread(ui);
            recorder.StartRecorder(video);
            Task camera = Task.Run(() => serve(listener, frame, 5, () => recorder.IsRecording, () => ui.Posts));
            recorder.Run(stream(listener));

            // Five frames, then the end of the stream.
            Assert.True(SpinWait.SpinUntil(() => ui.Posts == 6, 10000));
            // Closing the camera pane disposes its recorder, which ends the recording too.
            if (disposeRecorder) recorder.Dispose();
            else recorder.StopRecoder();
            Assert.False(recorder.IsRecording);
            camera.Wait();
            listener.Stop();

            byte[] avi = File.ReadAllBytes(video);
            Assert.Equal(5, Enumerable.Range(0, avi.Length - 2).Count(i => avi[i] == 0xFF && avi[i + 1] == 0xD8 && avi[i + 2] == 0xFF));
            Assert.Contains("RC0.020RX0.400RY0.600", Encoding.ASCII.GetString(avi));
            File.Delete(video);
        }

        [Fact]
        public void CancellingTheStreamFinishesTheRecording()
        {
            string video = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var ui = new CountingContext();
            var recorder = recorderOnTheUiThread(ui);
            recorder.StartRecorder(video);
            var cancel = new CancellationTokenSource();
            // The stream is cancelled once the first frame is decoded; the second frame meets the
            // cancellation.
            Task camera = Task.Run(() => serve(listener, jpegFrame(), 2, () => recorder.IsRecording, () => {
                if (ui.Posts > 0) cancel.Cancel();
                return cancel.IsCancellationRequested ? int.MaxValue : ui.Posts;
            }));
            recorder.Run(new MjpegRecorder.State { StreamUri = stream(listener).StreamUri, CancelToken = cancel.Token });

            camera.Wait();
            listener.Stop();
            bool stopped = SpinWait.SpinUntil(() => !recorder.IsRecording, 10000);
            recorder.StopRecoder();
            Assert.True(stopped);
            SpinWait.SpinUntil(() => File.Exists(video), 10000);
            File.Delete(video);
        }

        [Fact]
        public void RecordingStoppedBeforeTheFirstFrameIsNotStartedByIt()
        {
            string video = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var ui = new CountingContext();
            var recorder = recorderOnTheUiThread(ui);
            recorder.StartRecorder(video);
            recorder.StopRecoder();
            Task camera = Task.Run(() => serve(listener, jpegFrame(), 2, () => true, () => ui.Posts));
            recorder.Run(stream(listener));

            Assert.True(SpinWait.SpinUntil(() => ui.Posts == 3, 10000));
            bool recording = recorder.IsRecording;
            recorder.StopRecoder();
            camera.Wait();
            listener.Stop();
            Assert.False(recording);
            Assert.False(File.Exists(video));
        }

        [Fact]
        public void ChartTrackLeavesAGapForAnOverRangeReply()
        {
            // A log review or graph track built on its chart series, without error values of its own.
            ResponsePipelineFactory.PipelineFlags = PipelineFlags.NONE;
            var replies = new List<ResponseData> { new ResponseData("!T23.4", 1000000), new ResponseData("!T>>", 2000000) };
            var series = new LineRenderableSeriesViewModel();
            var track = new DataPointList(series, replies.GetEnumerator(), new CommandDeclaration { ascii_cmd = new CommandDeclarationAscii_cmd { Value = "T" } },
                ResponsePipelineFactory.CreateSimpleParserPipeline(), DateTime.Now.Date, new AsciiProtocol(), new GlobalEventsDummy(), 0);
            track.ReadAvailableData();
            var points = (XyDataSeries<DateTime, double>)series.DataSeries;
            Assert.Equal(2, points.Count);
            Assert.Equal(double.NaN, (double)points.LatestYValue);
        }
    }
}
