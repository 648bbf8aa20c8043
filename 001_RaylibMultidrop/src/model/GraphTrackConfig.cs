using System;
using System.Drawing;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// One track of a graph: the command plotted for a device, optionally for one head only.
    /// </summary>
    [Serializable]
    public class GraphTrackConfig : DataModelCommons
    {
        public CommandName CommandName { get; set; }
        public Color TrackColor { get; set; }
        public string TrackName { get; set; }
        public bool IsActive { get; set; }
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    TriggerPropertyChanged(GetPropertyName(() => IsVisible));
                }
            }
        }
        private bool _isVisible;
        public bool HeadIDEnabled { get; set; }
        public int HeadID { get; set; }

        internal SensorToGraphConfiguration Parent { get; set; }

        /// <summary>
        /// A new track is polled and shown, as the digital value pane's first track must be.
        /// </summary>
        public GraphTrackConfig()
        {
            IsVisible = true;
            IsActive = true;
        }

        internal static GraphTrackConfig New(CommandName commandName, Color color, string trackName)
        {
            return new GraphTrackConfig { CommandName = commandName, TrackColor = color, TrackName = trackName, IsActive = true };
        }
    }
}
