/*
 * Records MJPEG video into size-limited segments. StartRecording builds a timestamped .avi path
 * and starts both the recorder and a 10-second timer. On each tick the file is checked, and once
 * it exceeds maxFileSize million bytes, recording is stopped and restarted under the same base
 * name, which yields a new timestamped file. The sync flag and syncObject keep a tick from running
 * alongside another tick or alongside StopRecording.
 */
using MjpegProcessor;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System;
using System.IO;
using System.Timers;

namespace Raylib.Multidrop.components
{
    class SegmentedVideoRecording
    {
        private MjpegRecorder mjpegRecorder;
        private string currentFilename;
        private System.Timers.Timer fileWatcher;
        private FileInfo file;
        private String finalName;
        private Object syncObject = 0;
        private int sync;
        private int maxFileSize;

        // sometimes, the recorded videos are shorter than the recorded data. Compensate this by giving a small time shift
        private double VIDEO_TIME_OFFSET = -0.6;


        public SegmentedVideoRecording(MjpegRecorder recorder, int maxFileSize)
        {
            this.maxFileSize = maxFileSize;
            mjpegRecorder = recorder;
            fileWatcher = new Timer(10000);
            fileWatcher.Elapsed += fileWatcher_Elapsed;
        }

        void fileWatcher_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that finds sync already set returns at once instead of waiting behind the
            // lock.
            if (System.Threading.Interlocked.CompareExchange(ref sync, 1, 0) == 0)
            {
                lock (syncObject)
                {
                    file = new FileInfo(finalName);
                    // For example, a maxFileSize of 50 means the file is rotated above 50,000,000
                    // bytes. The 1000L factor keeps the product in long arithmetic.
                    if (file.Exists && file.Length > maxFileSize * 1000L * 1000)
                    {
                        // StopRecording and StartRecording run on this thread while it holds
                        // syncObject, which the lock lets it re-enter. StopRecording also resets
                        // sync to 0.
                        StopRecording();
                        StartRecording(currentFilename);
                    }

                    sync = 0;
                }
            }
        }

        private void mjpegRecorder_ErrorRecording(object sender, EventArgs e)
        {
            mjpegRecorder.StopRecoder();
        }

        private void mjpegRecorder_Error(object sender, MjpegProcessor.ErrorEventArgs e)
        {
            mjpegRecorder.StopRecoder();
        }


        public void StartRecording(String filename)
        {
            currentFilename = filename;

            String cleanedFilename = String.Join("_", filename.Split(Path.GetInvalidFileNameChars()));

            // to be sure, get only the directory and append it without having a double file extension
            String dirname = Path.GetDirectoryName(DataModel.S.DataRecorderConfiguration.VideoImagePath);
            if (dirname == null)
                dirname = DataModel.S.DataRecorderConfiguration.VideoImagePath;

            string dateTime = CultureTools.GetFullTimePatternForCurrentCultureMs();

            // convert any illegal chars with underscore
            String videoDateTime = String.Join("_", dateTime.Split(Path.GetInvalidFileNameChars()));
            // Example: at 12:00:00.300 the name uses 11:59:59.700. Invalid file name characters in
            // the pattern, such as ':', become literal underscores.
            finalName = Path.Combine(dirname, cleanedFilename + " " + DateTime.Now.AddSeconds(VIDEO_TIME_OFFSET).ToString(videoDateTime) + ".avi");

            fileWatcher.Start();
            mjpegRecorder.StartRecorder(finalName);

            // Subscribed on every start and removed in StopRecording, so a size-triggered restart
            // does not stack handlers.
            mjpegRecorder.Error += mjpegRecorder_Error;
            mjpegRecorder.ErrorRecording += mjpegRecorder_ErrorRecording;
        }


        public void StopRecording()
        {
            System.Threading.Interlocked.CompareExchange(ref sync, 1, 0);
            lock (syncObject)
            {
                // do not render the timer elapse
                try
                {
                    fileWatcher.Stop();
                }
                catch (Exception)
                {

                }

                mjpegRecorder.StopRecoder();

                mjpegRecorder.Error -= mjpegRecorder_Error;
                mjpegRecorder.ErrorRecording -= mjpegRecorder_ErrorRecording;

                sync = 0; // wieder freigeben wegen dispose
            }
        }
    }
}
