/*
 * A view model for a text parameter whose value is either free text or one of the presets on a
 * command declaration. The constructor builds the presets from the declaration's first default
 * entry and seeds NewValue from that entry's string. Saving works out the text to write and asks
 * the user to confirm a message that describes the change. It then writes the text to the device
 * through the injected writer, and it stores the text as Value only when the write succeeds or the
 * command expects no response. DoSave wraps the async save so that synchronous callers wait for
 * it.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
    internal class ConfigurableStringParameterViewModel : ConfigurableParameterViewModel
    {
        public override object NewValue
        {
            get
            {
                // doSave reads base.NewValue directly, so it still sees the selected preset item
                // that this getter hides.
                if (base.NewValue is LocItem<object>) //dirty, but it simplifies work in the datatemplate (otherwise 2 converters would be necessary)
                {
                    return string.Empty;
                }

                return base.NewValue;
            }
            set { base.NewValue = value; }
        }

        public override object MinValue
        {
            get { return base.MinValue; }
            set
            {
                base.MinValue = value;
                // The tooltip is rebuilt on each limit change so it always shows the current
                // bounds.
                Tooltip = formatTooltip();
            }
        }

        public override object MaxValue
        {
            get { return base.MaxValue; }
            set
            {
                base.MaxValue = value;
                Tooltip = formatTooltip();
            }
        }

        public ConfigurableStringParameterViewModel(model.CommunicationData communicationData, IParameterWrite pWrite, Unit valueUnit)
            : base(communicationData, pWrite, valueUnit)
        {
            Presets = getDefaults(communicationData.CommandDeclaration);
            Value = Value;

            // Only the first default entry is used. A null or empty default list leaves NewValue
            // unset.
            if (communicationData.CommandDeclaration.@default != null
                && communicationData.CommandDeclaration.@default.Length > 0
                && communicationData.CommandDeclaration.@default.First().@string != null)
            {
                NewValue = communicationData.CommandDeclaration.@default.First().@string;
            }
        }

        public ConfigurableStringParameterViewModel()
        {

        }

        /// <summary>
        /// Gives one LocItem per preset of the first default entry, with the preset id as its key
        /// and the preset as its content. Returns null when there are no default entries or no
        /// presets.
        /// </summary>
        private LocItem<object>[] getDefaults(CommandDeclaration cmdDec)
        {
            LocItem<object>[] defaultlist = null;
            if (cmdDec.@default != null
                && cmdDec.@default.Length > 0
                && cmdDec.@default.First().presets != null
                && cmdDec.@default.First().presets.Length > 0)
            {
                defaultlist = new LocItem<object>[cmdDec.@default.First().presets.Length];
                for (int i = 0; i < cmdDec.@default.First().presets.Length; i++)
                {
                    // A null preset value is turned into an empty string in the declaration
                    // itself, so later comparisons and writes never meet a null preset value.
                    cmdDec.@default[0].presets[i].Value = cmdDec.@default[0].presets[i].Value ?? string.Empty;
                    defaultlist[i] = new LocItem<object>(cmdDec.@default.First().presets[i].id, cmdDec.@default.First().presets[i]);
                }
            }

            return defaultlist;
        }

        /// <summary>
        /// Returns the first preset item whose Value equals the text exactly; if none matches, it
        /// returns the text unchanged. For example, "A" becomes the preset item whose Value is "A",
        /// so messages show the preset rather than the raw text.
        /// </summary>
        protected override object CheckPresets(string value)
        {
            if (Presets != null)
                foreach (LocItem<object> item in Presets)
                {
                    presetsPreset preset = (presetsPreset)item.Content;
                    if (preset.Value == value)
                        return item;
                }

            return value;
        }

        /// <summary>
        /// This function returns a list of selectable presets by removing those having a the 'not_select' flag
        /// </summary>
        /// <param name="presets">List of LocItem objects to evaluate</param>
        /// <returns></returns>
        private LocItem<object>[] getSelectablePresets(LocItem<object>[] presets)
        {
            // Throws if presets is null or an item's content is not a presetsPreset.
            return presets.Where(o => (o.Content as presetsPreset).not_selectable == false).ToArray();
        }

        public override void DoSave()
        {
            // Runs the async save on the calling UI thread and dispatches its messages until it
            // ends, so the caller waits for the device write.
            var task = doSave(new object(), null);
            var frame = new DispatcherFrame();
            task.ContinueWith(t => frame.Continue = false);
            Dispatcher.PushFrame(frame);
            // Once the frame ends, Wait rethrows any fault from the save, wrapped in an
            // AggregateException.
            task.Wait();
        }
       
        protected override async Task doSave(object p1, object p2)
        {
            using (WaitCursor wait = new WaitCursor())
            {
                InvokeSettingsDependencyResolver();
                // Saving is disabled while this runs and is turned back on after a cancel or a
                // failed write.
                CanSave = false;
                string str = string.Empty;
                string msg = string.Empty;

                // Works out the text to write: a preset's Value, the raw string, or an empty
                // string for null. Any other value type returns at once and writes nothing.
                if (base.NewValue is LocItem<object>)
                {
                    str = ((base.NewValue as LocItem<object>).Content as presetsPreset).Value;
                }
                else if (NewValue is string)
                {
                    str = (string)base.NewValue;
                }
                else if (NewValue == null)
                {
                    str = string.Empty;
                }
                else return;

                msg = (string) Name;
                // A non-empty current Value that differs from the new display gives "Name:  old ->
                // new"; for example, "10" to "20" gives "Name:  10 -> 20". Otherwise, a name that
                // contains the new display gives the transfer text, and anything else gives "Name:
                // new".
                if (Value != null
                    && (Value != null ? Value != string.Empty : true)
                    && !Value.Equals(CheckPresets(str).ToString()))
                {
                    msg = string.Concat(new object[] { (string)Name, ":  ", Value, " -> ", CheckPresets(str) });
                }
                else if (Name.ToString().Contains(CheckPresets(str).ToString()))
                {
                    msg =  Strings.TransferSetting + " " + (string) Name;
                }
                else
                {
                    msg = (string) Name + ": " + CheckPresets(str);
                }
                // A cancel turns saving back on and writes nothing.
                if (askForOperationCancel(msg))
                { CanSave = true;
                    return;
                }

                //ignore possible failure because parameter is still set
                //just react when device doesn't respond
                if (await pWriter.WriteParameter(CommunicationData, str) || CommunicationData.CommandDeclaration.ascii_cmd.no_response)
                {
                    CanSave = false;
                    // Stores the written text; a preset's value is shown as the preset.
                    Value = str;
    
                    // The base save runs only after a successful write or a write to a command
                    // that expects no response.
                    await base.doSave(p1, p2);
                }
                else
                {
                    // On a failed write, the device's response is read from the stream before the
                    // error is logged.
                    ReadDeviceResponseFromStream(CommunicationData);                    
                    Log.Info(string.Format(Strings.LogLineErrorWritingParameterToDevice, Name.LocText));
                    CanSave = true;
                }

                // Makes WPF query the commands' CanExecute again, so their buttons follow the new
                // CanSave.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
