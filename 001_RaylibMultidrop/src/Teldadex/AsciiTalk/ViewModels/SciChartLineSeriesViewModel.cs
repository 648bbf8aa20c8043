/*
 * Holds one chart series' settings as plain properties so a SciChart surface can build the series
 * from a view model. The series class is fixed by the generic argument T, which must be a
 * renderable series type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Raylib.Multidrop.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Numerics;

namespace Teldadex.AsciiTalk.ViewModels
{
	internal class SciChartLineSeriesViewModel<T> : ViewModelCommons, IRenderableSeriesViewModel where T : IRenderableSeries
	{
		private Type seriesType;
		public bool AntiAliasing { get; set; }
		public IDataSeries DataSeries { get; set; }
		public bool IsSelected { get; set; }
		public bool IsVisible { get; set; }
		public IPaletteProvider PaletteProvider { get; set; }
		/// <summary>
		/// Worked out from the type argument rather than stored, so each closed generic type always
		/// reports the same series class.
		/// </summary>
		public Type RenderSeriesType { get { return typeof(T); } }
		public ResamplingMode ResamplingMode { get; set; }
		public Color? Stroke { get; set; }
		public int StrokeThickness { get; set; }
		public string StyleKey { get; set; }
		public string XAxisId { get; set; }
		public string YAxisId { get; set; }
		public object Tag { get; set; }

        public override void Dispose()
        {
            // Nothing to dispose
        }

        /// <summary>
        /// Returns the runtime type of this view model instance itself, not of T.
        /// </summary>
        public Type ViewType
		{
			get
			{
				return GetType();
			}
		}
	}
}
