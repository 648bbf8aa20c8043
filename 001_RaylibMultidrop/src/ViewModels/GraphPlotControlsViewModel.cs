using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Raylib.Multidrop.ViewModels
{
	class GraphPlotControlsViewModel : ViewModelCommons
	{
		#region PROPERTIES

		CollectionViewSource TrackConfigsViewSource { get; set; }

		public System.ComponentModel.ICollectionView TrackConfigs { get; set; }

		CollectionViewSource _deviceConfigurationsSource;
		ICollectionView _deviceConfigurations;
		public ICollectionView DeviceConfigurations
		{
			get { return _deviceConfigurations; }
			private set
			{
				if (value != _deviceConfigurations)
				{
					_deviceConfigurations = value;
					TriggerPropertyChanged("DeviceConfigurations");
				}
			}
		}

		public System.Windows.Input.ICommand StartPollingCommand
		{
			get { return Workspace.S.StartPolling; }
		}

		/// <summary>
		/// The device picked in the track list is the one a finished track wizard adds its track to.
		/// </summary>
		public SensorToGraphConfiguration DeviceSelection
		{
			get { return Workspace.S.CurrentlySelectedSensorToGraphConfiguration; }
			set { Workspace.S.CurrentlySelectedSensorToGraphConfiguration = value; }
		}

		#endregion

		public readonly string GraphPlotPropertiesContentID = "Graph Controls";

		public static string TrackListViewModelID = "TrackList";

		public GraphPlotControlsViewModel() : base(Strings.GraphPlotPropertiesTitle)
		{
            // ContentId uses TrackListViewModelID, not GraphPlotPropertiesContentID, so layout
            // lookups must use TrackList.
            ContentId = TrackListViewModelID;
			
			var uri = new Uri("/Assets/property-blue.png", UriKind.RelativeOrAbsolute);
			var icon = new BitmapImage();
			{
				// BeginInit and EndInit bracket UriSource so the image loads once with the source
				// set.
				icon.BeginInit();
				icon.UriSource = uri;
				icon.EndInit();
			}
			IconSource = icon;

			// register for property change handling
			Workspace.S.PropertyChanged += Workspace_PropertyChanged;

			// Init ui and data
			populateTrackConfigs();
			populateDeviceConfigs();

			Title = "Select Connection";
		}

		/// <summary>
		/// The static workspace keeps a reference to this handler, so this finalizer only runs once
		/// that reference is gone.
		/// </summary>
		~GraphPlotControlsViewModel()
		{
			Workspace.S.PropertyChanged -= Workspace_PropertyChanged;
		}

		private void Workspace_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Both views are rebuilt when the set of sensor graph configurations on the workspace
			// changes.
			if (e.PropertyName == DataModelCommons.GetPropertyName((() => Workspace.S.CurrentSensorToGraphConfigs)))
			{
				populateTrackConfigs();
				populateDeviceConfigs();
			}
			else if (e.PropertyName == DataModelCommons.GetPropertyName((() => Workspace.S.CurrentlySelectedSensorToGraphConfiguration)))
			{
				populateTrackConfigs();
			}
		}

		/// <summary>
		/// Sets up the router that handles changing UI bindings for sensor/track configurations for the controls
		/// </summary>
		private void populateDeviceConfigs()
		{
			if (_deviceConfigurationsSource == null)
			{
				_deviceConfigurationsSource = new CollectionViewSource();
			}
			// The view source is reused and only its Source swapped; reassigning the View raises
			// DeviceConfigurations changes only when the view object differs.
			_deviceConfigurationsSource.Source = Workspace.S.CurrentSensorToGraphConfigs;
			DeviceConfigurations = _deviceConfigurationsSource.View;
		}

		private void populateTrackConfigs()
		{
			// The track view source is created once and shows the tracks of the selected
			// configuration, or none.
			if (TrackConfigsViewSource == null)
			{
				TrackConfigsViewSource = new CollectionViewSource();
			}
			TrackConfigsViewSource.Source = Workspace.S.CurrentlySelectedSensorToGraphConfiguration?.TrackConfigurations;
			TrackConfigs = TrackConfigsViewSource.View;
			TriggerPropertyChanged("TrackConfigs");
		}

		public override void Dispose()
		{

		}
	}
}
