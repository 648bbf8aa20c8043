/*
 * Chart modifier that passes every key event to the base class and also animates a zoom back to
 * the full data extents when A is pressed.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility;
using SciChart.Core.Utility.Mouse;
using System;
using System.Windows;
using System.Windows.Input;

namespace Raylib.Multidrop.ViewModels.scichart
{
    public class CustomChartModifier : ChartModifierBase
    {

        public override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        public override void OnModifierKeyDown(ModifierKeyArgs e)
        {
            base.OnModifierKeyDown(e);

            if (e.Key == Key.A)
            {
                // The zoom to extents is animated over half a second instead of being applied at
                // once.
                ParentSurface.ViewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(500));
            }
        }

    }
}
