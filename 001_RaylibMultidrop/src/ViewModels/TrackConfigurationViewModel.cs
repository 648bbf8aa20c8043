/*
 * Wraps a GraphTrackConfig so a view can bind to its track name, color and an expanded flag,
 * raising a change notification on each edit. The view model listens to its own PropertyChanged,
 * so assigning Command rebuilds TrackName from the device name and the command's LocText.
 */
using System;

namespace Raylib.Multidrop.ViewModels
{
    internal class TrackConfigurationViewModel : DeviceConnectedViewModel
    {
        private Multidrop.model.GraphTrackConfig _configuration;
        private bool _IsExpanded;

        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                // Notifies only on a real change, so re-setting the same value raises nothing.
                if (!_IsExpanded.Equals(value))
                {
                    _IsExpanded = value;
                    TriggerPropertyChanged("IsExpanded");
                }
            }
        }

        public string TrackName
        {
            get { return _configuration.TrackName; }
            set
            {
                // Writes straight into the wrapped config, so Configuration sees the edit; unlike
                // IsExpanded, it notifies even when the value is unchanged.
                _configuration.TrackName = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => TrackName));
            }
        }

        public System.Drawing.Color TrackColor
        {
            get { return _configuration.TrackColor; }
            set
            {
                _configuration.TrackColor = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => TrackColor));
            }
        }
        
        public Multidrop.model.GraphTrackConfig Configuration { get { return _configuration; } }

        public TrackConfigurationViewModel(Multidrop.model.GraphTrackConfig configuration, Multidrop.model.IDeviceNameConfiguration nameInterface) : base(configuration, nameInterface)
        {
            this._configuration = configuration;
            // Self-subscription; Command changes raised elsewhere reach the handler below.
            this.PropertyChanged += TrackConfigurationViewModel_PropertyChanged;
        }

        void TrackConfigurationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Device.Name "Pump" and LocText "Flow" give "Pump Flow"; the TrackName notification
            // re-enters here but fails the name check, so it does not loop.
            if (e.PropertyName == ViewModelCommons.GetPropertyName(() => Command) && this.Command != null)
            {
                TrackName = Device.Name + " " + this.Command.LocText;
            }
        }
    }
}
