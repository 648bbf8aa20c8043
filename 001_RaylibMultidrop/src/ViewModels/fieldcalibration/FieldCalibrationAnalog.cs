/*
 * Runs a field calibration of a device's analog current output behind a WPF dialog. The user
 * drives the output to its low or high nominal current and enters the currents actually measured.
 * A one-point or two-point calculation then derives a new gain and offset, checks their ranges,
 * writes them to the device and sets the output again. The set-current and calibration commands
 * share one interlock flag, so only one device operation runs at a time, and device calls run as
 * pool tasks awaited from the UI thread. Construction shortens the serial read timeout, and
 * Dispose sets the output to 0 and restores the original configuration.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.Views;
using System;
using Raylib.Multidrop.engine.ResponsePipeline;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WPFLocalizeExtension.Engine;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    internal class FieldCalibrationAnalog : AssistantViewModelCommons
    {
        /// <summary>
        /// Captured in the constructor; it is not read in this class.
        /// </summary>
        SynchronizationContext uiContext;
        GenericDeviceInterface com;
        IPipelineProvider pipeline;
        /// <summary>
        /// Invariant culture makes numbers sent to the device use a point as decimal separator,
        /// whatever culture the UI runs under.
        /// </summary>
        private static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;

        public static int LOW_CURRENT = 4;
        public static int HIGH_CURRENT = 20;
        public static int CURRENT_OUTPUT_MODE = 4;

        public string Unit { get; set; }
        public CalibrationMode Mode { get; set; }

        public double MinOffset { get; set; }
        public double MaxOffset { get; set; }
        public double MaxGain { get; set; }
        public double MinGain { get; set; }

        DataSession<CommunicationData> DataSession;

        private double _currentLow;
        /// <summary>
        /// Measured current entered for the low point; it starts at LOW_CURRENT, and any difference
        /// from that value is what enables the calibration commands.
        /// </summary>
        public double CurrentLow
        {
            get { return _currentLow; }
            set
            {
                if (!_currentLow.Equals(value))
                {
                    _currentLow = value;
                    TriggerPropertyChanged(GetPropertyName(() => CurrentLow));
                }
            }
        }
        private bool _showInfo;
        public bool ShowInfo { 
            get { return _showInfo; } 
            set 
            {
                if (!_showInfo.Equals(value))
                {
                    _showInfo = value;
                    TriggerPropertyChanged(GetPropertyName(() => ShowInfo));
                }
            } 
        }
        private double _currentHigh;
        public double CurrentHigh
        {
            get { return _currentHigh; }
            set
            {
                if (!_currentHigh.Equals(value))
                {
                    _currentHigh = value;
                    TriggerPropertyChanged(GetPropertyName(() => CurrentHigh));
                }
            }
        }
        internal class PointData
        {
            public int Index { get; set; }
            public double Emissivity { get; set; }
            public double TargetTemp { get; set; }
            public double AverageTemp { get; set; }
        }

        /// <summary>
        /// The backing field starts as an empty string, so the first Equals call in the setter has
        /// a non-null receiver.
        /// </summary>
        public string OffsetText
        {
            get { return _OffsetText; }
            set
            {
                if (!_OffsetText.Equals(value))
                {
                    _OffsetText = value;
                    TriggerPropertyChanged(GetPropertyName(() => OffsetText));
                }
            }
        }

        PointData[] pointData = new PointData[2];
        private string _OffsetText = string.Empty;

        public string GainText
        {
            get { return _GainText; }
            set
            {
                if (!_GainText.Equals(value))
                {
                    _GainText = value;
                    TriggerPropertyChanged(GetPropertyName(() => GainText));
                }
            }
        }
        private string _GainText = string.Empty;

        public FieldCalibrationAnalog(Window owner, GenericDeviceInterface com, IPipelineProvider pipelineProvider)
        {
            init(owner);
            this.com = com;
            // Kept so that Dispose can put the original configuration back after the shortened
            // timeout below.
            connectionConfig = com.CommunicationConfiguration;
            if (connectionConfig is SerialPortConfiguration)
            {
                // A deep copy is changed, so the stored original keeps its own read timeout.
                SerialPortConfiguration workingCopy = (connectionConfig as SerialPortConfiguration).DeepClone() as SerialPortConfiguration;
                workingCopy.ReadTimeOut = 1000;
                com.UpdateConfiguration(workingCopy);
            }
            pipeline = pipelineProvider;

            Unit = com.EstablishedDevice.TemperatureUnit.Abbreviation;

            uiContext = SynchronizationContext.Current;

            com.EstablishedDevice.GetCommandListBoxAndHead(com.EstablishedDevice.GetFirstAvailableHeadId());

            // Every device task created later uses this token, and Dispose cancels the shared
            // source.
            token = cts.Token;

            // Calibration results outside these bounds (gain 0.1 to 100, offset -200 to 200) are
            // reported through the out-of-range flags and are not written.
            MaxGain = 100d;
            MinGain = 0.1;
            MaxOffset = 200d;
            MinOffset = -200d;

            CurrentLow = LOW_CURRENT;
            CurrentHigh = HIGH_CURRENT;

            OffsetText = GainText = string.Empty;
        }

        private double offset;

        public double Offset
        {
            get { return offset; }
            // Unlike the current properties, this setter has no equality check: it always raises
            // the change and rebuilds both display texts.
            set
            {
                offset = value;
                TriggerPropertyChanged(GetPropertyName(() => Offset));
                setGainAndOffsetTexT();
            }
        }

        private bool _offsetOutOfRange;

        public bool OffsetOutOfRange
        {
            get
            {
                return _offsetOutOfRange;
            }
            set
            {
                _offsetOutOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => OffsetOutOfRange));
                // ShowInfo is raised as well, so bindings on it refresh even when this flag is set
                // on its own.
                TriggerPropertyChanged(GetPropertyName(() => ShowInfo));
            }
        }

        private bool _GainOutOfRange;

        public bool GainOutOfRange
        {
            get
            {
                return _GainOutOfRange;
            }
            set
            {
                _GainOutOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => GainOutOfRange));
                TriggerPropertyChanged(GetPropertyName(() => ShowInfo));
            }
        }

        private double gain;
        double userSettingsGain;
        double userSettingOffset;

        public double Gain
        {
            get { return gain; }
            set
            {
                gain = value;
                TriggerPropertyChanged(GetPropertyName(() => Gain));
                setGainAndOffsetTexT();
            }
        }

        /// <summary>
        /// Fits the line through the two points (x, 4) and (x, 20), where x is the input that
        /// produced each measured current under the old calibration. Example: with old gain 1, old
        /// offset 0, measured 4.2 and 19.8, the new gain is -16 / (4.2 - 19.8) ≈ 1.025641 and the
        /// new offset is 4 - 4.2 * 1.025641 ≈ -0.307692.
        /// </summary>
        private bool twoPoint()
        {
            GainOutOfRange = OffsetOutOfRange = false;

            // The old values are saved first because the Gain setter replaces the field, and the
            // Offset formula needs the old gain and offset together with the new Gain.
            double gain = Gain;
            double offset = Offset;
            Gain = (LOW_CURRENT - HIGH_CURRENT) / ((CurrentLow - offset) / gain - (CurrentHigh - offset) / gain);
            Offset = LOW_CURRENT - ((((CurrentLow - offset) / gain)) * Gain);

            // The caller treats true as success, so values are written only when within range.
            return !checkIfGainOrOffesetAreOutOfRange();
        }

        /// <summary>
        /// Sets both flags and ShowInfo from the current values and returns true when either is
        /// outside its bounds. Example: Offset 250 sets OffsetOutOfRange and ShowInfo and returns
        /// true.
        /// </summary>
        private bool checkIfGainOrOffesetAreOutOfRange()
        {
            OffsetOutOfRange = Offset < MinOffset || Offset > MaxOffset;
            GainOutOfRange = Gain < MinGain || Gain > MaxGain;
            ShowInfo = OffsetOutOfRange || GainOutOfRange;

            return (OffsetOutOfRange || GainOutOfRange);
        }

        /// <summary>
        /// Shifts only the offset by the measured error. Example: Offset 0.5 with 4.3 mA measured
        /// at the 4 mA point gives 0.5 + (4 - 4.3) = 0.2.
        /// </summary>
        private bool onePoint(double nominalCurrent, double measuredCurrent)
        {
            Offset = Offset + (nominalCurrent - measuredCurrent);

            return !checkIfGainOrOffesetAreOutOfRange();
        }

        private RelayCommand _SetCurrentCommand;
        /// <summary>
        /// Last current the output was set to; after a calibration it is set to 0 so that the
        /// output is then switched off.
        /// </summary>
        int updateCurrent;

        public ICommand SetCurrentCommand
        {
            get
            {
                return _SetCurrentCommand ??
                       (_SetCurrentCommand = new RelayCommand((p) =>
                       {
                           doSetCurrentCommand(p);
                       }, (p) => canDoSetCurrentCommand(p)));
            }
            private set { }
        }

        private async void doSetCurrentCommand(object p)
        {
            // Sets interlock from 0 to 1 atomically; any other value means an operation is already
            // running, so this request is dropped.
            if (Interlocked.CompareExchange(ref interlock, 1, 0) != 0)
                return;
            // Makes WPF query CanExecute again, so buttons bound to both commands turn off while
            // the interlock is held.
            CommandManager.InvalidateRequerySuggested();
            string key = p as string;
            if (key == null)
                return;
            try
            {
                using (new WaitCursor())
                {
                    bool success = false;
                    // Only "low" selects the low current; any other non-null key drives the high
                    // current.
                    if (key.Equals("low"))
                    {
                        success = await SetCurrent(LOW_CURRENT, token);
                        updateCurrent = LOW_CURRENT;
                    }
                    else
                    {
                        success = await SetCurrent(HIGH_CURRENT, token);
                        updateCurrent = HIGH_CURRENT;
                    }
                    if (!success)
                        ExceptionHappens();
                }
            }
            catch (Exception)
            {
                // Also reached when the token is cancelled, because the awaited task then throws.
                ExceptionHappens();
            }
            finally
            {
                CommandManager.InvalidateRequerySuggested();
                // Releases the interlock only after the re-query request has been posted.
                interlock = 0;
            }
        }

        private bool canDoSetCurrentCommand(object p1)
        {
            return interlock == 0;
        }

        private RelayCommand _FieldCalibration;

        int interlock;
        IConnectionConfiguration connectionConfig;

        public ICommand FieldCalibration
        {
            get
            {
                return _FieldCalibration ??
                       (_FieldCalibration = new RelayCommand((p) =>
                       {
                           doFieldCalibration(p);
                       }, (p) => canDoFieldCalibration(p)));
            }
            private set { }
        }

        private async void doFieldCalibration(object p)
        {
            if (Interlocked.CompareExchange(ref interlock, 1, 0) != 0)
                return;
            CommandManager.InvalidateRequerySuggested();
            string key = p as string;
            if (key == null)
                return;
            try
            {
                using (new WaitCursor())
                {
                    bool success = false;
                    // The one-point case corrects at whichever point was moved: the low point if
                    // its measured value differs from nominal, otherwise the high point.
                    if (key.Equals("one"))
                    {
                        if (CurrentLow != LOW_CURRENT)
                        {
                            success = onePoint(LOW_CURRENT, CurrentLow);
                        }
                        else
                        {
                            success = onePoint(HIGH_CURRENT, CurrentHigh);
                        }
                        // The measured fields go back to nominal only on success, so after an
                        // out-of-range result the user's entries stay and can be corrected.
                        if (success)
                        {
                            CurrentLow = LOW_CURRENT;
                            CurrentHigh = HIGH_CURRENT;
                            updateCurrent = 0;
                        }
                    }
                    else if (key.Equals("resetDefault"))
                    {
                        // updateCurrent is left as it was here, so after the write the output
                        // returns to the last current the user set.
                        Gain = 1;
                        Offset = 0;
                        success = true;
                    }
                    else if (key.Equals("reset"))
                    {
                        // Restores the values read from the device in LoadDeviceValues.
                        Gain = userSettingsGain;
                        Offset = userSettingOffset;
                        success = true;
                        updateCurrent = 0;
                    }
                    else
                    {
                        // The measured fields and updateCurrent are reset whether or not the fit
                        // is in range; an out-of-range fit stays in Gain and Offset for display
                        // but is not written.
                        success = twoPoint();
                        CurrentLow = LOW_CURRENT;
                        CurrentHigh = HIGH_CURRENT;
                        updateCurrent = 0;
                    }

                    // Offset and gain are written before the output is driven again. updateCurrent
                    // is 0 after a calibration or reset, so the output is then set to 0. A write the
                    // device rejects is reported.
                    if (success)
                    {
                        if (!await WriteFieldCalibration(Offset, Gain, token))
                            ExceptionHappens();
                        // This runs even when the write failed, so the output is still set back to
                        // updateCurrent.
                        await SetCurrent(updateCurrent, token);
                    }
                }
            }
            catch (Exception)
            {
                ExceptionHappens();
            }
            finally
            {
                CommandManager.InvalidateRequerySuggested();
                interlock = 0;
            }
        }

        /// <summary>
        /// Unknown or null keys disable the command. One-point and two-point calibration need at
        /// least one measured value to differ from nominal; both resets only need the interlock to
        /// be free.
        /// </summary>
        private bool canDoFieldCalibration(object p)
        {
            string key = p as string;
            if (key == null)
                return false;
            switch (key)
            {
                case "one":
                case "two":
                    return (CurrentLow != LOW_CURRENT || CurrentHigh != HIGH_CURRENT) && interlock == 0;
                case "resetDefault":
                case "reset":
                    return interlock == 0;
                default:
                    return false;
            }
        }

        FieldCalibrationMainAnalog view;

        private void init(Window owner = null)
        {
            view = new FieldCalibrationMainAnalog();
            view.DataContext = this;
        }

        /// <summary>
        /// Device values are kept in the userSetting fields as well, so that "reset" can return to
        /// them after a calibration.
        /// </summary>
        public void LoadDeviceValues()
        {
            Gain = userSettingsGain = com.GetDoubleFromDevice(CommandName.AnalogOutputGain);
            Offset = userSettingOffset = com.GetDoubleFromDevice(CommandName.AnalogOutputOffset);
            setGainAndOffsetTexT();
        }

        private void setGainAndOffsetTexT()
        {
            // N6 formatting here uses the current culture, unlike the values sent to the device.
            GainText = String.Format("{0}:   {1:N6}", Strings.Gain, Gain);
            OffsetText = String.Format("{0}: {1:N6}", Strings.Offset, Offset);
        }

        private class TaskMeta
        {
            public CancellationToken token;
            public double setting, offset, gain;
        }

        /// <summary>
        /// The command succeeds only when the protocol accepts the answer and the answer contains
        /// the requested current as text. Passing the token to StartNew cancels the task if the
        /// token is already cancelled before the task starts.
        /// </summary>
        public Task<bool> SetCurrent(int current, CancellationToken token)
        {
            return Task.Factory.StartNew(o =>
            {
                string answ = com.Set(CommandName.Currentoutput, current.ToString());
                return com.Protocol.ExtractResult(ref answ, com.GetCommandString(CommandName.Currentoutput)) && answ.Contains(current.ToString());
            }, new TaskMeta { token = token, setting = current }, token);
        }

        public Task<bool> SetCurrentMode(int currentMode, CancellationToken token)
        {
            return Task.Factory.StartNew(o =>
            {
                string answ = com.Set(CommandName.Currentoutputmode, currentMode.ToString());
                return com.Protocol.ExtractResult(ref answ, com.GetCommandString(CommandName.Currentoutputmode)) && answ.Contains(currentMode.ToString());
            }, new TaskMeta { token = token, setting = currentMode }, token);
        }

        /// <summary>
        /// Both values are sent before either answer is checked. The result is true only when both
        /// answers are accepted, and a rejected offset does not prevent the gain from being sent.
        /// </summary>
        public Task<bool> WriteFieldCalibration(double offset, double gain, CancellationToken token)
        {
            return Task.Factory.StartNew(o =>
            {
                string answ1 = com.Set(CommandName.AnalogOutputOffset, offset.ToString("N6", ci));
                string answ2 = com.Set(CommandName.AnalogOutputGain, gain.ToString("N6", ci));
                if (com.Protocol.ExtractResult(ref answ1, com.GetCommandString(CommandName.AnalogOutputOffset))
                    && com.Protocol.ExtractResult(ref answ2, com.GetCommandString(CommandName.AnalogOutputGain)))
                {

                    return true;
                }

                return false;
            }, new TaskMeta { offset = offset, gain = gain }, token);
        }

        /// <summary>
        /// Returns true when the stored values differ from the defaults gain 1 and offset 0. The
        /// comparison is exact, so any difference counts.
        /// </summary>
        public Task<bool> HasFieldCalibrationData(CancellationToken token)
        {
            return Task.Factory.StartNew( o=>{

                double storedGain = com.GetDoubleFromDevice(CommandName.AnalogOutputGain);
                double storedOffset = com.GetDoubleFromDevice(CommandName.AnalogOutputOffset);

                return storedGain != 1.0 || storedOffset != 0.0;
            }, new TaskMeta { token = token }, token);
        }

        /// <summary>
        /// Called after an await from async void handlers, so it normally runs on the UI context
        /// that was captured.
        /// </summary>
        public void ExceptionHappens()
        {
            MessageBox.Show(Strings.FieldcalibrationComError);
        }

        /// <summary>
        /// Builds a polling session from the graph configuration, starts its task and registers it
        /// in the shared data model. SendOrPostCallback is handed to the task and stops the session
        /// when it receives the PollTask.
        /// </summary>
        public void StartTemperaturePoll(SensorToGraphConfiguration sensorToGraphConfig)
        {
            DataSession<CommunicationData> session = new DataSession<CommunicationData>();
            DataSession = session;
            session.PhysicalInterfaceKey = com.CommunicationConfiguration.PhysicalInterfaceKey;
            sensorToGraphConfig.DeviceIdentification = com.CommunicationConfiguration.Name;
            SessionFactory.This.TranslateTrackConfigurationForPolling(sensorToGraphConfig.TrackConfigurations, com, com.EstablishedDevice, session);
            UserOperation operation = new UserOperation() { OpType = UserOperation.ExclusiveOperations.POLL };
            PollTask task = SessionFactory.This.CreateTaskObject(session.Commands, com, operation, SendOrPostCallback, new AsciiProtocol());
            task.DataStore = session.DataStore;
            session.Task = task;

            task.Run();
            DataModel.S.DataSessions.Add(session);
        }

        public void StopTemperaturePoll()
        {
            if (DataSession != null)
            {
                // Cancel runs before Finish, and the session is then removed from the shared list.
                // The field keeps its reference after this.
                DataSession.Task.Cancel();
                DataSession.Task.Finish();
                DataModel.S.DataSessions.Remove(DataSession);
            }
        }
        public void SendOrPostCallback(object state)
        {
            if (state is PollTask)
            {
                StopTemperaturePoll();
            }
        }

        /// <summary>
        /// Sends the query "T" about once a second. A successful query resets the budget to 3; each
        /// timeout uses one retry at once, with no delay. Example: three timeouts in a row bring
        /// count to 0, and a TimeoutException is thrown after the loop. Cancellation during the
        /// delay throws TaskCanceledException, which ends the loop through the general catch, and
        /// the method then returns normally.
        /// </summary>
        public async Task SendKeepAlivePolls(CancellationToken token)
        {
            string query = "T";
            int count = 3;
            while (count > 0 && !token.IsCancellationRequested)
            {
                try
                {
                    com.Get(query);
                    await Task.Delay(1000, token);
                    count = 3;
                }
                catch (TimeoutException)
                {
                    count--;
                }
                catch (Exception)
                {
                    break;
                }
            }
            if (count == 0)
            {
                throw new TimeoutException("keepalive timed out");
            }
        }

        public override void Dispose()
        {
            try
            {
                // Waits at most 2 seconds for the output to reach 0, then restores the original
                // serial configuration and cancels the shared token. Exceptions during this
                // teardown are discarded.
                SetCurrent(0, token).Wait(2000);
                if (connectionConfig is SerialPortConfiguration)
                {
                    com.UpdateConfiguration(connectionConfig);
                }

                cts.Cancel();

            }
            catch (Exception)
            {
            }
        }

    }
}
