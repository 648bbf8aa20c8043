using System;

namespace Raylib.Multidrop.model
{
	[Serializable]
	internal class VideoReviewConfiguration : IDGraphConfiguration
	{
		public bool FilterDeviceNames { get; set; }

		public VideoReviewConfiguration() : base()
		{
			this.type = typeof(Multidrop.ViewModels.VideoReviewViewModel);
		}
	}

	/// <summary>
	/// Camera view settings. The device is taken from the first entry of this list.
	/// </summary>
	[Serializable]
	internal class VideoViewConfig : IDGraphConfiguration
	{
		/// <summary>
		/// A value defining to storage the camera stream. True means
		/// the camera stream is beeing storage to the storage folder.
		/// </summary>
		public bool RecordVideo { get; set; }

		/// <summary>
		/// True means the camera will start automatically after app start.
		/// </summary>
		public bool AutostartVideo { get; set; }


		public string SelectedDeviceName { get; set; }

		/// <summary>
		/// Helper property to get first device identification in
		/// stored configuration. If now device configured the
		/// Method fixConfig will be called to fix this issue.
		/// </summary>
		public string SelectedDeviceNameNew
		{
			get
			{
				this.fixConfig();
				return this[0].DeviceIdentification;
			}
			set
			{
				this.fixConfig();
				this[0].DeviceIdentification = value;
			}
		}

		public bool LowResEnabled { get; set; }
		public bool EmbedOverlay { get; set; }

		public VideoViewConfig() : base()
		{
		}

		/// <summary>
		/// Checks if this View is properly configured. To configure an
		/// stream a IDGraphConfiguration will be added as an element of
		/// this list. Only if an element is in this list the camera stream
		/// is shown.
		/// </summary>
		private void fixConfig()
		{
			// Seeds the list from SelectedDeviceName so that index 0 always exists.
			if (this.Count == 0)
			{
				this.Add(new SensorToGraphConfiguration() { DeviceIdentification = this.SelectedDeviceName });
			}
		}
	}
}
