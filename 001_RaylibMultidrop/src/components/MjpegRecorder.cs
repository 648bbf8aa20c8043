/*
 * Decodes an MJPEG stream and, on request, records its frames into an AVI file through an ffmpeg
 * live conversion. Each frame passes through ProcessFrame, which first counts frames per second
 * for a measurement period and then hands the frame to the base decoder. Once the measurement is
 * over and an encoder runs, ProcessFrame writes at most one frame per maxFrameTime milliseconds.
 * StartRecorder only stores the file name until the measurement ends, and the end of the
 * measurement then starts ffmpeg with it. SyncLock guards the encoder, file name and recording
 * flag between the stream thread and callers of StartRecorder and StopRecoder.
 */
using System;
using System.IO;
using System.Threading;

using myLogger = Raylib.Multidrop.tools.Log;
using p = Raylib.Multidrop.Properties;

using MjpegProcessor;
using Raylib.Multidrop.tools;
using NReco.VideoConverter;
using System.Text;

namespace Raylib.Multidrop.components
{
    class MjpegRecorder : MjpegDecoder, IDisposable
    {
        /// <summary>
        /// Length of the measurement in seconds; it is only read here, and at zero the first frame
        /// already ends the measurement.
        /// </summary>
        protected int FRAME_RATE_MEASUREMENT_TIME; //n * 1000 ms
        protected SynchronizationContext context;
        public bool IsRecording { get; set; }
        public event EventHandler ErrorRecording;
        /// <summary>
        /// Set by Run; ProcessFrame reads its CancelToken on every frame, so it must be set before
        /// frames arrive.
        /// </summary>
        protected State passed;        

        protected FFMpegConverter converter = null;
        protected ConvertLiveMediaTask liveEncoder = null;

        protected int countedFrames = 0;
        /// <summary>
        /// Milliseconds by which the last one-second window overran, carried into the next so
        /// windows stay on whole seconds.
        /// </summary>
        protected long overtime = 0;
        protected int highestFramerate = 0;
        protected int countedSeconds = 0;
        protected int calculatedFramerate = 0;
        protected bool frameRateMeasurementDone = false;
        /// <summary>
        /// Stopwatch time of the last frame written to the encoder, used to pace writes.
        /// </summary>
        protected long lastStopWatchTimeStamp = 0;
        protected long lastStopWatchTimeStampForFrameRateCounting = 0;
        /// <summary>
        /// Minimum milliseconds between written frames; at zero, as after the parameterless
        /// constructor, every frame is written.
        /// </summary>
        protected int maxFrameTime = 0;

        protected MicroStopWatch stopwatch = new MicroStopWatch();
        protected String recordingFilename = String.Empty;

        protected int maxFramerate = 60;
        protected String commentMetaData;

        /// <summary>
        /// Monitor locks are re-entrant, so startFFmpeg may take SyncLock again while ProcessFrame
        /// or StartRecorder already holds it on the same thread.
        /// </summary>
        public object SyncLock = new object(); 

