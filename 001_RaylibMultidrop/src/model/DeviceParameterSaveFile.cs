/*
 * Holds device-level and per-head parameter lists as pairs of command name and value, and stores
 * them. SaveData and LoadData write and read the whole object with DataContractSerializer, log
 * failures and return false; LoadData replaces both lists with the ones read from the file.
 * SaveDescriptionData writes a readable UTF-8 text listing of the same pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Raylib.Multidrop.model
{
	[Serializable]
	internal class DeviceParameterSaveFile
	{
		public List<Tuple<CommandName, string>> DeviceParameters;
		/// <summary>
		/// One list per head, indexed by head number; it may be null, and the text export then
		/// skips it.
		/// </summary>
		public List<Tuple<CommandName, string>>[] HeadParameters;

		public DeviceParameterSaveFile()
		{
		}

		public bool SaveData(string path)
		{
			FileInfo fi = new FileInfo(path);
			try
			{
				// FileMode.Create overwrites an existing file from the start.
				using (FileStream fs = fi.Open(System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(DeviceParameterSaveFile));
					serializer.WriteObject(fs, this);
				}
			}
			catch (Exception e)
			{
				Raylib.Multidrop.tools.Log.Error(Raylib.Multidrop.Properties.Strings.LogLineFailedToWriteDeviceConfiguration);
				return false;
			}

			return true;
		}

		public bool LoadData(string path)
		{
			FileInfo fi = new FileInfo(path);
			try
			{
				// A missing file returns false without logging.
				if (false == fi.Exists)
				{
					return false;
				}

				using (FileStream fs = fi.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(DeviceParameterSaveFile));
					DeviceParameterSaveFile result = (DeviceParameterSaveFile)serializer.ReadObject(fs);
					// The deserialized object is temporary; only its two lists are kept, replacing
					// this instance's lists.
					this.DeviceParameters = result.DeviceParameters;
					this.HeadParameters = result.HeadParameters;
				}
			}
			catch (Exception e)
			{
				// Read failures log the same line as write failures.
				Raylib.Multidrop.tools.Log.Error(Raylib.Multidrop.Properties.Strings.LogLineFailedToWriteDeviceConfiguration);
				return false;
			}

			return true;
		}

		internal void SaveDescriptionData(string path)
		{
			FileInfo fi = new FileInfo(path);

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendLine(Raylib.Multidrop.Properties.Strings.DeviconfigSaveDescriptionHeader);

			foreach (var dev in DeviceParameters)
			{
				// Each line reads "name = value", built from the default string form of each item.
				stringBuilder.AppendLine($"{dev.Item1} = {dev.Item2}");
			}

			if (HeadParameters != null)
			{
				for (int i = 0; i < HeadParameters.Length; i++)
				{
					stringBuilder.AppendLine();
					// Each head's block starts with a blank line and a header such as "Head 0".
					stringBuilder.AppendLine($"Head {i}");

					foreach (var head in HeadParameters[i])
					{
						stringBuilder.AppendLine($"{head.Item1} = {head.Item2}");
					}
				}
			}

			try
			{
				File.WriteAllText(path, stringBuilder.ToString(), Encoding.UTF8);
			}
			catch (Exception e)
			{
				Raylib.Multidrop.tools.Log.Error(Raylib.Multidrop.Properties.Strings.LogLineFailedToWriteDeviceConfiguration);
			}
		}

	}
}
