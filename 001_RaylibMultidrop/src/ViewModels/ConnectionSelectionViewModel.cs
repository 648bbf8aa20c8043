/*
 * Presents the shared list of connection configurations as a filterable WPF collection view so
 * that a user can pick one. The constructor wraps the given collection in a CollectionViewSource
 * and sets the prompt text. A filter assigned afterwards narrows the view, and if nothing remains
 * it swaps the prompt for a no-connections message. The picked item is left in DeviceSelection for
 * the caller to read once the selection view finishes.
 */
using System.ComponentModel;
using System.Windows.Data;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.ViewModels.viewdatafilters;
using System.Collections.ObjectModel;
using System;

namespace Raylib.Multidrop.ViewModels
{
    class ConnectionSelectionViewModel : ViewModelCommons, ISettingsWindow
    {
        #region SelectConnectionText

        private String _selectConnectionText;

		public String SelectConnectionText
        {
            get { return _selectConnectionText; }
            set
            {
                _selectConnectionText = value;
                TriggerPropertyChanged(GetPropertyName(() => this.SelectConnectionText));
            }
        }

        #endregion

        /// <summary>
        /// Holds the chosen connection. The closing action in SettingsWindow and the
        /// ConnectionSelection popup read it after the selection view reports that it is finished.
        /// </summary>
        public IConnectionConfiguration DeviceSelection
        {
            get;set;
        }

        #region DeviceConfigurations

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
        #endregion

        /// <summary>
        /// Write-only, and it needs DeviceConfigurations to exist, so it can only be set after
        /// construction, as in an object initializer. For the same reason, its no-connections text
        /// replaces the prompt the constructor set.
        /// </summary>
        public IViewDataFilter DeviceFilter
        {
            set {
                DeviceConfigurations.Filter = value.Filter;

                if (DeviceConfigurations.IsEmpty)
                {
                    SelectConnectionText = Strings.SelectConnectionNone;
                }
            }
        }

        public String FinishButtonText { get; set; }


        public ConnectionSelectionViewModel(ObservableCollection<IConnectionConfiguration> connections)
        {
            FinishButtonText = Strings.CancelButton;
            populateDeviceConfigs(connections);
            SelectConnectionText = Strings.SelectConnection;
        }

        private void populateDeviceConfigs(ObservableCollection<IConnectionConfiguration> connections)
        {
            if (_deviceConfigurationsSource == null)
            {
                _deviceConfigurationsSource = new CollectionViewSource();
            }
            
            _deviceConfigurationsSource.Source = connections;

            //Note, below must be used to set the collectionview
            DeviceConfigurations = _deviceConfigurationsSource.View;
        }

        public override void Dispose()
        {

        }
    }
}