        public MjpegRecorder() 
        {
            context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Integer division: 60 gives 16 ms and 25 gives 40 ms, while zero throws
        /// DivideByZeroException.
        /// </summary>
        public MjpegRecorder(int maxFramerate) :this()
        {
            this.maxFramerate = maxFramerate;
            maxFrameTime = 1000 / maxFramerate;
        }

        public MjpegRecorder(int maxFramerate, string commentMetaData) : this()
        {
            this.commentMetaData = commentMetaData;
            this.maxFramerate = maxFramerate;
            maxFrameTime = 1000 / maxFramerate;
        }

        /// <summary>
        /// Takes object so it fits a thread or thread-pool callback; an argument that is not a
        /// State is ignored and no stream is parsed.
        /// </summary>
        public void Run(object State)
        {
            passed = State as State;
            if (passed != null)
            {
                ParseStream(passed.StreamUri);
            }
        }

        /// <summary>
        /// Before the measurement ends this only stores the name, and ProcessFrame starts ffmpeg
        /// with it later; afterwards ffmpeg starts at once unless an encoder already runs. A null
        /// name is ignored.
        /// </summary>
        public virtual void StartRecorder(String filename)
        {
            if (filename == null) return;

            recordingFilename = filename;
            if (frameRateMeasurementDone)
            {
                lock (SyncLock)
                {
                    startFFmpeg(filename);
                }
            }
        }

        /// <summary>
        /// The metadata is used only when ffmpeg starts at once; a start deferred to the end of the
        /// measurement goes through the single-name path, which carries only the constructor's
        /// comment.
        /// </summary>
        public virtual void StartRecorder(String filename, params Tuple<String, String>[] metaData)
        {
            if (filename == null) return;

            recordingFilename = filename;
            if (frameRateMeasurementDone)
            {
                lock (SyncLock)
                {
                    startFFmpeg(filename, metaData);
                }
            }
        }

        protected void startFFmpeg(String filename)
        {
            if (commentMetaData != null)
            {
                // Any comment set in the constructor becomes metadata, and the overload's
                // liveEncoder check still applies.
                startFFmpeg(filename, Tuple.Create("comment", commentMetaData));
                return;
            }
            // An encoder that is already running turns any further start into a no-op.
            if (liveEncoder != null)
                return;
            try
            {
                converter = new FFMpegConverter();
                // Frames are fed in through liveEncoder.Write as a JPEG pipe and copied into the
                // AVI without re-encoding, with the -r value taken from maxFramerate.
                var task = converter.ConvertLiveMedia((Stream)null, "jpeg_pipe", filename, "avi",
                        new NReco.VideoConverter.ConvertSettings()
                            { 
                                VideoCodec = "copy", 
                                CustomInputArgs = "-use_wallclock_as_timestamps 1", 
                                CustomOutputArgs = "-vsync 2 -r \"" +
                                        maxFramerate + "\""
                            });
                task.Start();
                lock (SyncLock)
                {
                    liveEncoder = task;
                    IsRecording = true;
                }
            }
            catch (Exception ex)
            {
                // A failed start leaves liveEncoder null and IsRecording false, and raises
                // ErrorRecording.
                sendErrorEvent();
            }
        }

        protected void startFFmpeg(String filename, params Tuple<String, String>[] metaData)
        {
            if (liveEncoder != null)
                return;

            try
            {
                // Each pair becomes " -metadata key=" followed by the quoted value; the key is
                // appended as it is.
                var sb = new StringBuilder();
                foreach (var mdata in metaData)
                {
                    sb.Append(" -metadata ");
                    sb.Append(mdata.Item1);
                    sb.Append('=');
                    sb.Append(quoteArgument(mdata.Item2));
                }
                converter = new FFMpegConverter();
                var task = converter.ConvertLiveMedia((Stream)null, "jpeg_pipe", filename, "avi",
                        new NReco.VideoConverter.ConvertSettings()
                        {
                            VideoCodec = "copy",
                            CustomInputArgs = "-use_wallclock_as_timestamps 1",
                            CustomOutputArgs = "-vsync 2 -r \"" +
                                    maxFramerate + "\"" + sb.ToString()
                        });
                task.Start();
                lock (SyncLock)
                {
                    liveEncoder = task;
                    IsRecording = true;
                }
            }
            catch (Exception ex)
            {
                sendErrorEvent();
            }
        }

        /// <summary>
        /// Quotes a value for a Windows-style command line: backslashes stay literal unless they
        /// come before a quote or the closing quote, where they are doubled. Example: a\"b becomes
        /// "a\\\"b" and C:\dir\ becomes "C:\dir\\"; null gives "".
        /// </summary>
        private static String quoteArgument(String value)
        {
            var sb = new StringBuilder();
            sb.Append('"');
            int backslashes = 0;
            foreach (char ch in value ?? String.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                }
                else if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append(ch);
                    backslashes = 0;
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                    backslashes = 0;
                }
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Raised synchronously on the thread that hit the failure.
        /// </summary>
        private void sendErrorEvent()
        {
            if(ErrorRecording != null)
            {
                ErrorRecording(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fields are cleared under the lock before stopping, so ProcessFrame stops writing before
        /// the task shuts down; a stop during the frame rate measurement clears the file name, so
        /// the measurement's end starts no ffmpeg.
        /// </summary>
        public virtual void StopRecoder()
        {
            ConvertLiveMediaTask task;
            lock(SyncLock)
            {
                task = liveEncoder;
                liveEncoder = null;
                converter = null;
                recordingFilename = String.Empty;
                IsRecording = false;
            }
            if (task == null) return;
            try
            {
                task.Stop();
            }
            catch (Exception ex)
            { }
        }

        protected override void ProcessFrame(byte[] frame)
        {
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
            }

#region calculate the proper framerate
            countedFrames++;
            // Milliseconds past the current one-second window. Example: with the mark at 0 and no
            // overtime, a frame at 1030 ms gives 30, so the window closes with its count, the mark
            // moves to 1030 and the 30 ms overrun makes the next window close at 2000 ms.
            long currentTime = stopwatch.ElapsedMilliseconds - lastStopWatchTimeStampForFrameRateCounting + overtime - 1000;
            if (currentTime >= 0)
            {
                lastStopWatchTimeStampForFrameRateCounting = stopwatch.ElapsedMilliseconds;
                calculatedFramerate = countedFrames;
                overtime = currentTime;
                // Reset to 1 because the frame that closed the window counts toward the next one.
                countedFrames = 1;
            }

            //count a complete second
            //for preparation of setting framraterate and last timestamp
            if (currentTime >= 0 && countedSeconds < FRAME_RATE_MEASUREMENT_TIME)
            {
                // Keeps the peak rate seen over the measured seconds.
                highestFramerate = highestFramerate < calculatedFramerate ? calculatedFramerate : highestFramerate;
                countedSeconds++;
            }

            //setting framerate if calculation done
            //setting lastWatchTimestamp with this framerate, not the computed one
            if (countedSeconds == FRAME_RATE_MEASUREMENT_TIME)
            {
                // Pushes countedSeconds past the limit so this block runs only once.
                countedSeconds++;

                lock (SyncLock)
                {
                    if (recordingFilename != String.Empty)
                    {
                        startFFmpeg(recordingFilename);
                        // Backdating by maxFrameTime lets the very next frame be written.
                        lastStopWatchTimeStamp = stopwatch.ElapsedMilliseconds - maxFrameTime;
                    }
                }
                frameRateMeasurementDone = true;
            }
#endregion writing complete

            // Cancellation ends both the stream and any recording, and this frame is neither
            // decoded nor written.
            if (passed.CancelToken.IsCancellationRequested)
            {
                StopStream();
                StopRecoder();
                return;
            }

            //process frames from mjpeg-stream
            base.ProcessFrame(frame);

            //process frames, write it to encoder
            if (frameRateMeasurementDone)
            {
                lock (SyncLock)
                {
                    currentTime = stopwatch.ElapsedMilliseconds - lastStopWatchTimeStamp;

                    if (liveEncoder != null && currentTime >= maxFrameTime)
                    {
                        // Keeps the pacing on a fixed grid: with maxFrameTime 40 and a frame 50 ms
                        // after the last write, the mark is set 10 ms back, so the next write is
                        // allowed 30 ms later. The check avoids a modulo by zero when maxFrameTime
                        // is zero.
                        lastStopWatchTimeStamp = stopwatch.ElapsedMilliseconds - (maxFrameTime > 0 ? currentTime % maxFrameTime : 0);
                        writeToEncoder(ref frame);
                    }
                }
            }
        }

        /// <summary>
        /// Called under SyncLock after liveEncoder was checked, so a concurrent StopRecoder cannot
        /// null it midway. A failed write raises ErrorRecording but keeps the encoder, so later
        /// frames are tried again.
        /// </summary>
        protected virtual void writeToEncoder(ref byte[] frame)
        {
            try
            {
                liveEncoder.Write(frame, 0, frame.Length);
            }
            catch (Exception ex)
            {
                sendErrorEvent();
            }
        }


        /// <summary>
        /// Stops the stream and finishes any recording, so ffmpeg closes its file.
        /// </summary>
        public void Dispose()
        {
            StopStream();
            StopRecoder();
        }

        /// <summary>
        /// Handed to Run: the stream address and the token that ProcessFrame checks to stop.
        /// </summary>
        internal class State
        {
            public Uri StreamUri { get; set; }
            public CancellationToken CancelToken { get; set; }
        }
    }
}
