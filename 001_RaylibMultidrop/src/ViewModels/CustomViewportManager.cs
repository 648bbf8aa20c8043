using SciChart.Charting.ViewportManagers;
using System.Windows;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// We define this to test some properties around offscreen rendering graphs
    /// </summary>
    public class CustomViewportManager : DefaultViewportManager
    {
        /// <summary>
        /// Only forwards to the base class and adds no behaviour.
        /// </summary>
        public CustomViewportManager()
            :base()
        {

        }
    }
}
