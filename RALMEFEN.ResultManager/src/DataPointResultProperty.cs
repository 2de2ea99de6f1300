using StandardUnits;
using RALMEFEN.Test.Common;
using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Result Property Using Data Point Value.
    /// </summary>
    [Serializable]
    public class DataPointResultProperty : ResultProperty
    {
        #region Constructors
        /// <summary>
        /// A null restrictTo accepts a data point of any quantity type.
        /// </summary>
        public DataPointResultProperty(string name, DataSourceDataPoint defValue, EQuantity? restrictTo, bool mandatory, bool keepDpType = false)
            : base(name, EPropertyType.DataPoint, defValue, null, null, mandatory)
        {
            _restrictTo = restrictTo;
            KeepDataPointType = keepDpType;
        }
        #endregion

        #region Properties
        public bool KeepDataPointType { get; set; }

        private EQuantity? _restrictTo;
        public EQuantity? RestrictTo { get { return _restrictTo; } }
        #endregion

        #region Methods
        /// <summary>
        /// The quantity check runs only after the base validation passes and a value is set.
        /// </summary>
        public override EResultError Validate()
        {
            EResultError result = base.Validate();
            if (result == EResultError.Success && Value != null)
            {
                // Try cast the value.
                DataSourceDataPoint dataPoint = Value as DataSourceDataPoint;

                // Validation Check That the units type are correct.
                // These aren't defined in the constraints as they can be used in a wide variety of tests.
                if (_restrictTo != null)
                {
                    // A data point whose quantity differs from the restriction fails with
                    // DataPointValidation, for example a Load point where Strain is required.
                    if (dataPoint.QuantityType != _restrictTo)
                    {
                        return EResultError.DataPointValidation;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
