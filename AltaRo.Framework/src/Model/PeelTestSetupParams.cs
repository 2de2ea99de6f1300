/*
 * Holds the settings of a peel test on top of the shared test setup: a specimen width and a flag
 * that says whether the width varies between samples. Load lets the base read its columns and then
 * reads the flag, the number and the unit text from the same row. GetSampleInfo hands out the
 * width under the SpecimenWidth parameter, and HasVariableData reports the flag. Equals and the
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
	public class PeelTestSetupParams : TestSetupParams
	{

		/// <summary>
		/// Starts in millimetres until Load or a setter replaces it.
		/// </summary>
		private BindableAmount _specimenWidth = new BindableAmount(Amount.DefualtOne(StandardUnits.LengthUnits.MilliMeter));
		private bool _isVariableSpecimenWidth;
		public BindableAmount SpecimenWidth
		{
			get
			{
				return _specimenWidth;
			}
			set
			{
				SetProperty(ref _specimenWidth, value);
			}
		}
		public bool IsVariableSpecimenWidth
		{
			get
			{
				return _isVariableSpecimenWidth;
			}
			set
			{
				SetProperty(ref _isVariableSpecimenWidth, value);
			}
		}
		public PeelTestSetupParams(DfTestBase test, DataSourceDescriptor[] dataSource)
			: base(test, dataSource)
		{
		}
		public override TestSetupParams Copy()
		{
			// The width is cloned into the field, while the flag goes through its setter on the
			// new object.
			return new PeelTestSetupParams(Test.Clone() as DfTestBase, DataSources)
			{
				TestSetupParamID = TestSetupParamID,
				IsVariableSpecimenWidth = this._isVariableSpecimenWidth,
				AutoZero = { ID = this.AutoZero.ID },
				BreakDetector = { ID = this.BreakDetector.ID },
				StartLimit = { ID = this.StartLimit.ID },
				StopLimit = { ID = this.StopLimit.ID },
				_specimenWidth = this._specimenWidth.Clone() as BindableAmount

			};
		}

		public override void CopyFrom(TestSetupParams obj)
		{
			base.CopyFrom(obj);
			PeelTestSetupParams tObj = obj as PeelTestSetupParams;
			if (tObj != null)
			{
				// Both values go through the setters, so SetProperty raises change notices here.
				this.IsVariableSpecimenWidth = tObj.IsVariableSpecimenWidth;
				this.SpecimenWidth = tObj._specimenWidth.Clone() as BindableAmount;

			}
		}

		public override bool Equals(TestSetupParams other)
		{
			PeelTestSetupParams setupParams = other as PeelTestSetupParams;

			// Both width fields must match before the base comparison is made.
			return setupParams != null && (_specimenWidth.Equals(setupParams.SpecimenWidth) && _isVariableSpecimenWidth == setupParams.IsVariableSpecimenWidth && base.Equals(other));
		}
		public override void Load(DataRow dRow, ForceTestDataSource forceTestDataSource)
		{
			base.Load(dRow, forceTestDataSource);
			int isChecked;
			// A null or non-integer flag keeps the current value; any positive number means
			// variable width.
			if (dRow["IsVariableSampleInfo"] != DBNull.Value)
				if (Int32.TryParse(dRow["IsVariableSampleInfo"].ToString(), out isChecked))
					_isVariableSpecimenWidth = isChecked > 0 ? true : false;

			float specimenWidth;
			// Unparsable text leaves 0, and that 0 is still stored as the width.
			float.TryParse(dRow["SampleInfoValue"].ToString(), out specimenWidth);

			string unit = dRow["SampleInfoUnit"].ToString();

			_specimenWidth.Value = specimenWidth;
			// The unit comes from a throwaway Amount built from the unit text; how that text maps
			// to a unit is decided by Amount.
			_specimenWidth.Unit = new Amount(0, unit).Unit;
		}

		public override bool HasVariableData()
		{
			return IsVariableSpecimenWidth;
		}

		public override IReadOnlyDictionary<ETestParameter, BindableAmount> GetSampleInfo()
		{
			// Each call builds a new dictionary holding a clone of the width.
			return new Dictionary<ETestParameter, BindableAmount>
			{
				{ ETestParameter.SpecimenWidth, _specimenWidth.Clone() as BindableAmount }
			};
		}
	}
}
