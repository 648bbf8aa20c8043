/*
 * Application-wide settings, mainly the temperature unit. ApplicationTemperatureUnit is worked out
 * again on every read and is left out of data-contract serialization; reading it also updates
 * IsMetric.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows;

namespace Raylib.Multidrop.model
{
	[Serializable]
	public class GlobalSettings
	{
		public bool IsMetric { get; private set; }

		public static Unit FahrenheitUnit { get { return engine.Units.Fahrenheit; } }

		public static Unit CelciusUnit { get { return engine.Units.Celcius; } }

		[IgnoreDataMemberAttribute]
		public Unit ApplicationTemperatureUnit { get { return getTemperatureUnit(); } }

		/// <summary>
		/// Fixed at 14; it is not stored.
		/// </summary>
		public int WizardFontSize { get { return 14; } }

		public bool AutostartAfterAppStart { get; set; }

		static GlobalSettings()
		{
		}

		public GlobalSettings()
		{

		}

		public GlobalSettings(Unit unit)
		{
			this.IsMetric = false;
		}

		public static GlobalSettings Default()
		{
			return new GlobalSettings();
		}

		private Unit getTemperatureUnit()
		{
			// Starts from the region's metric flag. A TemperatureUnit setting whose first letter
			// is c or f, in either case, overrides it, so "Fahrenheit" selects Fahrenheit even in
			// a metric region.
			IsMetric = RegionInfo.CurrentRegion.IsMetric;
			if (Properties.Settings.Default.TemperatureUnit != null && Properties.Settings.Default.TemperatureUnit.Length > 0 && Properties.Settings.Default.TemperatureUnit.Substring(0, 1).ToLowerInvariant() == "c")
			{
				IsMetric = true;
			}
			else if (Properties.Settings.Default.TemperatureUnit != null && Properties.Settings.Default.TemperatureUnit.Length > 0 && Properties.Settings.Default.TemperatureUnit.Substring(0, 1).ToLowerInvariant() == "f")
			{
				IsMetric = false;
			}

			if (IsMetric)
			{
				return GlobalSettings.CelciusUnit;
			}
			else
			{
				return GlobalSettings.FahrenheitUnit;
			}
		}
	}
}
