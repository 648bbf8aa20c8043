/*
 * Exception types for device communication failures, invalid firmware files, unassigned head IDs
 * and unknown device commands; each one only passes its message to Exception.
 */
using System;

namespace Raylib.Multidrop.exceptions
{
	internal class DeviceCommunicationError : Exception
	{
		public DeviceCommunicationError(string message) : base(message)
		{ }
	}

	internal class FirmwareFileNotValidException : Exception
	{
		public FirmwareFileNotValidException(string message) : base(message)
		{ }
	}

	public class HeadIDNotAssignedException : Exception
	{
		public HeadIDNotAssignedException(string message) : base(message)
		{ }
	}

	public class UnknownDeviceCommandException : Exception
	{
		public UnknownDeviceCommandException(string message) : base(message)
		{ }
	}
}
