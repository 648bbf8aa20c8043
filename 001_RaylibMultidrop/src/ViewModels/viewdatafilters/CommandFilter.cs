using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    /// <summary>
    /// A CommandFilter is a Filter that keeps track of the device shown by the
    /// DeviceConnectedViewModel. This means that everytime a new device is shown,
    /// the CommandFilter is notified and updates its Device.
    /// </summary>
    public abstract class CommandFilter : DataModelCommons, IViewDataFilter
        {
        private DeviceConnectedViewModel deviceConnectedViewModel;

        /// <summary>
        /// Returns true to keep an item in the view, false to hide it.
        /// </summary>
        public abstract bool Filter(object item);

        private IConnectionConfiguration _device;
        protected IConnectionConfiguration Device
            {
            get { return _device; }
            set { _device = value; }
            }

        internal CommandFilter(DeviceConnectedViewModel deviceConnectedViewModel)
            {
            this.deviceConnectedViewModel = deviceConnectedViewModel;
            // The view model holds a reference to this filter through the handler, so the filter
            // lives at least as long as the view model does.
            this.deviceConnectedViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(deviceConnectedViewModel_PropertyChanged);
            }

        ~CommandFilter()
            {
            deviceConnectedViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(deviceConnectedViewModel_PropertyChanged);
            }

        void deviceConnectedViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
            // Compares against the name derived from the Device property expression, so a rename
            // of that property keeps the match working.
            if (e.PropertyName == GetPropertyName<IConnectionConfiguration>(() => deviceConnectedViewModel.Device))
                {
                // Writes the field directly; only a Device change on the view model updates it,
                // and it stays null until the first such change.
                _device = deviceConnectedViewModel.Device;
                }
            }

        }
    }
