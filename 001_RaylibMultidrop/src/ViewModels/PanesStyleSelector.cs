/*
 * Chooses the container style for each docked pane from the type of its view model. There are four
 * styles, assigned from outside, and several view model types share one of them.
 */
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.ViewModels
{
    class PanesStyleSelector : StyleSelector
    {
        public Style PlotViewModelStyle { get; set; }
        public Style PlotViewControlsStyle { get; set; }
        public Style DeviceConfigurationViewStyle { get; set; }
        public Style PlainViewModelStyle { get; set; }

        /// <summary>
        /// The checks run in order and the first matching type wins. A type that is not listed,
        /// such as LogReviewViewModel, falls to the base StyleSelector, which returns null. A style
        /// property left unset also yields null.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is GraphPlotViewModel)
                return PlotViewModelStyle;
            else if (item is GraphPlotControlsViewModel)
                return PlotViewControlsStyle;
            else if (item is DevicesListViewModel)
                return PlotViewControlsStyle;
            else if (item is DigitalValueViewModel)
                return PlotViewModelStyle;
            else if (item is VideoViewModel)
                return PlotViewModelStyle;
            else if (item is LoggingViewModel)
                return PlotViewControlsStyle;
            else if (item is DeviceConfigurationViewModel)
                return DeviceConfigurationViewStyle;
            else if (item is RecentlyUsedConfigurationsViewModel)
                return DeviceConfigurationViewStyle;
            else if (item is VideoReviewViewModel)
                return PlainViewModelStyle;

            return base.SelectStyle(item, container);
        }
    }
}
