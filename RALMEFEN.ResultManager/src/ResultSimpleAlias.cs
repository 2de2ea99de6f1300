/*
 * Presents another result, created from T, as a result with one calculation of its own. Calculate
 * runs the wrapped result into a private value set, takes the first value and reference point, and
 * either stores them in the caller's set or writes them to the data source under this alias's
 * calculation id and name. Errors from the wrapped result are returned unchanged and nothing is
 * written.
 */
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Linq;
using TypedUnits;
using NLog;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Provide alias of another result.
    /// </summary>
    [Serializable]
    public class ResultSimpleAlias<T> : ResultBase, IAlias where T : new()
    {
        private readonly Guid _resultId;
        private readonly Guid _calculationId;
        /// <summary>
        /// Held as dynamic so Calculate and the IResult conversion are bound at run time rather
        /// than through a compile-time constraint on T.
        /// </summary>
        private readonly dynamic _aliasOf = new T();

        /// <summary>
        /// The flag passed to the base after isPointResult is canShow | isPointResult, so it is
        /// true for every point result; name is also used as the single calculation's name.
        /// </summary>
        public ResultSimpleAlias(string name, CategoryList catg, string description, Guid resultId, Guid calculationId, bool isPointResult, 
            ITestParameterConstraints constraints = null, ResultIdCollection dependencies = null, bool canShow = false)
        : base(resultId, name, name, description, catg, dependencies, new CalculationCollection() { new Calculation(calculationId, name, true, null) },
            constraints, isPointResult, canShow | isPointResult, new[] { name })
        {
            _resultId = resultId;
            _calculationId = calculationId;
        }

        public T AliasOf
        {
            get { return _aliasOf; }
        }

        public IResult AliasResult
        {
            get { return _aliasOf; }
        }

        public override string GetUniqueName(Guid calculationId)
        {
            // Ignores calculationId because the constructor creates exactly one calculation.
            return Calculations[0].Name;
        }

        #region IResult Members
        public Guid ResultId
        {
            get
            {
                return _resultId;
            }
        }
        public Guid CalculationId
        {
            get
            {
                return _calculationId;
            }
        }
        #endregion

        #region IResult Calculate
        override public EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd,
            CalculationValues retValues = null)
        {
            CalculationValues calcs = new CalculationValues();

            EResultError result = _aliasOf.Calculate(source, limitStart, limitEnd, calcs);

            if (result == EResultError.Success)
            {
                // Only the first entry is used, even if the wrapped result produced several.
                Amount val = calcs.First().Item2.Value;
                Amount refPoint = calcs.First().Item2.ReferencePoint;
                // Return the calculation if required
                if (retValues == null)
                {
                    System.Collections.Generic.List<ResultEvent> result_event = null;
                    // An event is recorded only when there is a reference point, named after the
                    // first event name.
                    if(refPoint != null)
                    {
                        result_event = new System.Collections.Generic.List<ResultEvent>();

                        result_event.Add(new ResultEvent(refPoint, EventNames.First()));
                    }

                    _logger.Trace("Writing alias result: " + Calculations[0].Name + " = " + ((val != null) ? val.ToString() :"<null>") + ", at " + ((refPoint != null) ? refPoint.ToString() : "<none>"));
                    source.SetCalculation(
                        this,
                        CalculationId,
                        val,
                        Calculations[0].Name,
                        limitStart, limitEnd,
                        null, refPoint, result_event);
                }
                else
                {
                    retValues[CalculationId] = new CalculationItem(val, refPoint);
                }
            }
            return result;
        }
        #endregion
    }
}
