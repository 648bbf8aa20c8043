using Raylib.Multidrop.model;
using System;

namespace Raylib.Multidrop.ViewModels
{
	/// <summary>
	/// Examines a command declaration just to see if has any "default" elements specified. Will assume that by this point connection has already been established (just copes with
	/// commands as they appear in the protocol declaration in a devices.xml file).
	/// </summary>
	internal class HandleCommandDefaultConfiguration
	{
		/// <summary>
		/// Callback to handle the case when command has maximum bound declared as a simple type.
		/// </summary>
		public System.Action<CommandName> Max_Bind_Callback { get; set; }

		/// <summary>
		/// Callback to handle the case when command has minimum bound declared as a simple type.
		/// </summary>
		public System.Action<CommandName> Min_Bind_Callback { get; set; }

		/// <summary>
		/// Callback to handle the case when command has maximum bound declared as a complex type
		/// </summary>
		public System.Action<object[], CommandDeclaration> Complex_Max_Bind_Callback { get; set; }

		/// <summary>
		/// Callback to handle the case when command has minimum bound declared as a complex type
		/// </summary>
		public System.Action<object[], CommandDeclaration> Complex_Min_Bind_Callback { get; set; }

		/// <summary>
		/// Callbacks are assigned after construction; any left null are skipped by RunCallbacks.
		/// </summary>
		public HandleCommandDefaultConfiguration(CommandDeclaration cmdDec)
		{
			this.cmdDec = cmdDec;
		}

		/// <summary>
		/// Entry point to this functionality. Will examine command specification as-is and call any of the callbacks that match.
		/// </summary>
		public void RunCallbacks()
		{
			// Only the first default entry is examined; a missing, empty or null-headed default
			// array means no callback runs.
			if(cmdDec.@default != null && cmdDec.@default.Length > 0 && cmdDec.@default[0] != null)
			{
				var def = cmdDec.@default[0];
				// A specified simple bound takes precedence: the complex max bound is never passed
				// on when max_bindSpecified is true, even if that simple callback is unset.
				if (def.max_bindSpecified)
				{
					if (Max_Bind_Callback != null)
					{
						Max_Bind_Callback(def.max_bind);
					}
				}
				else if(def.complex_max_bind != null && Complex_Max_Bind_Callback != null)
				{
					Complex_Max_Bind_Callback(def.complex_max_bind, cmdDec);
				}

				// Min handling runs independently of max, so one declaration can trigger both a
				// max and a min callback.
				if (def.min_bindSpecified)
				{
					if (Min_Bind_Callback != null)
					{
						Min_Bind_Callback(def.min_bind);
					}
				}
				else if (def.complex_min_bind != null && Complex_Min_Bind_Callback != null)
				{
					Complex_Min_Bind_Callback(def.complex_min_bind, cmdDec);
				}
			}
		}

		/// <summary>
		/// The embedded command declaration to scan for defaults.
		/// </summary>
		CommandDeclaration cmdDec;
	}
}
