/*
 * Two status view models that show a device reply but do not allow it to be set.
 * StatusValueViewModel builds its presets from the command declaration's defaults, trying string,
 * then integer, then float presets, and maps a reply string to the matching preset item or leaves
 * it as raw text. StatusValueBitfieldViewModel uses only the integer presets and turns a
 * hexadecimal reply into a one-line text reading of its bits. Both return an empty string from
 * NewValue while the base holds a preset item.
 */
using System;
using Raylib.Multidrop.model;
using System.Globalization;

namespace Raylib.Multidrop.ViewModels {
    class StatusValueViewModel : ConfigurableParameterViewModel {
        public override object NewValue {
            get {
                // A preset item held by the base is hidden from NewValue, which then gives an
                // empty string.
                if (base.NewValue is LocItem<Object>) {
                    return string.Empty;
                }
                return base.NewValue;
            }
            set {
                base.NewValue = value;
            }
        }
        public StatusValueViewModel(CommunicationData communicationData, Unit valueUnit) : base(communicationData, null, valueUnit) {

            // Presets are filled before Value is assigned to itself, so whatever the base setter
            // does with Value runs with the presets available.
            Presets = getDefaults(communicationData.CommandDeclaration);
            Value = Value;
            RequestType = SubGroup.CAN_NOT_SET;
        }

        public StatusValueViewModel() { }

        /// <summary>
        /// Returns the first non-null list in the order string, integer, float. The result can be
        /// null when the declaration has none of them.
        /// </summary>
        protected virtual LocItem<Object>[] getDefaults(CommandDeclaration cmdDec) {
            LocItem<Object>[] defaults = getDefaultsString(cmdDec);
            if (defaults != null) {
                return defaults; 
            }
            defaults = getDefaultsInteger(cmdDec);
            if (defaults != null) {
                return defaults;
            }
            return getDefaultsFloat(cmdDec);
        }

        /// <summary>
        /// Compares the raw text with each preset's value and returns the first matching item.
        /// Float presets compare by ToString, so a float preset of 1.0 gives "1", and a reply of
        /// "1.0" would not match it.
        /// </summary>
        protected override Object CheckPresets (String value) {
            if (Presets != null) {
                foreach (LocItem<Object> loc in Presets) {
                    if (loc.Content is presetsPreset && ((presetsPreset)loc.Content).Value == value) {
                        return loc;
                    }
                    else if (loc.Content is presets_fPreset && ((presets_fPreset)loc.Content).Value.ToString() == value) {
                        return loc;
                    }
                    else if (loc.Content is presets_iPreset && ((presets_iPreset)loc.Content).Value.ToString() == value) {
                        return loc;
                    }
                }
            }
            // With no presets, or no match, the raw string is returned unchanged.
            return value;
        }
    }

    class StatusValueBitfieldViewModel : StatusValueViewModel {
        private static CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;

        public override object NewValue {
            get {
                if (base.NewValue is LocItem<Object>) {
                    return string.Empty;
                }
                return base.NewValue;
            }
            set {
                base.NewValue = value;
            }
        }

        protected HexBitfieldDeviceStatus hexBitfieldConverter = new HexBitfieldDeviceStatus();

        public StatusValueBitfieldViewModel(CommunicationData communicationData, Unit valueUnit) : base(communicationData, valueUnit) {
            // For hex commands, Value becomes the decimal form of NewValue, so "1F" becomes "31".
            // Text that does not parse, including the empty string, leaves Value as it was.
            if (communicationData.CommandDeclaration.ascii_cmd.return_type == type_list.hex) {
                try {
                    Value = int.Parse(NewValue as String, NumberStyles.HexNumber).ToString();
                }
                catch (Exception) {
                }
            }
        }

        public StatusValueBitfieldViewModel() { }

        protected override LocItem<Object>[] getDefaults(CommandDeclaration cmdDec) {
            LocItem<Object>[] defaults = null;
            // Only the integer presets of the first default entry are used, one item per preset
            // keyed by its id. The result is null when there are none.
            if (cmdDec.@default != null && cmdDec.@default.Length > 0 && cmdDec.@default[0].presets_i != null && cmdDec.@default[0].presets_i.Length > 0) {
                defaults = new LocItem<Object>[cmdDec.@default[0].presets_i.Length];
                for (int i = 0; i < cmdDec.@default[0].presets_i.Length; i++) {
                    defaults[i] = new LocItem<object>(cmdDec.@default[0].presets_i[i].id, cmdDec.@default[0].presets_i[i]);
                }
            }
            return defaults;
        }

        protected override Object CheckPresets (String value) {
            int hexInt = 0;

            try {
                // AllowHexSpecifier reads digits without a prefix, so "0A" becomes 10. That number
                // and the presets are handed to the converter. Text that does not parse is
                // returned as it is.
                hexInt = int.Parse(value, NumberStyles.AllowHexSpecifier);
            }
            catch (Exception) { 
                return value;
            }
            return hexBitfieldConverter.GetTextInterpretationInALine(hexInt, Presets);
        }
    }
}
