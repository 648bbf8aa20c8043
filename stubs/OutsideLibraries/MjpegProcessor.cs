// Stand-in for the MjpegProcessor library: reads an MJPEG stream over HTTP on a background thread,
// cuts it into JPEG frames at the start/end markers (FF D8 ... FF D9) and hands each to ProcessFrame,
// which decodes it on the creator's synchronization context and raises FrameReady.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Media.Imaging;

namespace MjpegProcessor
{
    public class FrameReadyEventArgs : EventArgs
    {
        // BitmapImage lives in PresentationCore: kept as object so the class loads without it.
        private object bitmapImage;
        public byte[] FrameBuffer { get; set; }
        public BitmapImage BitmapImage { get { return (BitmapImage)bitmapImage; } set { bitmapImage = value; } }
    }

    /// <summary>
    /// Carries nothing here; the library's ErrorEventArgs also gives a message and an error code.
    /// </summary>
    public class ErrorEventArgs : EventArgs { }

    public class MjpegDecoder
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private volatile bool streamActive;
        private volatile WebResponse response;
        private object bitmapImage;

        public BitmapImage BitmapImage { get { return (BitmapImage)bitmapImage; } set { bitmapImage = value; } }

        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<ErrorEventArgs> Error;

        public void ParseStream(Uri uri)
        {
            streamActive = true;
            new Thread(() => read(uri)) { IsBackground = true, Name = "MJPEG " + uri.Host }.Start();
        }

        public void StopStream()
        {
            streamActive = false;
            response?.Close();
        }

        protected virtual void ProcessFrame(byte[] frame)
        {
            post(() =>
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(frame);
                image.EndInit();
                BitmapImage = image;
                invokeFrameReady(new FrameReadyEventArgs { FrameBuffer = frame, BitmapImage = image });
            });
        }

        protected void invokeFrameReady(FrameReadyEventArgs e)
        {
            FrameReady?.Invoke(this, e);
        }

        private void read(Uri uri)
        {
            try
            {
                using (response = WebRequest.Create(uri).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    byte[] buffer = new byte[1 << 16];
                    int length = 0, scanned = 0, start = -1;
                    while (streamActive)
                    {
                        if (length == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
                        int count = stream.Read(buffer, length, buffer.Length - length);
                        if (count <= 0) break;
                        length += count;
                        for (; scanned < length - 1 && streamActive; scanned++)
                        {
                            if (buffer[scanned] != 0xFF) continue;
                            if (start < 0 && buffer[scanned + 1] == 0xD8) start = scanned;
                            else if (start >= 0 && buffer[scanned + 1] == 0xD9)
                            {
                                int end = scanned + 2;
                                byte[] frame = new byte[end - start];
                                Buffer.BlockCopy(buffer, start, frame, 0, frame.Length);
                                Buffer.BlockCopy(buffer, end, buffer, 0, length - end);
                                length -= end;
                                scanned = -1;
                                start = -1;
                                ProcessFrame(frame);
                            }
                        }
                        if (start < 0 && length > 1)
                        {
                            // Nothing before a start marker is needed; keep a last 0xFF that may begin one
                            // and scan it again with the next read.
                            buffer[0] = buffer[length - 1];
                            length = 1;
                            scanned = 0;
                        }
                    }
                }
                if (streamActive) raiseError();
            }
            catch (Exception)
            {
                if (streamActive) raiseError();
            }
            finally
            {
                streamActive = false;
                response = null;
            }
        }

        /// <summary>The stream ended or failed.</summary>
        private void raiseError()
        {
            post(() => Error?.Invoke(this, new ErrorEventArgs()));
        }

        private void post(Action action)
        {
            if (context != null) context.Post(_ => action(), null);
            else action();
        }
    }
}
