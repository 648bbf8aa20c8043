/*
 * Collects the settings of one graph track (command, name, color, head ID and whether the head ID
 * is used) and writes each change straight into the GraphTrackConfig it holds. The constructor
 * builds one selectable item per CommandName value, publishes those items as
 * LocItemCommandValueConverter's static mapping, and fills the color palette. Assigning
 * TrackConfig loads that config's values into the backing fields and raises notifications. After
 * that, each property setter changes its field, notifies and writes to the config, but only when
 * the new value differs. SelectedLocItem is not stored but is found from TrackCommandAssociation
 * on each read, and GetWizardData hands back the view model itself.
 */
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xceed.Wpf.Toolkit;
using System.Windows.Media;
using System.Drawing;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// this class is for data collecting only
    /// </summary>
    internal class GraphTrackWizardViewModel : ViewModelCommons, IDataWizard
    {
        /// <summary>
        /// Filled once by the constructor. SelectedLocItem searches whichever array is current, so
        /// replacing it through DeviceCommands changes which items can be found.
        /// </summary>
        private LocItem<CommandName>[] _deviceCommands;
        public string _trackConfigurationName;
        public LocItem<CommandName> _selectedLocItem;
        public CommandName _trackCommandName;
        public System.Drawing.Color _selectedColor;
        private ObservableCollection<ColorItem> colors;
        private bool _headIDEnabled;
        private int _headID;

        /// <summary>
        /// The config is replaced first, so the HeadID and HeadIDEnabled setters below write back
        /// into the new config. Command, name and color go into their fields directly, skipping
        /// their setters' comparison and write-back, which is why their notifications are raised by
        /// hand. TrackCommandAssociation itself gets no notification here.
        /// </summary>
        internal GraphTrackConfig TrackConfig
        {
            get { return _trackConfig; }
            set
            {
                _trackConfig = value;
                _trackCommandName = _trackConfig.CommandName;
                _trackConfigurationName = _trackConfig.TrackName;
                _selectedColor = _trackConfig.TrackColor;
                HeadID = _trackConfig.HeadID;
                HeadIDEnabled = _trackConfig.HeadIDEnabled;
                TriggerPropertyChanged(GetPropertyName(() => TrackConfigurationName));
                TriggerPropertyChanged(GetPropertyName(() => SelectedColor));
                TriggerPropertyChanged(GetPropertyName(() => SelectedLocItem));
            }
        }

        public LocItem<CommandName>[] DeviceCommands
        {
            get { return _deviceCommands; }
            set { _deviceCommands = value; }
        }

        public string TrackConfigurationName
        {
            get { return _trackConfigurationName; }
            set
            {
                if (_trackConfigurationName != value)
                {
                    _trackConfigurationName = value;
                    TriggerPropertyChanged(GetPropertyName(() => this.TrackConfigurationName));
                    _trackConfig.TrackName = _trackConfigurationName;
                }
            }
        }

        /// <summary>
        /// Searches DeviceCommands in order for the item whose Content equals the current command.
        /// Returns null when no item carries that command, for example after DeviceCommands was
        /// replaced by an array without it.
        /// </summary>
        public LocItem<CommandName> SelectedLocItem
        {
            get
            {
                foreach (var item in _deviceCommands)
                {
                    if (item.Content == this.TrackCommandAssociation)
                        return item;
                }

                return null;
            }
            set
            {
                // Compared with the item of the current command, which a new TrackConfig may have
                // changed; a cleared selection keeps the command.
                if (value != null && SelectedLocItem != value)
                {
                    _selectedLocItem = value;
                    TriggerPropertyChanged(GetPropertyName(() => this.SelectedLocItem));
                    TrackCommandAssociation = _selectedLocItem.Content;
                }
            }
        }

        /// <summary>
        /// The config's command is updated before the name check, and SelectedLocItem already sees
        /// the new command at that point. An empty or null name is therefore filled with the new
        /// command's localized text, and since that goes through the TrackConfigurationName setter,
        /// the name also reaches the config. A name that is already set is kept.
        /// </summary>
        public CommandName TrackCommandAssociation
        {
            get { return _trackCommandName; }
            set
            {
                if (_trackCommandName != value)
                {
                    _trackCommandName = value;
                    TriggerPropertyChanged(GetPropertyName(() => this.TrackCommandAssociation));
                    TriggerPropertyChanged(GetPropertyName(() => this.SelectedLocItem));
                    _trackConfig.CommandName = _trackCommandName;
                    if (this.TrackConfigurationName == null || this.TrackConfigurationName.Equals(string.Empty))
                    {
                        TrackConfigurationName = this.SelectedLocItem.LocText;
                    }
                }
            }
        }

        public System.Drawing.Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    TriggerPropertyChanged(GetPropertyName(() => this.SelectedColor));
                    _trackConfig.TrackColor = _selectedColor;
                }
            }
        }

        public ObservableCollection<ColorItem> Colors
        {
            get { return colors; }
            set { colors = value; }
        }

        public bool HeadIDEnabled
        {
            get
            {
                return _headIDEnabled;
            }

            set
            {
                if (_headIDEnabled != value)
                {
                    _headIDEnabled = value;
                    TriggerPropertyChanged(GetPropertyName(() => this.HeadIDEnabled));
                    _trackConfig.HeadIDEnabled = _headIDEnabled;
                }
            }
        }

        public int HeadID
        {
            get
            {
                return _headID;
            }

            set
            {
                if (_headID != value)
                {
                    _headID = value;
                    TriggerPropertyChanged(GetPropertyName(() => this.HeadID));
                    _trackConfig.HeadID = value;
                }
            }
        }
        /// <summary>
        /// Starts with a fresh config so that the setters can write through before TrackConfig is
        /// ever assigned.
        /// </summary>
        private GraphTrackConfig _trackConfig = new GraphTrackConfig();

        public GraphTrackWizardViewModel()
        {
            var locItems = new List<LocItem<CommandName>>();

            // Creates one item per enum value, keyed by the value's name. LocText then shows the
            // localized string for that name, or the name itself when no resource matches.
            foreach (CommandName val in EnumUtil.GetValues<CommandName>())
            {
                locItems.Add(new LocItem<CommandName>(Enum.GetName(typeof(CommandName), val), val));
            }
            _deviceCommands = locItems.ToArray();

            // A static field shared by all instances, so each new wizard overwrites it with its
            // own array of equal content.
            LocItemCommandValueConverter.mappings = locItems.ToArray();

            colors = new ObservableCollection<ColorItem>();
            // Every palette entry is opaque, because alpha is fixed at 255 whatever the high byte
            // holds.
            for (int i = 0; i < ColorValues.Length; i++)
            {
                colors.Add(new ColorItem(System.Windows.Media.Color.FromArgb(255, getR(ColorValues[i]), getG(ColorValues[i]), getB(ColorValues[i])), string.Empty)); //not ColorName then Clipping Issue
            }
        }

        /// <summary>
        /// Returning the view model itself lets the caller read TrackConfig and every bound
        /// property from one object.
        /// </summary>
        public object GetWizardData()
        {
            return this;
        }

        /// <summary>
        /// Each value is read as 0x00RRGGBB by getR, getG and getB, and the top byte is ignored.
        /// </summary>
        private static uint[] ColorValues =
        {
            #region Xceed Colors
	            0x00ff00ff,0x0000ffff,0x00000000,0x00800000,0x00008000,0x00000080,0x00808000,
	            0x00800080,0x00008080,0x00808080,0x00c00000,0x0000c000,0x000000c0,0x00c0c000,
	            0x00c000c0,0x0000c0c0,0x00a00000,0x0000a000,0x000000a0,0x00a0a000,0x00a000a0,
	            0x0000a0a0,0x00a0a0a0,0x00e00000,0x0000e000,0x000000e0,0x00e000e0,0x0000e0e0,
	            0x00e0e0e0
            #endregion
        };

        /// <summary>
        /// Each mask picks out one channel: for 0x00123456, getR gives 0x12, getG gives 0x34 and
        /// getB gives 0x56.
        /// </summary>
        private byte getB(uint colorValue)
        {
            return (byte)(colorValue & 0x000000FF);
        }
        private byte getR(uint colorValue)
        {
            return (byte)((colorValue & 0x00FF0000) >> 16);
        }
        private byte getG(uint colorValue)
        {
            return (byte)((colorValue & 0x0000FF00) >> 8);
        }

        /// <summary>
        /// Nothing held here needs releasing.
        /// </summary>
        public override void Dispose()
        {
            // Empty
        }
    }
}
