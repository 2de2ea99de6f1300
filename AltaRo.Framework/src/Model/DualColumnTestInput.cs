/*
 * Serializable test-input kinds, each describing what a test column accepts: free text, free
 * numeric entry, a text option list, a preset default, a two-option boolean, or a numeric range.
 * Every concrete kind supplies value equality and Clone through the abstract base. Kinds that
 * carry a unit derive from UnitEnabledTestInput, whose Equals compares units and whose CopyFrom
 * copies the unit field; their Clone builds a fresh instance first and calls CopyFrom afterwards.
 * IsValid returns true except in NumericRangeTestInput, which checks the converted value against
 * bounds computed in absolute or nominal-percent mode.
 */
using AltaRo.Common;
using GarvoNia.Versioning;
using DevExpress.Xpf.Editors.Popups.Native;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace AltaRo.Framework.Model
{
	[Serializable()]
	public abstract class DualColumnTestInput : ExtendedViewModelBase, IEquatable<DualColumnTestInput>, ICloneable
	{
		public abstract bool Equals(DualColumnTestInput obj);
		public abstract object Clone();

		public DualColumnTestInput() { }

		/// <summary>
		/// The base accepts any value. Only range inputs override this.
		/// </summary>
		public virtual bool IsValid(object value) { return true; }
	}

	[Serializable()]
	public abstract class UnitEnabledTestInput : DualColumnTestInput
	{
		/// <summary>
		/// Protected so derived constructors can write the field directly and skip the setter's
		/// null check, as the unit constructor of NumericRangeTestInput does.
		/// </summary>
		protected TypedUnits.Unit _unit;
		

		public TypedUnits.Unit Unit
		{
			get
			{
				return this._unit;
			}
			set
			{
				//update the unit only for valid units
				if (value != null)
					this.SetProperty(ref _unit, value);
			}
		}

		/// <summary>
		/// The field is written directly, so no change is raised and a null source unit is copied
		/// as null. Only the unit is copied; derived classes copy their own fields.
		/// </summary>
		protected void CopyFrom(UnitEnabledTestInput obj)
		{
			_unit = obj.Unit;
		}

		public UnitEnabledTestInput()
		{
			this.Unit = TypedUnits.Unit.None;
		}

		/// <summary>
		/// Through the property, a null unit is ignored and the field keeps its default of null
		/// rather than None.
		/// </summary>
		public UnitEnabledTestInput(TypedUnits.Unit unit)
		{
			this.Unit = unit;
		}

		/// <summary>
		/// Only the units are compared, with == on the unit type. Derived classes call this and add
		/// their own checks.
		/// </summary>
		public override bool Equals(DualColumnTestInput obj)
		{
			UnitEnabledTestInput tObj = obj as UnitEnabledTestInput;
			if (tObj == null)
				return false;

			return this.Unit == tObj.Unit;
		}
	}

	[Serializable()]
	public sealed class FreeEntryTestInput : DualColumnTestInput
	{
		public FreeEntryTestInput()
		{
		}

		public override bool Equals(DualColumnTestInput obj)
		{
			// Every free-entry input is equal, because this type has no state.
			return obj is FreeEntryTestInput;
		}

		public override object Clone()
		{
			return new FreeEntryTestInput();
		}
	}

	[Serializable()]
	public sealed class FreeEntryNumericTestInput : UnitEnabledTestInput, INumericTestInput
	{
		/// <summary>
		/// Plain auto-properties raise no change notification.
		/// </summary>
		public bool AllowFloatEntry { get; set; }
		public bool AllowNegativeEntry { get; set; }
		/// <summary>
		/// When negatives are not allowed, the minimum is 0. When they are, it is double.MinValue.
		/// </summary>
		public double AllowedMinimum { get { return AllowNegativeEntry ? double.MinValue : 0; } }
		
		/// <summary>
		/// Both constructors accept floats and negatives, so AllowedMinimum starts at
		/// double.MinValue.
		/// </summary>
		public FreeEntryNumericTestInput() : base()
		{
			this.AllowFloatEntry = true;
			this.AllowNegativeEntry = true;
		}
		public FreeEntryNumericTestInput(TypedUnits.Unit unit) : base(unit)
		{
			this.AllowFloatEntry = true;
			this.AllowNegativeEntry = true;
		}

		public override bool Equals(DualColumnTestInput obj)
		{
			if (obj==null)
			{
				return false;
			}

			// If obj is another UnitEnabledTestInput, getobj is null and the inputs are not equal.
			var getobj = obj as FreeEntryNumericTestInput;
			if (getobj == null)
				return false;

			// AllowedMinimum follows from AllowNegativeEntry, so those two checks always agree.
			return base.Equals(obj) && this.AllowedMinimum == getobj.AllowedMinimum &&
				   this.AllowFloatEntry == getobj.AllowFloatEntry && this.AllowNegativeEntry == getobj.AllowNegativeEntry;
		}

		public override object Clone()
		{
			FreeEntryNumericTestInput obj = new FreeEntryNumericTestInput()
			{
				AllowFloatEntry = this.AllowFloatEntry,
				AllowNegativeEntry = this.AllowNegativeEntry
			};

			// The unit is copied after construction, because the parameterless constructor sets it
			// to None.
			obj.CopyFrom(this);

			return obj;
		}
	}

	[Serializable()]
	public sealed class TextRangeTestInput : DualColumnTestInput
	{
		#region fields
		/// <summary>
		/// Only this list is serialized. The selection and the answer come back null after
		/// deserialization.
		/// </summary>
		private ObservableCollection<string> _rangeInputs;

		[NonSerialized()]
		private string _selectedInput;

		[NonSerialized()]
		private string _answer;
		#endregion

		#region properties
		public string Answer
		{
			get { return this._answer; }
			set
			{
				this._answer = value;
				this.RaisePropertiesChanged("Answer");
			}
		}
		public string SelectedInput
		{
			get { return this._selectedInput; }
			set
			{
				this._selectedInput = value;
				this.RaisePropertiesChanged("SelectedInput");
			}
		}
		public ObservableCollection<string> RangeInputs
		{
			get { return this._rangeInputs; }
			set
			{
				this._rangeInputs = value;
				this.RaisePropertiesChanged("RangeInputs");
			}
		}
		#endregion

		#region constructor
		public TextRangeTestInput()
		{
			this._rangeInputs = new ObservableCollection<string>();
		}
		/// <summary>
		/// The array's items are copied into a new collection; a null array makes the
		/// ObservableCollection constructor throw.
		/// </summary>
		public TextRangeTestInput(string[] input)
		{
			this._rangeInputs = new ObservableCollection<string>(input);
		}
		#endregion

		#region methods
		public override bool Equals(DualColumnTestInput obj)
		{
			var other = obj as TextRangeTestInput;

			if (other == null)
				return false;

			//Compare the input arrays
			bool comparer = true;
			// Only the option lists are compared. The selection and the answer are left out.
			if (this._rangeInputs.Count != other._rangeInputs.Count)
				comparer = false;
			else
			{
				// Comparison is ordinal and order-sensitive: ["a","b"] against ["b","a"] or
				// ["a","B"] gives false. The loop runs to the end, but once false the result stays
				// false.
				for (int i = 0; i < _rangeInputs.Count; i++)
				{
					comparer = comparer && _rangeInputs[i] == other._rangeInputs[i];
				}
			}

			return comparer;
		}

		public override object Clone()
		{
			// The clone gets its own list and keeps the selection and the answer, which are not
			// serialized.
			return new TextRangeTestInput(this._rangeInputs.ToArray())
			{
				_selectedInput = this._selectedInput,
				_answer = this._answer
			};
		}
		#endregion
	}

	[Serializable()]
	public sealed class AutoResultTestInput : DualColumnTestInput
	{ 
		/// <summary>
		/// Compared with object.Equals, so a reference type without its own Equals matches only
		/// itself.
		/// </summary>
		private object _defaultData;
		
		public object DefaultData
		{
			get { return this._defaultData; }
			set
			{
				this._defaultData = value;
				this.RaisePropertiesChanged("DefaultData");
			}

		}

		public AutoResultTestInput() { }
		public AutoResultTestInput(object data)
		{
			this._defaultData = data;
		}

		public override bool Equals(DualColumnTestInput obj)
		{
			var other = obj as AutoResultTestInput;

			if (other == null)
				return false;

			// When only one of the defaults is null, the inputs are not equal.
			return object.Equals(this._defaultData, other._defaultData);
		}

		public override object Clone()
		{
			object tObj = this._defaultData;

			var cloneable = this._defaultData as ICloneable;
			// A default that supports cloning gets a deep copy, and any other default is shared.
			if (cloneable != null)
				tObj = cloneable.Clone();

			return new AutoResultTestInput(tObj);
		}
	}

	[Serializable()]
	public sealed class AutoResultNumericTestInput : UnitEnabledTestInput
		, INumericTestInput
	{
		/// <summary>
		/// Unlike AutoResultTestInput, setting DefaultData here also raises DefaultValueChanged.
		/// </summary>
		private object _defaultData;
		private bool _allowNegative;
		private bool _allowFloat;
		public bool AllowFloatEntry
		{
			get { return this._allowFloat; }
			set
			{
				this._allowFloat = value;
				this.RaisePropertiesChanged("AllowFloatEntry");
			}
		}
		public bool AllowNegativeEntry
		{
			get { return this._allowNegative; }
			set
			{
				this._allowNegative = value;
				this.RaisePropertiesChanged("AllowNegativeEntry");
			}
		}

		public object DefaultData
		{
			get { return this._defaultData; }
			set
			{
				this._defaultData = value;
				this.RaisePropertiesChanged("DefaultData");
				this.OnDefaultDataChanged();
			}
		}

		/// <summary>
		/// Constructors write _defaultData directly, so the event never fires during construction,
		/// and Clone builds a new object without the subscribers.
		/// </summary>
		public event EventHandler DefaultValueChanged;

		private void OnDefaultDataChanged()
		{
			// The event is raised with null args, so handlers must not read e.
			if (this.DefaultValueChanged != null)
				this.DefaultValueChanged(this, null);
		}

		public AutoResultNumericTestInput()
		{
			this._allowFloat = true;
			this._allowNegative = true;
		}
		/// <summary>
		/// Chaining to this() sets both flags true, and the implicit base constructor sets the unit
		/// to None.
		/// </summary>
		public AutoResultNumericTestInput(object data) : this()
		{
			this._defaultData = data;
		}
		
		public override bool Equals(DualColumnTestInput obj)
		{
			AutoResultNumericTestInput other = (obj as AutoResultNumericTestInput);
			if (other == null)
				return false;

			// Boxed defaults are compared with object.Equals, so 5.0 matches 5.0, but a boxed int
			// 5 does not match a boxed double 5.0.
			return base.Equals(obj) && _allowFloat == other._allowFloat && _allowNegative == other._allowNegative &&
					object.Equals(_defaultData, other._defaultData);
		}

		public override object Clone()
		{
			// The fields are set directly, so the new object raises no property changes while it
			// is filled.
			var tObj = new AutoResultNumericTestInput
			{
				_allowFloat = this._allowFloat,
				_allowNegative = this._allowNegative,
			};

			var cloneable = this._defaultData as ICloneable;
			tObj._defaultData = cloneable != null ? cloneable.Clone() : this._defaultData;
			
			// Runs last to replace the None unit that the parameterless constructor set.
			tObj.CopyFrom(this);

			return tObj;
		}
	}

	[Serializable()]
	public sealed class BooleanTestInput : DualColumnTestInput
	{
		/// <summary>
		/// These are the two texts that a Boolean answer is stored as. The constructor starts them
		/// empty, not null.
		/// </summary>
		public string Option1 { get; set; }
		public string Option2 { get; set; }

		public override bool Equals(DualColumnTestInput obj)
		{
			BooleanTestInput other = (obj as BooleanTestInput);
			if (other == null)
				return false;

			return this.Option1 == other.Option1 && this.Option2 == other.Option2;
		}

		public override object Clone()
		{
			return new BooleanTestInput() { Option1 = this.Option1, Option2 = this.Option2 };
		}

		public BooleanTestInput()
		{
			this.Option1 = string.Empty;
			this.Option2 = string.Empty;
		}
	}

	[Serializable()]
	public sealed class NumericRangeTestInput : UnitEnabledTestInput,
		INumericTestInput
	{
		/// <summary>
		/// In absolute mode Minimum and Maximum are the bounds. In nominal mode Minimum is a
		/// percent, and Maximum is not used by the allowed bounds.
		/// </summary>
		private double _minimum;
		private double _maximum;

		private double _nominalValue;
		private bool _isNominal;
		private bool _allowFloat;
		public bool AllowFloatEntry
		{
			get { return this._allowFloat; }
			set
			{
				this._allowFloat = value;
				this.RaisePropertiesChanged("AllowFloatEntry");
			}
		}
		/// <summary>
		/// Has no change notification and is not used by IsValid.
		/// </summary>
		public bool AllowNegativeEntry { get; set; }

		public bool IsNominal
		{
			get { return this._isNominal; }
			set
			{
				this._isNominal = value;
				this.RaisePropertiesChanged("IsNominal");
			}
		}
		public double NominalValue
		{
			get { return this._nominalValue; }
			set
			{
				this._nominalValue = value;
				this.RaisePropertiesChanged("NominalValue");
			}
		}
		/// <summary>
		/// Setting a maximum below the minimum is kept as given. With minimum 10 and maximum 5 in
		/// absolute mode, IsValid rejects every value.
		/// </summary>
		public double Maximum
		{
			get { return this._maximum; }
			set
			{
				this._maximum = value;
				this.RaisePropertiesChanged("Maximum");
			}
		}
		public double Minimum
		{
			get { return this._minimum; }
			set
			{
				// The field is written before the check so the comparison sees the new value. With
				// maximum 20, setting 30 raises Maximum first and then Minimum.
				this._minimum = value;
				// Raising the minimum above the maximum pulls the maximum up with it. Lowering the
				// maximum does not push the minimum down.
				if (this._minimum > this._maximum)
					this.Maximum = value;

				this.RaisePropertiesChanged("Minimum");
			}
		}

		/// <summary>
		/// In nominal mode, Minimum is a percent tolerance around NominalValue. With nominal 50 and
		/// Minimum 10 the range is 45 to 55.
		/// </summary>
		public double AllowedMaximum { get { return this._isNominal ? (this._nominalValue + (this._nominalValue * (this._minimum / 100))) : this._maximum; } }

		/// <summary>
		/// A tolerance of 0 collapses the range to exactly NominalValue.
		/// </summary>
		public double AllowedMinimum
		{
			get
			{
				return this._isNominal ? (this._nominalValue - (this._nominalValue * (this._minimum / 100))) : this._minimum;
			}
		}

		public NumericRangeTestInput() { }

		/// <summary>
		/// Fields are written directly, so a minimum above the maximum is kept and no notifications
		/// are raised. The implicit base constructor sets the unit to None.
		/// </summary>
		public NumericRangeTestInput(double min, double max, bool isNominal = false, double nominal = 0)
		{
			_minimum = min;
			_maximum = max;
			_isNominal = isNominal;
			_nominalValue = nominal;
		}

		/// <summary>
		/// This constructor sets the unit field directly, so a null unit is stored as null.
		/// </summary>
		public NumericRangeTestInput(double min, double max, TypedUnits.Unit unit, bool isNominal = false, double nominal = 0)
		{
			_minimum = min;
			_maximum = max;
			_unit = unit;
			_isNominal = isNominal;
			_nominalValue = nominal;
		}

		public override bool IsValid(object value)
		{
			double val = Convert.ToDouble(value);
			if (val >= AllowedMinimum && val <= AllowedMaximum)
				return true;

			return false;
		}

		/// <summary>
		/// The unit constructor writes _unit directly, so a null unit in the source stays null in
		/// the clone.
		/// </summary>
		public override object Clone()
		{
			// The clone keeps AllowFloatEntry and AllowNegativeEntry from the source.
			return new NumericRangeTestInput(_minimum, _maximum, _unit, _isNominal, _nominalValue)
			{
				AllowFloatEntry = this.AllowFloatEntry,
				AllowNegativeEntry = this.AllowNegativeEntry
			};
		}

		public override bool Equals(DualColumnTestInput obj)
		{
			NumericRangeTestInput other = (obj as NumericRangeTestInput);
			if (other == null)
				return false;

			// base.Equals runs last and adds the unit comparison to the range fields.
			return this.AllowedMaximum == other.AllowedMaximum && this.AllowedMinimum == other.AllowedMinimum &&
				this.AllowFloatEntry == other.AllowFloatEntry && this.AllowNegativeEntry == other.AllowNegativeEntry &&
				this.IsNominal == other.IsNominal && this.Maximum == other.Maximum && this.Minimum == other.Minimum &&
				this.NominalValue == other.NominalValue && base.Equals(obj);
		}
	}
}
