using System;

namespace Raylib.Multidrop.events
{
	/// <summary>
	/// Global events that never fire, for pipelines that read their data at once, as the log review does.
	/// </summary>
	class GlobalEventsDummy : IGlobalEvents
	{
		public event EventHandler ActiveViewChanged { add { } remove { } }
		public event DataRecordingEventHandler DataRecorderEvent { add { } remove { } }
		public event DeviceEvent DeviceChanged { add { } remove { } }
		public event PollEventHandler PollingEvent { add { } remove { } }
		public event EventHandler UpdateGraphDataTick { add { } remove { } }
		public event EventHandler UpdateGraphViewTick { add { } remove { } }
	}
}
