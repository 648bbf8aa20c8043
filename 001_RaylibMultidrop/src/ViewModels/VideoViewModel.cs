/*
 * Drives one live view of a device's MJPEG camera stream. It picks an Ethernet device and reads
 * the crosshair and spot geometry from it. It then starts an MjpegRecorder on a task and shows
 * each decoded frame with a crosshair ellipse sized to the measurement spot. Recording to
 * segmented files starts and stops from the buttons, from data recorder start/stop events, or from
 * alarms of the selected device, and a timer ends alarm-triggered recordings. UILocked is the
 * shared busy flag: start/stop and recording calls set it, command predicates read it, and the
 * first arriving frame clears it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using Raylib.Multidrop.model;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.events;
using Raylib.Multidrop.tools;
using System.Windows.Controls;
using MjpegProcessor;
using System.IO;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Linq.Expressions;
using Raylib.Multidrop.Properties;
using System.Windows.Shapes;
using Raylib.Multidrop.components;
using System.Windows.Media;
using Raylib.Multidrop.engine;


namespace Raylib.Multidrop.ViewModels
{
	internal class VideoViewModel : ViewModelCommons, ISettingsWindow
	{
		#region private variables
		/// <summary>
		/// Holds the persisted settings of this view. Property setters write through to it, and the
		/// start of the stream reads EmbedOverlay from it rather than from the field; emptying it
		/// closes the view.
		/// </summary>
		private VideoViewConfig _videoViewConfig = null;
		private DispatcherTimer videoRecordingStopTimer = new DispatcherTimer();
		/// <summary>
		/// True when the current recording was started by the button; alarm handling and the stop
		/// timer then leave that recording running.
		/// </summary>
		private bool manualStart = false;
		private Uri _streamUrl = null;
		private MjpegRecorder _mjpeg = null;
		private Task mjpegTask = null;
		private SegmentedVideoRecording _recordingBehavior = null;
		/// <summary>
		/// Set when a stream starts and cleared by the first frame, so the frame timeout can tell a
		/// stream that never delivered from one that stalled later.
		/// </summary>
		private bool frameNeverReceived = false;
		private bool drawCrosshair = true;
		private double CrosshairOffsetX = 0.5;
		private double CrosshairOffsetY = 0.5;
		private double SpotDiameter = 0.01;
		/// <summary>
		/// Last known values; GetCrosshairParameters falls back to them when the device reports
		/// zero or a read fails, and overwrites them after each successful read.
		/// </summary>
		private double CrosshairOffsetXDefault = 0.5;
		private double CrosshairOffsetYDefault = 0.5;
		private double SpotDiameterDefault = 0.01;
		private System.Windows.Controls.Image _imageContainer = null;
		private WriteableBitmap _frameSource = null;
		private WaitCursor waitCursor = null;
		private EthernetConfiguration _SelectedDevice;
		private string _InformationText;
		private RelayCommand _startStopVideo = null;
		private CancellationTokenSource tokenSource;
		private bool _uiLocked = false;
		private bool _recordNotificationVisible = false;
		private bool _videoActive = false;
		private bool _autostartVideo;
		private bool _recordVideo;
		private bool _EmbedOverlay;
		private RelayCommand _startRecording = null;
		private RelayCommand _stopRecording = null;
		private RelayCommand _pauseVideo = null;
		private bool _videoPaused = false;
		private RelayCommand _snapShot = null;
		private DispatcherTimer frameReadTimeout = new DispatcherTimer();
		private bool canRecord;
		private DigitalValueViewModel valueOverlay;
		/// <summary>
		/// Rendered into a small bitmap on every frame; when null, CaptureScreen returns null.
		/// </summary>
		public Visual Overlay = null;
		/// <summary>
		/// Encoded bytes of the most recent displayed frame, used by snapshots and to refill a
		/// newly assigned image container; null until the first frame arrives.
		/// </summary>
		private byte[] rawData;
		private BitmapSource capture;
		#endregion

		#region public properties
		public IDGraphConfiguration GraphConfiguration
		{
			get { return _videoViewConfig; }
		}
		public System.Windows.Controls.Image ImageContainer
		{
			get
			{
				return _imageContainer;
			}
			set 
			{ 
				_imageContainer = value;
				// A container assigned after frames have arrived shows the last frame at once
				// instead of staying blank until the next frame.
				if (rawData != null)
				{
					BitmapImage bi = new BitmapImage();
					bi.BeginInit();
					bi.StreamSource = new MemoryStream(rawData);
					bi.EndInit();
					ImageContainer.Source = bi;
				}
			}
		}
		public WriteableBitmap FrameSource
		{
			get { return _frameSource; }
			set
			{
				_frameSource = value;
				TriggerPropertyChanged(GetPropertyName(() => FrameSource));
			}
		}
		public Ellipse Crosshair
		{
			get;
			set;
		}
		public bool LowResEnabled
		{
			get { return _videoViewConfig.LowResEnabled; }
			set
			{
				_videoViewConfig.LowResEnabled = value;
			}
		}
		public ObservableCollection<IConnectionConfiguration> ConfiguratedDevices
		{
			get
			{
				return DataModel.S.ConnectionConfigurations;
			}
		}
		public EthernetConfiguration SelectedDevice
		{
			get { return _SelectedDevice; }
			set
			{
				if (value != _SelectedDevice)
				{
					// Detaching from the previous device keeps its later name changes from
					// rewriting InformationText.
					if (_SelectedDevice != null)
						_SelectedDevice.PropertyChanged -= SelectedDevice_PropertyChanged;
					_SelectedDevice = value;
					InformationText = " " + SelectedDevice.Name;
					_videoViewConfig.SelectedDeviceNameNew = SelectedDevice.Name;
					
					// The config is updated for the new device before the overlay is rebuilt from
					// the config's first entry.
					Workspace.S.UpdateVideoViewConfigWithDeviceSpecificData(value, _videoViewConfig);
					
					value.PropertyChanged += SelectedDevice_PropertyChanged;
					
					regenerateOverlay(value);
					
					// If a stream is running, it is stopped and restarted so the view switches to
					// the new device's address.
					handleRunningVideo();
					TriggerPropertyChanged(GetPropertyName(() => SelectedDevice));
				}
			}
		}
		public string InformationText
		{
			get { return _InformationText; }
			set
			{
				_InformationText = value;
				TriggerPropertyChanged(GetPropertyName(() => InformationText));
			}
		}
		public ICommand StartStopVideo
		{
			get
			{
				return _startStopVideo ?? (_startStopVideo = new RelayCommand
						(p => startStopVideo(), p => canStartStopVideo()));
			}
			private set { }
		}
		public string FinishButtonText
		{
			get { return Strings.FinishButton; }
			set { }
		}
		public bool UILocked
		{
			get { return _uiLocked; }
			set
			{
				// Locking creates one WaitCursor and unlocking disposes it, so repeated locks
				// never stack cursors. Both lock properties are raised and WPF re-queries every
				// command's CanExecute.
				_uiLocked = value;

				// if UI is locked we want a wait cursor to signal busy behavior
				if (value == true && waitCursor == null)
					waitCursor = new WaitCursor();
				else if (value == false && waitCursor != null)
				{
					waitCursor.Dispose();
					waitCursor = null;
				}

				TriggerPropertyChanged(GetPropertyName(() => UILocked));
				TriggerPropertyChanged(GetPropertyName(() => UIUnlocked));
				CommandManager.InvalidateRequerySuggested();
			}
		}
		public bool UIUnlocked
		{
			get { return !UILocked; }
		}

		public bool RecordNotificationVisible
		{
			get { return _recordNotificationVisible; }
			set
			{
				if (_recordNotificationVisible != value)
				{
					_recordNotificationVisible = value;
					TriggerPropertyChanged(GetPropertyName(() => RecordNotificationVisible));
				}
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
		public bool AutostartVideo
		{
			get { return _autostartVideo; }
			set
			{
				_autostartVideo = value;
				_videoViewConfig.AutostartVideo = value;
				TriggerPropertyChanged(GetPropertyName(() => AutostartVideo));
			}
		}
		public bool RecordVideo
		{
			get { return _recordVideo; }
			set
			{
				_recordVideo = value;
				_videoViewConfig.RecordVideo = value;
				TriggerPropertyChanged(GetPropertyName(() => RecordVideo));
			}
		}
		public bool EmbedOverlay
		{
			get { return _EmbedOverlay; }
			set
			{
				// The restart is triggered before the field and config change. restartVideoStream
				// first awaits the two-second delay inside the stop branch, so by the time the
				// stream starts again the config already holds the new value and the matching
				// recorder type is created.
				if (_EmbedOverlay != value && _mjpeg != null)
					restartVideoStream();
				_EmbedOverlay = value;
				_videoViewConfig.EmbedOverlay = value;
				TriggerPropertyChanged(GetPropertyName(() => EmbedOverlay));
			}
		}
		private async void restartVideoStream()
		{
			// Holding UILocked across both calls keeps startStopVideo from slipping in a third
			// toggle; the first call stops the running stream, the second starts a new one.
			UILocked = true;
			await startStopVideoAsync();   //stop video
			await startStopVideoAsync(); //restart video
			UILocked = false;
		}

		public ICommand StartRecording
		{
			get
			{
				return _startRecording ?? (_startRecording = new RelayCommand
						(p => startRecordingManual(), p => canStartRecording()));
			}
			private set { }
		}
		private bool canStartRecording()
		{
			// RecordNotificationVisible mirrors whether a recording is active, so start and stop
			// are never enabled together, and both need a running stream.
			return !RecordNotificationVisible && VideoActive;
		}

		public ICommand StopRecording
		{
			get
			{
				return _stopRecording ?? (_stopRecording = new RelayCommand
						(p => stopRecording(), p => canstopRecording()));
			}
			private set { }
		}
		private bool canstopRecording()
		{
			return RecordNotificationVisible && VideoActive;
		}

		public ICommand PauseVideo
		{
			get
			{
				return _pauseVideo ?? (_pauseVideo = new RelayCommand
						(p => doPauseVideo(), p => canDoPauseVideo()));
			}
			private set { }
		}
		private void doPauseVideo()
		{
			// Pausing leaves the stream running; frames still arrive, but mjpeg_FrameReady drops
			// them before touching rawData or the display.
			VideoPaused = !VideoPaused;
		}
		public bool VideoPaused
		{
			get { return _videoPaused; }
			set
			{
				_videoPaused = value;
				TriggerPropertyChanged(GetPropertyName(() => VideoPaused));
			}
		}
		private bool canDoPauseVideo()
		{
			return VideoActive;
		}

		public ICommand SnapShot
		{
			get
			{
				return _snapShot ?? (_snapShot = new RelayCommand
						(p => doSnapShot(), p => canDoSnapShot()));
			}
			private set { }
		}
		private async void doSnapShot()
		{
			// stop all output and save last image
			FileStream imageStream = null;
			FileInfo fi = null;
			try
			{
				UILocked = true;
				// Pausing freezes rawData, so the bytes written below cannot be replaced by a
				// frame arriving during the awaited write.
				VideoPaused = true;
				// The name is split at invalid file name characters and joined with underscores;
				// e.g. "Cam:1." becomes "Cam_1.", and the trim and replace below turn it into
				// "Cam_1".
				string cameraName = String.Join("_", SelectedDevice.Name.Split(System.IO.Path.GetInvalidFileNameChars()));
				// Images go into the folder of the configured video path. GetDirectoryName yields
				// null for a root or null path, and then the configured value itself is used.
				string pathForImage = System.IO.Path.GetDirectoryName(DataModel.S.DataRecorderConfiguration.VideoImagePath);
				if (pathForImage == null)
					pathForImage = DataModel.S.DataRecorderConfiguration.VideoImagePath;

				const string separator = "_";
				// The file name is the cleaned camera name, an underscore, the local time as
				// month-day-year_hour-minute-second and ".jpg". FileMode.Create overwrites an
				// existing file of the same name.
				string actualFileName = System.IO.Path.Combine(pathForImage, 
					cameraName.TrimEnd('.').Replace(".", "_") + 
					separator + 
					DateTime.Now.ToString("MM-dd-yy_H-mm-ss") + 
					".jpg");

				fi = new FileInfo(actualFileName);
				imageStream = fi.Open(FileMode.Create);
				await imageStream.WriteAsync(rawData, 0, rawData.Length);
				await imageStream.FlushAsync();
				Log.Info(string.Format(Strings.LogLineImageCaptured, fi));
			}
			catch (Exception)
			{
				// Error writing snap shot
				if (fi != null)
					Log.Info(string.Format(Strings.LogLineImageCaptureFailed, fi.FullName));
				else
					Log.Info(Strings.ErrorNoPathSet);
			}
			finally
			{
				// Closing is done separately and its errors ignored, so the pause and the UI lock
				// are always released.
				try
				{
					if (imageStream != null) imageStream.Close();
				}
				catch (Exception)
				{ }
				VideoPaused = false;
				UILocked = false;
				CommandManager.InvalidateRequerySuggested();
			}
		}
		private bool canDoSnapShot()
		{
			// A snapshot needs only one received frame; the stream itself need not still be
			// running.
			return rawData != null;
		}

		public bool CanRecord
		{
			get { return canRecord; }
			set
			{
				canRecord = value;
				TriggerPropertyChanged(GetPropertyName(() => CanRecord));
			}
		}
		public DigitalValueViewModel ValueOverlay
		{
			get { return valueOverlay; }
			set
			{
				valueOverlay = value;
				TriggerPropertyChanged(GetPropertyName(()=>ValueOverlay));
			}
		}
		#endregion

		#region public Contructor
		public VideoViewModel()
			: base(Strings.VideoViewTitle)
		{
			// Subscribes to the workspace's recorder and alarm events, which Dispose removes
			// again.
			videoRecordingStopTimer.Tick += videoRecordingStopTimer_Tick;

			// Four seconds without a frame aborts the stream through frameReadTimeout_Tick.
			frameReadTimeout.Interval = TimeSpan.FromSeconds(4);
			frameReadTimeout.Tick += frameReadTimeout_Tick;

			Workspace.S.DataRecorderEvent += This_DataRecorderEvent;
			Workspace.S.AlarmsSubsystem.Alarm += AlarmsSubsystem_Alarm;
		}
		/// <summary>
		/// Restores a view from a saved config. The device is looked up by its stored name among
		/// the Ethernet configurations, and the stored flags go through the property setters so
		/// they are raised and written back. If no device matches, SelectedDevice stays null and
		/// the start command remains disabled.
		/// </summary>
		public VideoViewModel(VideoViewConfig configuration)
			: this()
		{
			_videoViewConfig = configuration;
			_videoViewConfig.type = typeof(VideoViewModel);

			//setup device
			foreach (IConnectionConfiguration device in DataModel.S.ConnectionConfigurations)
			{
				//at startup of program the devices are probably already loaded
				if (device is EthernetConfiguration && device.Name == _videoViewConfig.SelectedDeviceNameNew)
				{
					//there is no PropertyChanged on the device list to be consistent with this model, 
					//since the selected device is stored in the video view config 
					//(with device configs changing the names would be a problem)
					SelectedDevice = device as EthernetConfiguration;

				}
			}

			// Only the field is set, so the config value is not written again.
			_recordVideo = _videoViewConfig.RecordVideo;
			ContentId = configuration.ContentID;
			Title = configuration.Title;
			FinishButtonText = Strings.CancelButton;

			HasSettings = true;
			AutostartVideo = _videoViewConfig.AutostartVideo;
			LowResEnabled = _videoViewConfig.LowResEnabled;
			// _mjpeg is still null here, so this setter only stores the flag and starts no
			// restart.
			EmbedOverlay = _videoViewConfig.EmbedOverlay;

			// Autostart is retried on each poll until a stream is active.
			Workspace.S.PollingEvent += This_PollingEvent;
			_videoViewConfig.CollectionChanged += _videoViewConfig_CollectionChanged;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Fires once the alarm's recording length plus one second has passed. A recording taken
		/// over by the button is left alone. Otherwise the recording is stopped; if it cannot be
		/// stopped yet, the timer keeps running and tries again each interval.
		/// </summary>
		private void videoRecordingStopTimer_Tick(object sender, EventArgs e)
		{
			if (!manualStart && StopRecording.CanExecute(null))
			{
				StopRecording.Execute(null);
				videoRecordingStopTimer.Stop();
			}
			else if (manualStart)
				videoRecordingStopTimer.Stop();
		}
		private void AlarmsSubsystem_Alarm(object sender, AlarmEventArgs e)
		{
			// Alarms act on this view only when their device name equals the selected device's
			// name.
			if (_SelectedDevice != null && e.Alarm.DeviceName == _SelectedDevice.Name)
			{
				switch (e.AlarmState)
				{
					case AlarmState.LOWERALARM:
					case AlarmState.UPPERALARM:
						if (StartRecording.CanExecute(null) && e.Alarm.TriggerVideoRecording)
						{
							// start recording video
							StartRecording.Execute(null);
							// Marking the recording as alarm-started lets the timer and a later
							// NOALARMORWARNING end it.
							manualStart = false;
							// e.g. a recording length of 10 gives an 11-second interval. Stop
							// followed by Start restarts the countdown even if the timer was
							// already running.
							videoRecordingStopTimer.Interval = TimeSpan.FromSeconds(e.Alarm.VideoRecordingLength + 1);
							videoRecordingStopTimer.Stop();
							videoRecordingStopTimer.Start();
						}
						if (e.Alarm.TriggerSnapshot && SnapShot.CanExecute(null))
						{
							SnapShot.Execute(null);
						}

						break;

					case AlarmState.UPPERWARNING:
						break;
					case AlarmState.NOALARMORWARNING:
						// Manually started recordings survive the alarm clearing; only
						// alarm-started ones are ended here.
						if (StopRecording.CanExecute(null) && !manualStart && e.Alarm.TriggerVideoRecording)
						{
							// stop recording video
							StopRecording.Execute(null);
							videoRecordingStopTimer.Stop();
						}
						break;
				}
			}
		}
		private void This_DataRecorderEvent(object o, DataRecordingEventArgs e)
		{
			// With RecordVideo off, these events do nothing. On a start event with no stream and
			// autostart on, the stream is started, and its start branch begins recording because
			// RecordVideo is set. Otherwise recording is attached to the running stream, and
			// startRecording returns at once when no stream exists.
			if (e.Start && RecordVideo)
			{
				if (_mjpeg == null && StartStopVideo.CanExecute(null) && AutostartVideo)
				{
					StartStopVideo.Execute(null);
				}
				else
					startRecording();
			}
			else if (RecordVideo)
			{
				stopRecording();
			}
		}
		private void frameReadTimeout_Tick(object sender, EventArgs e)
		{
			if (frameNeverReceived)
				// I had a client with the vision system configured for 1280*720, closing one of our video views with an
				// active recording made the system stuck in a state where is transmitted metadata for a 1280*720 video
				// but only 640*480 of pixel data
				Log.Error(Strings.SystemSocketStuck);

			// The abort happens whether or not a frame was ever received; only the extra log line
			// depends on it.
			errorAbort();
		}
		private void _videoViewConfig_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Removing the last entry of the view's configuration closes the view.
			if (_videoViewConfig.Count == 0)
				Workspace.S.CloseView(this);
		}
		private void This_PollingEvent(object o, PollEventArgs e)
		{
			//if video autostart option is checked and the video is not active, start the video stream
			if (!VideoActive && StartStopVideo.CanExecute(null) && AutostartVideo)
				StartStopVideo.Execute(null);
		}
		/// <summary>
		/// Restarts a running stream after a device change. It does nothing when no stream is
		/// active or a toggle is already in progress.
		/// </summary>
		private async void handleRunningVideo()
		{
			//is start/stop active ?
			if (!UILocked && VideoActive)
			{
				//dont do anything if changed my mind within 2 sec (would produce error if load aborted)
				using (WaitCursor w = new WaitCursor())
				{
					UILocked = true;
					await startStopVideoAsync();	// stop video
					await startStopVideoAsync();	// start video
					UILocked = false;
				}
			}
		}
		private void regenerateOverlay(EthernetConfiguration device)
		{
			//generate new overlay config with a value graph where the data index is set to the selected ethernet camera
			DigitalValueConfig dvc = new DigitalValueConfig();
			// Clearing leaves the overlay config holding just the first entry of this view's
			// configuration.
			dvc.Clear();
			dvc.Add(GraphConfiguration[0]);
			ValueOverlay = new DigitalValueViewModel(dvc);

		}
		private void SelectedDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//listening to name change of this datastructure
			if (e.PropertyName == "Name")
				InformationText = " " + SelectedDevice.Name;
		}
		/// <summary>
		/// Button entry point. Clicks during a toggle are ignored; otherwise UILocked and a wait
		/// cursor are held for the whole toggle. Invalidating right away disables the buttons
		/// before the first await yields.
		/// </summary>
		private async void startStopVideo()
		{
			if (UILocked)
				return;

			// lock the UI instantly to allow other things to happen
			UILocked = true;
			CommandManager.InvalidateRequerySuggested();
			using (WaitCursor w = new WaitCursor())
			{
				await startStopVideoAsync();
			}

			// and again to reset UI lock
			UILocked = false;
		}
		/// <summary>
		/// Toggles on whether _mjpeg exists. Stopping cancels the token and detaches the handlers
		/// so no later frame or error reaches the view. It ends any recording, waits two seconds,
		/// clears the state and then waits up to ten seconds for the reader task. Starting reads
		/// crosshair values from the device, builds the URL, creates the recorder and its task,
		/// optionally starts recording and arms the frame timeout.
		/// </summary>
		private async Task startStopVideoAsync()
		{
			try
			{
				if (_mjpeg != null)
				{
					// first: cancel mjpeg task (this may take a while, "await" will block the UI til
					// the task has ended)
					frameReadTimeout.Stop();
					tokenSource.Cancel();
					_mjpeg.FrameReady -= mjpeg_FrameReady;
					_mjpeg.ErrorRecording -= mjpeg_ErrorRecording;
					_mjpeg.Error -= _mjpeg_Error;
					stopRecording();
					RecordNotificationVisible = false;

					Title = Strings.VideoViewTitle;
					Crosshair.Visibility = Visibility.Hidden;
					ImageContainer.SizeChanged -= ImageContainer_SizeChanged;
					await Task.Delay(2000);
					VideoPaused = VideoActive = false;
					_mjpeg = null;
					try
					{
						// Exceptions from the task, including cancellation, are swallowed, and
						// finally releases UILocked even if the wait fails.
						mjpegTask.Wait(10000);
					}
					catch (Exception) { }
					finally
					{
						UILocked = false;
					}
				}
				else
				{
					try
					{
						// check if device is already busy, by checking if there is 
						// an ActiveInterface that holds the same configuration as the selected device
						Workspace.ActiveInterface activeInterface =
							Workspace.S.CurrentlyActiveInterfaces.FirstOrDefault(o => o.com.CommunicationConfiguration == SelectedDevice);

						if (activeInterface != null)
						{
							try
							{
								if (Workspace.S.PauseCommunication(SelectedDevice))
								{
									EstablishedDevice estDevice;
									if (Workspace.S.GetEstablishedDevice(SelectedDevice, out estDevice))
									{
										GenericDeviceInterface iface = 
											new GenericDeviceInterface(activeInterface.com, estDevice);

										GetCrosshairParameters(iface);
									}
								}
							}
							finally
							{
								Workspace.S.ResumeCommunication(SelectedDevice);
							}
						}
						else
						{
							// the device is new/free
							using (GenericDeviceInterface iface = 
								new GenericDeviceInterface(SelectedDevice, true))
							{
								// If this view's own connection cannot be opened, no stream is
								// started; the outer finally still refreshes the commands.
								if (!GetCrosshairParameters(iface))
									return;
							}
							// Two-second pause after the own connection is closed, before the
							// stream connects to the same device.
							await Task.Delay(2000);
						}
					}
					catch (Exception) { }

					try
					{
						// The URL uses the device's IPv4 address and resolution "vga" when
						// LowResEnabled is set, otherwise "720p".
						_streamUrl =
							new Uri("http://" + SelectedDevice.IPv4Address +
								"/camera?action=stream&resolution=" +
								(LowResEnabled ? "vga" : "720p"));

						tokenSource = new CancellationTokenSource();

						// Both recorder types get the frame rate cap and a comment built from spot
						// diameter and crosshair offsets; the overlay variant is also handed the
						// captured Overlay bitmap on each frame by setOverlayOnRecorder.
						if (_videoViewConfig.EmbedOverlay == false)
							_mjpeg = new MjpegRecorder
								(DataModel.S.DataRecorderConfiguration.MaxVideoFPS,
								FileMetaData.GetVideoComment(SpotDiameter, 
									CrosshairOffsetX, CrosshairOffsetY));
						else
							_mjpeg = new MJpegRecorderWithOverlay
								(DataModel.S.DataRecorderConfiguration.MaxVideoFPS,
								FileMetaData.GetVideoComment(SpotDiameter, 
									CrosshairOffsetX, CrosshairOffsetY));

						_mjpeg.FrameReady += mjpeg_FrameReady;
						_mjpeg.ErrorRecording += mjpeg_ErrorRecording;
						_mjpeg.Error += _mjpeg_Error;

						// The token both cancels the task and travels in its state.
						// FromCurrentSynchronizationContext needs a synchronization context on the
						// calling thread, which the UI thread provides.
						mjpegTask = new Task(o => _mjpeg.Run(o),
							new MjpegRecorder.State
								{ CancelToken = tokenSource.Token, StreamUri = _streamUrl },
							tokenSource.Token, TaskCreationOptions.LongRunning);
						mjpegTask.Start(TaskScheduler.FromCurrentSynchronizationContext());

						// should we record while capturing video?
						if (RecordVideo)
						{
							if (DataModel.S.DataRecorderConfiguration.VideoImagePath == null ||
								DataModel.S.DataRecorderConfiguration.VideoImagePath.Length == 0)
								Log.Info(Strings.ErrorNoPathSet);
							else
								startRecording();
						}

						Title = Strings.VideoViewTitle + " - " + _streamUrl;
						ImageContainer.SizeChanged += ImageContainer_SizeChanged;
						VideoActive = true;
						VideoPaused = false;
						// With frameNeverReceived set, the first frame releases the UI lock, and a
						// silent stream is aborted after four seconds.
						frameNeverReceived = true;
						frameReadTimeout.Start();
					}
					catch (Exception)
					{	// Error initializing video stream
						// Errors starting the stream are only logged; the commands are still
						// refreshed in finally.
						Log.Error(Strings.LogLineErrorVideoStream + " " + SelectedDevice.Name);
					}
				}
			}
			finally
			{
				CommandManager.InvalidateRequerySuggested();
			}
		}
		private bool canStartStopVideo()
		{
			return
				ImageContainer != null &&
				SelectedDevice != null &&
				UILocked == false &&
				VideoPaused == false;
		}
		private void mjpeg_ErrorRecording(object sender, EventArgs e)
		{
			// Posting to currentSyncContext runs the stop and the log entry on that context rather
			// than on the thread that raised the event.
			currentSyncContext.Post(o =>
			{
				stopRecording();
				Log.Error(Strings.VideoRecordingError);
			}, null);
		}
		private void startRecordingManual()
		{
			// manualStart keeps alarm handling and the stop timer from ending this recording.
			manualStart = true;
			startRecording();
		}
		private void startRecording()
		{
			// Does nothing without a running stream and a configured video path. An existing
			// SegmentedVideoRecording is reused; a new one gets the recorder and MaxVideoChunkSize
			// and is started with the device name.
			UILocked = true;
			if (_mjpeg == null ||
				DataModel.S.DataRecorderConfiguration.VideoImagePath == null ||
				DataModel.S.DataRecorderConfiguration.VideoImagePath.Length == 0)
			{
				UILocked = false;
				return;
			}

			try
			{
				// should we have been recording already?
				if (_recordingBehavior == null)
				{
					_recordingBehavior = new SegmentedVideoRecording(_mjpeg, DataModel.S.DataRecorderConfiguration.MaxVideoChunkSize);
				}

				_recordingBehavior.StartRecording(SelectedDevice.Name);
				RecordNotificationVisible = true;
			}
			catch (Exception ex)
			{
				// An ArgumentException with an empty path is reported as a missing path and every
				// other failure as a write error; either way the record indicator is cleared.
				if (ex is ArgumentException &&
					(DataModel.S.DataRecorderConfiguration.VideoImagePath == null || DataModel.S.DataRecorderConfiguration.VideoImagePath.Length == 0))
				{
					Log.Error(Strings.ErrorNoPathSet);
				}
				else
				{
					Log.Error(Strings.LogLineErrorWritingVideoStream);
				}
				RecordNotificationVisible = false;
			}

			UILocked = false;
		}
		private void stopRecording()
		{
			try
			{
				UILocked = true;

				if (_recordingBehavior != null)
				{
					_recordingBehavior.StopRecording();
					// Dropping the instance makes the next start create a fresh
					// SegmentedVideoRecording.
					_recordingBehavior = null;
					RecordNotificationVisible = false;
				}
			}
			finally
			{
				UILocked = false;
			}
		}
		private void _mjpeg_Error(object sender, MjpegProcessor.ErrorEventArgs e)
		{
			errorAbort();
		}
		/// <summary>
		/// startStopVideo is not awaited: it returns at its first await, or at once if the UI is
		/// locked. The lines after it then reset the lock, pause, active and record flags directly.
		/// </summary>
		private void errorAbort()
		{
			Log.Error(Strings.LogLineErrorVideoStream);
			startStopVideo();
			UILocked = false;
			VideoPaused = VideoActive = false;
			RecordNotificationVisible = false;
			CommandManager.InvalidateRequerySuggested();
		}
		/// <summary>
		/// Returns false only when the connection cannot be opened. Zero readings are replaced by
		/// the fallbacks, and the resulting values become the new fallbacks; e.g. readings 0.02, 0
		/// and 0.4 give spot 0.02, X 0.5 and Y 0.4. A read failure restores all three fallbacks.
		/// </summary>
		private bool GetCrosshairParameters(GenericDeviceInterface iface)
		{
			// try to get defaults from device - if not possible use last known values
			iface.OpenConnection();

			if (iface.IsOpen)
			{
				try
				{
					SpotDiameter = iface.GetDoubleFromDevice(CommandName.RelativeMeasurementSpotSize);
					CrosshairOffsetX = iface.GetDoubleFromDevice(CommandName.RelativeCrosshairCenterX);
					CrosshairOffsetY = iface.GetDoubleFromDevice(CommandName.RelativeCrosshairCenterY);

					if (SpotDiameter == 0.0) 
						SpotDiameter = SpotDiameterDefault;
					if (CrosshairOffsetX == 0.0) 
						CrosshairOffsetX = CrosshairOffsetXDefault;
					if (CrosshairOffsetY == 0.0) 
						CrosshairOffsetY = CrosshairOffsetYDefault;

					SpotDiameterDefault = SpotDiameter;
					CrosshairOffsetXDefault = CrosshairOffsetX;
					CrosshairOffsetYDefault = CrosshairOffsetY;
				}
				catch (Exception)
				{
					CrosshairOffsetX = CrosshairOffsetXDefault;
					CrosshairOffsetY = CrosshairOffsetYDefault;
					SpotDiameter = SpotDiameterDefault;
				}
				return true;
			}
			Log.Error(Strings.ConnectionWizard_ErrorConnectingToInterface + " " + SelectedDevice.Name);
			return false;
		}
		private void ImageContainer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The crosshair is laid out again on resize only after frames have made it visible.
			if (Crosshair.Visibility == Visibility.Visible)
			{
				setupCrosshair();
			}
		}
		/// <summary>
		/// Runs for each decoded frame. The first frame releases the UI lock. The timeout is
		/// stopped on entry and restarted at the end, so four seconds without frames aborts the
		/// stream. A paused frame returns before the restart, which leaves the timeout off while
		/// paused.
		/// </summary>
		private void mjpeg_FrameReady(object sender, FrameReadyEventArgs e)
		{
			// unlock UI if frame never was received
			if (frameNeverReceived)
			{
				frameNeverReceived = false;
				UILocked = false;
			}

			// don't freeze UI if no frame arrives anymore!
			frameReadTimeout.Stop();

			// STOP here if paused
			if (VideoPaused)
				return;

			// now store new data
			rawData = e.FrameBuffer;

			//set overlay and create a capture
			capture = CaptureScreen(Overlay, 96, 96, 200, 100);
			// The overlay is captured at 200 pixels wide on every frame, before it is passed to an
			// overlay recorder.
			setOverlayOnRecorder();

			// set ImageContainer Image Source if visible
			if (e is ExtendedFrameReadyEventArgs)
			{
				// Extended frames carry the raw buffer, which is decoded here into a fresh
				// BitmapImage; other frames supply a ready bitmap.
				BitmapImage bi = new BitmapImage();
				bi.BeginInit();
				bi.StreamSource = new MemoryStream((e as ExtendedFrameReadyEventArgs).RawFrameBuffer);
				bi.EndInit();
				ImageContainer.Source = bi;
			}
			else
			{
				ImageContainer.Source = e.BitmapImage;
			}

			// draw a crosshair (just larger ellipse) onto the screen to show clients
			// their laser spot position
			if (drawCrosshair && Crosshair != null)
			{
				UILocked = false;
				Crosshair.Visibility = Visibility.Visible;
				setupCrosshair();
			}

			frameReadTimeout.Start();
		}
		private void setOverlayOnRecorder()
		{
			//if the video is recorded with overlay, the recorder needs a freezed (readonly)bitmap
			if (_mjpeg is MJpegRecorderWithOverlay){
				// Freeze makes the bitmap read-only and usable from other threads, and the
				// assignment happens under the recorder's SyncLock.
				capture.Freeze();

				var mJpegRecorderWithOverlay = _mjpeg as MJpegRecorderWithOverlay;
				lock (mJpegRecorderWithOverlay.SyncLock)
				{
					mJpegRecorderWithOverlay.Overlay = capture;
				}
			}
		}
		private void setupCrosshair()
		{
			// e.g. a 1280-pixel frame shown 640 wide gives a ratio of 0.5. A spot of 0.01 then
			// gives a 6.4-pixel circle, and an X offset of 0.5 gives a left margin of 320 - 3.2 =
			// 316.8.
			double sizeRatio = ImageContainer.ActualWidth / ImageContainer.Source.Width;
			double circleDiameter = (ImageContainer.Source.Width * SpotDiameter) * sizeRatio;
			// The spot size from the device is a diameter: the full width and height of the ellipse.
			Crosshair.Height = Crosshair.Width = circleDiameter;
			Crosshair.Margin =
				 new Thickness
				(ImageContainer.ActualWidth * CrosshairOffsetX - circleDiameter * 0.5, 
				ImageContainer.ActualHeight * CrosshairOffsetY - circleDiameter * 0.5,
				0, 0);
		}

		#endregion

		#region Dispose & CaptureScreen
		/// <summary>
		/// Mirrors the stop branch without its waits: handlers are detached, the recording
		/// finished, both timers stopped and the recorder disposed. Any exception is swallowed, and
		/// finally still drops the recording object and the polling subscription.
		/// </summary>
		public override void Dispose()
		{
			// unsubscribe from all events
			try
			{
				Workspace.S.AlarmsSubsystem.Alarm -= AlarmsSubsystem_Alarm;
				_videoViewConfig.CollectionChanged -= _videoViewConfig_CollectionChanged;
				Workspace.S.DataRecorderEvent -= This_DataRecorderEvent;

				// stop any recording
				if (_recordingBehavior != null)
				{
					// Finish the recording!
					_recordingBehavior.StopRecording();
				}

				// Stop a running stream as stopping the video does, so neither its frames nor
				// the timeouts reach the closed view.
				frameReadTimeout.Stop();
				videoRecordingStopTimer.Stop();
				if (_mjpeg != null)
				{
					tokenSource.Cancel();
					_mjpeg.FrameReady -= mjpeg_FrameReady;
					_mjpeg.ErrorRecording -= mjpeg_ErrorRecording;
					_mjpeg.Error -= _mjpeg_Error;
					_mjpeg.Dispose();
					_mjpeg = null;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// empty this object so any ObjectDisposedExceptions are skipped
				_recordingBehavior = null;
				Workspace.S.PollingEvent -= This_PollingEvent;
			}
		}

		/// <summary>
		/// Renders target through a VisualBrush into a bitmap whose height follows the target's
		/// aspect ratio, so the passed sizeY is replaced. e.g. bounds of 400x100 give a ratio of
		/// 0.25; at 96 dpi and sizeX 200, the bitmap is 200x50.
		/// </summary>
		private static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY, int sizeX, int sizeY)
		{
			if (target == null)
			{
				return null;
			}

			Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
			double heightRatio = bounds.Height / bounds.Width;
			sizeY = (int)(heightRatio * sizeX * dpiY / 96.0);

			RenderTargetBitmap rtb = new RenderTargetBitmap((int)(sizeX * dpiX / 96.0), sizeY, dpiX, dpiY, PixelFormats.Pbgra32);

			DrawingVisual dv = new DrawingVisual();
			using (DrawingContext ctx = dv.RenderOpen())
			{
				VisualBrush vb = new VisualBrush(target);
				ctx.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), new Size(sizeX, sizeY)));
			}

			rtb.Render(dv);
			return rtb;
		}
		#endregion
	}
}
