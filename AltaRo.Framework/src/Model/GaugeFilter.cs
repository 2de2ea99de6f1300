/*
 * Wraps an MtmStageInitializeFilter so that its Option and Value can be bound and compared. Both
 * properties read and write straight through to the stage and then raise a change notice. Copy
 * wraps a clone of the stage, CopyFrom goes through the setters, and Load fills the values from a
 * data row.
 */
using System;
using System.Data;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Helpers;
using RALMEFEN.Jallatix.Devices.Test;
using RALMEFEN.ResultManager.Force;
using AltaRo.Common;

namespace AltaRo.Framework.Model
{
	public class GaugeFilter : ExtendedViewModelBase, IEquatable<GaugeFilter>, ICopyable<GaugeFilter>
	{
		/// <summary>
		/// The stage is the only storage and is used without a null check, so the constructor must
		/// be given a stage.
		/// </summary>
		private MtmStageInitializeFilter _initializeFilterStage;

		public EFilter Option
		{
			get { return _initializeFilterStage.Option; }
			set
			{
				_initializeFilterStage.Option = value;
				RaisePropertiesChanged("Option");
			}
		}

		public int Value
		{
			get { return _initializeFilterStage.Value; }
			set
			{
				_initializeFilterStage.Value = value;
				RaisePropertiesChanged("Value");
			}
		}
		
		public bool Equals(GaugeFilter other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			// Only Option and Value count; any other state of the stage is ignored.
			return Option == other.Option && Value == other.Value;
		}

		public GaugeFilter Copy()
		{
			// The new wrapper holds a clone of the stage, not the same stage.
			return new GaugeFilter(_initializeFilterStage.Clone());
		}

		public GaugeFilter(MtmStageInitializeFilter filterStage)
		{
			_initializeFilterStage = filterStage;
		}

		public void CopyFrom(GaugeFilter obj)
		{
			// Option and Value are copied into the wrapped stage and raise their change notifications.
			Option = obj.Option;
			Value = obj.Value;
		}

		public void Load(DataRow dataRow)
		{
			// A DBNull column keeps the current value, while text that does not parse becomes 0
			// and is still assigned; for example, "abc" sets Option to (EFilter)0, and the cast
			// does not check that the value is defined.
			if (!Convert.IsDBNull(dataRow["FilterOption"]))
			{
				int Sequence;
				int.TryParse(dataRow["FilterOption"].ToString(), out Sequence);
				Option = (EFilter)Sequence;
			}

			if (!Convert.IsDBNull(dataRow["FilterValue"]))
			{
				int value;
				int.TryParse(dataRow["FilterValue"].ToString(), out value);
				Value = value;
			}
		}
	}
}
