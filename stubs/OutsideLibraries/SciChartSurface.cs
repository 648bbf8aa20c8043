// Stand-in for the XAML side of SciChart (the chart surface the pane views declare): SciChartSurface
// holds its series, axes, viewport manager, annotations and modifiers, attaches the modifiers to
// itself, and draws nothing (no RootGrid); SeriesBinding/AxesBinding bind those collections to a view model's.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;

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
        public IMainGrid RootGrid { get { return null; } }

        private static void attach(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var modifier = e.NewValue as ChartModifierBase;
            var group = modifier as ModifierGroup;
            foreach (var m in group != null ? group.ChildModifiers.Concat(new[] { modifier }) : new[] { modifier })
            {
                if (m == null) continue;
                m.ParentSurface = (SciChartSurface)d;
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
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();
    }
}
