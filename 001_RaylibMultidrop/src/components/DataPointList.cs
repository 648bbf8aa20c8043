/*
 * Turns a stream of sensor responses into chart points, for either an OxyPlot point series or a
 * SciChart series view model, chosen by constructor. Each constructor registers the instance as
 * both result and error receiver on the given pipeline, then hooks the polling event. Polling
 * start or restart subscribes to the graph update tick, and stop unsubscribes. Each tick drains
 * the enumerator through the pipeline, which calls back into Receive for values and MessageError
 * for faults. Those callbacks append points stamped with the time base plus the response's elapsed
 * seconds.
 */
namespace Raylib.Multidrop.components {
    using OxyPlot;
    using OxyPlot.Series;
    using Raylib.Multidrop.components.collections;
    using Raylib.Multidrop.components.protocol;
    using Raylib.Multidrop.engine;
    using Raylib.Multidrop.engine.ResponsePipeline;
    using Raylib.Multidrop.events;
    using Raylib.Multidrop.model;
    using SciChart.Charting.Model.DataSeries;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal class DataPointList : IDisposable, IResultReceiver<ResponsePipelineData>, IErrorReceiver<ResponsePipelineData> {

        /// <summary>
        /// Elapsed seconds of the last point added to the OxyPlot series; the SciChart path does
        /// not update it.
        /// </summary>
        public double LastestDataPoint { get; set; }

        /// <summary>
        /// Value given to an OverRange error.  Defaults to double.MaxValue (meaning, we don't draw OverRange errors on graph.)
        /// On a chart series it defaults to NaN, a gap.
        /// </summary>
        public double OverRangeErrorValue { get; set; }

        /// <summary>
        /// Double.MinValue means under-range and attenuation errors are not drawn on the OxyPlot
        /// series; on a chart series it defaults to NaN, a gap.
        /// </summary>
        public double UnderRangeErrorValue { get; set; }

        /// <summary>
        /// Shared with the caller; it is advanced only by ReadAvailableData, so entries already
        /// consumed are never reread.
        /// </summary>
        private IEnumerator<ResponseData> data = null;

        /// <summary>
        /// One request object reused for every response: protocol, raw command and unit are set
        /// once, while Response and DResult are overwritten per item before it goes down the
        /// pipeline.
        /// </summary>
        private ResponsePipelineData responsePipelineData;

        private DataPointSeries series;
        /// <summary>
        /// Capacity for the SciChart FIFO; zero or negative means unbounded.
        /// </summary>
        private int MAX_DATAPOINTS;

        private DateTime _timeBase;

        private ChainOfResponsibility<ResponsePipelineData> dataProcessing;

        private XyDataSeries<DateTime, double> sciChartSeries;

        SciChart.Charting.Model.ChartSeries.BaseRenderableSeriesViewModel sciChartSeriesViewModel;

        private IGlobalEvents events;

        /// <summary>
        /// Chains to the main OxyPlot constructor with a null protocol, so it always ends up with a
        /// default AsciiProtocol.
        /// </summary>
        public DataPointList(DataPointSeries s, IEnumerator<ResponseData> data,
        CommandDeclaration command,
        ChainOfResponsibility<ResponsePipelineData> dataPipleline, DateTime timebase, IGlobalEvents events,
         int MAX_DATAPOINTS = 50000) : this(s, data, command, dataPipleline, timebase, null, events, MAX_DATAPOINTS) {
            this.events = events;
        }
        /// <summary>
        /// OA-date x of the last plotted OxyPlot point; the OxyPlot constructor resets it to the
        /// time base.
        /// </summary>
        private double lastTimeSTampOaDate = DateTime.Now.ToOADate();

        public DataPointList(
        DataPointSeries s,
        IEnumerator<ResponseData> data,
        CommandDeclaration command,
        ChainOfResponsibility<ResponsePipelineData> dataPipleline,
        DateTime timebase, AsciiProtocol proto, IGlobalEvents events, int MAX_DATAPOINTS = 50000) {
            this.events = events;
            OverRangeErrorValue = Double.MaxValue;
            UnderRangeErrorValue = Double.MinValue;

            this.MAX_DATAPOINTS = MAX_DATAPOINTS;

            // After these two calls the pipeline can deliver results and errors to this instance,
            // so registering here must precede any ReadAvailableData call.
            ResponsePipelineFactory.AddResultReceiver(dataPipleline, this);
            ResponsePipelineFactory.AddErrorReceiver(dataPipleline, this);

            _timeBase = timebase;
            lastTimeSTampOaDate = timebase.ToOADate();

            responsePipelineData = new ResponsePipelineData {
                Protocol = proto,
                RawCommand = command.ascii_cmd.Value,
                TemperatureUnit = data.GetUnitForCollection()
            };

            this.data = data;
            series = s;
            if (proto == null) {
                responsePipelineData.Protocol = new AsciiProtocol();
            }

            this.dataProcessing = dataPipleline;

            // Removing before adding keeps at most one handler attached even if the same events
            // object sees this instance again.
            events.PollingEvent -= This_PollEvent;
            events.PollingEvent += This_PollEvent;
        }

        public DataPointList(SciChart.Charting.Model.ChartSeries.BaseRenderableSeriesViewModel s, IEnumerator<ResponseData> data,
        CommandDeclaration command,
        ChainOfResponsibility<ResponsePipelineData> dataPipleline, DateTime timebase, AsciiProtocol proto,
        IGlobalEvents events,
        int MAX_DATAPOINTS = 50000) {
            this.events = events;
            // A chart series shows an error as a gap (NaN), as the OxyPlot defaults leave one.
            OverRangeErrorValue = Double.NaN;
            UnderRangeErrorValue = Double.NaN;

            this.MAX_DATAPOINTS = MAX_DATAPOINTS;

            ResponsePipelineFactory.AddResultReceiver(dataPipleline, this);
            ResponsePipelineFactory.AddErrorReceiver(dataPipleline, this);

            _timeBase = timebase;

            responsePipelineData = new ResponsePipelineData {
                Protocol = proto,
                RawCommand = command.ascii_cmd.Value,
                TemperatureUnit = data.GetUnitForCollection()
            };

            this.data = data;
            sciChartSeriesViewModel = s;
            if (proto == null) {
                responsePipelineData.Protocol = new AsciiProtocol();
            }

            this.dataProcessing = dataPipleline;


            // A fresh data series replaces whatever the view model held, so each instance owns its
            // own SciChart series.
            sciChartSeriesViewModel.DataSeries = sciChartSeries = new XyDataSeries<DateTime, double>();
            // With a positive limit, for example 50000, the series keeps only the newest 50000
            // points and drops the oldest as new ones arrive.
            if (MAX_DATAPOINTS <= 0) {
                sciChartSeries.FifoCapacity = null;
            } else {
                sciChartSeries.FifoCapacity = MAX_DATAPOINTS;
            }

            sciChartSeries.SeriesName = command.ToString();

            events.PollingEvent -= This_PollEvent;
            events.PollingEvent += This_PollEvent;
        }

        ~DataPointList() {
        }

        private void This_PollEvent(object sender, PollEventArgs e) {
            // Unsubscribe first so repeated start or restart notifications never stack duplicate
            // tick handlers.
            if (e.Start || e.Restart) {
                //listen
                events.UpdateGraphDataTick -= events_UpdateGraphDataTick;
                events.UpdateGraphDataTick += events_UpdateGraphDataTick;
                return;
            }
            if (e.Stop) {
                events.UpdateGraphDataTick -= events_UpdateGraphDataTick;

            }

        }

        private void events_UpdateGraphDataTick(object sender, EventArgs e) {
            ReadAvailableData();
        }

        /// <summary>
        /// Reads the available data from an IEnumeration until it is exhausted or cancellation is requested
        /// </summary>
        public void ReadAvailableData(CancellationToken token = default(CancellationToken),
            IProgress<int> progress = null) {

            // Counts items since the last progress report, not the total.
            int processedCount = 0;
            SciChart.Core.Framework.IUpdateSuspender suspender = null;
            // Suspending SciChart updates batches the whole drain into one redraw; only the
            // SciChart path has a suspender.
            if (this.sciChartSeries != null) {
                suspender = sciChartSeries.SuspendUpdates();
            }
            while (data.MoveNext() && !token.IsCancellationRequested) {
                // Reset so a value left by the previous item cannot leak into this one if no
                // handler sets it.
                responsePipelineData.DResult = 0;
                responsePipelineData.Response = data.Current;
                dataProcessing.HandleRequest(responsePipelineData);

                processedCount++;

                // With 25000 items this reports 10000, 10000, then 5000 after the loop, so reports
                // are chunk sizes to be summed.
                if (processedCount >= 10000 && progress != null) {
                    progress.Report(processedCount);
                    processedCount = 0;
                }
            }
            // Raised once per call, even when nothing was read, and before updates resume.
            if (DataUpdated != null) DataUpdated(this, new EventArgs());

            if (suspender != null) suspender.Dispose();
            if (progress != null) progress.Report(processedCount);
        }

        /// <summary>
        /// Stops both event subscriptions so ticks no longer reach a disposed instance.
        /// </summary>
        public void Dispose() {
            this.events.PollingEvent -= This_PollEvent;
            this.events.UpdateGraphDataTick -= events_UpdateGraphDataTick;
            data = null;
            series = null;
            dataProcessing = null;
        }

        public event EventHandler DataUpdated;

        /// <summary>
        /// x is the time base plus elapsed seconds as an OLE Automation date; for example 2.5 s
        /// adds 2.5/86400 of a day.
        /// </summary>
        public virtual void Receive(ResponsePipelineData result) {
            double elapsed = ResponseData.GetTimeStampInSeconds(result.Response);
            if (series != null) {
                double x = _timeBase.AddSeconds(elapsed).ToOADate();

                //lets not add data from when the driver was sleeping
                if (result.Response.Timestamp != 0) {
                    series.Points.Add(new DataPoint(x, result.DResult));
                    this.LastestDataPoint = elapsed;
                    this.lastTimeSTampOaDate = x;
                }

            } else {
                var x = _timeBase.AddSeconds(elapsed);
                sciChartSeries.Append(x, result.DResult);
            }
        }

        public void MessageError(ResponsePipelineData error, ResponseErrorType errorType) {
            // The raw timestamp is in microseconds here, so 2500000 becomes 2.5 s.
            double elapsed = error.Response.Timestamp / 1e6;

            DataPoint dp = DataPoint.Undefined;
            double valueToAdd = Double.NaN;
            switch (errorType) {
                // These error types always put a NaN-valued OxyPlot point at the error time; on
                // SciChart they add nothing in the switch and leave valueToAdd as NaN.
                case ResponseErrorType.NULL:
                case ResponseErrorType.SYNTAX_ERROR:
                case ResponseErrorType.INTERNAL_UNDER_RANGE:
                case ResponseErrorType.INTERNAL_OVER_RANGE:
                case ResponseErrorType.HEATER_UNDER_RANGE:
                case ResponseErrorType.HEATER_OVER_RANGE:
                case ResponseErrorType.HEAD_LOST:
                case ResponseErrorType.HEADNUMBER_ERROR:
                    if (series != null) {
                        series.Points.Add(new DataPoint(_timeBase.AddSeconds(elapsed).ToOADate(), Double.NaN));
                    }
                    break;
                // On OxyPlot, the default MaxValue leaves dp Undefined, a gap marker, while any
                // other value is drawn as a point; on SciChart the value, NaN by default, goes to
                // the append logic below.
                case ResponseErrorType.OVER_RANGE:
                    if (series != null) {
                        if (OverRangeErrorValue != Double.MaxValue) {
                            DateTime x = _timeBase.AddSeconds(elapsed);
                            dp = new DataPoint(x.ToOADate(), OverRangeErrorValue);
                        }
                    } else {
                        valueToAdd = OverRangeErrorValue;
                    }
                    break;
                case ResponseErrorType.UNDER_RANGE:
                case ResponseErrorType.ATTENUATION_ERROR:
                    if (series != null) {
                        // MinValue is the OxyPlot sentinel for not drawing these errors, leaving
                        // dp as the Undefined gap marker.
                        if (UnderRangeErrorValue != Double.MinValue) {
                            dp = new DataPoint(_timeBase.AddSeconds(elapsed).ToOADate(), UnderRangeErrorValue);
                        }
                    } else {
                        valueToAdd = UnderRangeErrorValue;
                    }
                    break;
                default:
                    break;
            }
            // Equals is used rather than ==, because double.Equals treats NaN as equal to NaN,
            // which == does not.
            if (series != null) {
                if (series.Points.Count > 0) {
                    // An Undefined point is added only if the last point or the new one is not
                    // Undefined, so consecutive gap markers never follow one another; nothing is
                    // added to an empty series.
                    if (!series.Points[series.Points.Count - 1].Equals(DataPoint.Undefined) || !dp.Equals(DataPoint.Undefined))
                        series.Points.Add(dp);
                }
            } else {
                if (sciChartSeries.Count > 0) {
                    // A NaN is skipped only when the latest Y is already NaN, so a run of errors
                    // leaves one gap.
                    if (!sciChartSeries.LatestYValue.Equals(Double.NaN) || !valueToAdd.Equals(Double.NaN)) {
                        sciChartSeries.Append(_timeBase.AddSeconds(elapsed), valueToAdd);
                    }
                } else {
                    // An empty series only accepts a real value, so it never starts with a gap.
                    if (!valueToAdd.Equals(Double.NaN)) {
                        sciChartSeries.Append(_timeBase.AddSeconds(elapsed), valueToAdd);
                    }
                }

            }

        }
    }
}
