/*
 * Extends the standard property-change event arguments with typed previous and current values,
 * both fixed at construction and read-only to other code.
 */
using System.ComponentModel;

namespace Raylib.Multidrop.model
{
	internal class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
	{
		public T PreviousValue { get; private set; }
		public T CurrentValue { get; private set; }

		public PropertyChangedEventArgs(string propertyName, T previousValue, T currentValue) : base(propertyName)
		{
			this.PreviousValue = previousValue;
			this.CurrentValue = currentValue;
		}
	}
}
