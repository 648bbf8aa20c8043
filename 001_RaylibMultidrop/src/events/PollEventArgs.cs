using System;

namespace Raylib.Multidrop.events
{
	/// <summary>
	/// Tells whether polling was started, stopped or restarted.
	/// </summary>
	public class PollEventArgs : EventArgs
	{
		public bool Start { get; set; }
		public bool Stop { get; set; }
		public bool Restart { get; set; }
	}

	/// <summary>
	/// Start is true when the data recorder starts, false when it stops.
	/// </summary>
	public class DataRecordingEventArgs : EventArgs
	{
		public bool Start { get; set; }
	}

	public delegate void DataRecordingEventHandler(object o, DataRecordingEventArgs e);

	public delegate void DeviceEvent(object o, DeviceEventArgs e);
}
