/*
 * Zoom-pan modifier that, when its data context offers mouse-interaction feedback, pauses track
 * following during a drag and reports how far the drag moved the X axis maximum as a signed tick
 * offset. Mouse down captures the tracking state and the starting X range. Mouse up computes the
 * offset and restores tracking, so each mouse up relies on state from the preceding mouse down.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using System;
using System.Windows;

namespace Raylib.Multidrop.ViewModels.scichart
{
    internal class CustomZoomPanModifier : ZoomPanModifier
    {
        /// <summary>
        /// Set only when the data context implements IMouseInteractionFeedback, and every feedback
        /// call is guarded by it.
        /// </summary>
        private bool hasIMouseInteractionFeedback;
        private IMouseInteractionFeedback feedback;
        /// <summary>
        /// X visible range at mouse down; it is null when the axis range is not a DateRange, and
        /// then no offset is reported.
        /// </summary>
        private DateRange startRange;
        private bool isTrackingAtStart;

        public CustomZoomPanModifier()
        {
            this.DataContextChanged += CustomZoomPanModifier_DataContextChanged;
            // Lets mouse events that other modifiers already marked handled still reach this one.
            this.ReceiveHandledEvents = true;
        }

        private void CustomZoomPanModifier_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is IMouseInteractionFeedback)
            {
                hasIMouseInteractionFeedback = true;
                feedback = (IMouseInteractionFeedback)DataContext;
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);
            if (hasIMouseInteractionFeedback)
            {
                isTrackingAtStart = feedback.FollowTracks;
                // Following is turned off for the drag and turned back on at mouse up only if it
                // was on here.
                if (isTrackingAtStart)
                {
                    feedback.FollowTracks = !feedback.FollowTracks;
                }
                startRange = this.XAxis.VisibleRange as DateRange;
            }
        }

        private bool sameMouseButtonAsExecuteOn(ModifierMouseArgs e)
        {
            return (e.MouseButtons == MouseButtons.Left && this.ExecuteOn.HasFlag(ExecuteOn.MouseLeftButton)) ||
                (e.MouseButtons == MouseButtons.Right && this.ExecuteOn.HasFlag(ExecuteOn.MouseRightButton)) ||
                (e.MouseButtons == MouseButtons.Middle && this.ExecuteOn.HasFlag(ExecuteOn.MouseMiddleButton));
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);

            if (hasIMouseInteractionFeedback)
            {
                if (startRange != null)
                {
                    DateRange difference = null;

                    // Example: a start Max of 10:00:00 and a new Max of 10:00:02 give +20,000,000
                    // ticks, and moving back to 09:59:59 gives -10,000,000. An unchanged Max falls
                    // to the else branch and reports 0.
                    if (startRange.Max.CompareTo(this.XAxis.VisibleRange.Max) < 0)
                    {
                        // The cast requires the X axis to hold DateTime values.
                        difference = new DateRange(startRange.Max, (DateTime)this.XAxis.VisibleRange.Max);
                        feedback.ChangeUserOffset(difference.Diff.Ticks);
                        Console.WriteLine(difference.Diff.Ticks);
                    }
                    else
                    {
                        difference = new DateRange((DateTime)this.XAxis.VisibleRange.Max, startRange.Max);
                        feedback.ChangeUserOffset(difference.Diff.Ticks * -1);
                        Console.WriteLine(difference.Diff.Ticks * -1);
                    }
                }

                if (isTrackingAtStart)
                {
                    feedback.FollowTracks = !feedback.FollowTracks;
                    isTrackingAtStart = false;
                }
            }
        }
    }
}
