/*
 * Review screen for logs that reuses the whole video review view model and changes only its title
 * and the type recorded in its configuration.
 */
using System;
using Raylib.Multidrop.model;
using System.Runtime.CompilerServices;
using Raylib.Multidrop.Properties;
using System.Threading.Tasks;
using System.Windows;
using Teldadex.AsciiTalk.ViewModels;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Axes;
using Xceed.Wpf.Toolkit;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Utility.Mouse;
using System.Security.Policy;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;

namespace Raylib.Multidrop.ViewModels
{
    internal class LogReviewViewModel : VideoReviewViewModel
    {

        /// <summary>
        /// The base constructor runs first, so these assignments overwrite any Title or config.type
        /// it set.
        /// </summary>
        public LogReviewViewModel(VideoReviewConfiguration config) : base(config)
        {
            Title = Strings.LogReview;
            config.type = typeof(LogReviewViewModel);
        }
   }
}
