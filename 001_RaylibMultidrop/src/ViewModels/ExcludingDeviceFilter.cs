/*
 * Hides connection configurations whose name is already used by a sensor in the given graph
 * settings.
 */
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels.viewdatafilters;

namespace Raylib.Multidrop.ViewModels
{
	internal class ExcludingDeviceFilter : IViewDataFilter
	{
		public ExcludingDeviceFilter(GraphSettingsViewModel graphSettingsViewModel)
		{
			this.graphSettingsViewModel = graphSettingsViewModel;
		}

		public bool Filter(object item)
		{
			// Items that are not configurations, including null, pass.
			if (!(item is IConnectionConfiguration)) return true;
			foreach (SensorToGraphConfiguration sensor in graphSettingsViewModel.SensorConfigurations)
			{
				// A single name match is enough to exclude the item.
				if (sensor.DeviceIdentification == (item as IConnectionConfiguration).Name) return false;
			}
			return true;
		}

		private GraphSettingsViewModel graphSettingsViewModel;
	}
}
