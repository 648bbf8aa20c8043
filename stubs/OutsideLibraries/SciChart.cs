// Stand-in for SciChart WPF (charting, a renderer). Plain: ranges and data series hold their values,
// axis and series view models also raise their change events; modifiers carry the members 001 uses;
// nothing is drawn. WPF-typed values are kept in object fields so the non-visual types load under Mono.
// SciChartSurface holds the series, axes, viewport manager and annotations bound to it and attaches its
// modifiers to itself (no RootGrid); SeriesBinding/AxesBinding are plain bindings to a view model's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using SciChart.Charting.ChartModifiers;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register("RenderableSeries", typeof(object), typeof(SciChartSurface));
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register("XAxes", typeof(object), typeof(SciChartSurface));
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register("YAxes", typeof(object), typeof(SciChartSurface));
        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register("Annotations", typeof(object), typeof(SciChartSurface));
        public static readonly DependencyProperty ViewportManagerProperty = DependencyProperty.Register("ViewportManager", typeof(IViewportManager), typeof(SciChartSurface));
        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register("ChartModifier", typeof(ChartModifierBase), typeof(SciChartSurface), new PropertyMetadata(null, attach));

        public object RenderableSeries { get { return GetValue(RenderableSeriesProperty); } set { SetValue(RenderableSeriesProperty, value); } }
        public object XAxes { get { return GetValue(XAxesProperty); } set { SetValue(XAxesProperty, value); } }
        public object YAxes { get { return GetValue(YAxesProperty); } set { SetValue(YAxesProperty, value); } }
        public object Annotations { get { return GetValue(AnnotationsProperty); } set { SetValue(AnnotationsProperty, value); } }
        public IViewportManager ViewportManager { get { return (IViewportManager)GetValue(ViewportManagerProperty); } set { SetValue(ViewportManagerProperty, value); } }
        public ChartModifierBase ChartModifier { get { return (ChartModifierBase)GetValue(ChartModifierProperty); } set { SetValue(ChartModifierProperty, value); } }
        /// <summary>
        /// Always null here, so anything that calls TranslatePoint on it throws; the library's
        /// surface returns its main grid.
        /// </summary>
        public IMainGrid RootGrid { get { return null; } }

        private static void attach(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var modifier = e.NewValue as ChartModifierBase;
            var group = modifier as ModifierGroup;
            foreach (var m in group != null ? group.ChildModifiers.Concat(new[] { modifier }) : new[] { modifier })
            {
                if (m == null) continue;
                // Only ParentSurface is set; the library also hands each modifier its XAxis, YAxis
                // and ModifierSurface, which stay null here.
                m.ParentSurface = (SciChartSurface)d;
                // No mouse or key input ever reaches the OnModifier methods here, whereas the
                // library's surface forwards it to every attached modifier.
                m.OnAttached();
            }
        }
    }

    /// <summary>Binds a surface's series to a view model's collection of series view models.</summary>
    public class SeriesBinding : MarkupExtension
    {
        private readonly string path;
        public SeriesBinding(string path) { this.path = path; }
        public override object ProvideValue(IServiceProvider serviceProvider) { return new Binding(path).ProvideValue(serviceProvider); }
    }

    /// <summary>Binds a surface's axes to a view model's collection of axis view models.</summary>
    public class AxesBinding : SeriesBinding
    {
        public AxesBinding(string path) : base(path) { }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>Several modifiers on one surface.</summary>
    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        /// <summary>
        /// Modifiers added after the group is set as a surface's ChartModifier are not attached
        /// here, because attach runs only when that property changes; the library also attaches
        /// later children.
        /// </summary>
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();
    }
}

namespace SciChart.Core.Framework
{
    public interface IHitTestable { }

    public interface IUpdateSuspender : IDisposable { }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseButtons { None, Left, Middle, Right }

    public class ModifierMouseArgs : EventArgs
    {
        public Point MousePoint { get; set; }
        public MouseButtons MouseButtons { get; set; }
    }

    public class ModifierKeyArgs : EventArgs
    {
        public Key Key { get; set; }
    }
}

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Max { get; }
    }

    public class DateRange : IRange
    {
        public DateRange(DateTime min, DateTime max) { Min = min; Max = max; }
        public DateTime Min { get; set; }
        public DateTime Max { get; set; }
        public TimeSpan Diff { get { return Max - Min; } }
        IComparable IRange.Max { get { return Max; } }
    }

    public class DoubleRange : IRange
    {
        public DoubleRange(double min, double max) { Min = min; Max = max; }
        public double Min { get; set; }
        public double Max { get; set; }
        IComparable IRange.Max { get { return Max; } }
    }

    public enum RangeClipMode { None, MinMax }
}

