using System.Windows.Input;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels.viewdatafilters;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Settings of one graph: the devices it draws (SensorConfigurations). A
    /// device already in the graph is not added a second time; DeviceFilter hides it from pickers.
    /// </summary>
    internal class GraphSettingsViewModel : ViewModelCommons
    {
        private GraphConfiguration configuration;
        private RelayCommand _addSensor;
        private RelayCommand _removeSensor;

        public GraphConfiguration SensorConfigurations
        {
            get { return configuration; }
        }

        public IViewDataFilter DeviceFilter { get; private set; }

        /// <summary>
        /// Parameter: the IConnectionConfiguration to draw.
        /// </summary>
        public ICommand AddSensor
        {
            get { return _addSensor ?? (_addSensor = new RelayCommand(p => AddSensorFor(p as IConnectionConfiguration), p => p is IConnectionConfiguration && DeviceFilter.Filter(p))); }
        }

        /// <summary>
        /// Parameter: the SensorToGraphConfiguration to drop.
        /// </summary>
        public ICommand RemoveSensor
        {
            get { return _removeSensor ?? (_removeSensor = new RelayCommand(p => configuration.Remove(p as SensorToGraphConfiguration), p => p is SensorToGraphConfiguration)); }
        }

        public GraphSettingsViewModel(GraphConfiguration configuration) : base(configuration.Title)
        {
            this.configuration = configuration;
            DeviceFilter = new ExcludingDeviceFilter(this);
        }

        internal SensorToGraphConfiguration AddSensorFor(IConnectionConfiguration device)
        {
            if (!DeviceFilter.Filter(device))
            {
                return null;
            }
            var sensor = new SensorToGraphConfiguration() { DeviceIdentification = device.Name };
            configuration.Add(sensor);
            return sensor;
        }
    }
}
