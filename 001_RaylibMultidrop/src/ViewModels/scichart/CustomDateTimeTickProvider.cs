/*
 * Supplies tick positions for a date-time axis. While the visible range is shorter than 100 ms it
 * returns fixed millisecond steps, and otherwise it defers to the base provider.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections.Generic;

namespace Raylib.Multidrop.ViewModels.scichart
{
    public class CustomDateTimeTickProvider : DateTimeTickProvider
    {
        public override IList<IComparable> GetMinorTicks(IAxisParams axis)
        {
            // The axis's visible range must be a DateRange, because the direct cast throws for any
            // other range type.
            SciChart.Data.Model.DateRange range = (SciChart.Data.Model.DateRange)axis.VisibleRange;

            // Example: a 50 ms window gives minor ticks at Min plus 0, 2, 4, 6 and 8 ms, while a
            // window of exactly 100 ms goes to the base provider.
            if (TimeSpan.FromTicks(range.Diff.Ticks).TotalMilliseconds < 100)
            {
                return new IComparable[]
                {
                    range.Min,
                    range.Min.AddMilliseconds(2),
                    range.Min.AddMilliseconds(4),
                    range.Min.AddMilliseconds(6),
                    range.Min.AddMilliseconds(8)
                };
            }
            return base.GetMinorTicks(axis);
        }

        public override IList<IComparable> GetMajorTicks(IAxisParams axis)
        {
            SciChart.Data.Model.DateRange range = (SciChart.Data.Model.DateRange)axis.VisibleRange;

            if (TimeSpan.FromTicks(range.Diff.Ticks).TotalMilliseconds < 100)
            {
                // Major ticks fall every 20 ms from Min up to Min plus 100 ms, so for a 50 ms
                // window the later ones lie past the visible maximum.
                return new IComparable[]
                {
                    range.Min,
                    range.Min.AddMilliseconds(20),
                    range.Min.AddMilliseconds(40),
                    range.Min.AddMilliseconds(60),
                    range.Min.AddMilliseconds(80),
                    range.Min.AddMilliseconds(100)
                };
            }

            return base.GetMajorTicks(axis);
        }
    }

}
