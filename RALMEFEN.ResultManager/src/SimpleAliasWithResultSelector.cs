/*
 * Extends the simple alias so the user picks which data point the wrapped result works on: a
 * mandatory Result property is copied into one property of the wrapped result just before each
 * calculation.
 */
using RALMEFEN.Test.Common;
using System;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Provide alias of another result where there are multiple variants of a result.
    /// </summary>
    [Serializable]
    public abstract class SimpleAliasWithResultSelector<T> : ResultSimpleAlias<T> where T : new()
    {
        /// <summary>
        /// Result and Report share index 0, the slot the constructor fills.
        /// </summary>
        public enum EProp { Result, Report = Result }
        private int _baseProperty;

        #region Constructor
        public SimpleAliasWithResultSelector(string name, string desc, Guid rid, Guid cid,
            ResultIdCollection dependencies, CategoryList catg, int baseProperty, DataSourceDataPoint def,
            ITestParameterConstraints constraints = null)
        : base(name, catg, desc, rid, cid, true, constraints, dependencies, false)
        {
            _baseProperty = baseProperty;
            Properties[(int)EProp.Result] = new DataPointResultProperty("Result", def, null, true, true);
        }
        #endregion

        #region IResult Calculate
        override public EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd,
            CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[_baseProperty].Value = Properties[(int)EProp.Result].Value;
            // The copy above must come first so the wrapped result calculates with the currently
            // selected data point.
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
        #endregion
    }
}
