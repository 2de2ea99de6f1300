/*
 * Holds the settings of a cycle test on top of the shared test setup: a cycle condition, a cycle
 * value whose unit follows that condition, a home stop limit and a drive-home speed. Setting
 * CycleCondition rebuilds CycleValue with the same number and a new unit. Copy builds a new
 * instance on a clone of the test and the same data sources, then writes the IDs and cloned
 * amounts into it. CopyFrom lets the base copy the shared part first and then takes the cycle
 * fields only when the source is also a cycle setup.
 */
using AltaRo.Common;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using System;
using TypedUnits;

namespace AltaRo.Framework.Model
{
	[Serializable()]
	public class CycleTestSetupParams : TestSetupParams
	{
		/// <summary>
		/// Starts with no unit; every later condition change replaces this instance rather than
		/// editing it.
		/// </summary>
		private BindableAmount _cycleValue = new BindableAmount(Amount.DefualtOne(TypedUnits.Unit.None));
		private StopLimit _homeLimit;
		private ECycleCondition _cycleCondition;
		private BindableAmount _driveHomeSpeed;


		public ECycleCondition CycleCondition
		{
			get { return _cycleCondition; }
			set
			{
				_cycleCondition = value;
				RaisePropertiesChanged("CycleCondition");
				// The field is stored and announced before the unit rebuild runs, so a condition
				// other than Count or Time is already stored when the exception is thrown.
				OnCycleConditionChanged();
			}
		}

		public BindableAmount CycleValue
		{
			get { return _cycleValue; }
			set
			{
				_cycleValue = value;
				RaisePropertiesChanged("CycleValue");
			}
		}

		public StopLimit HomeLimit
		{
			get { return _homeLimit; }
		}

		public BindableAmount DriveHomeSpeed
		{
			get { return _driveHomeSpeed; }
		}

		public CycleTestSetupParams(DfTestBase test, DataSourceDescriptor[] dataSource)
			: base(test, dataSource)
		{
			// The home limit is built from the test's LimitStage and gets the same data sources
			// the base receives.
			_homeLimit = new StopLimit(test.LimitStage) { DataSources = dataSource };
			_driveHomeSpeed = new BindableAmount(Amount.DefualtOne(BaseUnits.GetBaseUnit(StandardUnits.EQuantity.Speed)));
		}

		public override TestSetupParams Copy()
		{
			// The cycle condition goes straight into the field, so OnCycleConditionChanged does
			// not run and the cloned value keeps its unit; HomeLimit is the one the constructor
			// builds from the cloned test.
			return new CycleTestSetupParams(Test.Clone() as DfTestBase, this.DataSources)
			{
				TestSetupParamID = this.TestSetupParamID,
				AutoZero = { ID = this.AutoZero.ID },
				BreakDetector = { ID = this.BreakDetector.ID },
				StartLimit = { ID = this.StartLimit.ID },
				StopLimit = { ID = this.StopLimit.ID },
				_cycleCondition = this._cycleCondition,
				_cycleValue = this._cycleValue.Clone() as BindableAmount,
				_driveHomeSpeed = this._driveHomeSpeed.Clone() as BindableAmount
			};
		}

		public override void CopyFrom(TestSetupParams obj)
		{
			base.CopyFrom(obj);
			CycleTestSetupParams tObj = obj as CycleTestSetupParams;
			if (tObj != null)
			{
				// Fields are written directly, so no change notices are raised and the unit
				// rebuild is skipped.
				this._cycleCondition = tObj.CycleCondition;
				this._cycleValue = tObj._cycleValue.Clone() as BindableAmount;
				this._driveHomeSpeed = tObj._driveHomeSpeed.Clone() as BindableAmount;
			}
		}

		private void OnCycleConditionChanged()
		{
			switch (CycleCondition)
			{
				case ECycleCondition.Count:
					// Only the unit changes and the number is not converted; for example, 5 in the
					// base time unit becomes 5 with no unit.
					CycleValue = new BindableAmount(new Amount(CycleValue.Value, TypedUnits.Unit.None));
					break;
				case ECycleCondition.Time:
					CycleValue = new BindableAmount(new Amount(CycleValue.Value, BaseUnits.GetBaseUnit(StandardUnits.EQuantity.Time)));
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
