/*
 * Event arguments that carry a device configuration as an untyped object, which can also be set
 * after construction.
 */
using System;

namespace Raylib.Multidrop.events
{
	public class DeviceEventArgs : EventArgs
	{
		public object DeviceConfiguration { get; set; }

		public DeviceEventArgs()
		{ }

		public DeviceEventArgs(object deviceConfiguration)
		{
			DeviceConfiguration = deviceConfiguration;
		}
	}
}
