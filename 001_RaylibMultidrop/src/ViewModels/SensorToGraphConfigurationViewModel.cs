/*
 * Wraps a SensorToGraphConfiguration by keeping a reference to it, while also deriving from that
 * same type.
 */
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels
{
    class SensorToGraphConfigurationViewModel : SensorToGraphConfiguration
    {
        SensorToGraphConfiguration _config;
        public SensorToGraphConfigurationViewModel(SensorToGraphConfiguration config)
        {
            this._config = config;
        }
    }
}
