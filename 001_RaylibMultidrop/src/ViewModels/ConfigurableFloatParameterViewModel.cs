/*
 * Wraps one float-valued device parameter for editing. The constructor takes presets, min/max
 * bounds and the spinner step and format from the command declaration, then sets NewValue from a
 * declared default. The bounds come from the entry matching the current temperature unit, or span
 * the full float range when none are declared. Saving asks the user to confirm, writes the value
 * through the parameter writer and, on success, stores it as the current Value before running the
 * base save. DoSave wraps the asynchronous doSave so that a synchronous caller waits for it on the
 * UI thread.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Editable parameter for float type
    /// </summary>
    class ConfigurableFloatParameterViewModel : ConfigurableParameterViewModel
    {
        private string _DoubleUpDownFormatString;

        /// <summary>
        /// Format string such as "F2" for the numeric up-down control, set by setUpDownStepSize so
        /// that the shown decimals match the step size; the setter raises PropertyChanged so a
        /// bound control refreshes.
        /// </summary>
        public string DoubleUpDownFormatString
        {
            get { return _DoubleUpDownFormatString; }
            set
            {
                _DoubleUpDownFormatString = value;
                TriggerPropertyChanged(GetPropertyName(() => this.DoubleUpDownFormatString));
            }
        }

        public override string Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
            }
        }

        public override object NewValue
        {
            get { return base.NewValue; }
            set { base.NewValue = value; }
        }

        /// <summary>
        /// Each change of a bound rebuilds Tooltip, so the tooltip follows SetMinMax while it runs.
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

        public ConfigurableFloatParameterViewModel(CommunicationData communicationData, IParameterWrite pWrite, Unit valueUnit) : base(communicationData, pWrite, valueUnit)
        {
            // Presets and bounds are set first, and setUpDownStepSize then reads the current Value
            // string, which must already be non-null at this point.
            Presets = getDefaults(communicationData.CommandDeclaration);
            SetMinMax(communicationData.CommandDeclaration);
            setUpDownStepSize(communicationData.CommandDeclaration);
            Value = this.Value;
            // A declared float default becomes the pending NewValue; without one, NewValue keeps
            // whatever it already had.
            if (communicationData.CommandDeclaration.@default != null && communicationData.CommandDeclaration.@default.Length > 0 && communicationData.CommandDeclaration.@default[0].floatSpecified)
                this.NewValue = communicationData.CommandDeclaration.@default[0].@float;
        }

        public ConfigurableFloatParameterViewModel()
        {
            Tooltip = "not defined";
        }

        /// <summary>
        /// Chooses the spinner increment and a matching format. A declared fixed length wins:
        /// fixed_length 2 gives step 0.01 and "F2". Otherwise the decimals of the current Value are
        /// counted, capped at 3: "234.5" gives 0.1 and "F1", and "1.23456" gives 0.001 and "F3". A
        /// value with no '.' or ',' falls back to 0.1 and "F1".
        /// </summary>
        private void setUpDownStepSize(CommandDeclaration commandDeclaration)
        {
            // Splitting on both separators handles either decimal notation.
            string[] vSplit = Value.Split(new char[] { '.', ',' });
            if (commandDeclaration.ascii_cmd.fixed_lengthSpecified)
            {
                int digits = commandDeclaration.ascii_cmd.fixed_length;
                // Rounding to the digit count keeps binary noise from the power of ten out of the
                // step before it is cast to float.
                UpDownStepSize = (float)Math.Round((1 / Math.Pow(10, digits)), digits);
                DoubleUpDownFormatString = "F" + digits;
            }
            else
            {
                if (vSplit.Length >= 2)
                {
                    int digits = 3;
                    if (vSplit[1].Length < digits)
                    {
                        digits = vSplit[1].Length;
                    }
                    UpDownStepSize = (float)Math.Round((1 / Math.Pow(10, digits)), digits);
                    DoubleUpDownFormatString = "F" + digits;

                }
                else
                {
                    UpDownStepSize = (float)0.1;
                    DoubleUpDownFormatString = "F1";
                }
            }
        }

        /// <summary>
        /// Picks the bounds for the active unit from the first default block. In each list, a later
        /// entry matching the unit overrides earlier ones, and the first entry is used only while
        /// nothing has matched yet, so an entry for the other unit serves as a fallback. Example
        /// with IsFahrenheit and min entries [Celsius 0, Fahrenheit 32]: the first sets 0 as the
        /// fallback, and the second overwrites it with 32.
        /// </summary>
        public override void SetMinMax(CommandDeclaration cmdDec)
        {
            if (cmdDec.@default != null && cmdDec.@default.Length > 0)
            {
                if (cmdDec.@default[0].min_f != null && cmdDec.@default[0].min_f.Length > 0)
                {
                    bool found = false;

                    foreach (default_value_choiceMin_f min_f in cmdDec.@default[0].min_f)
                    {
                        if (IsFahrenheit && min_f.type_physical == type_physical.Fahrenheit)
                        {
                            MinValue = min_f.Value;
                            found = true;
                        }
                        else if (!IsFahrenheit && min_f.type_physical == type_physical.Celsius)
                        {
                            MinValue = min_f.Value;
                            found = true;
                        }
                        else if (!found)
                        {
                            MinValue = min_f.Value;
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        MinValue = float.MinValue;
                    }
                }
                else
                {
                    // With no declared minimum, the bound stays open at the lowest float.
                    MinValue = float.MinValue;
                }
                if (cmdDec.@default[0].max_f != null && cmdDec.@default[0].max_f.Length > 0)
                {

                    bool found = false;
                    foreach (default_value_choiceMax_f max_f in cmdDec.@default[0].max_f)
                    {
                        if (IsFahrenheit && max_f.type_physical == type_physical.Fahrenheit)
                        {
                            MaxValue = max_f.Value;
                            found = true;
                        }
                        else if (!IsFahrenheit && max_f.type_physical == type_physical.Celsius)
                        {
                            MaxValue = max_f.Value;
                            found = true;
                        }
                        else if (!found)
                        {
                            MaxValue = max_f.Value;
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        MaxValue = float.MaxValue;
                    }
                }
                else
                {
                    MaxValue = float.MaxValue;
                }
            }
            else
            {
                // Without any default block, both bounds span the full float range.
                MinValue = float.MinValue;
                MaxValue = float.MaxValue;
            }
        }

        /// <summary>
        /// Maps a typed value to its preset so the confirmation message can show the preset instead
        /// of the number. The string is parsed first with ci and then with the current culture,
        /// rounded to 6 decimals and compared for exact equality with each preset value. The first
        /// match is returned as its LocItem; otherwise the input string comes back unchanged, also
        /// when Presets is null.
        /// </summary>
        protected override object CheckPresets(string value)
        {
            if (Presets != null)
            {
                foreach (LocItem<object> preset in Presets)
                {
                    presets_fPreset p = (presets_fPreset)preset.Content;
                    float val;
                    const int decplace = 6;
                    if (float.TryParse(value, NumberStyles.Float, ci, out val) && p.Value == Math.Round(val, decplace))
                        return preset;
                    else if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out val) && p.Value == Math.Round(val, decplace))
                        return preset;
                }
            }
            return value;
        }

        /// <summary>
        /// Wraps each float preset of the first default block in a LocItem keyed by its id, and
        /// returns null rather than an empty array when there are none.
        /// </summary>
        private LocItem<object>[] getDefaults(CommandDeclaration cmdDec)
        {
            LocItem<object>[] result = null;
            if (cmdDec.@default != null && cmdDec.@default.Length > 0)
            {
                if (cmdDec.@default[0].presets_f != null && cmdDec.@default[0].presets_f.Length > 0)
                {
                    result = new LocItem<object>[cmdDec.@default[0].presets_f.Length];
                    for (int i = 0; i < cmdDec.@default[0].presets_f.Length; i++)
                    {
                        result[i] = new LocItem<object>(cmdDec.@default[0].presets_f[i].id, cmdDec.@default[0].presets_f[i]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the save on the calling UI thread and dispatches its messages until the save
        /// finishes, so callers see the save as complete when DoSave returns.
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
        /// Writes NewValue to the device. It accepts a selected preset (using its value), a float
        /// or a double, the last two rounded to 6 decimals; any other type returns without writing.
        /// The user sees "Name:  old -&gt; new" and can cancel, which re-enables saving. A write
        /// counts as done when the writer reports success or the command expects no response; then
        /// Value and NewValue take the written value and the base save runs. On failure the device
        /// response is read, an error is logged and saving is re-enabled.
        /// </summary>
        protected override async Task doSave(object p1, object p2)
        {
            using (WaitCursor w = new WaitCursor())
            {
                InvokeSettingsDependencyResolver();
                // Saving stays disabled while the write runs; the cancel and failure paths turn it
                // back on.
                CanSave = false;

                float val = 0;

                if (NewValue is LocItem<object>)
                {
                    val = ((presets_fPreset)((LocItem<object>)NewValue).Content).Value;
                }
                else if (NewValue is float)
                    val = (float)Math.Round((float)NewValue, 6);
                else if (NewValue is double)
                    val = (float)Math.Round((double)NewValue, 6);
                else
                    return;
                string message = (string)Name;
                // With no old value, the message shows only the name.
                if (Value != null && Value != string.Empty) /* first setup, old value: null  */
                    message = (string)Name + ":  " + Value + " -> " + CheckPresets(val.ToString());
                if (askForOperationCancel(message))
                {
                    CanSave = true;
                    return; /* user aborted save operation */
                }

                if (await pWriter.WriteParameter(CommunicationData, val) || CommunicationData.CommandDeclaration.ascii_cmd.no_response)
                {
                    Value = val.ToString();
                    // NewValue is stored as a double parsed back from the float's text, and both
                    // steps use the current culture.
                    this.NewValue = double.Parse(val.ToString());

                    await base.doSave(p1, p2);
                    CanSave = false;
                }
                else
                {
                    ReadDeviceResponseFromStream(CommunicationData);
                    Log.Info(String.Format(Strings.LogLineErrorWritingParameterToDevice, Name.LocText));
                    CanSave = true;
                }

                // Makes WPF re-evaluate the CanExecute state of its commands now that CanSave has
                // changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
