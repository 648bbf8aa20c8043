/*
 * Runs a wizard-style field calibration of a temperature sensor over a device connection. The
 * constructor reads the device's command list to pick the temperature, gain and offset commands,
 * then builds a navigation window that opens on a mode-selection page. The pages call back into
 * this object to switch color mode, set emissivity, sample averaged temperatures, store one or two
 * calibration points and write the resulting offset and gain to the device.
 * HasFieldCalibrationData and ResetFieldCalibration cache the gain and offset already on the
 * device in a shared TaskMeta, and the one- and two-point calculations read that cache. Device
 * reads and writes are retried on timeouts, and a separate poll session can stream temperatures to
 * a graph.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.PageNavigation;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    class FieldCalibration : FieldCalibrationBase
    {
        /// <summary>
        /// Holds a cancellation token together with the last gain and offset read from the device;
        /// with the defaults of gain 1.0 and offset 0 it stands for "no field calibration".
        /// </summary>
        internal class TaskMeta
        {
            public CancellationToken token;
            public double emissivity;
            public double offset;
            public double gain = 1.0;
        }

        private SynchronizationContext uiContext;
        private GenericDeviceInterface com;
        private AssistantNavigationWindow view;
        private IPipelineProvider pipeline;
        private DataSession<CommunicationData> DataSession;
        private RelayCommand _BrowseBackCommand;
        private RelayCommand _forwardCommand;
        private IEnumerable<CommandDeclaration> commandList;
        private bool hasDefaultOffsetGain;
        private bool hasOneColorModeCommands;
        private int colorMode = -1;
        /// <summary>
        /// Cached device calibration, refreshed by HasFieldCalibrationData, replaced by
        /// ResetFieldCalibration and read by GetCurrentFieldCalibration.
        /// </summary>
        private TaskMeta deviceQuery = new TaskMeta();

        #region properties
        public CommandDeclaration TemperatureCommandDec { get; set; }
        public CommandDeclaration OffsetCommandDec { get; set; }
        public CommandDeclaration GainCommandDec { get; set; }
        /// <summary>
        /// The getter dereferences GainCommandDec. The setter looks up the declaration with that id
        /// in commandList and stores null if the device does not declare it, so commandList must
        /// already be set.
        /// </summary>
        public override CommandName GainCommand
        {
            get
            {
                return GainCommandDec.cmd_id;
            }
            set
            {
                GainCommandDec = commandList.FirstOrDefault(obj => obj.cmd_id == value);
            }
        }

        /// <summary>
        /// Works like GainCommand: the setter resolves the id through commandList, and the getter
        /// reads the id back from the stored declaration.
        /// </summary>
        public override CommandName OffsetCommand
        {
            get
            {
                return OffsetCommandDec.cmd_id;
            }
            set
            {
                OffsetCommandDec = commandList.FirstOrDefault(obj => obj.cmd_id == value);
            }
        }

        public override CommandName TemperatureCommand
        {
            get
            {
                // With no temperature command on the device the target temperature is named; no
                // measurement is taken then, so nothing reads it.
                return TemperatureCommandDec ? TemperatureCommandDec.cmd_id : CommandName.Targettemperature;
            }
            set
            {
                TemperatureCommandDec = commandList.FirstOrDefault(obj => obj.cmd_id == value);
            }
        }



        /// <summary>
        /// Created on first access and then reused, so the window and the pages share one command
        /// instance.
        /// </summary>
        public ICommand BrowseBackCommand
        {
            get { return _BrowseBackCommand ?? (_BrowseBackCommand = new RelayCommand(p => doBrowseBack(p, null), p => canDoBrowseBack(p, null))); }
            private set { }
        }

        public ICommand ForwardCommand
        {
            get { return _forwardCommand ?? (_forwardCommand = new RelayCommand(p => goForward(p, null), p => canGoForward(p, null))); }
            private set { }
        }
        #endregion
        public FieldCalibration()
        {

        }
        /// <summary>
        /// Only replaces the cached calibration state; no command list, device or window is set up
        /// here.
        /// </summary>
        public FieldCalibration(TaskMeta meta)
        {

            deviceQuery = meta;
        }
        /// <summary>
        /// Order matters: commandList must be filled before the command setters run, and both
        /// capability flags must be set before init, because init hands the one-color flag to the
        /// SelectMode page.
        /// </summary>
        public FieldCalibration(Window owner, GenericDeviceInterface com, IPipelineProvider pipelineProvider)
        {
            commandList = com.EstablishedDevice.GetCommandListBoxAndHead(com.EstablishedDevice.GetFirstAvailableHeadId());
            // True only when the device declares both SensorGain and SensorOffset, which mode 2 of
            // SetColorMode requires.
            hasDefaultOffsetGain = commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.SensorGain) != null && commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.SensorOffset) != null;
            // Relies on CommandDeclaration converting to bool, which the null checks elsewhere
            // also use.
            hasOneColorModeCommands = commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.SensorGainWideband) != null && commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.SensorOffsetWideband) != null && commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.OneColorTempTopBand);
            // Takes the first declaration that is either Targettemperature or TwoColorTemperature,
            // whichever comes first in the list.
            TemperatureCommandDec = commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.Targettemperature || obj.cmd_id == CommandName.TwoColorTemperature);
            if (TemperatureCommandDec)
                TemperatureCommand = TemperatureCommandDec.cmd_id;
            GainCommand = CommandName.SensorGain;
            OffsetCommand = CommandName.SensorOffset;
            init(owner);
            this.com = com;
            this.pipeline = pipelineProvider;
            Unit = com.EstablishedDevice.TemperatureUnit.Abbreviation;
            uiContext = SynchronizationContext.Current;
            // Opens the gain and offset limits to the full double range, so the range check sees
            // no narrower bounds from this class.
            MinGain = MinOffset = Double.MinValue;
            MaxGain = MaxOffset = Double.MaxValue;

        }

        /// <summary>
        /// Creates the assistant window, wraps it in a PageNavigationList and queues SelectMode as
        /// the first page.
        /// </summary>
        private void init(Window owner = null)
        {
            view = new AssistantNavigationWindow();
            view.Owner = owner;
            view.Navigated += view_Navigated;
            NavTool = new PageNavigationList(view);
            SelectMode selectMode = new SelectMode(this);
            selectMode.TwoColorMode = hasOneColorModeCommands;
            NavTool.Add(selectMode);
        }

        void view_Navigated(object sender, NavigationEventArgs e)
        {
        }
        /// <summary>
        /// NavTool.Next() moves to the first queued page. The modal window is shown only if a page
        /// came back, and the forward and back commands are attached before it opens.
        /// </summary>
        public void ShowDialog()
        {
            var firstPage = NavTool.Next();
            if (firstPage != null)
            {
                view.NavigateForwardCommand = ForwardCommand;
                view.NavigateBackCommand = BrowseBackCommand;
                view.ShowDialog();
            }
        }
        private void doBrowseBack(object p1, object p2)
        {
            NavigationCommands.BrowseBack.Execute(p1, null);
        }

        private bool canDoBrowseBack(object p1, object p2)
        {
            // Back is allowed only when the page list has a previous page and WPF's BrowseBack
            // command can run.
            return NavTool.CanNavigateBack() && NavigationCommands.BrowseBack.CanExecute(p1, null);
        }
        private void goForward(object p1, object p2)
        {

            NavTool.Next();

        }

        private bool canGoForward(object p1, object p2)
        {
            return NavTool.CanNavigateNext();
        }
        public override double GetEmissivity()
        {
            return com.GetDoubleFromDevice(CommandName.Emissivity);

        }
        /// <summary>
        /// Invariant culture, so numbers sent to the device always use '.' as the decimal point;
        /// for example 0.95 formatted with "N3" becomes "0.950".
        /// </summary>
        private static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
        /// <summary>
        /// Sends the emissivity and returns true only if the extracted reply contains the same
        /// three-decimal text that was sent. It returns false after cancellation or after three
        /// failed attempts.
        /// </summary>
        public override async Task<bool> SetEmissivity(double emissivity, CancellationToken token)
        {
            int attemptsLeft = 3;
            string res;

            // Timeouts and replies that do not parse use up one of the three attempts. Any other
            // exception leaves the method.
            while (!token.IsCancellationRequested && attemptsLeft > 0)
            {
                try
                {
                    res = com.Set(CommandName.Emissivity, emissivity.ToString("N3", ci));
                    if (com.Protocol.ExtractResult(ref res, com.GetCommandString(CommandName.Emissivity)))
                        return res.Contains(emissivity.ToString("N3", ci));
                    attemptsLeft--;
                }
                catch (TimeoutException)
                {
                    attemptsLeft--;
                }
            }
            return false;
        }

        /// <summary>
        /// get, averages and floors all measured values
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sampleCount"></param>
        /// <returns>null if the response was erroneous</returns>
        public async override Task<double> GetAverage(CancellationToken token, int sampleCount)
        {
            double average = 0;
            int samples = 0;
            if (!TemperatureCommandDec)
                return 0;
            var pipe = pipeline.GetNoTempCompensatedPipelineFor(com.CommunicationConfiguration, TemperatureCommandDec, PipelineFlags.NONE);

            for (int i = 0; i < sampleCount && token.IsCancellationRequested == false; i++)
            {
                try
                {
                    ResponsePipelineData data = new ResponsePipelineData()
                    {
                        RawCommand = TemperatureCommandDec.ascii_cmd.Value,
                        Response = new ResponseData(com.Get(TemperatureCommandDec.ascii_cmd.Value), 0),
                        TemperatureUnit = com.EstablishedDevice.TemperatureUnit,
                        Protocol = com.Protocol
                    };
                    await Task.Delay(1000, token);
                    pipe.HandleRequest(data);

                    if (data.DResult == 0) continue;
                    average += data.DResult;
                    samples++;
                }
                catch (TimeoutException)
                {
                }
            }
            if (token.IsCancellationRequested)
                return 0;

            average /= samples;
            return average;
        }

        /// <summary>
        /// Same sampling as the other overload but with a 100 ms wait. After each counted reading
        /// it reports progress as 100 * i / sampleCount in integer math (sampleCount 8, i 3 gives
        /// 37), and it reports 100 at the end.
        /// </summary>
        public async override Task<double> GetAverage(CancellationToken token, IProgress<int> progress, int sampleCount)
        {
            double average = 0;
            int samples = 0;
            if (!TemperatureCommandDec)
                return 0;
            var pipe = pipeline.GetNoTempCompensatedPipelineFor(com.CommunicationConfiguration, TemperatureCommandDec, PipelineFlags.NONE);

            for (int i = 0; i < sampleCount && token.IsCancellationRequested == false; i++)
            {
                try
                {
                    ResponsePipelineData data = new ResponsePipelineData()
                    {
                        RawCommand = TemperatureCommandDec.ascii_cmd.Value,
                        Response = new ResponseData(com.Get(TemperatureCommandDec.ascii_cmd.Value), 0),
                        TemperatureUnit = com.EstablishedDevice.TemperatureUnit,
                        Protocol = com.Protocol
                    };
                    await Task.Delay(100);
                    pipe.HandleRequest(data);
                    if (data.DResult == 0) continue;
                    average += data.DResult;
                    samples++;
                    progress.Report(100 * i / sampleCount);
                }
                catch (TimeoutException)
                {
                }
            }
            if (token.IsCancellationRequested)
                return 0;

            average /= samples;
            progress.Report(100);
            return average;
        }
        /// <summary>
        /// Writes the offset, waits the configured poll pause, then writes the gain, each with six
        /// decimals (1.5 is sent as "1.500000").
        /// </summary>
        public async override Task<bool> WriteFieldCalibration(double offset, double gain, CancellationToken token)
        {
            int attemptsLeft = 3;
            string response, response2;

            while (!token.IsCancellationRequested && attemptsLeft > 0)
            {
                try
                {
                    response = com.Set(OffsetCommandDec.cmd_id, offset.ToString("N6", ci));
                    await Task.Delay(com.CommunicationConfiguration.PollPause);
                    response2 = com.Set(GainCommandDec.cmd_id, gain.ToString("N6", ci));
                    // Both replies must parse before the write counts as done. If either fails,
                    // both values are sent again, up to three attempts in all.
                    if (com.Protocol.ExtractResult(ref response, com.GetCommandString(OffsetCommandDec.cmd_id))
                        && com.Protocol.ExtractResult(ref response2, com.GetCommandString(GainCommandDec.cmd_id)))
                        return true;
                    attemptsLeft--;
                }
                catch (TimeoutException)
                {
                    attemptsLeft--;
                }
            }
            return false;
        }

        /// <summary>
        /// Mode 1 switches to the wideband gain and offset and the top-band one-color temperature.
        /// Mode 2 goes back to the standard commands. Any other mode throws. Both valid modes
        /// refresh the cached device calibration, ignore its boolean result and return false when
        /// the device lacks the commands.
        /// </summary>
        public override async Task<bool> SetColorMode(int mode, CancellationToken token)
        {
            deviceQuery.token = token;
            if (mode == 1)
            {
                if (hasOneColorModeCommands)
                {
                    colorMode = mode;
                    this.TemperatureCommand = CommandName.OneColorTempTopBand;
                    this.GainCommand = CommandName.SensorGainWideband;
                    this.OffsetCommand = CommandName.SensorOffsetWideband;

                    await HasFieldCalibrationData(deviceQuery.token);
                    return true;
                }
                else
                    return false;
            }
            else if (mode == 2)
            {
                if (hasDefaultOffsetGain)
                {
                    colorMode = mode;
                    this.TemperatureCommandDec = commandList.FirstOrDefault(obj => obj.cmd_id == CommandName.Targettemperature || obj.cmd_id == CommandName.TwoColorTemperature);
                    this.GainCommand = CommandName.SensorGain;
                    this.OffsetCommand = CommandName.SensorOffset;
                    await HasFieldCalibrationData(deviceQuery.token);
                    return true;
                }
                else
                    return false;
            }
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// Calibration points 1 and 2 go into slots 0 and 1; a null slot means that point has not
        /// been measured.
        /// </summary>
        PointData[] pointData = new PointData[2];

        /// <summary>
        /// pointIndex is 1-based; any value other than 1 or 2 throws IndexOutOfRangeException.
        /// </summary>
        public override void SetPointData(int pointIndex, double emissivity, double average, double target)
        {
            pointData[pointIndex - 1] = new PointData()
            {
                AverageTemp = average,
                Emissivity = emissivity,
                Index = pointIndex,
                TargetTemp = target
            };
        }

        public override PointData GetPointData(int pointIndex)
        {
            return pointData[pointIndex - 1];
        }

        /// <summary>
        /// Reads gain, then offset, into the shared cache and returns true if they differ from the
        /// identity values gain 1.0 and offset 0. Three timeouts throw a TimeoutException unless
        /// the token was cancelled, in which case it returns false.
        /// </summary>
        public async override Task<bool> HasFieldCalibrationData(CancellationToken token)
        {
            deviceQuery.token = token;
            int attemptsLeft = 3;
            while (!token.IsCancellationRequested && attemptsLeft > 0)
            {
                try
                {
                    deviceQuery.gain = com.GetDoubleFromDevice(GainCommandDec.cmd_id);
                    await Task.Delay(com.CommunicationConfiguration.PollPause);
                    deviceQuery.offset = com.GetDoubleFromDevice(OffsetCommandDec.cmd_id);
                    return deviceQuery.gain != 1.0 || deviceQuery.offset != 0.0;
                }
                catch (TimeoutException) { attemptsLeft--; }
            }
            if (token.IsCancellationRequested)
                return false;
            throw new TimeoutException("timeout while trying to get data from device.");
        }
        public override void ExceptionHappens()
        {
            view.Close();
            MessageBox.Show(Strings.FieldcalibrationComError);
        }

        /// <summary>
        /// Builds a data session for the current interface, turns the graph's track configurations
        /// into poll commands, starts a poll task that shares the session's data store, and
        /// registers the session globally so StopTemperaturePoll can remove it.
        /// </summary>
        internal override void StartTemperaturePoll(SensorToGraphConfiguration sensorToGraphConfig)
        {
            DataSession<CommunicationData> session = new DataSession<CommunicationData>();

            DataSession = session;

            session.PhysicalInterfaceKey = com.CommunicationConfiguration.PhysicalInterfaceKey;
            sensorToGraphConfig.DeviceIdentification = this.com.CommunicationConfiguration.Name;
            SessionFactory.This.TranslateTrackConfigurationForPolling(sensorToGraphConfig.TrackConfigurations, com, com.EstablishedDevice, session);
            UserOperation op = new UserOperation()
            {
                OpType = UserOperation.ExclusiveOperations.POLL
            };
            var task = SessionFactory.This.CreateTaskObject(session.Commands, com, op, SendOrPostCallback, new AsciiProtocol());
            task.DataStore = session.DataStore;
            session.Task = task;
            task.Run();
            DataModel.S.DataSessions.Add(DataSession);
        }
        /// <summary>
        /// Cancels and finishes the last started poll task and unregisters its session; the field
        /// keeps pointing at the stopped session.
        /// </summary>
        public override void StopTemperaturePoll()
        {
            if (DataSession != null)
            {
                DataSession.Task.Cancel();
                DataSession.Task.Finish();
                DataModel.S.DataSessions.Remove(DataSession);
            }
        }
        /// <summary>
        /// Passed to the poll task as its callback; a PollTask state stops polling.
        /// </summary>
        public void SendOrPostCallback(object state)
        {
            if (state is PollTask) StopTemperaturePoll();
        }
        /// <summary>
        /// Reuses one pipeline data object and reports a compensation-free temperature about once
        /// per second through temperatureProgress. Three timeouts in a row throw a
        /// TimeoutException, while any other exception, including cancellation during the wait,
        /// ends the loop quietly.
        /// </summary>
        public async override Task SendKeepAlivePolls(CancellationToken token)
        {
            int failedResponses = 3;
            if (!this.TemperatureCommandDec) return;
            ResponsePipelineData data = new ResponsePipelineData
            {
                TemperatureUnit = com.EstablishedDevice.TemperatureUnit,
                Protocol = com.Protocol,
                RawCommand = TemperatureCommandDec.ascii_cmd.Value
            };
            var pipe = pipeline.GetNoTempCompensatedPipelineFor(com.CommunicationConfiguration, TemperatureCommandDec, PipelineFlags.NONE);
            while (!token.IsCancellationRequested && failedResponses != 0)
            {
                try
                {
                    data.Response = new ResponseData(com.Get(TemperatureCommandDec.ascii_cmd.Value), 0);
                    pipe.HandleRequest(data);
                    temperatureProgress.Report(data.DResult);
                    await Task.Delay(1000, token);
                    failedResponses = 3;//reset counter if previous commands failed but a communication was retrieved successfully again
                }
                catch (TimeoutException)
                {
                    failedResponses--;
                }
                catch (Exception)
                {
                    break;//not solvable by long polling - might be a cancellation
                }
            }
            if (failedResponses == 0)
                throw new TimeoutException("keepalive timed out");

        }

        /// <summary>
        /// Writes offset 0 and gain 1.0; only on success is the cache replaced by a fresh TaskMeta
        /// with those same identity values.
        /// </summary>
        public override async Task<bool> ResetFieldCalibration(CancellationToken token)
        {
            bool reset = await WriteFieldCalibration(0, 1.0, token);
            if (reset)
                deviceQuery = new TaskMeta();
            return reset;
        }


        /// <summary>
        /// Returns the cached values without querying the device, so they are only as current as
        /// the last HasFieldCalibrationData or reset.
        /// </summary>
        public override void GetCurrentFieldCalibration(out double gain, out double offset)
        {
            gain = deviceQuery.gain;
            offset = deviceQuery.offset;
        }



        /// <summary>
        ///  calculates the neccessary gain and offset for a one point calibration
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="gain"></param>
        public override void OnePointCalibratioin(out double offset, out double gain)
        {
            //offset = Tt - Tm  + Ot
            double g, o;
            GetCurrentFieldCalibration(out g, out o);
            PointData pd1 = GetPointData(1);
            offset = pd1.TargetTemp - pd1.AverageTemp;
            offset += o;
            gain = g;//ignored by devices
        }

        /// <summary>
        ///  calculates the neccessary gain and offset for a two point calibration
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="gain"></param>
        public override void TwoPointCalibratioin(out double offset, out double gain)
        {
            double g, o;
            GetCurrentFieldCalibration(out g, out o);
            PointData pd1 = GetPointData(1);
            PointData pd2 = GetPointData(2);
            //Tm * gain + offset = Tt && TmOld * g + o = Tm
            //Tm = (Tm*g+o - o)/g
            var tm1 = (pd1.AverageTemp - o) / g;
            var tm2 = (pd2.AverageTemp - o) / g;
            var tt1 = pd2.TargetTemp - tm2;//measured difference to toolTemp
            var tt0 = pd1.TargetTemp - tm1;
            //gain
            tm1 = (pd1.AverageTemp - o) / g;
            tm2 = (pd2.AverageTemp - o) / g;
            // Fits a line to the corrections over the raw readings. With current gain 1 and offset
            // 0, averages 100 and 200 and targets 102 and 206 give corrections 2 and 6, slope 0.04
            // and intercept -2.
            var g2 = (tt1 - tt0) / (tm2 - tm1);
            var o2 = tt0 - g2 * tm1;
            // Adding 1 to the slope means raw * gain + offset gives the target at both points: 100
            // * 1.04 - 2 = 102 and 200 * 1.04 - 2 = 206.
            var newGain = g2 + 1;
            offset = o = o2;
            gain = g = newGain;
        }

        /// <summary>
        /// Uses the two-point result if point 2 is set, otherwise the one-point result if point 1
        /// is set, otherwise offset 0 and gain 1. It then lets the overload set the flags and
        /// returns true if either value is out of range.
        /// </summary>
        public override bool CheckIfGainOrOffesetAreOutOfRange(out double offset, out double gain, ref bool offsetOutOfRange, ref bool gainOutOfRange)
        {
            offset = 0;
            gain = 1;
            if (pointData[1] != null)
            {
                TwoPointCalibratioin(out offset, out gain);
            }
            else if (pointData[0] != null)
            {
                OnePointCalibratioin(out offset, out gain);
            }
            offsetOutOfRange = false;
            gainOutOfRange = false;
            CheckIfGainOrOffesetAreOutOfRange(offset, gain, ref offsetOutOfRange, ref gainOutOfRange);
            return offsetOutOfRange || gainOutOfRange;
        }
    }
}