namespace SciChart.Data.Numerics
{
    public enum ResamplingMode { None, Auto }
}

namespace SciChart.Charting
{
    public enum XyDirection { XDirection, YDirection, XYDirection }
}

namespace SciChart.Charting.Visuals
{
    public interface IMainGrid : IHitTestable
    {
        Point TranslatePoint(Point point, IHitTestable relativeTo);
    }

    public interface ISciChartSurface
    {
        IViewportManager ViewportManager { get; }
        IMainGrid RootGrid { get; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment { Right, Left, Top, Bottom }

    public enum AutoRange { Once, Always, Never }

    public interface IAxisParams
    {
        IRange VisibleRange { get; }
    }

    public interface IAxis : IAxisParams, IHitTestable { }
}

namespace SciChart.Charting.Visuals.Events
{
    public class VisibleRangeChangedEventArgs : EventArgs { }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public enum LineDrawMode { Gaps, ClosedLines }

    public interface IRenderableSeries { }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    public interface IPaletteProvider { }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public abstract class AnnotationBase
    {
        public IComparable X1 { get; set; }
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
        private object stroke;
        public Brush Stroke { get { return (Brush)stroke; } set { stroke = value; } }
        public double StrokeThickness { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<AnnotationBase> { }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
        void ZoomExtents();
        void ZoomExtentsX();
        void ZoomExtentsY();
        void AnimateZoomExtents(TimeSpan duration);
    }

    /// <summary>Nothing is drawn, so there is no surface whose extents could change.</summary>
    public class DefaultViewportManager : IViewportManager
    {
        public virtual void ZoomExtents() { }
        public virtual void ZoomExtentsX() { }
        public virtual void ZoomExtentsY() { }
        /// <summary>
        /// The duration is ignored and no animation runs.
        /// </summary>
        public virtual void AnimateZoomExtents(TimeSpan duration) { ZoomExtents(); }
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    /// <summary>No ticks are computed: nothing is drawn.</summary>
    public class DateTimeTickProvider
    {
        public virtual IList<IComparable> GetMajorTicks(IAxisParams axis) { return new List<IComparable>(); }

        public virtual IList<IComparable> GetMinorTicks(IAxisParams axis) { return new List<IComparable>(); }
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public enum RangeMode { None, ZoomToFit }

    public interface IDataSeries
    {
        void InvalidateParentSurface(RangeMode rangeMode, bool useAnimation);
    }

    /// <summary>X/Y values in append order; with a FifoCapacity only the newest that many are kept.</summary>
    public class XyDataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public string SeriesName { get; set; }
        public int? FifoCapacity { get; set; }
        public int Count { get { return xValues.Count; } }
        public IComparable LatestYValue { get { return yValues.Count > 0 ? (IComparable)yValues[yValues.Count - 1] : null; } }

        /// <summary>
        /// No lock is taken here, unlike the library's data series, which append under their
        /// SyncRoot.
        /// </summary>
        public void Append(TX x, TY y)
        {
            xValues.Add(x);
            yValues.Add(y);
            if (FifoCapacity.HasValue && xValues.Count > FifoCapacity.Value)
            {
                int excess = xValues.Count - FifoCapacity.Value;
                xValues.RemoveRange(0, excess);
                yValues.RemoveRange(0, excess);
            }
        }

        /// <summary>
        /// Its Dispose does nothing; in the library, redraws of the parent surface wait until the
        /// suspender is disposed.
        /// </summary>
        public IUpdateSuspender SuspendUpdates() { return new Suspender(); }

        /// <summary>Nothing is drawn, so there is no parent surface to redraw.</summary>
        public void InvalidateParentSurface(RangeMode rangeMode, bool useAnimation) { }

        private class Suspender : IUpdateSuspender
        {
            public void Dispose() { }
        }
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    public interface IAxisViewModel { }

    public abstract class AxisBaseViewModel : BindableObject, IAxisViewModel
    {
        private IRange visibleRange;
        private string axisTitle, id, textFormatting;
        private AxisAlignment axisAlignment;
        private AutoRange autoRange;
        private IRange growBy, visibleRangeLimit;
        private bool drawMajorBands, isLabelCullingEnabled = true;
        private int maxAutoTicks;
        private RangeClipMode visibleRangeLimitMode;

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public IRange VisibleRange
        {
            get { return visibleRange; }
            set
            {
                // DateRange and DoubleRange here do not override Equals, so a new range with the
                // same Min and Max still raises both events; the library's ranges compare by
                // value.
                if (Equals(visibleRange, value)) return;
                visibleRange = value;
                OnPropertyChanged(nameof(VisibleRange));
                VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs());
            }
        }

