/*
 * Mouse-wheel zoom that chooses its zoom direction on each mouse move from where the pointer sits,
 * then hands the move to the base modifier.
 */
using Raylib.Multidrop.model;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.ViewModels.scichart
{
    public class CustomScrollZoomModifier : MouseWheelZoomModifier
    {
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            bool isInBounds = IsPointWithinBounds(e.MousePoint, ModifierSurface);
            bool isInYAxis = IsPointWithinBounds(e.MousePoint, this.YAxis);
            bool isInXAxis = IsPointWithinBounds(e.MousePoint, this.XAxis);

            // The chart area is tested first, then the Y axis, then the X axis; outside all three
            // the previous direction is kept.
            if (isInBounds)
            {
                this.XyDirection = XyDirection.XYDirection;
            }
            else if (isInYAxis)
            {
                this.XyDirection = XyDirection.YDirection;
            }
            else if (isInXAxis)
            {
                this.XyDirection = XyDirection.XDirection;
            }

            base.OnModifierMouseMove(e);
        }

        /// <summary>
        /// Translates the point from root-grid coordinates into the element's own and checks it
        /// lies within the element's size, edges included; element must be a FrameworkElement.
        /// Example: a 200 by 30 axis accepts (200, 30) but rejects (-1, 10).
        /// </summary>
        public bool IsPointWithinBounds(Point point, IHitTestable element)
        {
            Point relativePos = ParentSurface.RootGrid.TranslatePoint(point, element);
            return relativePos.X <= (element as FrameworkElement).ActualWidth && relativePos.X >= 0 && relativePos.Y <= (element as FrameworkElement).ActualHeight && relativePos.Y >= 0;
        }

    }
}
