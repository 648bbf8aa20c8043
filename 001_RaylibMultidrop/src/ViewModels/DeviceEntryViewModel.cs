/*
 * Wraps one connection configuration for the devices list and mirrors its Name into Title,
 * listening to the configuration's PropertyChanged only while attached.
 */
using System.ComponentModel;
using Raylib.Multidrop.components.collections;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// One entry of the devices list, wrapping one connection configuration. Name changes of the
    /// configuration are passed on.
    /// </summary>
    class DeviceEntryViewModel : ViewModelCommons, IComposite<IConnectionConfiguration>
    {
        private IConnectionConfiguration _composite;

        public IConnectionConfiguration Composite
        {
            get { return _composite; }
            set
            {
                // The handler leaves the old configuration before the new one is taken, so a
                // replaced configuration no longer updates this entry's Title.
                detach();
                _composite = value;
                if (_composite is INotifyPropertyChanged)
                {
                    (_composite as INotifyPropertyChanged).PropertyChanged += composite_PropertyChanged;
                }
                Title = _composite == null ? null : _composite.Name;
                TriggerPropertyChanged(GetPropertyName(() => Composite));
            }
        }

        private void composite_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change, not only Name, resets Title; Title announces itself only when
            // the text differs.
            Title = _composite.Name;
        }

        private void detach()
        {
            if (_composite is INotifyPropertyChanged)
            {
                (_composite as INotifyPropertyChanged).PropertyChanged -= composite_PropertyChanged;
            }
        }

        public override void Dispose()
        {
            // Dispose only unhooks; Composite is kept, its events just stop reaching this entry.
            detach();
        }
    }
}
