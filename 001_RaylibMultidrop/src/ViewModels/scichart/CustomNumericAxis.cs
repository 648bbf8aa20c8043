/*
 * Numeric axis view model carrying a HasScrollbar flag whose setter notifies listeners through
 * OnPropertyChanged.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace Raylib.Multidrop.ViewModels.scichart
{
    public class CustomNumericAxis : NumericAxisViewModel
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
