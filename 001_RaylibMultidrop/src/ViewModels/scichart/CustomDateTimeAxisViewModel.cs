/*
 * Date-time axis view model with an extra HasScrollbar flag, whose setter raises a property-change
 * notification so bound views see the new value.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace Raylib.Multidrop.ViewModels.scichart
{
    public class CustomDateTimeAxisViewModel : DateTimeAxisViewModel
    {
        private bool _hasScrollbar;

        public bool HasScrollbar
        {
            get => _hasScrollbar;
            set
            {
                _hasScrollbar = value;
                OnPropertyChanged(nameof(HasScrollbar));
            }
        }
    }
}
