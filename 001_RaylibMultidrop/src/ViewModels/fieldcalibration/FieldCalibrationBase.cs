/*
 * Defines the contract for a field calibration. Subclasses supply the device access for
 * emissivity, averaged readings, point data, gain and offset writes and temperature polling. The
 * base holds the calibration mode, navigation, the gain and offset limits and the unit. Measured
 * temperatures flow out through one Progress<double>: subclasses report into it via
 * temperatureProgress, and consumers observe it through MeasuredTemperature.
 */
using Raylib.Multidrop.engine.PageNavigation;
using Raylib.Multidrop.model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    public abstract class FieldCalibrationBase
    {
        private Progress<double> measuredTemperature;
        /// <summary>
        /// Same object as MeasuredTemperature, typed as IProgress so that subclasses can call
        /// Report on it.
        /// </summary>
        protected IProgress<double> temperatureProgress { get; private set; }

        public virtual Progress<double> MeasuredTemperature
        {
            get { return this.measuredTemperature; }

            // Both fields are assigned together so that reporting and observing use one instance;
            // consumers subscribed to a replaced instance stop receiving reports.
            protected set
            {
                this.temperatureProgress = this.measuredTemperature = value;
            }
        }

        /// <summary>
        /// The command name to read current temperature
        /// </summary>
        public abstract CommandName TemperatureCommand { get; set; }
        /// <summary>
        /// The command name to write the stored field calibration offset
        /// </summary>
        public abstract CommandName OffsetCommand { get; set; }
        /// <summary>
        /// The command name to write the stored field calibration gain
        /// </summary>
        public abstract CommandName GainCommand { get; set; }

        public abstract void GetCurrentFieldCalibration(out double gain, out double offset);

        public abstract Task<bool> SetEmissivity(double emissivity, CancellationToken token);
        public abstract Task<double> GetAverage(CancellationToken token, int sampleCount);
        /// <summary>
        /// The same as the other overload, plus a reporter for progress given as an int.
        /// </summary>
        public abstract Task<double> GetAverage(CancellationToken token, IProgress<int> progress, int sampleCount);
        public abstract Task<bool> WriteFieldCalibration(double offset, double gain, CancellationToken token);
        public abstract double GetEmissivity();
        public abstract Task<bool> HasFieldCalibrationData(CancellationToken token);
        public abstract void SetPointData(int index, double emissivity, double average, double target);
        public abstract PointData GetPointData(int pointIndex);
        public abstract Task SendKeepAlivePolls(CancellationToken token);
        public abstract Task<bool> ResetFieldCalibration(CancellationToken token);
        public abstract void ExceptionHappens();
        internal abstract void StartTemperaturePoll(SensorToGraphConfiguration trackConfiguration);
        public abstract void StopTemperaturePoll();
        public abstract void OnePointCalibratioin(out double offset, out double gain);
        public abstract void TwoPointCalibratioin(out double offset, out double gain);
        public abstract Task<bool> SetColorMode(int mode, CancellationToken token);

        public CalibrationMode Mode { get; set; }

        internal PageNavigationList NavTool { get; set; }

        public double MinGain { get; set; }
        public double MaxGain { get; set; }
        public double MinOffset { get; set; }
        public double MaxOffset { get; set; }
        public string Unit { get; set; }

        public FieldCalibrationBase()
        {
            // Progress<T> captures the SynchronizationContext that is current when it is
            // constructed, so ProgressChanged handlers run in the context that created this
            // object.
            MeasuredTemperature = new Progress<double>();
        }

        /// <summary>
        /// The bounds are inclusive: with MinGain 0.8 and MaxGain 1.2, a gain of 1.2 passes and
        /// 1.25 sets gainOutOfRange. The limits default to 0, so unless they are set, any nonzero
        /// gain or offset is flagged.
        /// </summary>
        public virtual void CheckIfGainOrOffesetAreOutOfRange(double offset, double gain, ref bool offsetOutOfRange, ref bool gainOutOfRange)
        {
            offsetOutOfRange = offset < MinOffset || offset > MaxOffset;
            gainOutOfRange = gain < MinGain || gain > MaxGain;
        }
        /// <summary>
        /// Abstract overload in which the subclass also supplies the offset and gain values through
        /// out parameters.
        /// </summary>
        public abstract bool CheckIfGainOrOffesetAreOutOfRange(out double offset, out double gain, ref bool offsetOutOfRange, ref bool gainOutOfRange);

        /// <summary>
        /// One recorded calibration point: its index, the emissivity used, the black body
        /// temperature and the averaged measured temperature.
        /// </summary>
        public class PointData
        {
            public int Index { get; set; }
            public double Emissivity { get; set; }
            /// <summary>
            /// black body temperature
            /// </summary>
            public double TargetTemp { get; set; }
            /// <summary>
            /// average temperature recorded
            /// </summary>
            public double AverageTemp { get; set; }
        }
    }
}
