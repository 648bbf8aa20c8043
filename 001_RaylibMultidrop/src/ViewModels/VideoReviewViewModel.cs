using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using OxyPlot;
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.events;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.ViewModels.scichart;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Serialization;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// A view model for displaying logged data from a video
    /// </summary>
    /// <remarks>
    /// given a video file, find the log data for the channels in that video to plot them
    /// </remarks>
    class VideoReviewViewModel : ViewModelCommons, IVideoScrubber, IUserOffset
    {
        private bool _rebuildPlotModel = false;
        internal enum FrameStepMode
        {
            BACKWARDS, FORWARDS
        };
        private bool lastBuildGraphParameter = false;

        /// <summary>
        /// The start and end time of the video. This is used to select the channel points to draw over the video
        /// </summary>
        DateTime VideoStart, VideoEnd;

        /// <summary>
        /// Flag checking of a video has been opened or not
        /// </summary>
        private bool videoOpened;

        /// <summary>
        /// Flag to filter the track names based on the video name, if the video has been named accordingly
        /// </summary>
        private bool _FilterDeviceName;

        /// <summary>
        /// The MediaPlayer is used to play back the video selected
        /// </summary>
        private MediaPlayer player;

        /// <summary>
        /// Used to track the changes on the x axis and trigger the adaption of the time axis to the visible time
        /// </summary>
        private CustomDateTimeAxisViewModel xDateTimeAxis;
        private CustomNumericAxis yNumAxis;

        /// <summary>
        /// The duration of the video
        /// </summary>
        private double videoDuration;

        /// <summary>
        /// The current position of the video
        /// </summary>
        private double currentVideoPosition;

        /// <summary>
        /// The height of the video
        /// </summary>
        private int _VideoHeight;

        /// <summary>
        /// the width of the video
        /// </summary>
        private int _VideoWidth;

        /// <summary>
        /// The time when the video was started
        /// </summary>
        private string videoStartDateTime;

        /// <summary>
        /// Used to support the visualization on the video in the UI
        /// </summary>
        private DrawingBrush video;

        /// <summary>
        /// Command to open the video
        /// </summary>
        private RelayCommand _openVideo;

        /// <summary>
        /// Command to play the video
        /// </summary>
        private RelayCommand _playVideo;

        /// <summary>
        /// Command to pause the video
        /// </summary>
        private RelayCommand _pauseVideo;

        /// <summary>
        /// Command to stop the video
        /// </summary>
        /// <remarks>
        /// This command is mainly here for compliance with 
        /// normal video players and a way to get it smoothly
        /// back to the beginning of the video
        /// </remarks>
        private RelayCommand _stopVideo;

        /// <summary>
        /// Flag to check if the user is dragging the video to a certain position
        /// Required to fix some flickering while doing so
        /// </summary>
        private bool userDragging = false;

        /// <summary>
        /// The underlying configuration data node
        /// </summary>
        private VideoReviewConfiguration config;

        /// <summary>
        /// The underlying drawing object that is streched o fit the video
        /// </summary>
        private VideoDrawing drawing;

        /// <summary>
        /// List of still applicable sessions for the video in question
        /// </summary>
        private List<DataSession<CommunicationData>> goodDataSessions;

        /// <summary>
        /// Flag that indicates wether the user wants to cancel the import
        /// </summary>
        private volatile bool cancelLogFileRead = false;

        /// <summary>
        /// Command to cancel the import
        /// </summary>
        private RelayCommand _CancelLogFileRead;

        /// <summary>
        /// A flag to control seek events on the video
        /// </summary>
        private bool seekScheduled = false;

        /// <summary>
        /// A flag that is set when a video is being played back
        /// Serves a similar purpose as paused, but has the specification/information
        /// of the video currently being played back
        /// </summary>
        private bool _videoActive;

        /// <summary>
        /// So the video (when paused via the progress bar) does not 
        /// automatically go back onto the progress bar
        /// </summary>
        private bool paused;

        /// <summary>
        /// Used to load a logfile seperately
        /// </summary>
        private RelayCommand _openLog;

        /// <summary>
        /// The percentage of the video to skip on keyboard input when slider is selected
        /// </summary>
        private double sliderChange;

        /// <summary>
        /// The message to display when loading/doing anything
        /// </summary>
        private string busyContent;

        /// <summary>
        /// Flag for the indicator being busy
        /// </summary>
        private bool busyIndicator;

        /// <summary>
        /// Text to display the progress to the user
        /// </summary>
        private string progressText;

        /// <summary>
        /// Percentage of the progress bar showing the progress of the import
        /// </summary>
        private int progressValue;

        /// <summary>
        /// Command to frame step through the video
        /// </summary>
        private RelayCommand _framestepvideo;

        /// <summary>
        /// Flag to control the looping of the video
        /// </summary>
        private bool _VideoLoopingEnabled;

        /// <summary>
        /// The CancellationToken for the imports of the logfiles
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// The over all control status of the line plot
        /// </summary>
        private GraphControls _CurrentGraphControls;
        private RelayCommand _ExtendsX;
        private RelayCommand _ExtendsY;

        /// <summary>
        /// The annotation collection for the line plot; 
        /// needed for the vertical line indicating the current position in the video to the logfiles axis
        /// </summary>
        private AnnotationCollection _AnnotationCollection = new AnnotationCollection();

        /// <summary>
        /// ViewPortManager for Line Graph
        /// </summary>
        private IViewportManager _viewportManager = new DefaultViewportManager();

        /// <summary>
        /// The collection of render series
        /// </summary>
        private ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels;

        private long currentVisibleRangeXInTicks;

        private Progress<TaskProgressReport> taskProgressNewsChannel;

        /// <summary>
        /// the name of the current logfile currently being used 
        /// ( so after import the plot can be renamed to the logfile that was read without showing a wrong name )
        /// </summary>
        private string logFileName;

        private SynchronizationContext sync = new SynchronizationContext();

        /// <summary>
        /// The vertical line indicating the current position of the video
        /// </summary>
        private VerticalLineAnnotation vla = new VerticalLineAnnotation();

        /// <summary>
        /// The crosshair for better visualization if the data from the camera matches
        /// </summary>
        public Ellipse Crosshair { get; set; }

        /// <summary>
        /// Setup the crosshair based on the offset taken from the usual metadata
        /// </summary>
        private void setupCrosshair()
        {
            if (Crosshair != null)
            {
                // The diameter and offsets are fractions of the natural video size. For example, a
                // 640 px wide video with SpotDiameter 0.01 gives a 6.4 px circle. With offset 0.5
                // the left margin is 320 - 3.2 = 316.8, which centres the circle on the offset
                // point.
                double DiameterInPixel = this.player.NaturalVideoWidth * SpotDiameter;
                Crosshair.Visibility = Visibility.Visible;
                Crosshair.Height = Crosshair.Width = DiameterInPixel;
                Crosshair.Margin = new Thickness(this.player.NaturalVideoWidth * CrosshairOffsetX - DiameterInPixel * 0.5,
                                                 this.player.NaturalVideoHeight * CrosshairOffsetY - DiameterInPixel * 0.5,
                                                 0, 0);
            }
        }

        /// <summary>
        /// We need to center the crosshair after the resize is complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Crosshair is dereferenced without a null check here, so the view must assign it
            // before this handler can fire.
            if (Crosshair.Visibility == Visibility.Visible)
            {
                setupCrosshair();
            }
        }
        public bool VideoOpened
        {
            get { return videoOpened; }
            set
            {
                videoOpened = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoOpened));
            }
        }
        public bool FilterDeviceName
        {
            get { return _FilterDeviceName; }
            set
            {
                // Visibility is re-applied only on an actual change after a video has loaded
                // sessions. In every case the value is stored and written to the configuration.
                if (_FilterDeviceName != value && goodDataSessions != null && videoOpened)
                {
                    config.FilterDeviceNames = _FilterDeviceName = value;
                    lastBuildGraphParameter = !_FilterDeviceName;
                    if (_FilterDeviceName)
                    {
                        selectVisibleTracksByTrackName(probableDeviceNameFromVideo);
                    }
                    else
                    {
                        setAllTracksVisible();
                    }
                }

                config.FilterDeviceNames = _FilterDeviceName = value;
                TriggerPropertyChanged(GetPropertyName(() => FilterDeviceName));
            }
        }

        private void setAllTracksVisible()
        {
            foreach (var rs in RenderableSeriesViewModels)
            {
                rs.IsVisible = true;
            }
        }
        public double VideoDuration
        {
            get { return videoDuration; }
            set
            {
                videoDuration = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoDuration));
            }
        }
        public double CurrentVideoPosition
        {
            get { return currentVideoPosition; }
            set
            {
                currentVideoPosition = value;
                // Each assignment seeks the clock immediately. player.Clock must exist before this
                // setter is used.
                player.Clock.Controller.Seek(TimeSpan.FromSeconds(value), TimeSeekOrigin.BeginTime);
            }
        }
        public int VideoHeight
        {
            get { return _VideoHeight; }
            set
            {
                _VideoHeight = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoHeight));
            }
        }
        public int VideoWidth
        {
            get { return _VideoWidth; }
            set
            {
                _VideoWidth = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoWidth));
            }
        }
        public string VideoStartTime
        {
            get { return videoStartDateTime; }
            set
            {
                videoStartDateTime = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoStartTime));
            }
        }
        public DrawingBrush Video
        {
            get { return video; }
            set
            {
                video = value;
                // to ensure that you start at the beginning of the video when opening a new one
                player.Position = TimeSpan.FromSeconds(CurrentVideoPosition);
                TriggerPropertyChanged(GetPropertyName(() => Video));
            }
        }
        public ICommand OpenVideo
        {
            get
            {
                return _openVideo ?? (_openVideo = new RelayCommand(
                           p =>
                           {
                               Open_Executed();
                           },
                           p => Open_CanExecute()));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }
        public ICommand PlayVideo
        {
            get
            {
                return _playVideo ?? (_playVideo = new RelayCommand(
                           p =>
                           {
                               Play_Executed();
                           },
                           p => Play_CanExecute()));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }
        public ICommand PauseVideo
        {
            get
            {
                return _pauseVideo ?? (_pauseVideo = new RelayCommand(
                           p =>
                           {
                               Pause_Executed(p, null);
                           },
                           p => Pause_CanExecute(p, null)));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }
        public ICommand StopVideo
        {
            get
            {
                return _stopVideo ?? (_stopVideo = new RelayCommand(
                           p => { Stop_Executed(); },
                           p => Stop_CanExecute()));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }

        public ICommand CancelLogFileRead
        {
            get
            {
                return _CancelLogFileRead ?? (_CancelLogFileRead = new RelayCommand(
                           p => { doCancelLogFileRead(); },
                           p => canDoCancelLogFileRead()));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }

        public bool VideoActive
        {
            get { return _videoActive; }
            set
            {
                _videoActive = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoActive));
            }
        }
        public bool VideoPaused
        {
            get { return paused; }
            set
            {
                paused = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoPaused));
            }
        }
        public ICommand OpenLog
        {
            get
            {
                return _openLog ?? (_openLog = new RelayCommand(
                           p => { doOpenLogFile(); },
                           p => canDoOpenLogFile()));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }
        public double SliderChange
        {
            get { return sliderChange; }
            set
            {
                sliderChange = value;
                TriggerPropertyChanged(GetPropertyName(() => SliderChange));
            }
        }
        public string BusyContent
        {
            get { return busyContent; }
            set
            {
                busyContent = value;
                TriggerPropertyChanged(GetPropertyName(() => BusyContent));
            }
        }
        public bool BusyIndicator
        {
            get { return busyIndicator; }
            set
            {
                busyIndicator = value;
                TriggerPropertyChanged(GetPropertyName(() => BusyIndicator));
            }
        }
        public string ProgressText
        {
            get { return progressText; }
            set
            {
                progressText = value;
                TriggerPropertyChanged(GetPropertyName(() => ProgressText));
            }
        }
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                TriggerPropertyChanged(GetPropertyName(() => ProgressValue));
            }
        }
        public ICommand FrameStepVideo
        {
            get
            {
                return _framestepvideo ?? (_framestepvideo = new RelayCommand(
                           p => doFrameStepVideo(p),
                           p => canDoFrameStepVideo(p)));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }
        public bool VideoLoopingEnabled
        {
            get { return _VideoLoopingEnabled; }
            set
            {
                _VideoLoopingEnabled = value;
                TriggerPropertyChanged(GetPropertyName(() => VideoLoopingEnabled));
            }
        }

        public AnnotationCollection AnnotationCollection
        {
            get { return this._AnnotationCollection; }
            set
            {
                this._AnnotationCollection = value;
                TriggerPropertyChanged(GetPropertyName(() => AnnotationCollection));
            }
        }

        /// <summary>
        /// Controls how the line chart handles the input / displays them
        /// </summary>
        public GraphControls CurrentGraphControls
        {
            get { return this._CurrentGraphControls; }
            set
            {
                if (this._CurrentGraphControls != value)
                {
                    this._CurrentGraphControls = value;
                    TriggerPropertyChanged(GetPropertyName(() => CurrentGraphControls));
                }
            }
        }

        /// <summary>
        /// Command to zoom to the whole x range
        /// </summary>
        public ICommand ExtendsX
        {
            get
            {
                return _ExtendsX ?? (_ExtendsX = new RelayCommand(
                           p => { this.ViewPortManager.ZoomExtentsX(); },
                           p => true));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }

        /// <summary>
        /// Command to zoom to the whole y range
        /// </summary>
        public ICommand ExtendsY
        {
            get
            {
                return _ExtendsY ?? (_ExtendsY = new RelayCommand(
                           p => { this.ViewPortManager.ZoomExtentsY(); },
                           p => true));
            }
            private set
            {
                // nothing to do, just need this that the xmal do not complains about the setter missing
            }
        }

        public IViewportManager ViewPortManager
        {
            get { return _viewportManager; }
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
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get
            {
                return renderableSeriesViewModels;
            }
            set
            {
                renderableSeriesViewModels = value;
                TriggerPropertyChanged(GetPropertyName(() => RenderableSeriesViewModels));
            }
        }

        internal List<GraphPlotViewModel.ActiveSeries> ActiveLineSeries { get; set; }

        /// <summary>
        /// The style key used for the line series
        /// </summary>
        public string LineSeriesStyle
        {
            get { return _LineSeriesStyle; }
            set
            {
                if (!_LineSeriesStyle.Equals(value))
                {
                    _LineSeriesStyle = value;
                    TriggerPropertyChanged(GetPropertyName(() => LineSeriesStyle));
                }
            }
        }

        private readonly string[] timeFormatStrings = new string[] { getPatternForCurrentCulture(), "MM-dd-yy HH-mm-ss", "MM-dd-yy HH-mm-ss.fff", "MM-dd-yy_HH-mm-ss", "MM-dd-yy_HH-mm-ss.fff" };
        private static string getPatternForCurrentCulture()
        {
            string localpattern = CultureTools.GetFullTimePatternForCurrentCultureMs();
            // Replaces characters that are invalid in file names with '_', so the culture time
            // pattern can match a time written into a file name.
            localpattern = string.Join("_", localpattern.Split(System.IO.Path.GetInvalidFileNameChars()));
            return localpattern;
        }
        /// <summary>
        /// 33 ms is about one frame at 30 frames per second, used as the fixed step size.
        /// </summary>
        private TimeSpan frameStepTime = TimeSpan.FromMilliseconds(33.0);

        private readonly string[] videoStartDateTimeFormatParseString = new string[] { getPatternForCurrentCultureShortDateTimeString(), "dd.MM.yy HH:mm:ss.fff" };
        private readonly string videoStartDateTimeFormatString = CultureTools.GetFullTimePatternForCurrentCultureMs();
        private readonly string failedToParseTimeMessage = "Failed to read timestamp in video file: {0}";
        /// <summary>
        /// The OA date of one second past day zero is 1/86400 of a day. Times 10 this gives about
        /// 0.000116 days, roughly ten seconds.
        /// </summary>
        private readonly double oADateTimePadding = DateTime.FromOADate(0).AddSeconds(1).ToOADate() * 10;

        private OxyColorTools colorTools = new OxyColorTools();
        private string probableDeviceNameFromVideo = string.Empty;

        // Setup the circle geometry
        double CrosshairOffsetX = 0.5;
        double CrosshairOffsetY = 0.5;
        double SpotDiameter = 0.01;

        readonly string errorMessageWrongSeriesInGraphPlot = "GraphPlotViewModel: wrong series type in graph plot.";

        private string _LineSeriesStyle = "LineSeriesStyle";

        public VideoReviewViewModel(VideoReviewConfiguration config)
        {
            this.config = config;
            this._FilterDeviceName = config.FilterDeviceNames;

            this.Title = Raylib.Multidrop.Properties.Strings.VideoReview;
            this.ContentId = config.ContentID;

            this.Init();
        }

        private static string getPatternForCurrentCultureShortDateTimeString()
        {
            return System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern +
                " HH:mm:ss.fff";
        }

        public void Init()
        {
            this.taskProgressNewsChannel = new Progress<TaskProgressReport>((report) =>
            {
                this.ProgressValue = (int)report.PercentDone();
                this.ProgressText = string.Format("{0}/{1}", report.CurrentProgressAmount, report.TotalProgressAmount);
            });
            this.SliderChange = 0.05;
            /// define some dummy start and end to define a valid range for the time
            /// otherwise this will crash the plotter
            VideoEnd = VideoStart = DateTime.Now;

            this.player = new MediaPlayer();
            this.BusyContent = Raylib.Multidrop.Properties.Strings.BusyStringReadingLogfiles;
            this.drawing = new VideoDrawing();
            this.drawing.Player = this.player;
            this.video = new DrawingBrush(drawing);
            this.player.ScrubbingEnabled = true;

            this.player.Changed             += new EventHandler(this.player_Changed);
            this.player.MediaOpened         += new EventHandler(this.player_MediaOpened);
            initGraph();
        }

        /// <summary>
        /// Brought to you by the readme file:
        /// Setup LineChart
        /// The LineSurface is the object doing the actual drawing of the line graph
        /// </summary>
        private void initGraph()
        {
            this.CurrentGraphControls = new GraphControls(this.ViewPortManager, this); // pass event target
            this.XAxes = new ObservableCollection<IAxisViewModel>();
            this.YAxes = new ObservableCollection<IAxisViewModel>();
            this.RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
            initializeAxes();
        }

        /// <summary>
        /// Setup the chart's axes and gridlines etc.
        /// </summary>
        private void initializeAxes()
        {
            xDateTimeAxis = new CustomDateTimeAxisViewModel
            {
                AxisTitle = string.Empty,
                Id = "DefaultAxisId",
                AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment.Bottom,
                SubDayTextFormatting = "HH:mm:ss",
                AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Never,
                VisibleRange = new DateRange(DateTime.Now, DateTime.Now.AddMinutes(1)),
                GrowBy = new DoubleRange(0.05, 0.05),
            };
            xDateTimeAxis.VisibleRangeChanged += xDateTimeAxis_VisibleRangeChanged;

            XAxes.Add(xDateTimeAxis);

            yNumAxis = new CustomNumericAxis
            {
                AxisTitle = Workspace.GetTemperatureUnitLabel(true),
                Id = "DefaultAxisId",
                AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment.Right,
                DrawMajorBands = true,
                TextFormatting = "0.0#",
                AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Never,
                VisibleRange = new DoubleRange(0, 1),
                GrowBy = new DoubleRange(0.05, 0.05),
            };
            YAxes.Add(yNumAxis);
        }

        private void xDateTimeAxis_VisibleRangeChanged(object sender, SciChart.Charting.Visuals.Events.VisibleRangeChangedEventArgs e)
        {
            var dr = xDateTimeAxis.VisibleRange as DateRange;

            if (dr != null)
            {
                // Stores the visible span in ticks. The axis labels switch to millisecond
                // precision once the span falls below one second.
                this.currentVisibleRangeXInTicks = dr.Max.Ticks - dr.Min.Ticks;
            }

            updateSubTextFormattingOnDateTimeAxis();
        }

        private void updateSubTextFormattingOnDateTimeAxis()
        {
            if (TimeSpan.FromTicks(this.currentVisibleRangeXInTicks).TotalSeconds < 1)
            {
                this.xDateTimeAxis.SubDayTextFormatting = "HH:mm:ss:fff";
            }
            else
            {
                this.xDateTimeAxis.SubDayTextFormatting = "HH:mm:ss";
            }
        }

        /// <summary>
        /// Shared progress state of the import tasks
        /// </summary>
        private sealed class ImportProgress
        {
            public TaskProgressReport report { get; set; }
            public CancellationToken token { get; set; }
            public IProgress<TaskProgressReport> progressNews { get; set; }
        }

        private async System.Threading.Tasks.Task tracksToSeries(ObservableCollection<IRenderableSeriesViewModel> newSeries,
                                                                 List<DataSession<CommunicationData>> importedData,
                                                                 string filterDeviceName,
                                                                 CancellationToken token,
                                                                 IProgress<TaskProgressReport> progressNews = null)
        {
            // One report is shared by every reader task. Each task's Progress<int> callback adds
            // its processed count to the same total before reporting.
            ImportProgress ip = new ImportProgress { token = token, progressNews = progressNews, report = new TaskProgressReport() };

            var _tasks = new List<System.Threading.Tasks.Task>();
            var pendingSeries = new List<LineRenderableSeriesViewModel>();

            this.colorTools.Reset();
            foreach (DataSession<CommunicationData> eds in importedData)
            {
                foreach (CommunicationData dataStream in eds)
                {
                    // Declared inside the loop so each lambda captures its own DataPointList
                    // rather than the last one.
                    DataPointList dpt; // must come before lambda so it is captured
                    OxyColor oc = this.colorTools.GetOxyColor();
                    LineRenderableSeriesViewModel lineSeries = new LineRenderableSeriesViewModel()
                    {
                        AntiAliasing = true,
                        IsVisible = true,
                        Stroke = Color.FromArgb(oc.A, oc.R, oc.G, oc.B),
                        StrokeThickness = 2,
                        DrawNaNAs = LineDrawMode.ClosedLines,
                        StyleKey = this.LineSeriesStyle,
                        Tag = dataStream.ConnectionConfig.Name,
                    };
                    pendingSeries.Add(lineSeries);

                    // A null filter shows every series. Otherwise only streams whose connection
                    // name matches the device name stay visible.
                    if (filterDeviceName != null)
                    {
                        if (!matchesVideoDevice(dataStream.ConnectionConfig.Name, filterDeviceName))
                        {
                            lineSeries.IsVisible = false;
                        }
                    }

                    ChainOfResponsibility<ResponsePipelineData> pipeline = Workspace.S.GetPipelineFor(dataStream.ConnectionConfig, dataStream.CommandDeclaration, PipelineFlags.IMPORT_MODE);
                    dpt = new DataPointList(lineSeries, dataStream.DataStream.GetEnumerator(),
                                                  dataStream.CommandDeclaration, pipeline, eds.SessionStart,
                                                  dataStream.Protocol, new GlobalEventsDummy(),
                                                  0);
                    // The total is summed from each stream's count before any task starts.
                    // Percentages are only meaningful once every stream has been queued.
                    ip.report.TotalProgressAmount += dataStream.DataStream.Count;

                    // Values reported over or under range become NaN. With ClosedLines, the line
                    // is drawn across those gaps.
                    dpt.OverRangeErrorValue = double.NaN;
                    dpt.UnderRangeErrorValue = double.NaN;

                    // pass off legend actions to DataPointList to handle
                    // and change series name to be channel/stream rather than command
                    this.setDataSeriesLegendInformation(lineSeries, string.Format("{0} {1}", dataStream.ConnectionConfig.Name, dataStream.CommandString));

                    _tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => dpt.ReadAvailableData(ip.token,
                        new Progress<int>((int processed) =>
                        {
                            ip.report.CurrentProgressAmount += processed;
                            if (ip.progressNews != null)
                            {
                                ip.progressNews.Report(ip.report);
                            }
                        }))
                    , ip.token));
                }
            }

            // _tasks and pendingSeries are kept index-aligned. Removing from both at the same
            // index keeps each finished task paired with its series. Series are added in
            // completion order, not file order.
            while (_tasks.Count > 0 && !ip.token.IsCancellationRequested)
            {
                System.Threading.Tasks.Task finishedTask = await System.Threading.Tasks.Task.WhenAny(_tasks);
                int finishedTaskIndex = _tasks.IndexOf(finishedTask);
                _tasks.RemoveAt(finishedTaskIndex);
                newSeries.Add(pendingSeries[finishedTaskIndex]);
                pendingSeries.RemoveAt(finishedTaskIndex);
            }
        }

        private void selectVisibleTracksByTrackName(string trackName)
        {
            foreach (var rs in RenderableSeriesViewModels)
            {
                // Compares the series' connection name, kept in its Tag, as the load does.
                rs.IsVisible = matchesVideoDevice((string)((LineRenderableSeriesViewModel)rs).Tag, trackName);
            }
        }

        private void setDataSeriesLegendInformation(LineRenderableSeriesViewModel ls, string trackName)
        {
            var xy = ls.DataSeries as SciChart.Charting.Model.DataSeries.XyDataSeries<System.DateTime, double>;

            if (xy != null)
            {
                xy.SeriesName = trackName;
            }
        }

        private async void player_MediaOpened(object sender, EventArgs e)
        {
            // A fresh token source for each opened video. An earlier cancel would otherwise leave
            // the new import cancelled from the start.
            this.cts = new CancellationTokenSource();
            this.VideoStartTime = $"{probableDeviceNameFromVideo} {this.VideoStart.ToString(this.videoStartDateTimeFormatString)}";
            this.VideoDuration = this.player.NaturalDuration.TimeSpan.TotalSeconds;

            this.VideoEnd = this.VideoStart.Add(this.player.NaturalDuration.TimeSpan);

            VideoOpened = true;
            BusyIndicator = true;

            // The rectangle has the video's own size. The DrawingBrush stretches it to fit the view.
            this.drawing.Rect = new Rect(0, 0, this.player.NaturalVideoWidth, this.player.NaturalVideoHeight);
            this.VideoHeight = this.player.NaturalVideoHeight;
            this.VideoWidth = this.player.NaturalVideoWidth;

            // after the video opened we should have the overall real video size now, so the Crosshair appears in the right place
            setupCrosshair();
            CommandManager.InvalidateRequerySuggested();

            this.goodDataSessions = new List<DataSession<CommunicationData>>();

            /* 
             * Same logic as VideoFromData in hub.
             * We get a list of files in the directory of selected video,
             * Sample the first chunk of each for time,
             * Check if video time is between their session start times
             */
            string[] allFiles = Directory.GetFiles(System.IO.Path.GetDirectoryName(this.player.Source.LocalPath));

            // Searches the video's own folder and, when its path resolves, the recorder's output
            // folder. A failure there is ignored, and only the video folder is searched.
            IEnumerable<string> searchFiles = allFiles;

            int totalfiles = allFiles.Length;

            try
            {
                String[] recordingFiles = Directory.GetFiles(System.IO.Path.GetDirectoryName(DataModel.S.DataRecorderConfiguration.RecordFileName));
                totalfiles += recordingFiles.Length;
                // Union removes duplicate paths, so a file in both folders is imported once.
                // totalfiles still counts both lists, so the bar may end below 100%.
                searchFiles = allFiles.Union(recordingFiles);
            }
            catch (Exception) { }

            cancelLogFileRead = false;

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            int _filecounter = 0;
            foreach (string file in searchFiles)
            {
                if (cancelLogFileRead)
                {
                    break;
                }
                _filecounter++;
                List<DataSession<CommunicationData>> newSessions = new List<DataSession<CommunicationData>>();

                FileInfo f = new FileInfo(file);
                // Only ".txt" files are treated as logs. The comparison is case-sensitive, so
                // ".TXT" is skipped.
                if (f.Extension != ".txt")
                {
                    continue;
                }

                RecorderConfiguration importConfig = new RecorderConfiguration();
                importConfig.RecordFileName = f.FullName;

                /// ImportDataLog does not work if we add the read from UserInput in between here
                using (ImportThread importer = new ImportThread(importConfig, false))
                {
                    try
                    {
                        importer.Start(newSessions);
                        await importer.Task;
                        foreach (DataSession<CommunicationData> newSession in newSessions)
                        {
                            // && binds tighter than ||. A session is kept if its start lies
                            // strictly inside the video, or if any sample of it does.
                            // Boundary-equal times do not count.
                            if (newSession.SessionStart > this.VideoStart &&
                                newSession.SessionStart < this.VideoEnd ||
                                hasDataInVideoTime(newSession))
                            {
                                this.goodDataSessions.Add(newSession);
                            }
                        }
                    }
                    catch (Exception) { }

                    this.ProgressText = f.Name;
                    // Progress is per file scanned, capped at 100. For example, file 3 of 12 gives
                    // (100/12)*3 = 25.
                    this.ProgressValue = (int)Math.Min((100.0 / totalfiles) * _filecounter, 100.0);
                }
            }

            this.ProgressValue = 0;

            this.lastBuildGraphParameter = this.videoOpened;
            ObservableCollection<IRenderableSeriesViewModel> newSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            this.RenderableSeriesViewModels = newSeries;
            //Add the vertical line that indicates the time the video currently is at
            if (vla == null)
            {
                vla = new VerticalLineAnnotation();
            }
            vla.Stroke = Brushes.Red;
            vla.StrokeThickness = 2;
            // vla is added on every video open, so the same annotation instance may be added to
            // the collection more than once.
            this.AnnotationCollection.Add(vla);

            await this.tracksToSeries(newSeries, this.goodDataSessions, this.FilterDeviceName ? this.probableDeviceNameFromVideo : null, this.cts.Token, this.taskProgressNewsChannel);

            // ZoomExtents runs on the UI context about 100 ms after the series are added. This
            // gives the chart time to take in the new data before it fits the view.
            System.Threading.Tasks.Task.Delay(100).ContinueWith(t1 => ViewPortManager.ZoomExtents()
                                                                            , default(CancellationToken)
                                                                            , TaskContinuationOptions.ExecuteSynchronously
                                                                            , TaskScheduler.FromCurrentSynchronizationContext());
            BusyIndicator = false;
        }

        private bool hasDataInVideoTime(DataSession<CommunicationData> dataSession)
        {
            foreach (CommunicationData cdata in dataSession)
            {
                foreach (ResponseData data in cdata.DataStream)
                {
                    // Sample times are offsets in seconds from the session start. The scan returns
                    // on the first sample inside the video, so a session is read in full only when
                    // none matches.
                    DateTime dataTime = dataSession.SessionStart.AddSeconds(ResponseData.GetTimeStampInSeconds(data));
                    if (dataTime > this.VideoStart &&
                        dataTime < this.VideoEnd)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void doCancelLogFileRead()
        {
            this.cancelLogFileRead = true;
            this.cts.Cancel();
        }

        private bool canDoCancelLogFileRead()
        {
            return true;
        }
        /// <summary>
        /// Fires as the clock advances and after seeks. It keeps the slider, the red time line and
        /// the active flag in step with playback.
        /// </summary>
        private void Clock_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            // A frame step resumes the clock so the seek renders. The first tick after that pauses
            // it again, so only one frame is shown.
            if (this.seekScheduled)
            {
                this.player.Clock.Controller.Pause();
                this.seekScheduled = false;
            }

            // While the user drags the slider, the position is not written back. The clock would
            // otherwise pull the thumb away from the drag and cause flicker.
            if (!this.userDragging)
            {
                this.currentVideoPosition = this.player.Position.TotalSeconds;
                TriggerPropertyChanged(GetPropertyName(() => CurrentVideoPosition));
            }

            if (this.vla != null)
            {
                // ReSharper disable once PossibleInvalidOperationException
                this.vla.X1 = this.VideoStart.AddSeconds(this.player.Position.TotalSeconds); // NOTE: X1 will be removed in future
            }

            // Exact equality with the duration marks the end. Because the clock repeats forever,
            // that exact value may never be reached.
            if (this.CurrentVideoPosition == this.VideoDuration && !this.VideoPaused)
            {
                VideoActive = false;
            }
            else if (!this.paused && this.player.Clock.CurrentState != ClockState.Stopped)
            {
                VideoActive = true;
            }
        }

        private void player_Changed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Just to indicate that, who knows, it can fail loading
        /// </summary>
        private bool Open_CanExecute()
        {
            return true;
        }

        private void Open_Executed()
        {
            OpenFileDialog d = new OpenFileDialog();
            d.Filter = "Media files (*.avi)|*.avi";
            d.InitialDirectory = DataModel.S.DataRecorderConfiguration.VideoImagePath;

            bool? value = d.ShowDialog();
            if (value.GetValueOrDefault() && value != null)
            {
                try
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(d.FileName);
                    if (f.Exists)
                    {
                        initGraph();

                        bool fn_valid = false;

                        /// Parsing filenames, first try splitting with spaces - has to select one in the end
                        string[] fn_part = f.Name.Substring(0, f.Name.Length - 4).Split(' ');
                        var fn_sb = new StringBuilder();

                        // Builds the candidate right to left, one space-separated part at a time,
                        // so a name like "Dev 01-02-23 10-11-12" is tried as " 10-11-12", then "
                        // 01-02-23 10-11-12". The loop stops before part 0, so at least one
                        // leading part is always left over for the device name.
                        for (int i = 1; i < fn_part.Length; i++)
                        {
                            fn_sb.Insert(0, fn_part[fn_part.Length - i]);
                            fn_sb.Insert(0, " ");

                            // mod -> do not parse the sb produced already prepended with a space
                            if (DateTime.TryParseExact(fn_sb.ToString(), this.timeFormatStrings,
                                                null,
                                                System.Globalization.DateTimeStyles.AllowLeadingWhite |
                                                System.Globalization.DateTimeStyles.AllowTrailingWhite |
                                                System.Globalization.DateTimeStyles.AllowInnerWhite |
                                                System.Globalization.DateTimeStyles.AssumeLocal,
                                                out this.VideoStart))
                            {
                                fn_valid = true; // used for timestamp parsing later

                                // The probable device name is every part before the timestamp.
                                fn_sb.Clear();
                                for (i = fn_part.Length - 1 - i; i >= 0; i--)
                                {
                                    fn_sb.Insert(0, fn_part[i]);
                                    fn_sb.Insert(0, " ");
                                }
                                this.probableDeviceNameFromVideo = fn_sb.ToString().Trim();
                                break;
                            }
                        } // for partloop

                        // read metadata from file
                        try
                        {
                            // The video's shell comment holds spot diameter and crosshair offsets
                            // as fractions of the video width and height. A missing or unparsable
                            // comment falls back to a 1% spot centred at 0.5/0.5.
                            IShellProperty _shellProperty = ShellObject.FromParsingName(d.FileName).Properties.GetProperty(SystemProperties.System.Comment);
                            double[] data = FileMetaData.parseVideoComment(_shellProperty.ValueAsObject.ToString());
                            if (data != null)
                            {
                                SpotDiameter = data[0];
                                CrosshairOffsetX = data[1];
                                CrosshairOffsetY = data[2];
                            }
                        } catch (Exception) {
                            SpotDiameter = 0.01;
                            CrosshairOffsetX = 0.5;
                            CrosshairOffsetY = 0.5;
                        }

                        // parsing good.
                        if (fn_valid)
                        {
                            // Unhooks the handler from the old clock before replacing it, so a
                            // reopened video does not leave a stale clock firing position updates.
                            if (this.player.Clock != null)
                            {
                                this.player.Clock.CurrentTimeInvalidated -= this.Clock_CurrentTimeInvalidated;
                            }

                            MediaTimeline mediaTimeline = new MediaTimeline(new Uri(d.FileName, UriKind.Absolute));
                            // RepeatBehavior.Forever makes the clock wrap to the start at the end
                            // rather than stop.
                            mediaTimeline.RepeatBehavior = RepeatBehavior.Forever;
                            this.player.Clock = mediaTimeline.CreateClock();
                            this.player.Clock.CurrentTimeInvalidated += this.Clock_CurrentTimeInvalidated;
                        }
                    }
                }
                catch (Exception)
                {
                    this.videoOpened = false;
                }
            }
        }

        /// <summary>
        /// Checks if essentially a video has been opened, not just if the underlying videoOpened is true.
        /// Used to check if the player should be enabled
        /// </summary>
        private bool Play_CanExecute()
        {
            return this.videoOpened;
        }

        /// <summary>
        /// Plays the selected video back
        /// If the video is paused it resumes from the paused state
        /// </summary>
        private void Play_Executed()
        {
            if (this.VideoPaused)
            {
                this.player.Clock.Controller.Resume();
                this.VideoPaused = false;
            }
            // At the end it restarts from the beginning. While running, Play acts as a stop
            // toggle. When stopped, it begins playback.
            else if (this.CurrentVideoPosition == this.VideoDuration)
            {
                this.player.Clock.Controller.Stop();
                this.player.Clock.Controller.Begin();
                VideoActive = true;
            }
            else if (this.player.Clock.Controller.Clock.CurrentState != ClockState.Stopped)
            {
                this.player.Clock.Controller.Stop();
                VideoActive = false;
            }
            else
            {
                this.player.Clock.Controller.Begin();
                VideoActive = true;
            }

            this.VideoPaused = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Checks if essentially a video has been opened, not just if the underlying videoOpened is true.
        /// Used to check if the player should be enabled
        /// </summary>
        private bool Pause_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            return this.videoOpened;
        }

        /// <summary>
        /// Pauses, or resumes the video
        /// </summary>
        private void Pause_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles between paused and running. VideoPaused also decides whether scrubbing
            // resumes playback when it ends.
            if (!this.VideoPaused)
            {
                this.player.Clock.Controller.Pause();
                this.VideoPaused = true;
            }
            else
            {
                this.player.Clock.Controller.Resume();
                this.VideoPaused = false;
            }
        }

        /// <summary>
        /// Stops the video and skips back to the start of the video
        /// </summary>
        private void Stop_Executed()
        {
            this.player.Clock.Controller.Stop();
        }

        /// <summary>
        /// Checks if essentially a video has been opened, not just if the underlying videoOpened is true.
        /// Used to check if the player should be enabled
        /// </summary>
        private bool Stop_CanExecute()
        {
            return this.videoOpened;
        }
        private void Stop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }


        private void Stop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Should be used to allow for zooming in and out of the video but for some reason does not work
        /// </summary>
        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Pause the video in the users intent to skip just "here" to the time of the video
        /// </summary>
        public void VideoScrubbingStarted()
        {
            this.userDragging = true;
            // Pauses while the user drags. VideoScrubbingEnded resumes only if the user had not
            // paused.
            this.player.Clock.Controller.Pause();
        }

        /// <summary>
        /// Continue the video from the dragged position unless the user paused it
        /// </summary>
        public void VideoScrubbingEnded()
        {
            this.userDragging = false;

            if (!paused)
            {
                this.player.Clock.Controller.Resume();
            }
        }

        /// <summary>
        /// The video on the GUI seems to not update unless the mouse is really over it, so this
        /// lets the ViewPanel do it since the line is independent of that
        /// </summary>
        public void VideoScrubbingPositionChanged()
        {
            TriggerPropertyChanged(GetPropertyName(() => CurrentVideoPosition));
        }

        /// <summary>
        /// pre check to determin if the imported 
        /// log data is practically empty, false means No error.
        /// </summary>
        private bool allDataStreamsAreEmpty(List<DataSession<CommunicationData>> importedData)
        {
            bool anyStreamHasData = false;
            foreach (DataSession<CommunicationData> eds in importedData)
            {
                foreach (CommunicationData commData in eds)
                {
                    // anyStreamHasData becomes true as soon as any stream has data. The method returns true
                    // only when every stream is empty, or when there are no sessions.
                    anyStreamHasData |= commData.DataStream.Count > 0;
                }
            }
            return !anyStreamHasData;
        }


        /// <summary>
        /// Checks if a comparator matches the device name.
        /// Also replaces a : with _ as another check we might wanna work on
        /// </summary>
        /// <param name="comparator"> the comparator to match the device name with</param>
        /// <param name="deviceName"> the devicename to match</param>
        /// <returns> bool result wether the trackname matches the comparator or not</returns>
        private bool matchesVideoDevice(string comparator, string deviceName)
        {
            // Matches ignoring case. It also accepts the name with '_' turned into ':', since ':'
            // cannot appear in a file name.
            return comparator.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase)
                || comparator.Equals(deviceName.Replace('_', ':'), StringComparison.InvariantCultureIgnoreCase);
        }

        public override void Dispose()
        {
            if (this.player.Clock != null)
            {
                this.player.Clock.CurrentTimeInvalidated -= this.Clock_CurrentTimeInvalidated;
            }
            // Drops the series collection so the chart releases its data. The clock handler is
            // detached first so no further position updates arrive.
            this.RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();

            if (this.goodDataSessions != null)
            {
                this.goodDataSessions = null;
            }
        }

        /// <summary>
        /// Each selected file is imported and awaited in turn into one shared session list. A file
        /// that fails is skipped and the rest are still loaded.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task doOpenLogFile()
        {
            this.cts = new CancellationTokenSource();

            RecorderConfiguration importConfig = RecorderConfiguration.Default();

            OpenFileDialog d = new OpenFileDialog();
            d.Multiselect = true;
            d.RestoreDirectory = true;
            d.Filter = "Logfiles (*.txt)|*.txt";
            bool? value = d.ShowDialog();
            if (value.GetValueOrDefault() && value != null)
            {
                this.BusyIndicator = true;
                ImportThread importer = null;
                this.goodDataSessions = new List<DataSession<CommunicationData>>();
                foreach (string fn in d.FileNames)
                {
                    try
                    {
                        importConfig.RecordFileName = fn;
                        this.ProgressText = new FileInfo(fn).Name;
                        this.ProgressValue = 100;
                        importer = ImportThread.ImportDataLog(importConfig, false);
                        importer.Start(this.goodDataSessions);
                        // Awaited, so the window stays responsive while that file is imported.
                        await importer.Task;
                    }
                    catch (Exception) { }
                    finally {
                         importer?.Dispose();
                    }
                }

                this.ProgressValue = 0;

                try
                {
                    this.lastBuildGraphParameter = false;
                    ObservableCollection<IRenderableSeriesViewModel> newSeries = new ObservableCollection<IRenderableSeriesViewModel>();
                    this.RenderableSeriesViewModels = newSeries;

                    await this.tracksToSeries(newSeries, this.goodDataSessions, null, this.cts.Token, this.taskProgressNewsChannel);
                    System.Threading.Tasks.Task.Delay(100).ContinueWith(t1 => this.ViewPortManager.ZoomExtents()
                                                                , default(CancellationToken)
                                                                , TaskContinuationOptions.ExecuteSynchronously
                                                                , TaskScheduler.FromCurrentSynchronizationContext());
                    foreach (var timeSeries in newSeries)
                    {
                        timeSeries.DataSeries.InvalidateParentSurface(SciChart.Charting.Model.DataSeries.RangeMode.ZoomToFit, false);
                    }
                }
                catch (Exception) {  }
                finally
                {
                    this.BusyIndicator = false;
                }

                // Takes the title from the last file processed; a cancelled dialog leaves both.
                this.LogFileName = new FileInfo(importConfig.RecordFileName).Name;
                Title = LogFileName;
            }
        }


        private bool canDoOpenLogFile()
        {
            return true;
        }

        // ReSharper disable once InconsistentNaming
        private void notifiyControlCommandsChanged()
        {
            TriggerPropertyChanged(GetPropertyName(() => PlayVideo));
        }
        private void doFrameStepVideo(object mode)
        {
            if (mode is FrameStepMode && (FrameStepMode)mode == FrameStepMode.BACKWARDS)
            {
                TimeSpan? currentTime = this.player.Clock.CurrentTime;
                if (currentTime != null)
                {
                    // Steps back only if the result stays at or after zero. A step that would go
                    // before the start is ignored, but the pause-after-seek still runs.
                    TimeSpan beginTime = (TimeSpan)(player.Clock.CurrentTime - this.frameStepTime);
                    if (beginTime.TotalSeconds >= 0)
                    {
                        this.player.Clock.Controller.Seek(beginTime, TimeSeekOrigin.BeginTime);
                    }
                }
            }
            else if (mode is FrameStepMode && (FrameStepMode)mode == FrameStepMode.FORWARDS)
            {
                if (this.player.Clock.CurrentTime != null)
                {
                    this.player.Clock.Controller.Seek((TimeSpan)(this.player.Clock.CurrentTime + this.frameStepTime), TimeSeekOrigin.BeginTime);
                }
            }
            // Set after the seek so the next clock tick pauses playback again, which completes a
            // single-frame step.
            this.seekScheduled = true;
            this.player.Clock.Controller.Resume();
        }
        private bool canDoFrameStepVideo(object mode)
        {
            // Frame stepping is only allowed while paused, matching the pause-after-seek step
            // logic.
            return this.videoOpened && this.VideoPaused;
        }

        public string LogFileName
        {
            get { return this.logFileName; }
            set
            {
                this.logFileName = value;
                this.TriggerPropertyChanged(GetPropertyName(() => LogFileName));
            }
        }
        public long UserOffset { get; set; }
    }
}
