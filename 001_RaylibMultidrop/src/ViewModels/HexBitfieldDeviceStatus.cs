/*
 * Turns an integer bit-field into readable text from a list of presets, each pairing a flag value
 * with a localized label. Both methods walk the presets in order and collect the label of every
 * preset whose bits are all set in the value. One method joins the labels with " | " for a single
 * line and the other with newlines for rows. Both reuse one StringBuilder field, so one instance
 * must not serve calls at the same time.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Raylib.Multidrop.model;
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
	internal class HexBitfieldDeviceStatus
	{
        public HexBitfieldDeviceStatus()
		{
		}

        private StringBuilder _textBuilder = new StringBuilder();
        /// <summary>
        /// Converts Flags to a string with basic information about flag states separated by " | "
        /// </summary>
        public string GetTextInterpretationInALine(int value, LocItem<object>[] Presets)
        {
            if (Presets != null)
            {
                _textBuilder.Clear();
                foreach (var preset in Presets)
                {
                    var enumDefinition = (model.presets_iPreset)preset.Content;
                    // A zero value returns the first zero preset's label at once, or an empty
                    // string if there is none; otherwise a preset matches only when all its bits
                    // are set, so value 5 matches presets 1, 4 and 5.
                    if (value == 0 && enumDefinition.Value == 0)
                        return preset.LocText;
                    else if ((enumDefinition.Value != 0) && ((value & enumDefinition.Value) == enumDefinition.Value))
                    {
                        if (_textBuilder.Length > 0)
                            _textBuilder.Append(" | ");
                        _textBuilder.Append(preset.LocText);
                    }
                }
                return _textBuilder.ToString();
            }
            // Without presets the value is shown as a plain decimal number.
            return value.ToString();
        }

        public string GetTextInterpretationInRows(int value, LocItem<object>[] Presets)
        {
            if (Presets != null)
            {
                _textBuilder.Clear();
                foreach (var preset in Presets)
                {
                    var enumDefinition = (model.presets_iPreset)preset.Content;
                    if (value == 0 && enumDefinition.Value == 0)
                        return preset.LocText;
                    else if ((enumDefinition.Value != 0) && ((value & enumDefinition.Value) == enumDefinition.Value))
                    {
                        if (_textBuilder.Length > 0)
                            _textBuilder.Append("\n");
                        _textBuilder.Append(preset.LocText);
                    }
                }
                return _textBuilder.ToString();
            }
            return value.ToString();
        }

	}

}
