/*
 * Observer of GraphTrackConfig values whose three callbacks do nothing, so every notification is
 * ignored.
 */
using SciChart.Charting.Model.DataSeries;
using System;

namespace Raylib.Multidrop.model
{
	internal class GraphTrackConfigObserver : IObserver<GraphTrackConfig>
	{
		public void OnCompleted()
		{
		}

		public void OnError(Exception error)
		{
		}

		public void OnNext(GraphTrackConfig value)
		{
		}
	}
}
