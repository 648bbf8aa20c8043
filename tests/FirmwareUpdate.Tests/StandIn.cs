using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the stand-in's /dev links and ports are shared

namespace FirmwareUpdate.Tests
{
    // Starts the device stand-in (stubs/DeviceStandIn/devsim) on a pseudo-terminal linked as `link`,
    // with its flash images in fresh temporary files; disposing it ends it by its own pipe.
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Found once, by walking up from the test assembly's folder to the first directory that
        /// holds stubs/DeviceStandIn/Makefile.
        /// </summary>
        public static readonly string Root = FindRoot();
        readonly Process process;
        /// <summary>
        /// This prefix is unique to each instance; the two flash files are this prefix plus
        /// -analog.bin and -main.bin.
        /// </summary>
        public readonly string Image = Path.Combine(Path.GetTempPath(), "devsim-" + Guid.NewGuid().ToString("N"));

        public StandIn(string kind, string link, string options = "")
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("libptyshim.so") < 0)
                throw new InvalidOperationException("Run the tests with LD_PRELOAD=" + Path.Combine(Root, "stubs/DeviceStandIn/libptyshim.so") + " (Mono cannot open a pty without it).");
            Run("make", "-s -C " + Path.Combine(Root, "stubs/DeviceStandIn"));
            process = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs/DeviceStandIn/devsim"), "--kind " + kind + " --link " + link + " --image " + Image + " " + options)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Environment.CurrentDirectory
            });
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("ready"))
                throw new InvalidOperationException("device stand-in did not start: " + line);
        }

        public static string Data(string name)
        {
            return Path.Combine(Root, "tests/FirmwareUpdate.Tests/Data", name);
        }

        /// <summary>
        /// Both files are read fresh on each access, so they show the flash as it is at that
        /// moment.
        /// </summary>
        public byte[] Analog { get { return File.ReadAllBytes(Image + "-analog.bin"); } }
        public byte[] Main { get { return File.ReadAllBytes(Image + "-main.bin"); } }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(3000))
                process.Kill();
            File.Delete(Image + "-analog.bin");
            File.Delete(Image + "-main.bin");
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + " failed");
            }
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs/DeviceStandIn/Makefile")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
