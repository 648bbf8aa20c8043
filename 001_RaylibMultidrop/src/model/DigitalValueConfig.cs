/*
 * Display settings for a digital value view. The constructor sets the defaults: black Arial at
 * size 96 on light gray, with an update interval of 500, and the type set to this class.
 */
using System;

namespace Raylib.Multidrop.model
{
	[Serializable()]
	class DigitalValueConfig : IDGraphConfiguration
	{

		public DigitalValueConfig() : base()
		{
			this.type = typeof(DigitalValueConfig);
			this.SelectedFontColor = System.Drawing.Color.Black;
			this.SelectedBackgroundColor = System.Drawing.Color.LightGray;
			this.FontSize = 96;
			this.SelectedFont = "Arial";

			ViewUpdateInterval = 500;
		}

		public string SelectedFont
		{
			get;
			set;
		}

		public System.Drawing.Color SelectedFontColor
		{
			get;
			set;
		}

		public System.Drawing.Color SelectedBackgroundColor
		{
			get;
			set;
		}

		public int FontSize
		{
			get;
			set;
		}

		public int ViewUpdateInterval
		{
			get;
			set;
		}

	}
}
