/*
 * Internal exceptions carrying only a message, for a device declaration that is not found and for
 * a device restart.
 */
using System;

namespace Raylib.Multidrop.exceptions
{
	internal class DeviceDeclarationNotFoundException : Exception
	{
		public DeviceDeclarationNotFoundException(string message) : base(message)
		{ }
	}

	internal class DeviceRestartException : Exception
	{
		public DeviceRestartException(string message) : base(message)
		{ }
	}
}
