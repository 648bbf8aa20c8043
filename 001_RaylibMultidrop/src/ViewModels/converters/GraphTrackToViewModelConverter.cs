/*
 * Turns graph track configurations into TrackConfigurationViewModel instances for WPF bindings. A
 * single config or a list needs an IDeviceNameConfiguration as the converter parameter. A
 * SensorToGraphConfiguration needs no parameter and serves as its own name source. Any other value
 * passes through unchanged, and ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

namespace Raylib.Multidrop.ViewModels.converters
{
    public class GraphTrackToViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is model.GraphTrackConfig && parameter is model.IDeviceNameConfiguration)
            {
                return new TrackConfigurationViewModel(value as model.GraphTrackConfig, parameter as model.IDeviceNameConfiguration);
            }

            if (value is IList<Raylib.Multidrop.model.GraphTrackConfig> && parameter is model.IDeviceNameConfiguration)
            {
                var result = new List<TrackConfigurationViewModel>();
                foreach (var item in value as IList<Raylib.Multidrop.model.GraphTrackConfig>)
                {
                    result.Add(new TrackConfigurationViewModel(item, parameter as model.IDeviceNameConfiguration));
                }

                return result;
            }

            if (value is model.SensorToGraphConfiguration)
            {
                // The source collection comes from an as-cast, so it is null when
                // TrackConfigurations is not an ObservableCollection; only the view models built
                // in this branch get a DigitalViewCommandFilter.
                var result = new ObservableTrackconfigurationViewModelCollection((value as model.SensorToGraphConfiguration).TrackConfigurations as ObservableCollection<model.GraphTrackConfig>, value as model.IDeviceNameConfiguration);
                foreach (var item in (value as model.SensorToGraphConfiguration).TrackConfigurations)
                {
                    var vm = new TrackConfigurationViewModel(item, value as model.SensorToGraphConfiguration);
                    vm.CommandFilter = new viewdatafilters.DigitalViewCommandFilter(vm);
                    result.Add(vm);
                }

                return result;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
