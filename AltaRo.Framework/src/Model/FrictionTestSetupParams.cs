/*
 * Holds the settings of a friction test on top of the shared test setup: a sledge weight and a
 * flag that says whether the weight varies between samples. Load lets the base read its columns
 * and then reads the flag, the number and the unit symbol from the same row. GetSampleInfo hands
 * out the weight under the Load parameter, and HasVariableData reports the flag. Equals and the
 * copy methods cover both fields together with the base part.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AltaRo.Common;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace AltaRo.Framework.Model
{
	[Serializable]
	public class FrictionTestSetupParams : TestSetupParams
	{

		/// <summary>
		/// Starts in grams until Load or a setter replaces it.
		/// </summary>
		private BindableAmount _sledgeWeight = new BindableAmount(Amount.DefualtOne(StandardUnits.MassUnits.Gram));
		private bool _isVariableSledWeight;

		public BindableAmount SledgeWeight
		{
			get
			{
				return _sledgeWeight;
			}
			set
			{
				SetProperty(ref _sledgeWeight, value);
			}
		}

		public bool IsVariableSledWeight
		{
			get
			{
				return _isVariableSledWeight;
			}
			set
			{
				SetProperty(ref _isVariableSledWeight, value);
			}
		}

		public FrictionTestSetupParams(DfTestBase test, DataSourceDescriptor[] dataSources)
			: base(test, dataSources)
		{
		}

		public override TestSetupParams Copy()
		{
			// IsVariableSledWeight goes through its setter, while the weight is written to the
			// field as a clone, so the copy does not hold this instance's amount.
			return new FrictionTestSetupParams(Test.Clone() as DfTestBase, DataSources)
			{
				TestSetupParamID = TestSetupParamID,
				IsVariableSledWeight = this._isVariableSledWeight,
				AutoZero = { ID = this.AutoZero.ID },
				BreakDetector = { ID = this.BreakDetector.ID },
				StartLimit = { ID = this.StartLimit.ID },
				StopLimit = { ID = this.StopLimit.ID },
				_sledgeWeight = this._sledgeWeight.Clone() as BindableAmount

			};

		}

		public override void CopyFrom(TestSetupParams obj)
		{
			base.CopyFrom(obj);
			FrictionTestSetupParams tObj = obj as FrictionTestSetupParams;
			if (tObj != null)
			{
				// Both values go through the setters, so SetProperty can raise change notices on
				// this object.
				this.IsVariableSledWeight = tObj._isVariableSledWeight;
				this.SledgeWeight = tObj._sledgeWeight.Clone() as BindableAmount;

			}
		}

		public override bool Equals(TestSetupParams other)
		{
			FrictionTestSetupParams setupParams = other as FrictionTestSetupParams;
			// The base comparison runs last and only after the type and both sledge fields match.
			return setupParams != null && (_sledgeWeight.Equals(setupParams.SledgeWeight) && _isVariableSledWeight == setupParams.IsVariableSledWeight && base.Equals(other));
		}

		public override void Load(DataRow dRow, ForceTestDataSource forceTestDataSource)
		{
			base.Load(dRow, forceTestDataSource);

			int isChecked;
			var currValue = dRow["IsVariableSampleInfo"];

			// A null or non-integer flag keeps the current value; any positive integer sets it, so
			// "2" gives true and "0" or "-1" gives false.
			if (currValue != DBNull.Value)
				if (Int32.TryParse(dRow["IsVariableSampleInfo"].ToString(), out isChecked))
					_isVariableSledWeight = isChecked > 0 ? true : false;

			float sledgeWeight;
			// Text that does not parse as a float leaves 0, and that 0 is still stored as the
			// weight below.
			float.TryParse(dRow["SampleInfoValue"].ToString(), out sledgeWeight);

			string unit = dRow["SampleInfoUnit"].ToString();

			_sledgeWeight.Value = sledgeWeight;
			var SledgeUnit = StandardUnits.UnitProvider.GetUnits(StandardUnits.EQuantity.Mass);
			// The unit is chosen by matching the SampleInfoUnit text against the Symbol of each
			// mass unit.
			var sledgeUnit = SledgeUnit.Find(p => p.Symbol == unit);
			_sledgeWeight.Unit = sledgeUnit;

		}

		public override bool HasVariableData()
		{
			return IsVariableSledWeight;
		}

		public override IReadOnlyDictionary<ETestParameter, BindableAmount> GetSampleInfo()
		{
			// A fresh dictionary is built on each call and holds a clone rather than the field
			// itself.
			return new Dictionary<ETestParameter, BindableAmount>
			{
				{ ETestParameter.Load, _sledgeWeight.Clone() as BindableAmount }
			};
		}
	}
}
