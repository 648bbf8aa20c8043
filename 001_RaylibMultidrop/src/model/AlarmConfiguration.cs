
using System;
using System.Net.NetworkInformation;

namespace Raylib.Multidrop.model
{
    /// <summary>
    /// The Serializable attribute is not inherited from GraphConfiguration, so this subclass needs
    /// its own to be serializable.
    /// </summary>
    [Serializable]
    internal class AlarmConfiguration : GraphConfiguration
    {
        public AlarmConfiguration() : base()
        {
        }

        /// <summary>
        /// Implicit bool operator to check if the AlarmConfiguration object is not null.
        /// </summary>
        public static implicit operator bool(AlarmConfiguration d)
        {
            // Only a null reference converts to false, so "if (config)" acts as a null check.
            return !(d == null);
        }
    }
}
