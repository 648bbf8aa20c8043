/*
 * A WPF view model base for one device parameter. The data constructor picks the display unit from
 * the command's physical type, reads the last device response into Value and NewValue, and builds
 * a tooltip from the command declaration. After that it listens to its own PropertyChanged events
 * to keep NewValue and NewPresetValue in step, normalise Value, and turn on CanSave. The Save
 * command raises DoSaveStart, awaits doSave and then raises DoSaveEnd. The base doSave only raises
 * ValueChanged, and subclasses supply the real write, the preset matching and the limits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels
{
	/// <summary>
	/// Accept passes this instance to the visitor's Visit, so a visitor can handle every parameter
	/// kind through this base type.
	/// </summary>
	internal abstract class ConfigurableParameterViewModel : ViewModelCommons, IVisitorTarget
	{
		/// <summary>
		/// The constructor picks the value from setSpecified. CanSet is set separately from the
		/// poll flag.
		/// </summary>
		public enum SubGroup
		{
			CAN_SET,
			CAN_NOT_SET
		}

		/// <summary>
		/// The alignment of 0 in "{1,0}" adds no padding, so each tooltip row reads as label, " :
		/// ", value.
		/// </summary>
		private const string TOOLTIP_COLUMN_FORMAT = "{0} : {1,0}";

		private const string DEPENDENCIES_HEADER_FORMAT = "{0}:\n";

		/// <summary>
		/// Two spaces that indent each dependency expression under the header.
		/// </summary>
		private const string DEPENDENCIES_FORMAT = "  ";

		/// <summary>
		/// True only when the device temperature unit was used and equals Units.Fahrenheit.
		/// formatComplexBind uses it to skip constants written for the other scale.
		/// </summary>
		protected bool IsFahrenheit;

		private CommunicationData communicationData;

		protected IParameterWrite pWriter;

		private bool canSet;

		private bool canSave;

		private LocItem<object> _name;

		private int _headID;

		private string _toolTip = string.Empty;

		private object _minValue;

		private object _maxValue;

		private float _UpDownStepSize;

		private string _value;

		private Unit _valueUnit;

		protected object newValue;

		protected object newPresetValue;

		private LocItem<object>[] _presets;

		private RelayCommand _save;

		/// <summary>
		/// CultureInfo.Clone returns a writable copy, unlike the read-only InvariantCulture
		/// instance.
		/// </summary>
		protected static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;

		internal CommunicationData CommunicationData
		{
			get
			{
				return communicationData;
			}
			private set
			{
				communicationData = value;
			}
		}

		/// <summary>
		/// Needs the data constructor, because after the parameterless one communicationData is
		/// null.
		/// </summary>
		public int SortID => communicationData.CommandDeclaration.sortId;

		public SubGroup RequestType { get; set; }

		public bool CanSet
		{
			get
			{
				return canSet;
			}
			set
			{
				canSet = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => CanSet));
			}
		}

		public bool CanSave
		{
			get
			{
				return canSave;
			}
			set
			{
				canSave = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => CanSave));
			}
		}

		public LocItem<object> Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Name));
			}
		}

		public int HeadID
		{
			get
			{
				return _headID;
			}
			set
			{
				_headID = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => HeadID));
			}
		}

		public string Tooltip
		{
			get
			{
				return _toolTip;
			}
			set
			{
				_toolTip = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Tooltip));
			}
		}

		public virtual object MinValue
		{
			get
			{
				return _minValue;
			}
			set
			{
				_minValue = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => MinValue));
			}
		}

		public virtual object MaxValue
		{
			get
			{
				return _maxValue;
			}
			set
			{
				_maxValue = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => MaxValue));
			}
		}

		public float UpDownStepSize
		{
			get
			{
				return _UpDownStepSize;
			}
			set
			{
				_UpDownStepSize = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => UpDownStepSize));
			}
		}

		public virtual string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Value));
			}
		}

		public Unit ValueUnit
		{
			get
			{
				return _valueUnit;
			}
			set
			{
				_valueUnit = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => ValueUnit));
			}
		}

		public virtual object NewValue
		{
			get
			{
				return newValue;
			}
			set
			{
				newValue = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => NewValue));
			}
		}

		public virtual object NewPresetValue
		{
			get
			{
				return newPresetValue;
			}
			set
			{
				newPresetValue = value;
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => NewPresetValue));
			}
		}

		public LocItem<object>[] Presets
		{
			get
			{
				return _presets;
			}
			set
			{
				_presets = value;
				// The filter goes on the array's default collection view, so bound controls hide
				// the items that viewFilterPresets rejects. Assigning null skips this and only
				// raises the notification.
				if (value != null)
				{
					ICollectionView defaultView = CollectionViewSource.GetDefaultView(Presets);
					defaultView.Filter = null;
					defaultView.Filter = viewFilterPresets;
				}
				TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Presets));
			}
		}

		/// <summary>
		/// Nonzero while the handler is itself updating NewValue or NewPresetValue, so the nested
		/// NewValue notification returns at once instead of recursing.
		/// </summary>
		protected int newValueRentryLock;

		/// <summary>
		/// Reads not_selectable through dynamic so that any preset content type works. The content
		/// must expose that member. Items with null content, or non-LocItem items, are always
		/// shown.
		/// </summary>
		protected virtual bool viewFilterPresets(object obj)
		{
			if (obj is LocItem<object> locItem && locItem.Content != null)
			{
				return !((dynamic)locItem.Content).not_selectable;
			}
			return true;
		}

		public ICommand Save
		{
			get
			{
				// Built once on first access. DoSaveEnd is raised only after doSave's task
				// completes, so a doSave that throws leaves DoSaveStart without its matching end
				// event.
				return _save ?? (_save = new RelayCommand(async delegate(object p)
				{
					InvokeDoSaveStart();
					await doSave(p, null);
					InvokeDoSaveEnd();
				}, (object p) => canDoSave(p, null)));
			}
			private set
			{
			}
		}

		public event EventHandler ValueChanged;

		public event EventHandler SettingDependencyResolver;

		public event EventHandler DoSaveStart;

		public event EventHandler DoSaveEnd;

		/// <summary>
		/// Leaves communicationData and pWriter null and never subscribes the property handler, so
		/// no preset syncing or Value normalisation happens.
		/// </summary>
		public ConfigurableParameterViewModel()
		{
			ValueUnit = new Unit("", "", 1.0, 0.0, type_physical.not_specified);
			Tooltip = "dummy tooltip";
		}

		public ConfigurableParameterViewModel(CommunicationData communicationData, IParameterWrite pWriter, Unit deviceTemperatureUnit = null)
		{
			// Without a device temperature unit every parameter is unitless, even percent or
			// seconds ones. With one, for example, a Percent command gets Units.Percent.
			if (deviceTemperatureUnit == null)
			{
				ValueUnit = new Unit("", "", 1.0, 0.0, type_physical.not_specified);
			}
			else if (communicationData.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Temperature)
			{
				ValueUnit = deviceTemperatureUnit;
				IsFahrenheit = ValueUnit.Type == type_physical.Temperature && ValueUnit == Units.Fahrenheit;
			}
			else if (communicationData.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Percent)
			{
				ValueUnit = Units.Percent;
			}
			else if (communicationData.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Seconds)
			{
				ValueUnit = Units.Seconds;
			}
			else if (communicationData.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.CurrentmA)
			{
				ValueUnit = Units.Miliamps;
			}
			else if (communicationData.CommandDeclaration.ascii_cmd.return_type_physical == type_physical.Milisecond)
			{
				ValueUnit = Units.Milisecond;
			}
			else
			{
				ValueUnit = new Unit("", "", 1.0, 0.0, type_physical.not_specified);
			}
			this.pWriter = pWriter;
			this.communicationData = communicationData;
			Name = new LocItem<object>($"{communicationData.CommandDeclaration.cmd_id}", this);
			HeadID = communicationData.HeadID;
			if (communicationData.CommandDeclaration.setSpecified)
			{
				RequestType = SubGroup.CAN_SET;
			}
			else
			{
				RequestType = SubGroup.CAN_NOT_SET;
			}
			CanSet = CommunicationData.CommandDeclaration.poll;
			// Runs before the handler is subscribed, so the first Value and NewValue skip preset
			// matching and normalisation, and CanSave ends false.
			ReadDeviceResponseFromStream(communicationData);
			// The range row appears only if MinValue and MaxValue are already non-null here, which
			// in this base means an override supplies them.
			Tooltip = formatTooltip();
			base.PropertyChanged += ConfigurableParameterViewModel_PropertyChanged;
		}

		protected virtual void ConfigurableParameterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == ViewModelCommons.GetPropertyName(() => NewValue))
			{
				if (newValueRentryLock != 0)
				{
					return;
				}
				newValueRentryLock = 1;
				if (NewValue != null)
				{
					// The base CheckPresets returns the string itself, so NewPresetValue becomes
					// null. Overrides return a LocItem on a match.
					object checkedValue = CheckPresets(NewValue.ToString());
					if (checkedValue is LocItem<object>)
					{
						// This re-enters the handler's NewPresetValue branch. That branch copies
						// the preset's Value into newValue and re-raises NewValue, which stops at
						// the lock check.
						NewPresetValue = checkedValue;
					}
					else
					{
						NewPresetValue = null;
					}
				}
				// Runs even when NewValue is null, so clearing the input still enables Save.
				NewValueChanged();
				newValueRentryLock = 0;
			}
			else if (e.PropertyName == ViewModelCommons.GetPropertyName(() => NewPresetValue))
			{
				// A null preset (no match) leaves NewValue as the user typed it.
				if (NewPresetValue != null)
				{
					newValueRentryLock = 1;
					applyPresetToNewValue(NewPresetValue);
					NewValueChanged();
					TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => NewValue));
					newValueRentryLock = 0;
				}
			}
			else if (e.PropertyName == ViewModelCommons.GetPropertyName(() => Presets))
			{
				// When the preset list changes, the current Value is matched again. _value is
				// written directly to its matched text, or empty when CheckPresets gives null,
				// without another notification.
				NewPresetValue = CheckPresets(Value);
				_value = CheckPresets(Value)?.ToString() ?? string.Empty;
				_value = fixDecimalSep(removeLeadingZero(_value));
			}
			else if (e.PropertyName == ViewModelCommons.GetPropertyName(() => Value))
			{
				// Writing the field instead of the property avoids raising Value again, which
				// would loop through this branch.
				_value = fixDecimalSep(removeLeadingZero(CheckPresets(Value).ToString()));
			}
		}

		/// <summary>
		/// Acts only on float and integer commands, and only when the UI culture's decimal
		/// separator is a comma. Under such a culture "12.5" becomes "12,5", and every dot is
		/// replaced.
		/// </summary>
		private string fixDecimalSep(string p)
		{
			if (CommunicationData.CommandDeclaration.ascii_cmd.return_type == type_list.@float || CommunicationData.CommandDeclaration.ascii_cmd.return_type == type_list.integer)
			{
				string numberDecimalSeparator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
				if (numberDecimalSeparator.Equals(",") && p.Contains('.'))
				{
					p = p.Replace('.', ',');
				}
			}
			return p;
		}

		/// <summary>
		/// Drops a '0' while still in the leading zone and followed by a digit. A '-' does not end
		/// the zone. So "007" gives "7", "-05" gives "-5", "0.5" stays "0.5", and "000" gives "0"
		/// because the last character is always kept.
		/// </summary>
		private string removeLeadingZero(string p)
		{
			bool inLeadingZeros = true;
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < p.Length; i++)
			{
				if (p[i] == '0' && i != p.Length - 1 && int.TryParse(p.Substring(i + 1, 1), out var result) && inLeadingZeros)
				{
					continue;
				}
				if (p[i] == '-')
				{
					stringBuilder.Append(p[i]);
					continue;
				}
				stringBuilder.Append(p[i]);
				inLeadingZeros = false;
			}
			return stringBuilder.ToString();
		}

		protected void ReadDeviceResponseFromStream(CommunicationData communicationData)
		{
			IEnumerator<ResponseData> enumerator = communicationData.DataStream.GetEnumerator();
			string response = string.Empty;
			while (enumerator.MoveNext())
			{
				response = enumerator.Current.Response;
			}
			// The loop keeps the last response of DataStream, as an enumerator's Current is not
			// kept after the end; an empty stream reads as an empty response.
			communicationData.Protocol.ExtractResult(ref response, communicationData.CommandDeclaration.ascii_cmd.Value);
			Value = response;
			NewValue = response;
			// Comes last so that, when the handler is subscribed, the CanSave=true set by
			// NewValueChanged during the NewValue assignment is cleared again.
			CanSave = false;
		}

		/// <summary>
		/// A return value that is a LocItem&lt;object&gt; is what the handler treats as a preset
		/// match.
		/// </summary>
		protected virtual object CheckPresets(string value)
		{
			return value;
		}

		/// <summary>
		/// Writes the field, not the property, so no notification fires here. The caller raises
		/// NewValue itself. A LocItem whose content is none of the three preset types leaves
		/// newValue unchanged.
		/// </summary>
		protected void applyPresetToNewValue(object value)
		{
			if (value is LocItem<object> locItem)
			{
				if (locItem.Content is presets_fPreset)
				{
					newValue = (locItem.Content as presets_fPreset).Value;
				}
				else if (locItem.Content is presets_iPreset)
				{
					newValue = (locItem.Content as presets_iPreset).Value;
				}
				else if (locItem.Content is presetsPreset)
				{
					newValue = (locItem.Content as presetsPreset).Value;
				}
			}
			else
			{
				newValue = value;
			}
		}

		protected virtual void NewValueChanged()
		{
			CanSave = true;
		}

		/// <summary>
		/// Starts doSave without awaiting it and raises neither DoSaveStart nor DoSaveEnd, unlike
		/// the Save command.
		/// </summary>
		public virtual void DoSave()
		{
			doSave(new object(), null);
		}

		/// <summary>
		/// The base write does nothing on the device. It only raises ValueChanged and returns an
		/// already finished task holding false.
		/// </summary>
		protected virtual Task doSave(object p1, object p2)
		{
			InvokeValueChanged();
			return Task.FromResult(result: false);
		}

		public void InvokeValueChanged()
		{
			this.ValueChanged?.Invoke(this, new EventArgs());
		}

		protected void InvokeSettingsDependencyResolver()
		{
			this.SettingDependencyResolver?.Invoke(this, new EventArgs());
		}

		protected void InvokeDoSaveStart()
		{
			this.DoSaveStart?.Invoke(this, new EventArgs());
		}

		protected void InvokeDoSaveEnd()
		{
			this.DoSaveEnd?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Returns true only when the command requires confirmation and the user picks Cancel in
		/// the modal box. Otherwise no dialog is shown and it returns false.
		/// </summary>
		protected bool askForOperationCancel(string message)
		{
			if (CommunicationData.CommandDeclaration.ascii_cmd.set_requires_confirmation && MessageBox.Show(message, Strings.ConfirmParameterChange, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
			{
				return true;
			}
			return false;
		}

		protected virtual bool canDoSave(object p1, object p2)
		{
			return canSave;
		}

		public override string ToString()
		{
			return Name.LocText;
		}

		public override void Dispose()
		{
		}

		public virtual void Accept(IVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Empty in the base, so limits stay unset unless a subclass fills MinValue and MaxValue.
		/// </summary>
		public virtual void SetMinMax(CommandDeclaration cmdDec)
		{
		}

		protected LocItem<object>[] getDefaultsInteger(CommandDeclaration cmdDec)
		{
			// Array and bitfield parameters never get presets; the same rule guards the float and
			// string versions.
			if ((cmdDec.ascii_cmd.return_type_modSpecified && cmdDec.ascii_cmd.return_type_mod == type_mod.array) || (cmdDec.ascii_cmd.return_type_modSpecified && cmdDec.ascii_cmd.return_type_mod == type_mod.bitfield))
			{
				return null;
			}
			LocItem<object>[] presets = null;
			// Only the first default entry is read. Each integer preset becomes an item keyed by
			// its id and holding the preset object as content. Null means no presets.
			if (cmdDec.@default != null && cmdDec.@default.Length > 0 && cmdDec.@default[0].presets_i != null && cmdDec.@default[0].presets_i.Length > 0)
			{
				presets = new LocItem<object>[cmdDec.@default[0].presets_i.Length];
				for (int i = 0; i < cmdDec.@default[0].presets_i.Length; i++)
				{
					presets[i] = new LocItem<object>(cmdDec.@default[0].presets_i[i].id, cmdDec.@default[0].presets_i[i]);
				}
			}
			return presets;
		}

		protected LocItem<object>[] getDefaultsFloat(CommandDeclaration cmdDec)
		{
			if ((cmdDec.ascii_cmd.return_type_modSpecified && cmdDec.ascii_cmd.return_type_mod == type_mod.array) || (cmdDec.ascii_cmd.return_type_modSpecified && cmdDec.ascii_cmd.return_type_mod == type_mod.bitfield))
			{
				return null;
			}
			LocItem<object>[] presets = null;
			// Same shape as getDefaultsInteger, reading presets_f.
			if (cmdDec.@default != null && cmdDec.@default.Length > 0 && cmdDec.@default[0].presets_f != null && cmdDec.@default[0].presets_f.Length > 0)
			{
				presets = new LocItem<object>[cmdDec.@default[0].presets_f.Length];
				for (int i = 0; i < cmdDec.@default[0].presets_f.Length; i++)
				{
					presets[i] = new LocItem<object>(cmdDec.@default[0].presets_f[i].id, cmdDec.@default[0].presets_f[i]);
				}
			}
			return presets;
		}

		protected LocItem<object>[] getDefaultsString(CommandDeclaration cmdDec)
		{
			if ((cmdDec.ascii_cmd.return_type_modSpecified && cmdDec.ascii_cmd.return_type_mod == type_mod.array) || (cmdDec.ascii_cmd.return_type_modSpecified && cmdDec.ascii_cmd.return_type_mod == type_mod.bitfield))
			{
				return null;
			}
			LocItem<object>[] presets = null;
			// Same shape, reading the plain presets array used for string parameters.
			if (cmdDec.@default != null && cmdDec.@default.Length > 0 && cmdDec.@default[0].presets != null && cmdDec.@default[0].presets.Length > 0)
			{
				presets = new LocItem<object>[cmdDec.@default[0].presets.Length];
				for (int i = 0; i < cmdDec.@default[0].presets.Length; i++)
				{
					presets[i] = new LocItem<object>(cmdDec.@default[0].presets[i].id, cmdDec.@default[0].presets[i]);
				}
			}
			return presets;
		}

		/// <summary>
		/// Builds rows separated by line breaks: ASCII command, burst yes/no, an optional range,
		/// then an optional dependencies block built from the first default entry's min and max
		/// bindings.
		/// </summary>
		protected string formatTooltip()
		{
			default_value_choice defaultChoice = null;
			if (CommunicationData.CommandDeclaration.@default != null && CommunicationData.CommandDeclaration.@default.Length > 0)
			{
				defaultChoice = CommunicationData.CommandDeclaration.@default[0];
			}
			StringBuilder tooltip = new StringBuilder();
			StringBuilder dependencies = new StringBuilder();
			tooltip.AppendFormat(TOOLTIP_COLUMN_FORMAT, Strings.ascii, CommunicationData.CommandDeclaration.ascii_cmd.Value);
			tooltip.AppendLine();
			tooltip.AppendFormat(TOOLTIP_COLUMN_FORMAT, Strings.burst, CommunicationData.CommandDeclaration.burst ? Strings.Yes : Strings.No);
			// Skips the range when either bound is missing, is a float, double or int
			// Min/MaxValue, or both are equal. For example, 0 and 100 with unit "%" give the row
			// "0% <-> 100%".
			if (MinValue != null && MaxValue != null && !minMaxValues(MinValue) && !minMaxValues(MaxValue) && !MinValue.Equals(MaxValue))
			{
				tooltip.AppendLine();
				tooltip.AppendFormat(TOOLTIP_COLUMN_FORMAT, Strings.Range, string.Format("{0}{2} <-> {1}{2}", MinValue, MaxValue, ValueUnit.Abbreviation));
			}
			dependencies.MarkLength();
			if (defaultChoice != null)
			{
				if (defaultChoice.min_bindSpecified)
				{
					dependencies.Append(DEPENDENCIES_FORMAT);
					// The bind value's text is used as the localisation key for its display name.
					dependencies.Append(new LocItem<object>($"{defaultChoice.min_bind}", null).LocText);
				}
				if (!dependencies.IsLengthMarkStillValid())
				{
					dependencies.AppendLine().MarkLength();
				}
				formatComplexBind(defaultChoice.complex_min_bind, dependencies, ValueUnit.Abbreviation, IsFahrenheit);
				if (!dependencies.IsLengthMarkStillValid())
				{
					dependencies.AppendLine().MarkLength();
				}
				if (defaultChoice.max_bindSpecified)
				{
					dependencies.Append(DEPENDENCIES_FORMAT);
					dependencies.Append(new LocItem<object>($"{defaultChoice.max_bind}", null).LocText);
				}
				if (!dependencies.IsLengthMarkStillValid())
				{
					dependencies.AppendLine().MarkLength();
				}
				formatComplexBind(defaultChoice.complex_max_bind, dependencies, ValueUnit.Abbreviation, IsFahrenheit);
				// Runs of two or more CRLF pairs collapse to one, and the outer line breaks are
				// trimmed, so sections that added nothing leave no blank lines. An empty result
				// adds no header.
				string dependencyText = Regex.Replace(dependencies.ToString(), "(\\r\\n){2,}", "\r\n");
				dependencyText = dependencyText.Trim('\n', '\r');
				if (dependencyText.Length > 0)
				{
					tooltip.AppendLine();
					tooltip.AppendFormat(DEPENDENCIES_HEADER_FORMAT, Strings.Dependencies);
					tooltip.Append(dependencyText);
				}
			}
			return tooltip.ToString();
		}

		/// <summary>
		/// Writes one binding as a sum expression. For command A (factor 1), command B (factor 2)
		/// and a constant 3 with factor 0.5 and suffix "%", the output is "  A +2* B +1.50%".
		/// </summary>
		private static void formatComplexBind(object[] binding, StringBuilder ssb, string suffix, bool isFahrenheit)
		{
			if (binding == null)
			{
				return;
			}
			if (binding.Length > 0)
			{
				ssb.Append(DEPENDENCIES_FORMAT);
			}
			foreach (object obj in binding)
			{
				// Constants for Celsius are skipped on a Fahrenheit display and vice versa.
				// Constants with any other temperature unit are kept.
				if (obj is complex_bindConstant && (((obj as complex_bindConstant).TemperatureUnit == temperature_unit.Celsius && isFahrenheit) || ((obj as complex_bindConstant).TemperatureUnit == temperature_unit.Fahrenheit && !isFahrenheit)))
				{
					continue;
				}
				if (obj is complex_bindCommand)
				{
					float factor = (obj as complex_bindCommand).factor;
					// A negative factor supplies its own minus sign, for example " -1* ". A factor
					// of exactly 1 prints only " + ", and only for items after the first.
					if (factor < 0f)
					{
						ssb.AppendFormat(" {0}* ", factor);
					}
					else if (factor != 1.0)
					{
						ssb.AppendFormat(" +{0}* ", factor);
					}
					else if (binding.Length > 1 && binding[0] != obj)
					{
						ssb.Append(" + ");
					}
					ssb.Append(new LocItem<object>($"{(obj as complex_bindCommand).Value}", null).LocText);
				}
				else if (obj is complex_bindConstant)
				{
					// The first item gets no sign. Later non-negative factors get " +", and
					// negative ones a plain space.
					if (binding.Length > 1 && binding[0] != obj && ((obj as complex_bindConstant).factor >= 0f))
					{
						ssb.Append(" +");
					}
					else if (binding.Length > 1 && binding[0] != obj)
					{
						ssb.Append(" ");
					}
					// N2 uses the current culture, so 1.5 prints as "1.50", or "1,50" under a
					// comma-decimal culture.
					float scaledValue = (obj as complex_bindConstant).Value * (obj as complex_bindConstant).factor;
					ssb.Append(scaledValue.ToString("N2"));
					ssb.Append(suffix);
				}
			}
		}

		/// <summary>
		/// True when the value is a boxed float, double or int equal to that type's MinValue or
		/// MaxValue. For example, a boxed int.MaxValue gives true, while other types such as
		/// strings give false.
		/// </summary>
		private bool minMaxValues(object value)
		{
			if (!minMaxValues<float>(value, float.MinValue) && !minMaxValues<float>(value, float.MaxValue) && !minMaxValues<double>(value, double.MinValue) && !minMaxValues<double>(value, double.MaxValue) && !minMaxValues<int>(value, int.MinValue))
			{
				return minMaxValues<int>(value, int.MaxValue);
			}
			return true;
		}

		private bool minMaxValues<T>(object value, object comparator)
		{
			// The type check comes first, so a boxed int is compared only against the int limits.
			if (value is T)
			{
				return value.Equals(comparator);
			}
			return false;
		}
	}
}
