/*
 * Keeps one device's graph settings: an observable list of GraphTrackConfig tracks, the device
 * identification and an expanded flag, with changes reported through TriggerPropertyChanged.
 * Tracks are added either as new entries built by AddSeriesConfiguration or as existing objects
 * through AddGraphTrackConfig, and both set the track's Parent to this instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using Raylib.Multidrop.engine;

namespace Raylib.Multidrop.model
{
    [Serializable]
    internal class SensorToGraphConfiguration : DataModelCommons, IDeviceNameConfiguration
    {
        private ObservableCollection<GraphTrackConfig> displayList;
        private string deviceIdentification;
        private bool _isExpanded;

        /// <summary>
        /// Exposes the backing ObservableCollection itself, so adds and removes made through it
        /// still raise collection-change events.
        /// </summary>
        public IList<GraphTrackConfig> TrackConfigurations
        {
            get
            {
                return displayList;
            }
        }

        public string DeviceIdentification
        {
            get
            {
                return deviceIdentification;
            }
            set
            {
                // Together the two tests amount to an ordinal inequality check, so changing from
                // null to text and from text to null both count as changes.
                if ((deviceIdentification != null && !deviceIdentification.Equals(value))
                    || deviceIdentification != value)
                {
                    deviceIdentification = value;
                    TriggerPropertyChanged("DeviceIdentification");
                }
            }
        }

        internal static SensorToGraphConfiguration Default()
        {
            return new SensorToGraphConfiguration();
        }

        public SensorToGraphConfiguration()
        {
            this.displayList = new ObservableCollection<GraphTrackConfig>();
            // A new instance starts with no tracks, the placeholder identification and an expanded
            // state.
            this.deviceIdentification = "not defined";
            _isExpanded = true;
        }

        internal void AddSeriesConfiguration(string trackName, CommandName commandName, System.Drawing.Color color)
        {
            // No duplicate check here: every call appends a fresh, active track.
            TrackConfigurations.Add(new GraphTrackConfig()
            {
                CommandName = commandName,
                TrackColor = color,
                TrackName = trackName,
                IsActive = true,
                Parent = this
            });
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    TriggerPropertyChanged(GetPropertyName(() => IsExpanded));
                }
            }
        }

        internal void AddGraphTrackConfig(GraphTrackConfig graphTrackConfig)
        {
            // A track already present, as judged by Contains, is skipped, so its Parent is not
            // reassigned.
            if (!TrackConfigurations.Contains(graphTrackConfig))
            {
                TrackConfigurations.Add(graphTrackConfig);
                graphTrackConfig.Parent = this;
            }
        }

        internal void RemoveGraphTrackConfig(GraphTrackConfig graphTrackConfig)
        {
            // A track that is not in the list is ignored, and removal leaves the track's Parent as
            // it was.
            if (TrackConfigurations.Contains(graphTrackConfig))
            {
                TrackConfigurations.Remove(graphTrackConfig);
            }
        }
    }
}
