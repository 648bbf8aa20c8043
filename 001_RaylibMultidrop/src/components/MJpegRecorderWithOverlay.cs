/*
 * Decodes each incoming MJPEG frame, draws the Overlay bitmap into its top-right corner,
 * re-encodes it as JPEG, and passes it both to the recording encoder and to frame-ready listeners.
 * ProcessFrame first counts frames in one-second windows for FRAME_RATE_MEASUREMENT_TIME windows
 * and keeps the highest rate. Only after that does it start FFmpeg for a pending recording
 * filename and begin producing images, so earlier frames are dropped. Encoder writes are throttled
 * to one per maxFrameTime under SyncLock, and image creation plus the event are posted to the
 * captured synchronization context.
 */
using MjpegProcessor;
using Raylib.Multidrop.tools;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Raylib.Multidrop.components
{
    internal class MJpegRecorderWithOverlay: MjpegRecorder
    {
        /// <summary>
        /// Copied into each decoded frame buffer using the frame's stride, so every overlay row
        /// lands in the matching frame row; null skips the overlay.
        /// </summary>
        public BitmapSource Overlay;
        /// <summary>
        /// When true, the posted BitmapImage and FrameBuffer use the overlaid, re-encoded JPEG;
        /// when false they use the raw incoming frame. The encoder is given the overlaid version
        /// either way.
        /// </summary>
        public bool OverlaySnapShot {  get; set; }

        public MJpegRecorderWithOverlay()
        {
            OverlaySnapShot = true;
        }

        public MJpegRecorderWithOverlay(int framerate) : base(framerate)
        {
            OverlaySnapShot = true;
        }

        public MJpegRecorderWithOverlay(int framerate, string commentMetaData) : base(framerate, commentMetaData)
        {
            OverlaySnapShot = true;
        }

        protected override void ProcessFrame(byte[] frame)
        {
            if (!stopwatch.IsRunning)
                stopwatch.Start();

            countedFrames++;

            // Time past the end of the current one-second window, with the previous window's
            // overshoot carried in. Example: window start 0, overtime 0 and elapsed 1030 give 30,
            // so the window closes. The next window then closes at elapsed 2000 (2000 − 1030 + 30
            // − 1000 = 0), which keeps windows on whole seconds.
            long currentTimeStamp = stopwatch.ElapsedMilliseconds - lastStopWatchTimeStampForFrameRateCounting + overtime -
                                    1000;
            if (currentTimeStamp >= 0)
            {
                lastStopWatchTimeStampForFrameRateCounting = stopwatch.ElapsedMilliseconds;

                calculatedFramerate = countedFrames;
                overtime = currentTimeStamp;
                // Reset to 1 rather than 0 because the current frame already belongs to the new
                // window.
                countedFrames = 1;
            }

            if (currentTimeStamp >= 0 && countedSeconds < FRAME_RATE_MEASUREMENT_TIME)
            {
                highestFramerate = highestFramerate < calculatedFramerate ? calculatedFramerate : highestFramerate;
                countedSeconds++;
            }

            if (countedSeconds == FRAME_RATE_MEASUREMENT_TIME)
            {
                countedSeconds++; // workaround to prevent re-execution if it takes longer time
                lock (SyncLock)
                {
                    if (recordingFilename != String.Empty)
                    {
                        startFFmpeg(recordingFilename);
                        // Backdating by maxFrameTime lets the first frame after FFmpeg starts pass
                        // the throttle check at once.
                        lastStopWatchTimeStamp = (stopwatch.ElapsedMilliseconds) - maxFrameTime; // hack oder fix
                    }
                }
                frameRateMeasurementDone = true;
            }

            if (passed.CancelToken.IsCancellationRequested)
            {
                StopStream();
                StopRecoder();
                return;
            }

            JpegBitmapDecoder bd;
            if (frameRateMeasurementDone)
            {
                bd = new JpegBitmapDecoder(new MemoryStream(frame), BitmapCreateOptions.None,
                    BitmapCacheOption.Default);

                var bs = bd.Frames[0];

                int stride = bs.PixelWidth * bs.Format.BitsPerPixel / 8;
                byte[] pixels = new byte[bs.PixelWidth * bs.Format.BitsPerPixel / 8 * bs.PixelHeight];
                bs.CopyPixels(pixels, bs.PixelWidth * bs.Format.BitsPerPixel / 8, 0);

                // The last argument is the byte offset where the overlay's first row begins, which
                // puts it at the top-right corner. For example, a 640-pixel-wide 24-bit frame with
                // a 200-pixel overlay gives (640 − 200) × 3 = 1320.
                if (Overlay != null)
                    Overlay.CopyPixels(Int32Rect.Empty, pixels, bs.PixelWidth * bs.Format.BitsPerPixel / 8,
                        (bs.PixelWidth - Overlay.PixelWidth) * bs.Format.BitsPerPixel / 8);

                BitmapSource src = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight,
                    bs.DpiX, bs.DpiY, bs.Format, bs.Palette,
                    pixels, bs.Format.BitsPerPixel * bs.PixelWidth / 8);

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.QualityLevel = 80;
                encoder.Frames.Add(BitmapFrame.Create(src));

                MemoryStream stream = new MemoryStream();
                encoder.Save(stream);
                stream.Position = 0;
                byte[] buf = null;

                ExtendedFrameReadyEventArgs eventargs = new ExtendedFrameReadyEventArgs();
                eventargs.RawFrameBuffer = frame;
                eventargs.RawBitmapSource = bd.Frames[0];
                lock (SyncLock)
                {
                    long currentStopWatchTimeStamp = stopwatch.ElapsedMilliseconds - lastStopWatchTimeStamp;
                    buf = stream.GetBuffer();
                    if (liveEncoder != null)
                    {
                        if (currentStopWatchTimeStamp >= maxFrameTime)
                        {
                            // Keeps the time left over beyond whole frame periods so the write
                            // schedule does not drift. With maxFrameTime 40 and 95 ms elapsed, the
                            // mark is set 15 ms back and the next write is due 25 ms later.
                            lastStopWatchTimeStamp = (stopwatch.ElapsedMilliseconds) - (currentStopWatchTimeStamp % maxFrameTime); // hack oder fix
                            writeToEncoder(ref buf);
                        }
                    }
                }

                // frame and buf are captured here. An exception while building the image is
                // discarded, and no event is raised for that frame.
                context.Post(delegate (Object param)
                {
                    try
                    {
                        BitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                        BitmapImage.BeginInit();

                        if (OverlaySnapShot)
                            frame = buf;

                        BitmapImage.StreamSource = new System.IO.MemoryStream(frame);
                        BitmapImage.EndInit();
                        eventargs.FrameBuffer = frame;
                        eventargs.BitmapImage = BitmapImage;

                        invokeFrameReady(eventargs);
                    }
                    catch (Exception)
                    {
                    }
                }, null);
            }
        }
    }

    /// <summary>
    /// Frame-ready arguments that also carry the unmodified JPEG bytes and their decoded bitmap,
    /// alongside the displayed image and buffer.
    /// </summary>
    public class ExtendedFrameReadyEventArgs : FrameReadyEventArgs
    {
        public BitmapSource RawBitmapSource;
        public byte[] RawFrameBuffer;

    }
}
