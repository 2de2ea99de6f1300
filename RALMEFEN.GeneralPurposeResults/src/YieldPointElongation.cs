/*
 * Computes yield point elongation as the extension difference between the reference points of two
 * selected yield results. Calculate runs the upper and lower results into their own value
 * collections. It then reads the extension channel at each reference point and subtracts the upper
 * value from the lower. The difference goes into the caller's collection when one is given;
 * otherwise it is stored on the data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALMEFEN.ResultManager;
using RALMEFEN.GeneralPurposeResults.Aliases;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class YieldPointElongation : ResultBase
    {
        public YieldPointElongation()
            : base(_resultId, "Yield Point Elongation", "YPE", "Extension between the upper and lower yield points", new CategoryList { "Yield" }, new ResultIdCollection { YieldDefinition.ResultId }, GetCalculations(), null, false, false, null)
        {
            Properties[(int)EProp.UpperYieldPoint] = new ResultSelectorProperty("Upper Yield Point", null, true);
            Properties[(int)EProp.LowerYieldPoint] = new ResultSelectorProperty("Lower Yield Point", null, true);
            Properties[(int)EProp.ExtensionSource] = new DataPointResultProperty("Extension", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        public enum EProp
        {
            UpperYieldPoint,
            LowerYieldPoint,
            ExtensionSource
        }

        private static readonly Guid _resultId = new Guid("42B5119B-CCA1-4038-9EC7-EBE5A5743CBF");
        private static readonly Guid _calculationId = new Guid("0DB9B308-B4DC-46F6-BC9D-BFE63CE57602");

        public static Guid ResultId => _resultId;

        public static Guid CalculationId => _calculationId;

        public static CalculationCollection GetCalculations()
        {
            string propertyNameDefaultValue = "Yield Point Elongation";
            var retVal = new CalculationCollection
            {
                new Calculation(_calculationId, propertyNameDefaultValue, true)
            };
            return retVal;
        }

        public override string GetUniqueName(Guid calculationId)
        {
            // Only one calculation exists, so the id is ignored and that calculation's name is
            // returned.
            return Calculations[0].Name;
        }

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // An unselected calculation is skipped and reported as success, and it leaves no value
            // behind.
            if (Calculations[0].IsSelected == false)
            {
                return EResultError.Ok;
            }

            IResult upperYieldPointResult = Properties[(int)EProp.UpperYieldPoint].Value as IResult;
            IResult lowerYieldPointResult = Properties[(int)EProp.LowerYieldPoint].Value as IResult;
            DataSourceDataPoint extensionDS = (DataSourceDataPoint)Properties[(int)EProp.ExtensionSource].Value;

            var upperYieldLoadResultValues = new CalculationValues();
            var lowerYieldLoadResultValues = new CalculationValues();
            // Each yield result writes into its own collection, so its reference point can be read
            // below without going through the data source.
            EResultError errResultYieldUpper = upperYieldPointResult.Calculate(source, limitStart, limitEnd, upperYieldLoadResultValues);
            EResultError errResultYieldLower = lowerYieldPointResult.Calculate(source, limitStart, limitEnd, lowerYieldLoadResultValues);

            // For Dependency
            if ((errResultYieldUpper != EResultError.Ok) ||
                (errResultYieldLower != EResultError.Ok)
                )
            {
                // A failure in either yield result is reported as a dependency error instead of
                // that result's own error code.
                return EResultError.DependencyAliasError;
            }


            try
            {
                // Get extension values at upper and lower yield points
                // If the calculation was successful, the item might be null, so then check here
                Amount referenceExtension = source.SelectDataPoint(upperYieldLoadResultValues.First().Item2.ReferencePoint)[extensionDS];
                // First() throws InvalidOperationException if a result returned Ok with an empty
                // collection. Only KeyNotFoundException is caught below.
                Amount referenceExtensionLower = source.SelectDataPoint(lowerYieldLoadResultValues.First().Item2.ReferencePoint)[extensionDS];

                // If either point has no value, no result is written and control falls through to
                // the dependency error at the end.
                if (referenceExtensionLower != null && referenceExtension != null)
                {
                    // For example, 1.2 mm at the upper yield and 3.5 mm at the lower yield gives
                    // an elongation of 2.3 mm.
                    Amount extension = referenceExtensionLower - referenceExtension;
                    // When a collection is passed, the value comes back through it and nothing is
                    // stored on the source.
                    if (retValues != null)
                    {
                        retValues[_calculationId] = new CalculationItem(extension);
                    }
                    else
                    {
                        // The value is stored under this result's single calculation, together
                        // with the limits it was computed over.
                        source.SetCalculation(this, _calculationId, extension, Calculations[0].Name, limitStart, limitEnd);
                    }

                    return EResultError.Ok;
                }
            }
            catch (KeyNotFoundException keyException)
            {
                // This is raised when the extension channel is absent from a selected data point.
                // It is logged and then turned into the dependency error below.
                _logger.Error(keyException, $"Calculate - KeyNotFoundException - Data source not present!");
            }

            return EResultError.DependencyAliasError;
        }
    }
}
