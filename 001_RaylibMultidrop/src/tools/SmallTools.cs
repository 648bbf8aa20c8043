using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;

namespace Raylib.Multidrop.tools
{
    static class EnumUtil
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }

    static class ExceptionHandling
    {
        /// <summary>
        /// Returns null when the task only ended by cancellation, otherwise the exception to report.
        /// </summary>
        public static Exception CheckForTaskCanceledException(AggregateException ex)
        {
            if (ex.Flatten().InnerExceptions.All(e => e is OperationCanceledException))
            {
                return null;
            }
            return ex;
        }
    }

    /// <summary>
    /// Hands out distinct track colours in turn, starting over after Reset.
    /// </summary>
    class OxyColorTools
    {
        private static readonly OxyColor[] colors = { OxyColors.Blue, OxyColors.Red, OxyColors.Green, OxyColors.Orange,
            OxyColors.Purple, OxyColors.Brown, OxyColors.DeepPink, OxyColors.Teal, OxyColors.Olive, OxyColors.Black };
        private int next;

        public void Reset()
        {
            next = 0;
        }

        public OxyColor GetOxyColor()
        {
            return colors[next++ % colors.Length];
        }
    }

    /// <summary>
    /// Progress of a task as an amount done out of a total.
    /// </summary>
    public class TaskProgressReport
    {
        public int CurrentProgressAmount { get; set; }
        public int TotalProgressAmount { get; set; }

        public double PercentDone()
        {
            return TotalProgressAmount == 0 ? 0 : 100.0 * CurrentProgressAmount / TotalProgressAmount;
        }
    }
}
