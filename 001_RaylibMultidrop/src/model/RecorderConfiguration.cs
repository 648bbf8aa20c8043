/*
 * Holds the recorder's settings: record file, video output folder, append and rotate flags, alarm
 * switches, sampling interval and video limits. They are exposed as properties that report changes
 * through TriggerPropertyChanged. Most setters notify only when the value actually changes, but
 * AutoStart, VideoImagePath and the two video limits notify on every assignment. VideoImagePath is
 * normalised by checkForDirectory on both read and write, and the video limits repair non-positive
 * values when read. Associated devices are stored as lists of Guids and names and are resolved
 * against DataModel.S.ConnectionConfigurations on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Raylib.Multidrop.model
{
    [Serializable]
    internal class RecorderConfiguration : DataModelCommons, ViewModels.ISettingsWindow, ITargetPath
    {
        /// <summary>
        /// Public, replaceable list of device names that GetAssociatedDevicesByName resolves;
        /// replacing the whole list raises no change notification.
        /// </summary>
        public List<string> AssciatedDevicesByName { get => assciatedDevicesByName; set => assciatedDevicesByName = value; }
        private string _videoImagePath;
        private Boolean _appendFile;
        private Boolean _doRotate;
        private bool _includeDateInTimeColumn;
        private bool _isAlarmTriggered;
        private bool _raiseAlarmIndicator;
        private int _recordingInterval;
        private bool _autoStart;
        private int _maxVideoFPS;
        private int _maxVideoChunkSize;

        /// <summary>
        /// Device keys resolved by GetAssociatedDevicesByGuid; duplicates are kept, and each one
        /// produces its own set of matches.
        /// </summary>
        private List<Guid> associatedDevices = new List<System.Guid>();

        private List<string> assciatedDevicesByName = new List<String>();

        private string _recordFileName = String.Empty;
        /// <summary>
        /// Starts as the moment of construction, not a zero date.
        /// </summary>
        private DateTime _logRotationInterval = DateTime.Now;

        public String RecordFileName
        {
            get { return _recordFileName; }
            set
            {
                // The null test on the field lets the first assignment through; after that a
                // non-null field is compared with Equals, so assigning null to a set name still
                // counts as a change.
                if (_recordFileName == null || !_recordFileName.Equals(value))
                {
                    _recordFileName = value;
                    TriggerPropertyChanged(GetPropertyName(() => RecordFileName));
                }
            }
        }

        public string VideoImagePath
        {
            get
            {
                // Reading can rewrite _videoImagePath, for example adding a trailing backslash
                // once the folder exists, without raising a change notification.
                checkForDirectory();
                return _videoImagePath;
            }
            set
            {
                _videoImagePath = value;
                // Normalisation runs before the notification, so listeners see the adjusted path.
                checkForDirectory();
                TriggerPropertyChanged(GetPropertyName(() => VideoImagePath));
            }
        }

        public Boolean AppendFile
        {
            get
            {
                return _appendFile;
            }
            set
            {
                if (_appendFile != value)
                {
                    _appendFile = value;
                    TriggerPropertyChanged(GetPropertyName(() => AppendFile));
                }
            }
        }

        public Boolean RotateLogFile
        {
            get
            {
                return _doRotate;
            }
            set
            {
                if (_doRotate != value)
                {
                    _doRotate = value;
                    TriggerPropertyChanged(GetPropertyName(() => RotateLogFile));
                }
            }
        }


        public DateTime LogRotationInterval
        {
            get
            {
                return _logRotationInterval;
            }
            set
            {
                if (!_logRotationInterval.Equals(value))
                {
                    _logRotationInterval = value;
                    TriggerPropertyChanged(GetPropertyName(() => LogRotationInterval));
                }
            }
        }

        public bool IncludeDateInTimeColumn
        {
            get
            {
                return _includeDateInTimeColumn;
            }
            set
            {
                if (!_includeDateInTimeColumn.Equals(value))
                {
                    _includeDateInTimeColumn = value;
                    TriggerPropertyChanged(GetPropertyName(() => IncludeDateInTimeColumn));
                }
            }
        }

        public bool IsAlarmTriggered
        {
            get
            {
                return _isAlarmTriggered;
            }
            set
            {
                if (!_isAlarmTriggered.Equals(value))
                {
                    _isAlarmTriggered = value;
                    TriggerPropertyChanged(GetPropertyName(() => IsAlarmTriggered));
                }
            }
        }

        public bool RaiseAlarmsIndicators
        {
            get { return _raiseAlarmIndicator; }
            set
            {
                if (!_raiseAlarmIndicator.Equals(value))
                {
                    _raiseAlarmIndicator = value;
                    TriggerPropertyChanged(GetPropertyName(() => RaiseAlarmsIndicators));
                }
            }
        }

        public int RecordingInterval
        {
            get { return _recordingInterval; }
            set
            {
                if (!_recordingInterval.Equals(value))
                {
                    _recordingInterval = value;
                    TriggerPropertyChanged(GetPropertyName(() => RecordingInterval));
                }
            }
        }

        public bool AutoStart
        {
            get
            {
                return _autoStart;
            }
            set
            {
                // Unlike the other flags, this notifies even when the value is unchanged.
                _autoStart = value;
                TriggerPropertyChanged(GetPropertyName(() => AutoStart));
            }
        }

        /// <summary>
        /// Auto-property, so changing it raises no notification.
        /// </summary>
        public bool IsCelcius { get; set; }

        #region Non-Serializable
        /// <summary>
        /// Excluded from data-contract serialisation; the text is read from the localised resources
        /// on each access.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public string FinishButtonText
        {
            get
            {
                return Properties.Strings.FinishButton;
            }
        }
        #endregion

        public int MaxVideoFPS
        {
            get
            {
                // A stored zero or negative value, such as one left unset after loading, is
                // replaced by 20 through the setter, so this read raises a change notification.
                if (_maxVideoFPS <= 0)
                    MaxVideoFPS = 20;
                return _maxVideoFPS;
            }
            set
            {
                _maxVideoFPS = value;
                TriggerPropertyChanged(GetPropertyName(() => MaxVideoFPS));
            }
        }

        public int MaxVideoChunkSize
        {
            get
            {
                // Same repair as MaxVideoFPS, falling back to 1024.
                if (_maxVideoChunkSize <= 0)
                    MaxVideoChunkSize = 1024;
                return _maxVideoChunkSize;
            }
            set
            {
                _maxVideoChunkSize = value;
                TriggerPropertyChanged(GetPropertyName(() => MaxVideoChunkSize));
            }
        }

        public RecorderConfiguration()
        {
            // Assigned through the setters, so each default also raises a change notification
            // during construction.
            this.RecordingInterval = 100;
            this.MaxVideoFPS = 20;
            this.MaxVideoChunkSize = 1024;
        }

        private void checkForDirectory()
        {
            // A null path is left as it is; the later null checks in the conditions are then
            // always true.
            if (_videoImagePath == null)
                return;

            // Detects one or more trailing forward slashes; backslashes do not match.
            Regex regEx = new Regex(@"\/+$");
            Match m = regEx.Match(_videoImagePath);
            // With no trailing forward slash, appending a backslash makes GetDirectoryName return
            // the folder itself, e.g. "C:\data" gives "C:\data", which is then stored with one
            // trailing backslash.
            if (_videoImagePath != null && _videoImagePath.Length > 0 && !m.Success)
            {
                String dir = Path.GetDirectoryName(_videoImagePath + "\\");
                // A folder that does not exist leaves the path unchanged, here and in the branch
                // below.
                if (Directory.Exists(dir))
                {
                    _videoImagePath = dir + "\\";
                    return;
                }
            }
            else if (_videoImagePath != null && _videoImagePath.Length > 0 && m.Success)
            {
                // Trailing forward slashes are cut off at the match index before the backslash is
                // appended, e.g. "C:/data/" becomes "C:/data"; an existing folder is then stored
                // as GetDirectoryName returns it, without a trailing separator.
                String dir = Path.GetDirectoryName((_videoImagePath.Substring(0, m.Index)) + "\\");
                if (Directory.Exists(dir))
                {
                    _videoImagePath = dir;
                }
            }
        }

        internal IEnumerator<IConnectionConfiguration> GetAssociatedDevicesByGuid()
        {
            // Builds a snapshot list in the order of associatedDevices, adding every configuration
            // whose CompareTo returns 0 for each Guid; unmatched Guids are skipped, and the caller
            // enumerates this copy rather than the live connections.
            List<IConnectionConfiguration> matches = new List<IConnectionConfiguration>();
            foreach (Guid guid in associatedDevices)
            {
                foreach (IConnectionConfiguration conn in DataModel.S.ConnectionConfigurations)
                    if (conn.CompareTo(guid) == 0)
                        matches.Add(conn);
            }
            return matches.GetEnumerator();
        }

        internal IEnumerator<IConnectionConfiguration> GetAssociatedDevicesByName()
        {
            // Works like the Guid lookup but matches names with case-sensitive string Equals, so
            // "Probe" and "probe" name different devices.
            List<IConnectionConfiguration> matches = new List<IConnectionConfiguration>();
            foreach (String name in assciatedDevicesByName)
            {
                foreach (IConnectionConfiguration conn in DataModel.S.ConnectionConfigurations)
                    if (conn.Name.Equals(name))
                        matches.Add(conn);
            }
            return matches.GetEnumerator();
        }

        internal static RecorderConfiguration Default()
        {
            // DefaultDataPath is joined to the file name by plain concatenation, so it needs a
            // trailing separator for Logfile.txt to land inside it; the VideoImagePath setter then
            // normalises the same folder.
            return new RecorderConfiguration()
            {
                RecordFileName = Properties.Settings.Default.DefaultDataPath + "Logfile.txt",
                VideoImagePath = Properties.Settings.Default.DefaultDataPath,
                RecordingInterval = 100,
                AppendFile = false,
                IsAlarmTriggered = false,
                RaiseAlarmsIndicators = false,
                IsCelcius = true,
                MaxVideoFPS = 20,
                MaxVideoChunkSize = 1024
            };
        }

        public string GetTargetPath()
        {
            // Returns an empty string when no file is set; otherwise it returns the file's folder,
            // e.g. "C:\logs\Logfile.txt" gives "C:\logs".
            if (RecordFileName == null || RecordFileName == String.Empty)
                return string.Empty;
            return Path.GetDirectoryName(RecordFileName);
        }
    }
}
