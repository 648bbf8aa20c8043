// Stand-in for NReco.VideoConverter: a live conversion runs the ffmpeg found on the PATH (Debian's
// package "ffmpeg", or ffmpeg.exe on Windows); the frames written to the task go to its standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace NReco.VideoConverter
{
    public class ConvertSettings
    {
        public string VideoCodec { get; set; }
        public string CustomInputArgs { get; set; }
        public string CustomOutputArgs { get; set; }
    }

    public class FFMpegConverter
    {
        public ConvertLiveMediaTask ConvertLiveMedia(Stream inputStream, string inputFormat, string outputFile, string outputFormat, ConvertSettings settings)
        {
            var args = new StringBuilder();
            args.Append(settings.CustomInputArgs).Append(" -f ").Append(inputFormat).Append(" -i pipe:0");
            if (!string.IsNullOrEmpty(settings.VideoCodec)) args.Append(" -vcodec ").Append(settings.VideoCodec);
            args.Append(' ').Append(settings.CustomOutputArgs).Append(" -f ").Append(outputFormat).Append(" -y \"").Append(outputFile).Append('"');
            return new ConvertLiveMediaTask(args.ToString(), inputStream);
        }
    }

    public class ConvertLiveMediaTask
    {
        private readonly string arguments;
        private readonly Stream inputStream;
        private readonly StringBuilder log = new StringBuilder();
        private Process process;

        internal ConvertLiveMediaTask(string arguments, Stream inputStream)
        {
            this.arguments = arguments;
            this.inputStream = inputStream;
        }

        public void Start()
        {
            // Runs ffmpeg from the PATH; the library by default runs the ffmpeg.exe it ships and
            // unpacks next to the application.
            process = new Process
            {
                StartInfo = new ProcessStartInfo("ffmpeg", arguments)
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardError = true
                }
            };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.Start();
            process.BeginErrorReadLine();
            if (inputStream != null)
                Task.Run(() => { inputStream.CopyTo(process.StandardInput.BaseStream); process.StandardInput.Close(); });
        }

        public void Write(byte[] buf, int offset, int count)
        {
            process.StandardInput.BaseStream.Write(buf, offset, count);
            process.StandardInput.BaseStream.Flush();
        }

        /// <summary>Ends the input and waits for ffmpeg to finish the file; throws with ffmpeg's output when it failed.</summary>
        public void Stop()
        {
            if (inputStream == null) process.StandardInput.Close();
            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Dispose();
            // A failure raises InvalidOperationException here, where the library raises its own
            // FFMpegException.
            if (exitCode != 0)
                lock (log) throw new InvalidOperationException("ffmpeg exited with " + exitCode + ": " + log);
        }
    }
}
