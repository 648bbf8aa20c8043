/*
 * Identifies a connected box and its heads over an ICommunication, loads their protocol command
 * sets, reads the device temperature unit and range limits, and answers queries for the declared
 * commands. EstablishConnection either runs identification in one pass or, when given a behavior,
 * walks the StateControl steps and stops before the requested one, so a later call resumes from
 * NextState. Both paths keep the same order: identify the box, write its fingerprint into the
 * communication configuration, apply the fallback override, load box commands and poll timing,
 * identify the heads, then read device parameters. The query methods read headProtocol and
 * boxProtocol, which stay null until identification succeeds, and most of them take 1-based head
 * IDs.
 */
using Raylib.Multidrop.engine;
using Raylib.Multidrop.exceptions;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Raylib.Multidrop.components
{
	public class EstablishedDevice
	{
		/// <summary>
		/// The values are also tested bitwise by the stepped EstablishConnection: masked with DONE
		/// (5, binary 101), only DONE itself gives back 5, so every other step keeps that loop
		/// running.
		/// </summary>
		public enum StateControl
		{
			IGNORE = 0,                   //!< do nothing
			PROCESS_STATES = 1,           //!< check state for next steps.
			DEVICE_IDENT = 2,             //!< achieve box firmware identification
			MORE_DEVICE_PARAMETERS = 3,   //!< achieve box and head firmware auto-based loading
			ESTABLISHED_DEVICE = 4,       //!< deal with established device after identification
			DONE = 5                      //!< the identification process is done and nothing more to do and thus resets behavior
		}

		/// <summary>
		/// One slot per head ID, indexed by ID minus one; slots of heads that are not connected
		/// stay null, which is why the queries check each slot before use.
		/// </summary>
		private ProtocolCommands[] headProtocol;
		private ProtocolCommands boxProtocol;

		private DeviceIdentification.Head[] headData;
		private string boxID;
		private string boxFW;
		private string boxSerial;

		public StateControl NextState { get; set; }

		public StateControl Behavior { get; set; }

		public bool Established { get; set; }

		/// <summary>
		/// The result of the last box and head identification, kept for a stepped call that
		/// resumes past it.
		/// </summary>
		private bool identified;

		public ProtocolCommands[] HeadProtocol { get { return this.headProtocol; } protected set { this.headProtocol = value; } }
		public ProtocolCommands BoxProtocol { get { return this.boxProtocol; } protected set { this.boxProtocol = value; } }

		public int PollPause { get; set; }
		public int PollInterval { get; set; }
		public Unit TemperatureUnit { get; set; }

		public string BoxID { get { return boxID; } set { boxID = value; } }
		public string BoxFirmware { get { return boxFW; } set { boxFW = value; } }
		public string BoxSerialnumber { get { return boxSerial; } set { boxSerial = value; } }

		public DeviceIdentification.Head[] HeadData { get { return this.headData; } protected set { this.headData = value; } }

		/// <summary>
		/// Both head properties read boxProtocol, so they fail until a box has been identified.
		/// </summary>
		public int HeadCount { get { return boxProtocol.HeadCount; } }
		public int HeadIDs { get { return boxProtocol.HeadIDs; } }

		/// <summary>
		/// Lower and upper range limits keyed by 0 for the box and by the 1-based head ID for each
		/// head; it is filled by getDeviceParameters.
		/// </summary>
		public Dictionary<int, Tuple<double, double>> DeviceTemperatureBoundaries = new Dictionary<int, Tuple<double, double>>();

		/// <summary>
		/// The application's unit stays in effect unless the device reports its own; PROCESS_STATES
		/// lets the stepped overload start from the beginning.
		/// </summary>
		public EstablishedDevice()
		{
			TemperatureUnit = GlobalSettings.Default().ApplicationTemperatureUnit;
			NextState = StateControl.PROCESS_STATES;
		}


		/// <summary>
		/// The box fingerprint is stored before checkForForceFallbackDevice runs, so the
		/// configuration keeps the real box ID while the commands are loaded under the fallback ID.
		/// A failed head identification makes the result false, but device parameters are still
		/// read, and NextState is then left at ESTABLISHED_DEVICE instead of DONE.
		/// </summary>
		public Task<bool> EstablishConnection(ICommunication com)
		{
			return Task.Run(() =>
			{
				Established = false;
				NextState = StateControl.DEVICE_IDENT;
				DeviceIdentification bdi = new DeviceIdentification(com);
				bool bah_established = establishBox(com, bdi, out boxProtocol, out boxID, out boxSerial, out boxFW);

				if (bah_established)
				{
					storeBoxFingerprintInConnectionConfiguration(com);
				}

				checkForForceFallbackDevice();

				if (bah_established)
				{
					boxProtocol.LoadBasicCommunicationCommands(boxID, boxFW);
					PollPause = boxProtocol.DeviceDeclaration.pollPause;
					PollInterval = boxProtocol.DeviceDeclaration.pollInterval;
					// The poll pause from the device declaration is pushed into the communication
					// configuration so the channel uses the same timing.
					com.CommunicationConfiguration.PollPause = this.PollPause;
					com.UpdateConfiguration(com.CommunicationConfiguration);

					if (boxProtocol.HeadCount > 0)
					{
						bah_established = establishHeads(com, bdi, boxProtocol.HeadCount, boxProtocol.HeadIDs, out headProtocol, out headData);
						storeHeadFingerprintsInConnectionConfiguration(com);
					}

					NextState = StateControl.MORE_DEVICE_PARAMETERS;
					getDeviceParameters(com);
					NextState = StateControl.ESTABLISHED_DEVICE;
				}

				Established = bah_established;
				bdi.Dispose();

				if (bah_established)
				{
					NextState = StateControl.DONE;
				}

				return bah_established;
			});
		}

		/// <summary>
		/// Runs steps until NextState reaches DONE or equals behavior, which is not run; for
		/// example, behavior MORE_DEVICE_PARAMETERS from a fresh object runs PROCESS_STATES and
		/// DEVICE_IDENT and then returns. A call made after DONE runs nothing and returns the
		/// stored identification result.
		/// </summary>
		public Task<bool> EstablishConnection(ICommunication com, StateControl behavior)
		{
			if (behavior == StateControl.IGNORE) return EstablishConnection(com);

			return Task.Run(() =>
			{
				// Starts from the stored result so a call that begins past DEVICE_IDENT still
				// returns the earlier outcome.
				bool bah_established = identified;
				DeviceIdentification bdi = new DeviceIdentification(com);

				while (((NextState & StateControl.DONE) != StateControl.DONE) && NextState != behavior)
				{
					switch (NextState)
					{
						case StateControl.PROCESS_STATES:
							NextState = StateControl.DEVICE_IDENT;
							break;
						case StateControl.DEVICE_IDENT:

							Established = false;
							// When establishBox fails, boxProtocol is null, and the head and
							// poll-pause steps below are skipped. MORE_DEVICE_PARAMETERS is still
							// set as the next step, where no parameters are read without a box.
							bah_established = establishBox(com, bdi, out boxProtocol, out boxID, out boxSerial, out boxFW);
							if (bah_established)
							{
								storeBoxFingerprintInConnectionConfiguration(com);
							}

							checkForForceFallbackDevice();


							if (bah_established)
							{
								boxProtocol.LoadBasicCommunicationCommands(boxID, boxFW);
								PollPause = boxProtocol.DeviceDeclaration.pollPause;
								PollInterval = boxProtocol.DeviceDeclaration.pollInterval;
								com.CommunicationConfiguration.PollPause = this.PollPause;
								com.UpdateConfiguration(com.CommunicationConfiguration);
								if (boxProtocol.HeadCount > 0)
								{
									bah_established = establishHeads(com, bdi, boxProtocol.HeadCount, boxProtocol.HeadIDs, out headProtocol, out headData);
									storeHeadFingerprintsInConnectionConfiguration(com);
								}
							}		
							
							identified = bah_established;
							NextState = StateControl.MORE_DEVICE_PARAMETERS;
							break;
						case StateControl.MORE_DEVICE_PARAMETERS:
							if (boxProtocol != null) getDeviceParameters(com);
							NextState = StateControl.ESTABLISHED_DEVICE;
							break;
						case StateControl.ESTABLISHED_DEVICE:
							// Established takes the result of the box and head identification from
							// an earlier pass, also when this call resumed past DEVICE_IDENT.
							Established = bah_established;
							bdi.Dispose();
							NextState = StateControl.DONE;
							break;
					}
				}
				return bah_established;
			});
		}

		/// <summary>
		/// Runs after the fingerprint is stored and before the box commands are loaded, so the
		/// forced ID only affects which commands are loaded.
		/// </summary>
		protected void checkForForceFallbackDevice()
		{
			// REPUWS-1085: If the device is tread as FALLBACK_DEVICE, the user has to select a valid one from the configuration window.
			if (GenericDeviceInterface.ForceFallbackDevice)
			{
				boxID = "FALLBACK_DEVICE";
			}
		}

		/// <summary>
		/// This method is feasible in the most cases, but some complex head/box settings are impossible with this.
		/// Head Polling/Setting/... in the first place, since we don't know at this point, to what head the command belongs to.
		/// If only basic commands should be queried (without access to the box settings), combine poll, set, burst and notification.
		/// </summary>
		/// <param name="poll">true, if command is pollable</param>
		/// <param name="set">true, if command is setable</param>
		/// <param name="burst">true, if command is burstable. Note, burst don't have a poll switch yet.</param>
		/// <param name="notification">true, if command is a notification</param>
		/// <returns>IEnumerable, if head could be found, null otherwise</returns>
		public IEnumerable<CommandDeclaration> QueryForBoxAndHead(bool poll, bool set, bool burst, bool notification)
		{
			// Finds the lowest non-null head slot and queries it under ID slot index plus one; it
			// returns null when every slot is empty.
			if (headProtocol == null)
				throw new InvalidOperationException("The device queried does not have an addressable head.");

			for (int i = 0; i < headProtocol.Length; i++)
			{
				if (headProtocol[i] != null)
				{
					return QueryForBoxAndHead(i + 1, poll, set, burst, notification);
				}
			}

			return null;
		}

		public IEnumerable<CommandDeclaration> QueryForBoxAndHead(int headID, bool poll, bool set, bool burst, bool notification)
		{
			if (headProtocol == null)
				throw new InvalidOperationException("The device queried does not have an addressable head.");


			if ((headID >= 1) && (headID <= headProtocol.Length) && (headProtocol[headID - 1] != null))
			{
				// A command matches when any of its specified flags equals the requested value, so
				// poll=false also selects commands explicitly marked not pollable. Box commands
				// come first, followed by the head's commands.
				return from c in boxProtocol.protocolCommands.Concat(headProtocol[headID - 1].protocolCommands)
					   where (c.pollSpecified && c.poll == poll) ||
							 (c.setSpecified && c.set == set) ||
							 (c.burstSpecified && c.burst == burst) ||
							 (c.notificationSpecified && c.notification == notification)
					   select c;
			}

			return null;
		}


		public HeadEnumerator GetHeadEnumerator()
		{
			return new HeadEnumerator(HeadData);
		}

		/// <summary>
		/// headProtocol is checked for null before its length, so this returns false, rather than
		/// throwing, before heads are identified.
		/// </summary>
		public bool IsHeadIDAssigned(int headID)
		{
			// Accepts IDs 1 to 9 that have a slot in the head array.
			return ((headID >= 1) && (headID <= 9) && (headProtocol != null) && (headID <= headProtocol.Length) && (headProtocol[headID - 1] != null));
		}

		public IEnumerable<CommandDeclaration> GetCommandListHead(int headID, bool poll, bool set, bool burst, bool notification)
		{
			// headID is used as the array index directly here, so 0 is the first head, unlike the
			// 1-based IDs of the other queries.
			if ((headProtocol == null) || (headProtocol.Length <= headID) || (headProtocol[headID] == null))
			{
				return null;
			}

			return (from c in headProtocol[headID].protocolCommands
					where (c.pollSpecified && c.poll == poll) ||
						  (c.setSpecified && c.set == set)    ||
						  (c.burstSpecified && c.burst == burst) ||
						  (c.notificationSpecified && c.notification == notification)
					select c);
		}

		/// <summary>
		/// Uses the same any-flag match as QueryForBoxAndHead and needs an identified box.
		/// </summary>
		public IEnumerable<CommandDeclaration> GetCommandListBox(bool poll, bool set, bool burst, bool notification)
		{
			return from c in boxProtocol.protocolCommands
				   where (c.pollSpecified && c.poll == poll) ||
						 (c.setSpecified && c.set == set) ||
						 (c.burstSpecified && c.burst == burst) ||
						 (c.notificationSpecified && c.notification == notification)
				   select c;
		}

		/// <summary>
		/// Search for the first available head
		/// </summary>
		/// <returns>ID of the first connected device. If no device is connected, -1 is returned.</returns>
		public int GetFirstAvailableHeadId()
		{
			if (headProtocol == null)
			{
				return -1;
			}

			int result = -1;

			// The loop stops as soon as a slot is found; for slots [null, X, X] result is 1 and
			// the method returns 2.
			for (int i = 0; i < headProtocol.Length && result == -1; i++)
			{
				if (headProtocol[i] != null)
				{
					result = i;
				}
			}

			return result >= 0 ? result + 1 : -1;
		}

		/// <summary>
		/// Parameter commands are those both pollable and settable. An invalid or unconnected head
		/// ID falls back to the box commands alone, and the result is null only when no box is
		/// known.
		/// </summary>
		public IEnumerable<CommandDeclaration> GetParameterCommandListBoxAndHead(int headID)
		{
			if ((headID >=1) && (headProtocol != null) && (headID <= headProtocol.Length) && (headProtocol[headID - 1] != null))
			{
				return from c in boxProtocol.protocolCommands.Concat(headProtocol[headID - 1].protocolCommands)
					   where c.pollSpecified && c.poll && c.setSpecified && c.set
					   select c;

			}

			if (boxProtocol != null)
			{
				return from c in boxProtocol.protocolCommands
					   where c.pollSpecified && c.poll && c.setSpecified && c.set
					   select c;

			}

			return null;
		}

		/// <summary>
		/// Same fallback as GetParameterCommandListBoxAndHead, but without filtering.
		/// </summary>
		public IEnumerable<CommandDeclaration> GetCommandListBoxAndHead(int headID)
		{
			if ((headID >= 1) && (headProtocol != null) && (headID <= headProtocol.Length) && (headProtocol[headID - 1] != null))
			{
				return boxProtocol.protocolCommands.Concat(headProtocol[headID-1].protocolCommands);
			}

			if (boxProtocol != null)
			{
				return boxProtocol.protocolCommands;
			}

			return null;
		}

		public IEnumerable<CommandDeclaration> GetCommandListBox()
		{
			return boxProtocol.protocolCommands;
		}


		/// <summary>
		/// Head-only counterpart of GetParameterCommandListBoxAndHead, with no box fallback; it
		/// returns null for an ID outside 1 to the array length or an empty slot.
		/// </summary>
		public IEnumerable<CommandDeclaration> GetHeadParameterCommands(int headID)
		{
			if ((headID >= 1) && (headID <= headProtocol.Length) && (headProtocol[headID - 1] != null))
			{
				return from c in headProtocol[headID - 1].protocolCommands
					   where c.pollSpecified && c.poll && c.setSpecified && c.set
					   select c;
			}

			return null;
		}

		public IEnumerable<CommandDeclaration> GetBoxParameterCommands()
		{
			return from c in boxProtocol.protocolCommands
				   where c.pollSpecified && c.poll && c.setSpecified && c.set
				   select c;
		}

		/// <summary>
		/// Only creates an empty protocol object for the channel type; the caller loads its
		/// commands once the box ID is final.
		/// </summary>
		protected static bool establishBox(ICommunication com, DeviceIdentification bdi, out ProtocolCommands boxProtocol, out string boxID, out string boxSerial, out string boxFW)
		{
			if (bdi.IdentBox(out boxID, out boxSerial, out boxFW))
			{
				boxProtocol = new ProtocolCommands(com.Type);
				return true;
			}
			else
			{
				boxProtocol = null;
				return false;
			}
		}

		protected static bool establishHeads(ICommunication com, DeviceIdentification bdi, int maxHeads, int headIDs, out ProtocolCommands[] headProtocol, out DeviceIdentification.Head[] headData)
		{
			if (bdi.IdentHeads(maxHeads, headIDs, out headData) && maxHeads > 0)
			{
				// The array is sized by headIDs but filled by headData index, so a head at
				// position i gets slot i, and unconnected heads leave null slots.
				headProtocol = new ProtocolCommands[headIDs];

				for (int i = 0; i < headData.Length; i++)
				{
					if (headData[i].connected)
					{
						headProtocol[i] = new ProtocolCommands(com.Type);
						headProtocol[i].LoadBasicCommunicationCommands(headData[i].uid, headData[i].fw);
					}
				}
				return true;
			}

			headProtocol = null;
			Log.Debug("Could not establish a connection to the heads for identification.");
			return false;
		}

		/// <summary>
		/// Opens its own device interface bound to this object and disposes of it in the finally
		/// block, also when Connect fails and the method returns early.
		/// </summary>
		private void getDeviceParameters(ICommunication com)
		{
			GenericDeviceInterface box = new GenericDeviceInterface(com, this);

			// Cleared first so the Add calls below do not meet keys from an earlier run.
			DeviceTemperatureBoundaries.Clear();

			try
			{
				if (!box.IsOpen)
				{
					if (!box.Connect()) return;
				}
				try
				{
					string result;
					try
					{
						result = box.Get(CommandName.TemperatureUnit);

						if (box.Protocol.ExtractResult(ref result, box.GetCommandString(CommandName.TemperatureUnit)))
						{
							// Any extracted value other than "C" is taken as Fahrenheit.
							if (result.Equals("C")) 
							{ 
								TemperatureUnit = GlobalSettings.CelciusUnit; 
							} 
							else 
							{ 
								TemperatureUnit = GlobalSettings.FahrenheitUnit;
							}
						}
						else
						{
							Log.Debug("Could not query the device's temperature unit setting. Assuming application setting.");
						}
					}
					catch (UnknownDeviceCommandException)
					{
						Log.Info(string.Format("{0} {1}", box.CommunicationConfiguration.Name, TemperatureUnit.Name));
					}

					string boxLowerCmd = string.Empty;
					string boxLowerCmdString = string.Empty;
					try
					{
						boxLowerCmdString = box.GetCommandString(CommandName.DeviceBottomrangelimit);
						// The poll string is written raw and the reply read after PollPause
						// milliseconds, instead of going through Get.
						boxLowerCmd = box.Protocol.PollString(boxLowerCmdString);
						box.WriteLine(boxLowerCmd);
						Thread.Sleep(PollPause);
						boxLowerCmd = box.ReadLine();
					}
					catch (UnknownDeviceCommandException)
					{
						// not all devices support that command. poller needs to perform some special magic in order not to crash
					}
					catch (Exception)
					{
						// On any other failure the write and read are repeated once with whatever
						// boxLowerCmd held at that point.
						box.WriteLine(boxLowerCmd);
						Thread.Sleep(PollPause);
						boxLowerCmd = box.ReadLine();
					}

					// A pause separates the lower-limit exchange from the upper one; inside the
					// try below, the upper reply is read without a pause.
					Thread.Sleep(PollPause);
					string boxUpperCmd = string.Empty;
					string boxUpperResult = string.Empty;
					string boxUpperCmdString = string.Empty;
					try
					{
						boxUpperCmdString = box.GetCommandString(CommandName.DeviceHighrangelimit);
						boxUpperCmd = box.Protocol.PollString(boxUpperCmdString);
						box.WriteLine(boxUpperCmd);
						boxUpperResult = box.ReadLine();
					}
					catch (UnknownDeviceCommandException)
					{
						// not all devices support that command. poller needs to perform some special magic in order not to crash
					}
					catch (Exception)
					{
						box.WriteLine(boxUpperCmd);
						Thread.Sleep(PollPause);
						boxUpperResult = box.ReadLine();
					}

					// The box range is recorded only when both replies are extracted and parsed;
					// if either step fails, key 0 is left out.
					if (box.Protocol.ExtractResult(ref boxLowerCmd, boxLowerCmdString) &&
						box.Protocol.ExtractResult(ref boxUpperResult, boxUpperCmdString)
						&& box.ParseResult(boxLowerCmd, out double lower) && box.ParseResult(boxUpperResult, out double upper))
					{
						DeviceTemperatureBoundaries.Add(0, Tuple.Create(lower, upper));
					}
				}
				catch (UnknownDeviceCommandException ex)
				{
					Log.Debug("Unknown command exception while grabbing device range." + ex.ToString());
				}
				catch (Exception) { }

				// Reached even when the box range failed, because the block above swallows its
				// exceptions.
				if (HeadCount > 0)
				{
					// The try wraps the whole loop, so an exception on one head skips all
					// remaining heads.
					try
					{
						for (int i = 0; i < headData.Length; i++)
						{
							if (headData[i].connected)
							{
								// The head ID passed to Get is the array position plus one,
								// matching the key used for the boundaries.
								string headLowerResult = box.Get(CommandName.DeviceBottomrangelimit, i + 1);
								string headUpperResult = box.Get(CommandName.DeviceHighrangelimit, i + 1);

								if (box.Protocol.ExtractResult(ref headLowerResult, box.GetCommandString(CommandName.DeviceBottomrangelimit)) &&
									box.Protocol.ExtractResult(ref headUpperResult, box.GetCommandString(CommandName.DeviceHighrangelimit))
									&& box.ParseResult(headLowerResult, out double lower) && box.ParseResult(headUpperResult, out double upper))
								{
									DeviceTemperatureBoundaries.Add(i + 1, Tuple.Create(lower, upper));
								}
							}
						}
					}
					catch (UnknownDeviceCommandException) { } // can happen.
					catch (Exception) { }
				}
			}
			finally
			{
				box.Dispose();
			}
		}

		/// <summary>
		/// headID advances for every slot, connected or not, so each stored fingerprint keeps its
		/// position-based ID; the list is replaced on each call.
		/// </summary>
		private void storeHeadFingerprintsInConnectionConfiguration(ICommunication com)
		{
			int headID = 1;
			com.CommunicationConfiguration.ConnectedHeadFingerPrints = new List<Tuple<int, string, string>>();
			foreach (DeviceIdentification.Head head in this.HeadData)
			{
				if (head.connected)
				{
					com.CommunicationConfiguration.ConnectedHeadFingerPrints.Add(Tuple.Create<int, string, string>(headID, head.uid, head.fw));
				}
				headID++;
			}
		}

		/// <summary>
		/// Called before checkForForceFallbackDevice, so the configuration receives the box ID as
		/// identified.
		/// </summary>
		private void storeBoxFingerprintInConnectionConfiguration(ICommunication com)
		{
			com.CommunicationConfiguration.DeviceUID = this.BoxID;
			com.CommunicationConfiguration.Serialnumber = this.BoxSerialnumber;
		}

		/// <summary>
		/// Enumerates only connected heads of the array it was given; position is -1 before the
		/// first MoveNext and after Reset.
		/// </summary>
		public class HeadEnumerator : IEnumerator<DeviceIdentification.Head>
		{
			/// <summary>
			/// 1-based, matching the head IDs used elsewhere.
			/// </summary>
			public int HeadPosition { get { return position + 1; } }

			private DeviceIdentification.Head[] headData;

			/// <summary>
			/// Throws before the first MoveNext; after MoveNext returns false, position is
			/// unchanged and the last head is still returned.
			/// </summary>
			public DeviceIdentification.Head Current { get 
				{
					if (position == -1)
						throw new InvalidOperationException("Call move next first.");

					return headData[position];
				}
			}
			object IEnumerator.Current { get { return Current; } }

			int position = -1;

			public HeadEnumerator (DeviceIdentification.Head[] headData)
			{
				if (headData == null)
				{
					throw new ArgumentNullException();
				}
				this.headData = headData;
			}

			public void Dispose()
			{ }

			/// <summary>
			/// The do-while stops at the last index without testing it, and the if then tests that
			/// index. For [connected, not, connected] at position 0, it moves to 1 and then 2, and
			/// position becomes 2 (HeadPosition 3). The next call reaches 3 and returns false; an
			/// empty array returns false on the first call.
			/// </summary>
			public bool MoveNext()
			{
				int nextPosition = position;
				do
				{
					nextPosition++;
				} 
				while (nextPosition < this.headData.Length - 1 && !this.headData[nextPosition].connected);

				if (nextPosition < this.headData.Length && this.headData[nextPosition].connected)
				{
					this.position = nextPosition;
					return true;
				}
				else
				{
					return false;
				}
			}

			public void Reset()
			{ 
				position = -1;
			}
		}
	}
}
