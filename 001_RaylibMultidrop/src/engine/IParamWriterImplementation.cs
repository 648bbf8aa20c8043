/*
 * Writes parameter values to devices and checks each reply. The public methods store the target
 * CommunicationData, the value or the batch list in instance fields, then ask the workspace to
 * stop polling and run writeString or batchWriteString with the link. Those callbacks read the
 * fields, so the fields are set before each invoke. A single write counts as a success only when
 * the device replies with a notification, which is also appended to the data stream. The numeric
 * overloads format the number with the invariant culture and the command's fixed length, then pass
 * it to the string overload.
 */
using System.Linq;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.engine
{
	internal class IParamWriterImplementation : IParameterWrite
	{
		private Workspace workspace;

		public IParamWriterImplementation(Workspace workspace)
		{
			this.workspace = workspace;
		}

		private Raylib.Multidrop.model.CommunicationData data;
		private string value;
		/// <summary>
		/// Invariant culture keeps a period as the decimal separator whatever the user's region.
		/// </summary>
		private static System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;
		private Raylib.Multidrop.tools.ICommunicationHelper comHelper = new Multidrop.tools.ICommunicationHelper();

		public async System.Threading.Tasks.Task<bool> WriteParameter(Raylib.Multidrop.model.CommunicationData data, string value)
		{
			this.data = data;
			// No value is written as an empty one, which sends the plain Set command.
			this.value = value ?? string.Empty;
			// The workspace hands back the callback's object result; null is reported as false.
			var result = await workspace.TryToStopPollAndInvokeFunction(data.ConnectionConfig, this.writeString);
			return result != null ? (bool)result : false;
		}

		private System.Collections.Generic.IEnumerable<System.Tuple<Raylib.Multidrop.model.CommunicationData, string>> list;

		public async System.Threading.Tasks.Task<bool> BatchWriteParameter(System.Collections.Generic.IEnumerable<System.Tuple<Raylib.Multidrop.model.CommunicationData, string>> list)
		{
			try
			{
				var enumerator = list.GetEnumerator();
				// An empty batch returns false without touching any link.
				if (!enumerator.MoveNext())
				{
					return false;
				}
				this.list = list;
				this.data = enumerator.Current.Item1;
				var result = await workspace.TryToStopPollAndInvokeFunction(data.ConnectionConfig, this.batchWriteString);
				// There is one invoke for each change of interface key between consecutive
				// entries, and each invoke writes every matching entry of the whole list; only the
				// last invoke's result is returned.
				while (enumerator.MoveNext())
				{
					if (this.data.ConnectionConfig.PhysicalInterfaceKey != enumerator.Current.Item1.ConnectionConfig.PhysicalInterfaceKey)
					{
						this.data = enumerator.Current.Item1;
						result = await workspace.TryToStopPollAndInvokeFunction(data.ConnectionConfig, this.batchWriteString);
					}
				}
				return result != null ? (bool)result : false;
			}
			finally
			{
				list = null;
				this.data = null;
			}
		}

		private System.Threading.Tasks.Task<object> batchWriteString(ICommunication com, Raylib.Multidrop.components.EstablishedDevice device)
		{
			return System.Threading.Tasks.Task.Factory.StartNew<object>(() =>
			{
				// Records whether the link was already open, so finally closes it only when this
				// call opened it.
				var mustBeOpenAtTheEnd = true;

				try
				{
					if (false == com.IsOpen())
					{
						mustBeOpenAtTheEnd = false;
						com.OpenConnection();
					}


					foreach (var entry in list)
					{
						// Entries on other interfaces are left to the invoke for their own
						// interface.
						if (entry.Item1.ConnectionConfig.PhysicalInterfaceKey != data.ConnectionConfig.PhysicalInterfaceKey)
						{
							continue;
						}
						this.value = entry.Item2;
						var cmdString = entry.Item1.CommandDeclaration != null ? entry.Item1.CommandDeclaration.ascii_cmd.Value : entry.Item1.CommandString;
						var completeCmd = data.Protocol.SetString(cmdString, entry.Item2);
						com.WriteLine(completeCmd);
						// PollPause is waited before the reply is read and again after it.
						System.Threading.Tasks.Task.Delay(com.CommunicationConfiguration.PollPause).Wait();
						string result = comHelper.ReadLineWithVariableTimeout(com, 2000);
						System.Threading.Tasks.Task.Delay(com.CommunicationConfiguration.PollPause).Wait();
						// ExtractResult edits its argument by ref, so the notification check and
						// the echo check each get their own copy.
						string notifiedValue = result.Clone() as string;
						string echoedValue = result.Clone() as string;
						if (data.Protocol.IsNotification(result) && data.Protocol.ExtractResult(ref notifiedValue, cmdString))
						{
							// Leading minus signs are ignored on both sides: value "-12" is
							// confirmed by notification "12", and value "12" by "-12". An empty
							// value is confirmed by any notification.
							if (value.Length == 0 || notifiedValue.TrimStart('-').Contains(value.TrimStart('-')))
							{
								continue;
							}
						}
						// An unconfirmed write is only logged, out-of-range replies with the value
						// and other replies with the whole command; the loop goes on and the batch
						// still returns true.
						if (data.Protocol.IsError(value) || false == data.Protocol.ExtractResult(ref echoedValue, cmdString) || echoedValue.Contains(value) == false)
						{
							if (data.Protocol.IsOutOfRange(result))
							{
								Raylib.Multidrop.tools.Log.Error(string.Format(Raylib.Multidrop.Properties.Strings.LogLineParameterOutOfRange, entry.Item2));
							}
							else
							{
								Raylib.Multidrop.tools.Log.Error(string.Format(Raylib.Multidrop.Properties.Strings.LogLineErrorWritingParameterToDevice, completeCmd));
							}
						}
					}

					return true;

				}
				finally
				{
					if (false == mustBeOpenAtTheEnd)
					{
						com.CloseConnection();
					}
				}
			});
		}

		private System.Threading.Tasks.Task<object> writeString(ICommunication com, Raylib.Multidrop.components.EstablishedDevice device)
		{
			return System.Threading.Tasks.Task.Factory.StartNew<object>(() =>
			{
				var mustBeOpenAtTheEnd = true;

				try
				{
					if (false == com.IsOpen())
					{
						mustBeOpenAtTheEnd = false;
						com.OpenConnection();
					}

					if (value == null || value == string.Empty)
					{
						com.WriteLine(data.Protocol.Set(data.CommandDeclaration.ascii_cmd.Value));
					}
					else
					{
						com.WriteLine(data.Protocol.SetString(data.CommandDeclaration.ascii_cmd.Value, value));
					}

					string result = comHelper.ReadLineWithVariableTimeout(com, 2000);

					string notifiedValue = result.Clone() as string;
					string echoedValue = result.Clone() as string;

					if (data.Protocol.IsNotification(result) && data.Protocol.ExtractResult(ref notifiedValue, data.CommandDeclaration.ascii_cmd.Value))
					{
						double nextTimestamp = 0.0;
						// The new entry's timestamp is one past the last one: a last timestamp of
						// 41.0 gives 42.0, and an empty stream gives 1.0.
						if (data.DataStream.Count > 0)
						{
							nextTimestamp = data.DataStream.ElementAt(data.DataStream.Count - 1).Timestamp;
						}

						data.DataStream.Add(new Multidrop.model.ResponseData(result, nextTimestamp + 1.0));

						// An empty value, sent as the plain Set command, is confirmed by any
						// notification.
						if (notifiedValue.TrimStart('-').Contains(value.TrimStart('-')))
						{
							return true;
						}

						return false;
					}

					// Replies that are not notifications end in false on every path.
					if (data.Protocol.IsError(value) || false == data.Protocol.ExtractResult(ref echoedValue, data.CommandDeclaration.ascii_cmd.Value) || echoedValue.Contains(value) == false)
					{
						return false;
					}

					return false;
				}
				finally
				{
					if (false == mustBeOpenAtTheEnd)
					{
						com.CloseConnection();
					}
				}
			});
		}

		/// <returns>Returns a Task, that result will contain a bool. True means success and false error/abotr.</returns>
		public System.Threading.Tasks.Task<bool> WriteParameter(Raylib.Multidrop.model.CommunicationData data, int value)
		{
			// Zero-pads to the fixed length: 7 with fixed length 3 becomes "007".
			if (data.CommandDeclaration.ascii_cmd.fixed_lengthSpecified)
			{
				return this.WriteParameter(data, value.ToString("D" + data.CommandDeclaration.ascii_cmd.fixed_length, ci));
			}
			return this.WriteParameter(data, value.ToString(ci));
		}

		/// <returns>Returns a Task, that result will contain a bool. True means success and false error/abotr.</returns>
		public System.Threading.Tasks.Task<bool> WriteParameter(Raylib.Multidrop.model.CommunicationData data, float value)
		{
			// The fixed length sets the number of decimals: 3.5 with fixed length 2 becomes
			// "3.50".
			if (data.CommandDeclaration.ascii_cmd.fixed_lengthSpecified)
			{
				return this.WriteParameter(data, value.ToString("F" + data.CommandDeclaration.ascii_cmd.fixed_length, ci));
			}
			return this.WriteParameter(data, value.ToString(ci));
		}

	}
}
