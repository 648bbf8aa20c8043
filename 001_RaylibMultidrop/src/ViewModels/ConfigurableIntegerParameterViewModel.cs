/*
 * Wraps one integer-valued device parameter for editing, like the float variant but without a step
 * size or format. The constructor loads presets and unit-dependent bounds from the first default
 * block and sets NewValue from a declared integer default. Changing either bound rebuilds the
 * tooltip. Saving accepts only a preset or an int and asks the user to confirm. It then writes
 * through the parameter writer and, on success or when no response is expected, stores the written
 * value before running the base save.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Editable parameter for int type
    /// </summary>
    class ConfigurableIntegerParameterViewModel : ConfigurableParameterViewModel
    {

        /// <summary>
        /// Presets are loaded before the bounds, and NewValue is replaced only when an integer
        /// default is declared.
        /// </summary>
        public ConfigurableIntegerParameterViewModel(CommunicationData communicationData, IParameterWrite pWriter, Unit valueUnit) : base(communicationData, pWriter, valueUnit)
        {
            Presets = getDefaults(communicationData.CommandDeclaration);
            SetMinMax(communicationData.CommandDeclaration);
            Value = this.Value;
            if (communicationData.CommandDeclaration.@default != null && communicationData.CommandDeclaration.@default.Length > 0 && communicationData.CommandDeclaration.@default[0].integerSpecified)
                this.NewValue = communicationData.CommandDeclaration.@default[0].integer;
        }

        /// <summary>
        /// Reads no command declaration and leaves every property at its base default, including
        /// the tooltip.
        /// </summary>
        public ConfigurableIntegerParameterViewModel()
        {
            
        }
        
        /// <summary>
        /// Setting either bound rebuilds Tooltip, so it reflects the latest pair.
        /// </summary>
        public override object MinValue
        {
            get { return base.MinValue; }
            set { base.MinValue = value; Tooltip = formatTooltip(); }
        }

        public override object MaxValue
        {
            get { return base.MaxValue; }
            set { base.MaxValue = value; Tooltip = formatTooltip(); }
        }

        /// <summary>
        /// Uses the same selection as for floats. A later entry matching the active unit overrides
        /// earlier ones, the first entry serves as the fallback while nothing has matched, and a
        /// missing list leaves the bound at int.MinValue or int.MaxValue. Example without
        /// Fahrenheit and max entries [Fahrenheit 212, Celsius 100]: 212 is taken first, then
        /// replaced by 100.
        /// </summary>
        public override void SetMinMax(CommandDeclaration cmdDec)
        {
            if (cmdDec.@default != null && cmdDec.@default.Length > 0)
            {
                if (cmdDec.@default[0].min_i != null && cmdDec.@default[0].min_i.Length > 0)
                {
                    bool found = false;

                    foreach (default_value_choiceMin_i min_i in cmdDec.@default[0].min_i)
                    {
                        if (IsFahrenheit && min_i.type_physical == type_physical.Fahrenheit)
                        {
                            MinValue = min_i.Value;
                            found = true;
                        }
                        else if (!IsFahrenheit && min_i.type_physical == type_physical.Celsius)
                        {
                            MinValue = min_i.Value;
                            found = true;
                        }
                        else if (!found)
                        {
                            MinValue = min_i.Value;
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        MinValue = int.MinValue;
                    }
                }
                else
                {
                    MinValue = int.MinValue;
                }

                if (cmdDec.@default[0].max_i != null && cmdDec.@default[0].max_i.Length > 0)
                {

                    bool found = false;
                    foreach (default_value_choiceMax_i max_i in cmdDec.@default[0].max_i)
                    {
                        if (IsFahrenheit && max_i.type_physical == type_physical.Fahrenheit)
                        {
                            MaxValue = max_i.Value;
                            found = true;
                        }
                        else if (!IsFahrenheit && max_i.type_physical == type_physical.Celsius)
                        {
                            MaxValue = max_i.Value;
                            found = true;
                        }
                        else if (!found)
                        {
                            MaxValue = max_i.Value;
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        MaxValue = int.MaxValue;
                    }
                }
                else
                {
                    MaxValue = int.MaxValue;
                }
            }
            else
            {
                // Without a default block, both bounds span the full int range.
                MinValue = int.MinValue;
                MaxValue = int.MaxValue;
            }           
        }

        /// <summary>
        /// Builds one LocItem per integer preset, keyed by its id, and returns null when the first
        /// default block has none.
        /// </summary>
        private LocItem<object>[] getDefaults(CommandDeclaration cmdDec)
        {
            LocItem<object>[] result = null;
            if (cmdDec.@default != null && cmdDec.@default.Length > 0)
            {
                if (cmdDec.@default[0].presets_i != null && cmdDec.@default[0].presets_i.Length > 0)
                {
                    result = new LocItem<object>[cmdDec.@default[0].presets_i.Length];
                    for (int i = 0; i < cmdDec.@default[0].presets_i.Length; i++)
                    {
                        result[i] = new LocItem<object>(cmdDec.@default[0].presets_i[i].id, cmdDec.@default[0].presets_i[i]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first preset whose value exactly equals the parsed integer, otherwise the
        /// input string. Unlike the float version, only ci is tried, with NumberStyles.Any.
        /// </summary>
        protected override object CheckPresets(string value)
        {
            if (Presets != null)
            {
                foreach (LocItem<object> preset in Presets)
                {
                    presets_iPreset p = (presets_iPreset)preset.Content;
                    int val;
                    if (int.TryParse(value, NumberStyles.Any, ci, out val) && p.Value == val)
                        return preset;
                }
            }
            return value;
        }

        /// <summary>
        /// Runs the save on the calling UI thread and blocks the caller, while dispatching its
        /// messages, until the save has finished.
        /// </summary>
        public override void DoSave()
        {
            Task task = this.doSave(new object(), null);
            DispatcherFrame frame = new DispatcherFrame();
            task.ContinueWith(t => frame.Continue = false);
            Dispatcher.PushFrame(frame);
            // Waiting after the frame ends also passes on any exception from the save, wrapped in
            // an AggregateException.
            task.Wait();
        }
        /// <summary>
        /// Writes NewValue to the device. Only a selected preset (using its value) or an int is
        /// accepted; any other type returns without writing. After the user confirms "Name:  old
        /// -&gt; new" (just the name when there is no old Value), success or a command without a
        /// response stores val in NewValue and Value and runs the base save. On failure the device
        /// response is read, an error is logged and saving is re-enabled.
        /// </summary>
        protected override async Task doSave(object p1, object p2)
        {
            using (WaitCursor w = new WaitCursor())
            {
                InvokeSettingsDependencyResolver();
                // Saving stays disabled while the write runs.
                CanSave = false;
                int val = 0;

                if (NewValue is LocItem<object>)
                {
                    val = ((presets_iPreset)((LocItem<object>)NewValue).Content).Value;
                }
                else if (NewValue is int)
                    val = (int)NewValue;
                else
                    return;
                string message = (string)Name;
                if (Value != null && Value != string.Empty) /* first setup, old value: null  */
                    message = (string)Name + ":  " + Value + " -> " + CheckPresets(val.ToString());
                if (askForOperationCancel(message))
                {
                    // Cancelling re-enables saving so the user can try again.
                    CanSave = true;
                    return; /* aborted save operation */
                }
                if (await pWriter.WriteParameter(CommunicationData, val) || CommunicationData.CommandDeclaration.ascii_cmd.no_response)
                {
                    NewValue = val;
                    Value = val.ToString();
                    await base.doSave(p1, p2);
                    CanSave = false;
                }
                else
                {
                    ReadDeviceResponseFromStream(CommunicationData);
                    Log.Info(String.Format(Strings.LogLineErrorWritingParameterToDevice, Name.LocText));
                    CanSave = true;
                }

                // Refreshes the CanExecute state of WPF commands after CanSave has changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
