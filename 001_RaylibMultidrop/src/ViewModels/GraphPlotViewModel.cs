/*
 * Shows live and stored sensor tracks as time-based line series on a chart, with one date-time X
 * axis and one temperature Y axis. `init` builds the axes, turns each active track configuration
 * into a line series fed by a `DataPointList`, and then restores axis extents from the
 * `GraphConfiguration`. When the workspace's data sessions change, the series are rebuilt: entries
 * that are still present are reused, and the feeds of dropped ones are disposed. While polling
 * runs, each workspace graph tick pans the X axis to the current time, shifted by `UserOffset`.
 * Axis range changes and series visibility changes are written back into the configuration
 * objects, so they persist.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.datasession;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.events;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.Views;
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Raylib.Multidrop.ViewModels.scichart;
using System.Threading;
using System.Linq;
using System.Windows.Input;

namespace Raylib.Multidrop.ViewModels
{
    class GraphPlotViewModel : ViewModelCommons, IDisposable, ISettingsWindow, IHelpOverlay, scichart.IMouseInteractionFeedback, IUserOffset
    {
        private static uint[] ColourValues = new uint[]
        {
                    0x00FFFF00u,
                    0x00FF00FFu,
                    0x0000FFFFu,
                    0x00000000u,
                    0x00800000u,
                    0x00008000u,
                    0x00000080u,
                    0x00808000u,
                    0x00800080u,
                    0x00008080u,
                    0x00808080u,
                    0x00C00000u,
                    0x0000C000u,
                    0x000000C0u,
                    0x00C0C000u,
                    0x00C000C0u,
                    0x0000C0C0u,
                    0x00C0C0C0u,
                    0x00400000u,
                    0x00004000u,
                    0x00000040u,
                    0x00404000u,
                    0x00400040u,
                    0x00004040u,
                    0x00404040u,
                    0x00200000u,
                    0x00002000u,
                    0x00000020u,
                    0x00202000u,
                    0x00200020u,
                    0x00002020u,
                    0x00202020u,
                    0x00600000u,
                    0x00006000u,
                    0x00000060u,
                    0x00606000u,
                    0x00600060u,
                    0x00006060u,
                    0x00606060u,
                    0x00A00000u,
                    0x0000A000u,
                    0x000000A0u,
                    0x00A0A000u,
                    0x00A000A0u,
                    0x0000A0A0u,
                    0x00A0A0A0u,
                    0x00E00000u,
                    0x0000E000u,
                    0x000000E0u,
                    0x00E0E000u,
                    0x00E000E0u,
                    0x0000E0E0u,
                    0x00E0E0E0u,
                };

        /// <summary>
        /// Added to both ends of the followed window by `panToCurrentTime`; a negative value shows
        /// an earlier stretch of time. `ChangeUserOffset` accumulates into it.
        /// </summary>
        public long UserOffset { get; set; }

        /// <summary>
        /// Stored in each series' `Tag` by `setupLineSeries`, so the visibility handlers can find
        /// the track configuration behind a series.
        /// </summary>
        private class Tag
        {
            public GraphTrackConfig TrackConfig;
        }
        /// <summary>
        /// Becomes the `StyleKey` of every series in `setupLineSeries`. Existing series only pick
        /// up a new value when `tracksToSeries` runs again.
        /// </summary>
        public string LineSeriesStyle
        {
            get
            {
                return _LineSeriesStyle;
            }
            set
            {
                if (!_LineSeriesStyle.Equals(value))
                {
                    _LineSeriesStyle = value;
                    TriggerPropertyChanged(GetPropertyName(() => LineSeriesStyle));
                }
            }
        }

        private static bool[] _colorPickings;
        private string _LineSeriesStyle = "LineSeriesStyle";
        /// <summary>
        /// Replacing this raises `PropertyChanged`, and `GraphPlotViewModel_PropertyChanged` then
        /// rebuilds `CurrentGraphControls` around the new manager.
        /// </summary>
        private IViewportManager _viewportManager = new CustomViewportManager();
        public IViewportManager ViewPortManager
        {
            get
            {
                return _viewportManager;
            }

            set
            {
                if (!_viewportManager.Equals(value))
                {
                    _viewportManager = value;
                    TriggerPropertyChanged(GetPropertyName(() => ViewPortManager));
                }
            }
        }

        public ObservableCollection<IAxisViewModel> XAxes { get; set; }

        public ObservableCollection<IAxisViewModel> YAxes { get; set; }

        internal List<ActiveSeries> ActiveLineSeries { get; set; }

        

        /// <summary>
        /// Links a chart series to the track search that found it, its data feed and its track
        /// configuration. The old and new lists of these are compared on every data-session
        /// rebuild.
        /// </summary>
        internal class ActiveSeries
        {
            public BaseRenderableSeriesViewModel LS { get; set; }
            public IEquatable<TrackSearch> Ident { get; set; }
            public DataPointList Feed { get; set; }
            public GraphTrackConfig TrackConfig { get; set; }

            /// <summary>
            /// Matches a series view model by reference to `LS`, and a `TrackSearch` by reference
            /// to `Ident`. Any other object only matches by identity, which is what
            /// `filterNewActives` relies on when it removes reused entries.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is BaseRenderableSeriesViewModel)
                    return LS == (obj as BaseRenderableSeriesViewModel);
                if (obj is TrackSearch)
                    return Ident == (obj as TrackSearch);
                if (!base.Equals(obj)) return false;

                return true;
            }

            public override int GetHashCode()
            {
                return LS.GetHashCode();
            }

            public static implicit operator ActiveSeries(TrackSearch d)
            {
                return new ActiveSeries { Ident = d };
            }

            /// <summary>
            /// Lets `if (existing = ...)` in `tracksToSeries` both assign the lookup result and
            /// test it for non-null.
            /// </summary>
            public static implicit operator bool(ActiveSeries d)
            {
                return d != null;
            }
        }

        /// <summary>
        /// Starts with an empty configuration, so `tracksToSeries` creates no series until tracks
        /// are added.
        /// </summary>
        public GraphPlotViewModel() : base(Strings.GraphPlotTitle)
        {
            GraphConfiguration = new GraphConfiguration();
            init();
        }
        private DateTimeAxisViewModel xDateTimeAxis;
        private NumericAxisViewModel yNumAxis;
        public GraphPlotViewModel(ObservableCollection<SensorToGraphConfiguration> observableCollection) : base(Strings.GraphPlotTitle)
        {
            Init(observableCollection);
        }

        public static string GraphPlotContentID = "GraphOxyPlot";
        private HelpOverlayController controller;
        /// <summary>
        /// An `IDGraphConfiguration` also supplies the view's content id and title. No change
        /// notification is raised for the configuration itself.
        /// </summary>
        public GraphConfiguration GraphConfiguration
        {
            get
            {
                return _graphConfiguration;
            }

            set
            {
                _graphConfiguration = value;
                var IdConfig = value as IDGraphConfiguration;
                if (IdConfig != null)
                {
                    ContentId = IdConfig.ContentID;
                    Title = IdConfig.Title;
                }
            }
        }

        private GraphConfiguration _graphConfiguration;
        public GraphControls CurrentGraphControls
        {
            get
            {
                return _CurrentGraphControls;
            }

            set
            {
                if (_CurrentGraphControls != value)
                {
                    _CurrentGraphControls = value;
                    TriggerPropertyChanged(GetPropertyName(() => CurrentGraphControls));
                }
            }
        }

        private GraphControls _CurrentGraphControls;

        public ICommand ShowHelpOverlay
        {
            get
            {
                return controller.ShowHelpOverlay;
            }
            private set
            {

            }
        }

        private DateTime lastDateTime;
        /// <summary>
        /// Width of the followed time window in ticks, starting at 10 seconds. `loadAxisSettings`
        /// and user zooming on the X axis overwrite it.
        /// </summary>
        private long currentVisibleRangeXInTicks = TimeSpan.FromSeconds(10).Ticks;
        private double LastestDataPoint { get; set; }
        public bool FollowTracks { get { return _followTracks; } set { _followTracks = value; } }
        private bool _followTracks = true;

        Random rng = new Random();
        public string FinishButtonText
        {
            get; set;
        }
        public UIElement HelpOverlay
        {
            get
            {
                return _helpOverlay;
            }

            set
            {
                _helpOverlay = value;
                TriggerPropertyChanged(GetPropertyName(() => HelpOverlay));
            }
        }

        private UIElement _helpOverlay;

        public ICommand CloseHelpOverlay
        {
            get
            {
                return controller.CloseHelpOverlay;
            }
        }
        /// <summary>
        /// Persists the choice to application settings immediately and forwards it to the help
        /// controller.
        /// </summary>
        public bool DisableHelpOverlayPermanently
        {
            get
            {
                return Properties.Settings.Default.GraphPlotViewHelpPopup;
            }

            set
            {
                Properties.Settings.Default.GraphPlotViewHelpPopup = value;
                Properties.Settings.Default.Save();
                controller.DisableHelpOverlayPermanently = value;
            }
        }

        ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels;
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get { return renderableSeriesViewModels; }
            set
            {
                renderableSeriesViewModels = value;
                TriggerPropertyChanged(GetPropertyName(() => RenderableSeriesViewModels));
            }
        }

        /// <summary>
        /// Both axes share the id "DefaultAxisId", so series with the default axis ids bind to
        /// them. The Y axis clips its visible range to `VisibleRangeLimit`, which
        /// `setAxisBoundaries` sets.
        /// </summary>
        private void initializeAxes()
        {
            this.xDateTimeAxis = new CustomDateTimeAxisViewModel
            {
                AxisTitle = string.Empty,
                Id = "DefaultAxisId",
                AxisAlignment = AxisAlignment.Bottom,
                SubDayTextFormatting = "HH:mm:ss",
                AutoRange = AutoRange.Never,
                VisibleRange = new DateRange(DateTime.Now, DateTime.Now.AddMinutes(1)),
                GrowBy = new DoubleRange(0.05, 0.05),
                IsLabelCullingEnabled = false,
                MaxAutoTicks = 8
            };
            xDateTimeAxis.VisibleRangeChanged += xDateTimeAxis_VisibleRangeChanged;
            XAxes.Add(xDateTimeAxis);

            this.yNumAxis = new CustomNumericAxis
            {
                AxisTitle = Workspace.GetTemperatureUnitLabel(true),
                Id = "DefaultAxisId",
                AxisAlignment = AxisAlignment.Right,
                DrawMajorBands = true,
                TextFormatting = "0.0#",
                AutoRange = AutoRange.Once,
                VisibleRangeLimitMode = RangeClipMode.MinMax,
                VisibleRange = new DoubleRange(GraphConfiguration.TemperatureAxisMinimum, GraphConfiguration.TemperatureAxisMaximum),
                GrowBy = new DoubleRange(0.05, 0.05),
            };
            yNumAxis.VisibleRangeChanged += yNumAxis_VisibleRangeChanged;
            YAxes.Add(yNumAxis);
        }

        /// <summary>
        /// Only the window width is restored here; the window position follows from
        /// `panToCurrentTime`. Example: a stored X range of 12:00:00 to 12:02:00 gives a span of
        /// two minutes, and a zero span falls back to one minute.
        /// </summary>
        private void loadAxisSettings()
        {
            // Restore extends from configuration
            if (GraphConfiguration.TimeAxisMaximum != 0)
                currentVisibleRangeXInTicks = DateTime.FromOADate(GraphConfiguration.TimeAxisMaximum).Ticks - DateTime.FromOADate(GraphConfiguration.TimeAxisMinimum).Ticks;
            else if (!GraphConfiguration.XAxisMaximum.Equals(default(DateTime)))
            {                
                this.currentVisibleRangeXInTicks = GraphConfiguration.XAxisMaximum.Ticks - GraphConfiguration.XAxisMinimum.Ticks;
            }

            // Fix an invalid time axis
            if (currentVisibleRangeXInTicks == 0)
                currentVisibleRangeXInTicks = TimeSpan.FromMinutes(1).Ticks;

            // The stored temperature range is only restored when min plus max is positive.
            // Example: 0 to 50 is applied, while -30 to 10 keeps the range set in
            // `initializeAxes`.
            if (GraphConfiguration.TemperatureAxisMinimum + GraphConfiguration.TemperatureAxisMaximum > 0)
                yNumAxis.VisibleRange = new DoubleRange(GraphConfiguration.TemperatureAxisMinimum, GraphConfiguration.TemperatureAxisMaximum);
        }

        /// <summary>
        /// Start and restart subscribe to the graph tick and stop unsubscribes, so the view follows
        /// the current time only while polling runs.
        /// </summary>
        private void This_PollEvent(object sender, PollEventArgs e)
        {
            if (e.Start || e.Restart)
                startGraphPlotPanUpdateTimer();
            else if (e.Stop)
            {
                stopGraphPlotPanUpdateTimer();
            }
        }

        /// <summary>
        /// Public path for building the view model from a configuration collection after
        /// construction; it goes through the same `init` as the constructors.
        /// </summary>
        public void Init(ObservableCollection<SensorToGraphConfiguration> observableCollection)
        {
            GraphConfiguration = observableCollection as GraphConfiguration;
            init();
        }

        /// <summary>
        /// The order matters here. The axis collections must exist before `initializeAxes` adds to
        /// them, and `setAxisBoundaries` and `loadAxisSettings` use `yNumAxis`, so they must run
        /// after it. Workspace events are subscribed last, once the series lists exist.
        /// </summary>
        private void init()
        {
            CurrentGraphControls = new GraphControls(ViewPortManager, this);
            PropertyChanged += GraphPlotViewModel_PropertyChanged;
            FinishButtonText = Strings.FinishButton;
            HasHelpFeature = HasSettings = true;
            controller = Workspace.S.GetHelpOverlay(this, new GraphHelpOverlay());
            // The stored choice hides the overlay the controller has just shown.
            controller.DisableHelpOverlayPermanently = DisableHelpOverlayPermanently;

            XAxes = new ObservableCollection<IAxisViewModel>();
            YAxes = new ObservableCollection<IAxisViewModel>();
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
            ActiveLineSeries = new List<ActiveSeries>();

            initializeAxes();

            // Add lines to the views container
            tracksToSeries(RenderableSeriesViewModels, ActiveLineSeries);

            // Restore setting from session
            setAxisBoundaries();

            loadAxisSettings();

            Workspace.S.DataSessionsChanged += DataSessions_CollectionChanged;
            Workspace.S.PollingEvent += This_PollEvent;
            GraphConfiguration.CollectionChanged += GraphConfiguration_CollectionChanged;
            bool DesignMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }
        private void GraphPlotViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GetPropertyName(() => ViewPortManager))
            {
                CurrentGraphControls = new GraphControls(ViewPortManager, this);
            }
        }

        /// <summary>
        /// Fills the given collections with one series per track that is active in the
        /// configuration and found active in the current data sessions. Reuse is looked up in the
        /// current `ActiveLineSeries` field, not in `newActives`, so a rebuild can carry old series
        /// and their feeds over into the new lists.
        /// </summary>
        private void tracksToSeries(ObservableCollection<IRenderableSeriesViewModel> newSeries, List<ActiveSeries> newActives)
        {
            TrackSearch search;
            ActiveSeries existing;

            foreach (var value in GraphConfiguration)
            {
                foreach (GraphTrackConfig item in value.TrackConfigurations)
                {
                    // The Tracks pane's visibility box writes the track configuration; its series follows.
                    item.PropertyChanged -= trackConfig_PropertyChanged;
                    item.PropertyChanged += trackConfig_PropertyChanged;
                    if (item.IsActive)
                    {
                        // create line series
                        search = new TrackSearch();
                        if (search.IsTrackActive(DataModel.S.DataSessions, value.DeviceIdentification, item))
                        {
                            Workspace.S.GetEstablishedDevice(value.DeviceIdentification);

                            // keep existing and have the legend refreshed
                            if (existing = checkForExistingLineSeries(search, ActiveLineSeries))
                            {
                                setupLineSeries(existing.LS, item);
                                setDataSeriesLegendInformation(existing.LS, value, item);

                                newSeries.Add(existing.LS);
                                newActives.Add(existing);
                            }
                            else
                            {
                                if (search.DataContainer is DataSession<CommunicationData> allData)
                                {
                                    if (search.DataContainer is DataSession<CommunicationData> historicalData)
                                    {
                                        var ls = setupLineSeries(new LineRenderableSeriesViewModel(), item);
                                        ls.PropertyChanged += ls_PropertyChanged;

                                        var pipeline = Workspace.S.GetPipelineFor(search.Match.ConnectionConfig, search.Match.CommandDeclaration, PipelineFlags.NONE);

                                        var feed = new DataPointList(ls, allData.DataStore[search.DeclarationIndex].GetEnumerator(), allData[search.DeclarationIndex].CommandDeclaration, pipeline, allData.SessionStart, allData.Protocols[search.DeclarationIndex], Workspace.S, 50000);

                                        // Out-of-range readings become NaN gaps, which the series
                                        // then draws according to its `DrawNaNAs` setting.
                                        feed.OverRangeErrorValue = double.NaN;
                                        feed.UnderRangeErrorValue = double.NaN;

                                        newActives.Add(new ActiveSeries { Feed = feed, Ident = search, LS = ls, TrackConfig = item });

                                        setDataSeriesLegendInformation(ls, value, item);

                                        // Loads the data already stored in the session into the
                                        // series before it is added to the view.
                                        feed.ReadAvailableData(default(CancellationToken), null);

                                        newSeries.Add(ls);


                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The track configuration decides the series' visibility and colour. The `Tag` set here is
        /// required by `ls_PropertyChanged` and `trackConfig_PropertyChanged`.
        /// </summary>
        private BaseRenderableSeriesViewModel setupLineSeries(BaseRenderableSeriesViewModel ls, GraphTrackConfig item)
        {
            ls.AntiAliasing = true;
            ls.IsVisible = item.IsVisible;
            ls.Stroke = Color.FromArgb(item.TrackColor.A, item.TrackColor.R, item.TrackColor.G, item.TrackColor.B);
            ls.StrokeThickness = 2;
            ls.DrawNaNAs = LineDrawMode.ClosedLines;
            ls.StyleKey = LineSeriesStyle;
            ls.Tag = new Tag { TrackConfig = item };
            return ls;
        }

        /// <summary>
        /// Copies a series' visibility toggled on the chart (for example from the legend) back into
        /// its track configuration, so the setting persists.
        /// </summary>
        private void ls_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsVisible")
            {
                if((sender is LineRenderableSeriesViewModel series))
                {
                    var tag = series.Tag as Tag;
                    tag.TrackConfig.IsVisible = series.IsVisible;
                }
                
            }
        }

        /// <summary>
        /// Runs on any property change of a track configuration, but only copies `IsVisible` to
        /// every active series whose `Tag` points to that configuration.
        /// </summary>
        private void trackConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var item in ActiveLineSeries)
            {
                if ((item.LS.Tag as Tag).TrackConfig == sender)
                    item.LS.IsVisible = ((GraphTrackConfig)sender).IsVisible;
            }
        }

        /// <summary>
        /// The legend name comes from the track name, and only when the data series is a
        /// DateTime/double XY series.
        /// </summary>
        private void setDataSeriesLegendInformation(BaseRenderableSeriesViewModel ls, SensorToGraphConfiguration value, GraphTrackConfig item)
        {
            if (ls.DataSeries is XyDataSeries<DateTime, double> xyDataSerie)
            {
                xyDataSerie.SeriesName = item.TrackName;
            }

        }
        /// <summary>
        /// Builds the Y axis limit from the temperature boundaries of every configured device,
        /// widened by 20 on each side. Example: boundaries of -40 and 150 give a limit of -60 to
        /// 170.
        /// </summary>
        private void setAxisBoundaries()
        {
            var temperatures = new DeviceTemperatureBoundaries() { low = 0 };

            foreach (SensorToGraphConfiguration item in GraphConfiguration)
            {
                var device = Workspace.S.GetEstablishedDevice(item.DeviceIdentification);
                temperatures.AddDeviceBoundaries(device);
            }

            temperatures.FallbackSafety(100000, -1000);
            temperatures.high += 20;
            temperatures.low -= 20;

            yNumAxis.VisibleRangeLimit = new DoubleRange(temperatures.low, temperatures.high);
        }


        /// <summary>
        /// Removing the last sensor configuration closes the whole view.
        /// </summary>
        private void GraphConfiguration_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (GraphConfiguration.Count == 0)
            {
                Workspace.S.CloseView(this);
            }
        }

        /// <summary>
        /// Builds complete new lists first and swaps them in afterwards, so the chart never sees a
        /// half-built series collection.
        /// </summary>
        private void DataSessions_CollectionChanged(object sender, EventArgs e)
        {
            var newSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            List<ActiveSeries> newActives = new List<ActiveSeries>();
            tracksToSeries(newSeries, newActives);

            // `filterNewActives` removes reused entries from `ActiveLineSeries` in place. The list
            // then holds only dropped entries, so only their feeds are disposed and only their
            // listeners are removed in the next step.
            disposeUnusedDataPointList(filterNewActives(ActiveLineSeries, newActives));

            // Clear old data listeners
            removePropertyListeners(ActiveLineSeries);
            RenderableSeriesViewModels = newSeries;
            ActiveLineSeries = newActives;
            // Devices may have changed, so the Y limit and the stored extents are applied again.
            setAxisBoundaries();
            loadAxisSettings();
        }

        private void removePropertyListeners(List<ActiveSeries> list)
        {
            foreach (var item in list)
            {
                var ls = item.LS;
                if (ls != null)
                    ls.PropertyChanged -= ls_PropertyChanged;
            }
        }
        private void removePropertyListeners(ObservableCollection<IRenderableSeriesViewModel> observableCollection)
        {
            foreach (var item in observableCollection)
            {
                var ls = item as BaseRenderableSeriesViewModel;
                if (ls != null)
                    ls.PropertyChanged -= ls_PropertyChanged;
            }
        }

        private void disposeUnusedDataPointList(List<ActiveSeries> list)
        {
            foreach (var item in list)
            {
                item.Feed.Dispose();
            }
        }

        /// <summary>
        /// Mutates and returns `list`. Entries are matched through `ActiveSeries.Equals`, which
        /// only matches an `ActiveSeries` to itself, so only the instances that `tracksToSeries`
        /// reused are removed.
        /// </summary>
        private List<ActiveSeries> filterNewActives(List<ActiveSeries> list, List<ActiveSeries> newActives)
        {
            foreach (var item in newActives)
            {
                if (list.Contains(item))
                    list.Remove(item);
            }
            return list;
        }

        /// <summary>
        /// Relies on `TrackSearch`'s own equality to recognise the same track in the new search.
        /// </summary>
        private ActiveSeries checkForExistingLineSeries(TrackSearch search, List<ActiveSeries> actives)
        {
            foreach (var item in actives)
            {
                if (item.Ident.Equals(search)) return item;
            }
            return null;
        }

        private void disposeAllDataFeeders()
        {
            foreach (var item in ActiveLineSeries)
            {
                item.Feed.Dispose();
            }
        }

        #region Graph Time axis management

        /// <summary>
        /// Detaching first keeps a restart from subscribing twice, which would pan twice per tick.
        /// </summary>
        private void startGraphPlotPanUpdateTimer()
        {
            Workspace.S.UpdateGraphViewTick -= Workspace_UpdateGraphViewTick;
            Workspace.S.UpdateGraphViewTick += Workspace_UpdateGraphViewTick;
        }

        private void stopGraphPlotPanUpdateTimer()
        {
            Workspace.S.UpdateGraphViewTick -= Workspace_UpdateGraphViewTick;
        }

        private void Workspace_UpdateGraphViewTick(object sender, EventArgs e)
        {
            panToCurrentTime();
        }

        private void applyTimeFrameToCurrentTime(double max, double min)
        {
        }


        /// <summary>
        /// Fires for user zooming and for the panning in `panToCurrentTime`. Either way the new
        /// width becomes the followed window size and is saved to the configuration.
        /// </summary>
        private void xDateTimeAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            var dateRange = xDateTimeAxis.VisibleRange as DateRange;
            if (dateRange != null)
                currentVisibleRangeXInTicks = dateRange.Max.Ticks - dateRange.Min.Ticks;
            updateSubTextFormattingOnDateTimeAxis();

            // Store extents in configuration
            this.GraphConfiguration.XAxisMaximum = dateRange.Max;
            this.GraphConfiguration.XAxisMinimum = dateRange.Min;
        }

        /// <summary>
        /// Millisecond labels only appear when the visible span is under one second, for example a
        /// 500 ms window.
        /// </summary>
        private void updateSubTextFormattingOnDateTimeAxis()
        {
            if (TimeSpan.FromTicks(this.currentVisibleRangeXInTicks).TotalSeconds < 1)
                xDateTimeAxis.SubDayTextFormatting = "HH:mm:ss:fff";
            else
                xDateTimeAxis.SubDayTextFormatting = "HH:mm:ss";
        }

        private void yNumAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (yNumAxis.VisibleRange is DoubleRange doubleRange)
            {
                this.GraphConfiguration.TemperatureAxisMaximum = doubleRange.Max;
                this.GraphConfiguration.TemperatureAxisMinimum = doubleRange.Min;
            }
        }

        /// <summary>
        /// Example: with a 10-second window and `UserOffset` of -5 seconds, the axis shows from now
        /// minus 15 s to now minus 5 s. Setting `VisibleRange` fires
        /// `xDateTimeAxis_VisibleRangeChanged`, which stores the new extents.
        /// </summary>
        private void panToCurrentTime()
        {
            if (!FollowTracks) return;

            DateTime currentTime = DateTime.Now;
            DateTime windowStart = new DateTime(currentTime.Ticks - this.currentVisibleRangeXInTicks);

            xDateTimeAxis.VisibleRange = new DateRange(windowStart.AddTicks(UserOffset), currentTime.AddTicks(UserOffset));
        }

        #endregion

        /// <summary>
        /// Unsubscribes from every workspace and configuration event before disposing the feeds, so
        /// no handler runs against disposed feeds or cleared lists.
        /// </summary>
        public override void Dispose()
        {
            GraphConfiguration.CollectionChanged -= GraphConfiguration_CollectionChanged;
            foreach (var value in GraphConfiguration)
                foreach (GraphTrackConfig item in value.TrackConfigurations)
                    item.PropertyChanged -= trackConfig_PropertyChanged;
            Workspace.S.DataSessionsChanged -= DataSessions_CollectionChanged;
            Workspace.S.PollingEvent -= This_PollEvent;
            stopGraphPlotPanUpdateTimer();
            disposeAllDataFeeders();
            ActiveLineSeries.Clear();
            removePropertyListeners(RenderableSeriesViewModels);
            RenderableSeriesViewModels.Clear();
        }

        public void SetRebuildPlotModelFlag()
        {
        }

        private static int GRAPH_REFRESH_INTERVALL = 33;

        /// <summary>
        /// Offsets add up. Example: two calls of -1 second each shift the window 2 seconds back
        /// from the next tick onward.
        /// </summary>
        public void ChangeUserOffset(long ticks)
        {
            UserOffset = UserOffset + ticks;
        }
    }
}
