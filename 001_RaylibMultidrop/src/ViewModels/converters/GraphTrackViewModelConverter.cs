/*
 * Converts between a track wizard view model and a `GraphTrackConfig` in both directions, and
 * returns null for any other target type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.converters
{
    class GraphTrackViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(GraphTrackConfig))
            {
                var track = value as GraphTrackWizardViewModel;
                return GraphTrackConfig.New(track.TrackCommandAssociation, track.SelectedColor, track.TrackConfigurationName);
            }
            return null;
        }



        /// <summary>
        /// Fills the wizard passed as the converter parameter when there is one; otherwise it
        /// creates a new wizard. Command name, colour and track name are copied from the
        /// configuration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(GraphTrackWizardViewModel))
            {
                var track = value as GraphTrackConfig;
                GraphTrackWizardViewModel trackWizard;

                if (parameter is GraphTrackWizardViewModel)
                {
                    trackWizard = parameter as GraphTrackWizardViewModel;
                }
                else
                {
                    trackWizard = new GraphTrackWizardViewModel();
                }

                trackWizard.TrackCommandAssociation = track.CommandName;
                trackWizard.SelectedColor = track.TrackColor;
                trackWizard.TrackConfigurationName = track.TrackName;
                return trackWizard;
            }
            return null;
        }

        internal static GraphTrackViewModelConverter New()
        {
            return new GraphTrackViewModelConverter();
        }
    }
}
