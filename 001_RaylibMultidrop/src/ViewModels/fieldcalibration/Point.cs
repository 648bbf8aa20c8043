/*
 * Measures one calibration point as a page of a field calibration. Apply stops the keep-alive
 * polling and sets the emissivity on the device through the shared FieldCalibrationBase. It then
 * averages SampleCount readings while reporting progress back through this class's IProgress<int>,
 * stores emissivity, average and target temperature as point data under this page's point number,
 * and restarts the polling. Once a measurement is done, each change of the target temperature
 * stores new point data and recomputes offset, gain and their range flags, which decide whether
 * the page may be left forwards. Enter reads the emissivity and starts the polling, and Leave
 * stores the point data, then cancels and waits for the polling.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Raylib.Multidrop.engine.PageNavigation;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    class Point : AssistantViewModelCommons, INavigateable, IProgress<int>
    {
        /// <summary>
        /// Public and static, so a change affects only pages constructed afterwards; the
        /// constructor copies it into SampleCount.
        /// </summary>
        public static int DEFAULT_SAMPLE_COUNT = 20;

        FieldCalibrationBase fieldCalibration;
        public FieldCalibrationBase FieldCalibration
        {
            get { return fieldCalibration; }
        }

        /// <summary>
        /// Captured when the field is initialised, on the thread that constructs the page; Report
        /// uses it to bring progress updates back onto that thread.
        /// </summary>
        System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;

        /// <summary>
        /// Cancels only the keep-alive polling; the cts and token pair used for the device calls is
        /// separate, so Apply can stop polling without cancelling its own work.
        /// </summary>
        System.Threading.CancellationTokenSource keepAliveTaskCancellationTokenSource;
        Task keepAliveTask;

        bool _outOfRange;
        public bool OutOfRange
        {
            get { return _outOfRange; }
            set
            {
                _outOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => OutOfRange));
            }
        }

        bool _offsetOutOfRange;
        public bool OffsetOutOfRange
        {
            get { return _offsetOutOfRange; }
            set
            {
                _offsetOutOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => OffsetOutOfRange));
            }
        }

        bool _GainOutOfRange;
        public bool GainOutOfRange
        {
            get { return _GainOutOfRange; }
            set
            {
                _GainOutOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => GainOutOfRange));
            }
        }


        public Point(int point, int points, FieldCalibrationBase fieldCalibration)
        {
            this.fieldCalibration = fieldCalibration;
            // Live readings from the calibration object are mirrored into MeasuredTemperature for
            // display.
            this.fieldCalibration.MeasuredTemperature.ProgressChanged += MeasuredTemperature_ProgressChanged;
            this.point = point;
            this.points = points;
            this.Unit = this.fieldCalibration.Unit;

            // Listening to its own notifications lets the Done and TargetTemp setters start the
            // offset and gain recalculation.
            PropertyChanged += Point_PropertyChanged;

            this.SampleCount = DEFAULT_SAMPLE_COUNT;
        }

        private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Because && binds tighter than ||, this recalculates when Done changes after a target
            // was entered, or when TargetTemp changes once the measurement is done. Until both
            // have happened, the point data lacks either the average or the target.
            if (GetPropertyName(() => Done) == e.PropertyName && this.targetTempChanged || GetPropertyName(() => TargetTemp) == e.PropertyName && Done)
            {
                // The call fills offset, gain and both flags directly through out and ref, so no
                // setter runs; the self-assignments below raise the notifications. Its return
                // value becomes OutOfRange, which blocks forward navigation and changes what Leave
                // stores.
                this.OutOfRange = fieldCalibration.CheckIfGainOrOffesetAreOutOfRange(out offset, out gain, ref _offsetOutOfRange, ref _GainOutOfRange);
                OffsetOutOfRange = OffsetOutOfRange;
                GainOutOfRange = GainOutOfRange;

                Offset = Offset;
                Gain = Gain;
            }
        }

        private void MeasuredTemperature_ProgressChanged(object sender, double e)
        {
            MeasuredTemperature = e;
        }

        #region Things to show

        int point;
        int points;
        public int TotalPageCount
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
            }
        }

        /// <summary>
        /// The point number is also the index passed to SetPointData, so it selects which point
        /// data this page writes.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return point;
            }
            set
            {
                point = value;
            }
        }

        bool _done;
        public bool Done
        {
            get { return _done; }
            set
            {
                _done = value;
                TriggerPropertyChanged(GetPropertyName(() => Done));
            }
        }

        #endregion

        #region Input

        int sampleCount;
        public int SampleCount
        {
            get { return sampleCount; }
            set
            {
                sampleCount = value;
                TriggerPropertyChanged(GetPropertyName(() => SampleCount));
            }
        }

        int progress;
        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                TriggerPropertyChanged(GetPropertyName(() => Progress));
            }
        }

        string _Unit;
        public string Unit
        {
            get { return _Unit; }
            set
            {
                _Unit = value;
                TriggerPropertyChanged(GetPropertyName(() => Unit));
            }

        }

        double emissivity;
        public double Emissivity
        {
            get { return emissivity; }
            set
            {
                emissivity = value;
                TriggerPropertyChanged(GetPropertyName(() => Emissivity));
            }
        }

        double _MeasuredAverage;
        public double MeasuredAverage
        {
            get { return _MeasuredAverage; }
            set
            {
                _MeasuredAverage = value;
                TriggerPropertyChanged(GetPropertyName(() => MeasuredAverage));
            }
        }

        double targetTemp;
        bool targetTempChanged;
        public double TargetTemp
        {
            get { return targetTemp; }
            set
            {
                // Records that a target was entered, which Point_PropertyChanged requires before
                // it recalculates on a change of Done.
                targetTempChanged = true;
                targetTemp = value;
                // Point data is stored before the notification below is raised, so the
                // recalculation it triggers in Point_PropertyChanged already sees the new target.
                fieldCalibration.SetPointData(point, Emissivity, MeasuredAverage, TargetTemp);
                TriggerPropertyChanged(GetPropertyName(() => TargetTemp));
            }
        }

        #endregion

        #region Output

        double measuredTemp;
        public double MeasuredTemperature
        {
            get { return measuredTemp; }
            set
            {
                measuredTemp = value;
                TriggerPropertyChanged(GetPropertyName(() => MeasuredTemperature));
            }
        }

        double offset;
        public double Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                TriggerPropertyChanged(GetPropertyName(() => Offset));
            }
        }

        double gain;
        public double Gain
        {
            get { return gain; }
            set
            {
                gain = value;
                TriggerPropertyChanged(GetPropertyName(() => Gain));
            }
        }

        #endregion

        public string DisplayName
        {
            get { return "Point"; }
        }

        Uri view = new Uri("/Views/FieldCalibrationPoint.xaml", UriKind.Relative);
        public Uri View
        {
            get { return view; }
        }

        #region Appl
        bool UILocked = false;

        private RelayCommand _apply = null;
        public ICommand Apply
        {
            get
            {
                return _apply ?? (_apply = new RelayCommand(p => doApply(p, null), p => canDoApply(p, null)));
            }
            private set
            {
            }
        }

        private async void doApply(object p1, object p2)
        {
            try
            {
                Progress = 0;

                UILocked = true;
                using (new tools.WaitCursor())
                {
                    // Polling is cancelled and awaited first, so it has finished before the
                    // emissivity write and the averaging use the device.
                    if (keepAliveTask != null)
                    {
                        this.keepAliveTaskCancellationTokenSource.Cancel();
                        try
                        {
                            await this.keepAliveTask;
                        }
                        catch (AggregateException ex)
                        {
                            var exception = tools.ExceptionHandling.CheckForTaskCanceledException(ex);
                            if (exception != null)
                            {
                                fieldCalibration.ExceptionHappens();
                            }
                        }
                        this.keepAliveTask = null;
                    }
                    var emissivitySet =  await fieldCalibration.SetEmissivity(Emissivity, token);

                    // A failed emissivity write ends Apply without a measurement; finally still
                    // unlocks the page and restarts polling.
                    if (emissivitySet == false) { return; }

                    // This page is passed as the IProgress<int>, so the averaging drives Progress
                    // through Report.
                    double average = await fieldCalibration.GetAverage(token, this, SampleCount);

                    // Both 0 and NaN count as no valid measurement: MeasuredAverage, the point
                    // data and Done keep their previous values.
                    if (average == 0 || double.IsNaN(average)) {
                        return;
                    }
                    MeasuredAverage = average;

                    fieldCalibration.SetPointData(point, Emissivity, MeasuredAverage, TargetTemp);

                    // Raising Done's notification recalculates offset and gain with the new
                    // average if a target was already entered.
                    Done = true;
                }
            }
            catch (Exception ex)
            {
                fieldCalibration.ExceptionHappens();
            }
            finally
            {
                UILocked = false;
                CommandManager.InvalidateRequerySuggested();
                // A new source is needed because the old one was cancelled above; polling restarts
                // whether Apply succeeded, returned early or threw.
                this.keepAliveTaskCancellationTokenSource = new System.Threading.CancellationTokenSource();
                this.keepAliveTask = fieldCalibration.SendKeepAlivePolls(this.keepAliveTaskCancellationTokenSource.Token);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool canDoApply(object p1, object p2)
        {
            return !UILocked;
        }
        #endregion

        RelayCommand _CopyAverageMeasure = null;
        public ICommand CopyAverageMeasure
        {
            get
            {
                return _CopyAverageMeasure ?? (_CopyAverageMeasure = new RelayCommand(p => doCopyAverageMeasure(p), p => canDoCopyAverageMeasure()));
            }
            private set
            {
            }
        }
        private void doCopyAverageMeasure(object uiElement)
        {
            // Goes through the TargetTemp setter, so the point data is stored and, with Done set,
            // offset and gain are recalculated.
            TargetTemp = MeasuredAverage;
        }

        private bool canDoCopyAverageMeasure()
        {
            // MeasuredAverage is only set by a successful Apply, which is also what sets Done.
            return Done;
        }

        #region Ways of getting here

        /// <summary>
        /// Backwards is always allowed, since every branch returns backwards when it is true.
        /// Forwards needs a finished measurement whose offset and gain are in range; Done with
        /// OutOfRange true gives false.
        /// </summary>
        public bool CanNavigateFrom(bool backwards = false)
        {
            if (Done && !backwards)
            {
                if (OutOfRange)
                {
                    return backwards;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return backwards;
            }
        }

        public bool CanNavigateTo(bool backwards = false)
        {
            return true;
        }

        public async void Enter()
        {
            Progress = 0;

            // Fresh sources for each visit, as Leave cancels both.
            cts = new System.Threading.CancellationTokenSource();
            this.keepAliveTaskCancellationTokenSource = new System.Threading.CancellationTokenSource();
            token = cts.Token;

            try
            {
                // If reading the emissivity fails, the exception is reported and no keep-alive
                // polling starts for this visit.
                this.Emissivity = fieldCalibration.GetEmissivity();
            }
            catch (Exception)
            {
                fieldCalibration.ExceptionHappens();
                return;
            }

            keepAliveTask = fieldCalibration.SendKeepAlivePolls(this.keepAliveTaskCancellationTokenSource.Token);
        }

        public void Leave()
        {
            // When the result is out of range, the point is stored with the measured average as
            // its target instead of the entered value.
            if (!OutOfRange)
            {
                fieldCalibration.SetPointData(point, Emissivity, MeasuredAverage, TargetTemp);
            }
            else
            {
                fieldCalibration.SetPointData(point, Emissivity, MeasuredAverage, MeasuredAverage);
            }

            // Cancels the token passed to SetEmissivity and GetAverage in case Apply is still
            // running.
            cts.Cancel();

            try
            {
                this.keepAliveTaskCancellationTokenSource.Cancel();

                // Waits at most 5000 ms for polling to stop; a task still in WaitingForActivation
                // is not waited on.
                if (keepAliveTask != null && keepAliveTask.Status != TaskStatus.WaitingForActivation)
                {
                    this.keepAliveTask.Wait(5000);
                }
            }
            catch (AggregateException ex)
            {
                // Wait wraps exceptions from the task in AggregateException, including a
                // cancellation caused by the Cancel above.
                tools.ExceptionHandling.CheckForTaskCanceledException(ex);
            }

            // Cleared so the next Apply does not cancel and await a task from this visit.
            this.keepAliveTask = null;
        }

        public override void Dispose()
        {
            cts.Cancel();
        }

        #endregion


        #region IProgress implementation

        public void Report(int value)
        {
            // Runs directly when called on the constructing thread; a report from another thread,
            // such as a value of 5 sent during averaging, is posted to that context and applied to
            // Progress later.
            if (context == System.Threading.SynchronizationContext.Current)
            {
                Progress = value;
            }
            else
            {
                context.Post(o => { Progress = (int)o; }, value);
            }
        }

        #endregion
    }
}