        public string AxisTitle { get { return axisTitle; } set { Set(ref axisTitle, value, nameof(AxisTitle)); } }
        public string Id { get { return id; } set { Set(ref id, value, nameof(Id)); } }
        public string TextFormatting { get { return textFormatting; } set { Set(ref textFormatting, value, nameof(TextFormatting)); } }
        public AxisAlignment AxisAlignment { get { return axisAlignment; } set { Set(ref axisAlignment, value, nameof(AxisAlignment)); } }
        public AutoRange AutoRange { get { return autoRange; } set { Set(ref autoRange, value, nameof(AutoRange)); } }
        public IRange GrowBy { get { return growBy; } set { Set(ref growBy, value, nameof(GrowBy)); } }
        public IRange VisibleRangeLimit { get { return visibleRangeLimit; } set { Set(ref visibleRangeLimit, value, nameof(VisibleRangeLimit)); } }
        public RangeClipMode VisibleRangeLimitMode { get { return visibleRangeLimitMode; } set { Set(ref visibleRangeLimitMode, value, nameof(VisibleRangeLimitMode)); } }
        public bool DrawMajorBands { get { return drawMajorBands; } set { Set(ref drawMajorBands, value, nameof(DrawMajorBands)); } }
        public bool IsLabelCullingEnabled { get { return isLabelCullingEnabled; } set { Set(ref isLabelCullingEnabled, value, nameof(IsLabelCullingEnabled)); } }
        public int MaxAutoTicks { get { return maxAutoTicks; } set { Set(ref maxAutoTicks, value, nameof(MaxAutoTicks)); } }
    }

    public class DateTimeAxisViewModel : AxisBaseViewModel
    {
        private string subDayTextFormatting;
        public string SubDayTextFormatting { get { return subDayTextFormatting; } set { Set(ref subDayTextFormatting, value, nameof(SubDayTextFormatting)); } }
    }

    public class NumericAxisViewModel : AxisBaseViewModel { }

    public interface IRenderableSeriesViewModel
    {
        IDataSeries DataSeries { get; set; }
        bool IsVisible { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        private IDataSeries dataSeries;
        private bool isVisible = true, antiAliasing;
        private object stroke;
        private int strokeThickness;
        private LineDrawMode drawNaNAs;
        private string styleKey;
        private object tag;

        public IDataSeries DataSeries { get { return dataSeries; } set { Set(ref dataSeries, value, nameof(DataSeries)); } }
        public bool IsVisible { get { return isVisible; } set { Set(ref isVisible, value, nameof(IsVisible)); } }
        public bool AntiAliasing { get { return antiAliasing; } set { Set(ref antiAliasing, value, nameof(AntiAliasing)); } }
        public Color Stroke { get { return stroke is Color ? (Color)stroke : default(Color); } set { Set(ref stroke, value, nameof(Stroke)); } }
        public int StrokeThickness { get { return strokeThickness; } set { Set(ref strokeThickness, value, nameof(StrokeThickness)); } }
        public LineDrawMode DrawNaNAs { get { return drawNaNAs; } set { Set(ref drawNaNAs, value, nameof(DrawNaNAs)); } }
        public string StyleKey { get { return styleKey; } set { Set(ref styleKey, value, nameof(StyleKey)); } }
        public object Tag { get { return tag; } set { Set(ref tag, value, nameof(Tag)); } }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel { }
}

namespace SciChart.Charting.ChartModifiers
{
    [Flags]
    public enum ExecuteOn { MouseLeftButton = 1, MouseRightButton = 2, MouseMiddleButton = 4 }

    public interface IChartModifierSurface : IHitTestable { }

    /// <summary>A chart surface attaches a modifier by setting its surfaces and axes and forwards input to the OnModifier* methods.</summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        public ISciChartSurface ParentSurface { get; set; }
        public IChartModifierSurface ModifierSurface { get; set; }
        public IAxis XAxis { get; set; }
        public IAxis YAxis { get; set; }
        public bool ReceiveHandledEvents { get; set; }
        public ExecuteOn ExecuteOn { get; set; } = ExecuteOn.MouseLeftButton;

        public virtual void OnAttached() { }
        public virtual void OnModifierKeyDown(ModifierKeyArgs e) { }
        public virtual void OnModifierMouseDown(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseMove(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseUp(ModifierMouseArgs e) { }
    }

    /// <summary>
    /// Does no zooming here; the library's modifier zooms the axes in XyDirection on the mouse
    /// wheel.
    /// </summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public XyDirection XyDirection { get; set; } = XyDirection.XYDirection;
    }

    /// <summary>
    /// Pans nothing here; the library's modifier pans the chart while the mouse is dragged.
    /// </summary>
    public class ZoomPanModifier : ChartModifierBase { }
}
