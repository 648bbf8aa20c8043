/*
 * Picks the data template that renders each docked pane from the type of its view model, choosing
 * among ten template properties set from outside. Each listed view model type maps to its own
 * template, so the order of the checks matters only if one listed type derives from another.
 */
using Raylib.Multidrop.model;
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.ViewModels
{
    class PanesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// An item of no listed type goes to the base DataTemplateSelector, which returns null. A
        /// template property left unassigned also yields null for its type.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is GraphPlotControlsViewModel)
                return GraphPlotPropertyViewTemplate;
            else if (item is GraphPlotViewModel)
                return GraphPlotViewModelTemplate;
            else if (item is DevicesListViewModel)
                return DeviceViewTemplate;
            else if (item is VideoViewModel)
                return VideoViewTemplate;
            else if (item is DigitalValueViewModel)
                return DigitalViewTemplate;
            else if (item is LoggingViewModel)
                return ApplicationLogViewTemplate;
            else if (item is DeviceConfigurationViewModel)
                return DeviceConfigurationViewModelTemplate;
            else if (item is RecentlyUsedConfigurationsViewModel)
                return WelcomePage;
            else if (item is LogReviewViewModel)
                return LogReview;
            else if (item is VideoReviewViewModel)
                return VideoReview;

            return base.SelectTemplate(item, container);
        }

        public DataTemplate GraphPlotViewModelTemplate { get; set; }
        public DataTemplate GraphPlotPropertyViewTemplate { get; set; }
        public DataTemplate DeviceViewTemplate { get; set; }
        public DataTemplate VideoViewTemplate { get; set; }
        public DataTemplate DigitalViewTemplate { get; set; }
        public DataTemplate ApplicationLogViewTemplate { get; set; }
        public DataTemplate DeviceConfigurationViewModelTemplate { get; set; }
        public DataTemplate WelcomePage { get; set; }
        public DataTemplate VideoReview { get; set; }
        public DataTemplate LogReview { get; set; }
    }
}
