/*
 * Keeps one writer per device name for a text file named after that device, inside the directory
 * that the ITargetPath supplies. GetDeviceLog returns the cached writer for a name, or opens a new
 * one and caches it. An existing file is opened for appending, with a few short retries. A missing
 * file is created. If opening fails, the method returns null and nothing is cached, so the next
 * call tries again. CloseStreamWriter flushes, closes and forgets one writer, and Dispose flushes
 * and disposes all of them.
 */
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Raylib.Multidrop.engine
{
    public class DeviceLogs
    {
        private ITargetPath path;
        /// <summary>
        /// Keyed by the device name as given, not the sanitized file name; an entry is added only
        /// after a writer was opened.
        /// </summary>
        private Dictionary<string, StreamWriter> openFiles = new Dictionary<string, StreamWriter>();

        public DeviceLogs(ITargetPath path)
        {
            this.path = path;
        }

        internal StreamWriter GetDeviceLog(string deviceName)
        {
            if (openFiles.ContainsKey(deviceName))
            {
                return openFiles[deviceName];
            }
            return openNewStreamWriter(deviceName);
        }

        private StreamWriter openNewStreamWriter(string deviceName)
        {
            StreamWriter writer = null;

            // The log path is the target directory plus the sanitized name plus ".txt", so two
            // names that sanitize alike share one file.
            FileInfo file = new FileInfo(Path.Combine(path.GetTargetPath(), sanitizeFileName(deviceName) + ".txt"));

            if (file.Exists)
            {
                bool fileOpened = false;
                // Opening with FileShare.None fails while any other handle has the file open, so
                // the open is tried at most three times.
                int retryCount = 3;
                while (!fileOpened && retryCount-- > 0)
                {
                    try
                    {
                        FileStream stream = System.IO.File.Open(file.FullName, FileMode.Append, FileAccess.Write, FileShare.None);
                        writer = new StreamWriter(stream);
                        fileOpened = true;
                    }
                    catch (Exception)
                    {
                        // Short backoff: after the three failed attempts retryCount is 2, 1 and 0,
                        // so the sleeps are 2, 3 and 4 ms.
                        Thread.Sleep(1 + (3 - retryCount));
                    }
                }
                if (!fileOpened)
                {
                    return null;
                }
            }
            else
            {
                // Creating the file fails when the target directory does not exist or cannot be
                // written; either way the caller gets null.
                try
                {
                    writer = File.CreateText(file.FullName);
                }
                catch (DirectoryNotFoundException)
                {
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
                
           }
            openFiles.Add(deviceName, writer);
            return writer;
        }

        private string sanitizeFileName(string deviceName)
        {
            // Every invalid file-name character becomes a split point, and the pieces are rejoined
            // with "_", so "dev/1" becomes "dev_1".
            return string.Join("_", deviceName.Split(Path.GetInvalidFileNameChars()));
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, StreamWriter> pair in openFiles)
            {
                pair.Value.Flush();
                pair.Value.Dispose();
            }
        }

        /// <summary>
        /// Does nothing for an unknown name. After removal, the next GetDeviceLog for that name
        /// reopens the file in append mode.
        /// </summary>
        public void CloseStreamWriter(string deviceName)
        {
            if (openFiles.ContainsKey(deviceName))
            {
                openFiles[deviceName].Flush();
                openFiles[deviceName].Close();
                openFiles.Remove(deviceName);
            }
        }
    }
}
