/*
 * Builds the view model for the devices pane. The constructor passes the shared
 * DataModel.S.ConnectionConfigurations to an ObvervableViewAdapterCollection typed to yield
 * DeviceEntryViewModel entries, and exposes that one instance through two properties.
 */
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace Raylib.Multidrop.ViewModels
{
	/// <summary>
	/// Provides controls and display of the list of devices known to the application.
	/// </summary>
	[Serializable]
	class DevicesListViewModel : ViewModelCommons
	{
		/// <summary>
		/// Static and not readonly, so the constructor copies whatever value it holds at
		/// construction time into ContentId.
		/// </summary>
		public static string DevicesViewContentID = "Devices";

		public ObvervableViewAdapterCollection<ObservableCollection<IConnectionConfiguration>, DeviceEntryViewModel, IConnectionConfiguration> Devices { get; set; }
		public ObvervableViewAdapterCollection<ObservableCollection<IConnectionConfiguration>, DeviceEntryViewModel, IConnectionConfiguration> DeviceViewModels { get; set; }

		public DevicesListViewModel() : base(Strings.DevicesViewTitle)
		{
			ContentId = DevicesViewContentID;
			IconSource = new BitmapImage();
			DeviceViewModels = new ObvervableViewAdapterCollection<ObservableCollection<IConnectionConfiguration>, DeviceEntryViewModel, IConnectionConfiguration>(
				DataModel.S.ConnectionConfigurations
				);
			// Both properties now refer to the same object, so reassigning either one later leaves
			// the other unchanged.
			Devices = DeviceViewModels; // For UI prototyping
		}

		public override void Dispose()
		{

		}
	}
}
