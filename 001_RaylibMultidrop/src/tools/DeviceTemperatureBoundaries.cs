using System;
using System.Text;

using Raylib.Multidrop.components;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Starts with low at MaxValue and high at MinValue as "unset" markers, which FallbackSafety
    /// detects.
    /// </summary>
    internal class DeviceTemperatureBoundaries
    {
	    public double low { get; set; }
	    public double high { get; set; }
        /// <summary>
        /// The unit the boundaries are given in: the application's, unless a subclass sets another.
        /// </summary>
        protected model.Unit unit = model.DataModel.S.ApplicationSettings.ApplicationTemperatureUnit;

        public DeviceTemperatureBoundaries()
        {
            high = double.MinValue;
            low = double.MaxValue;
        }

        public void AddDeviceBoundaries(EstablishedDevice device)
		{
			if (device != null) {
				double convertedLow, convertedHigh;
				foreach (var TemperatureBoundary in device.DeviceTemperatureBoundaries.Values)
				{
                    convertedLow = model.Unit.Convert(device.TemperatureUnit, unit, TemperatureBoundary.Item1);
                    convertedHigh = model.Unit.Convert(device.TemperatureUnit, unit, TemperatureBoundary.Item2);

					// Each bound takes the widest value of all boundaries; a high is taken only
					// above the low.
					if (low > convertedLow)
                        low = convertedLow;
                    if (high < convertedHigh && convertedHigh > low)
                        high = convertedHigh;
				}
			}
		}

        /// <summary>
        /// Replaces only bounds still at their start markers; bounds already set are kept.
        /// </summary>
        public void FallbackSafety(double defaultHighValue = 3000, double defaultLowValue = -30)
        {
            if (high == double.MinValue)
                high = defaultHighValue;
            if (low == double.MaxValue)
                low = defaultLowValue;
        }

	}
}
