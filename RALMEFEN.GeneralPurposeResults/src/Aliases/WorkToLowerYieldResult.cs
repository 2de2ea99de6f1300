/*
 * Reports work done up to the lower yield point. Calculate first runs a LoadAtLowerYieldResult
 * that shares this result's dependency. It then runs the base Work calculation with that result's
 * reference point as the end limit.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class WorkToLowerYieldResult : ResultSimpleAlias<Work>
    {
        public WorkToLowerYieldResult()
            : base("Work To Lower Yield", new CategoryList { "Work" }, "Work done up to the lower yield point", new Guid("35735753-14DE-4492-9307-64E7543DC844"), new Guid("35735753-14DE-4492-9307-64E7543DC844"), false, null, new ResultIdCollection { YieldDefinition.ResultId })
        {
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<YieldConfig>(this, "Configuration", (int)YieldDefinition.EProp.Configuration, true);
        }

        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // First calc yield at lower yield to get load point
            IResult yieldAtResult;
            yieldAtResult = new LoadAtLowerYieldResult();

            // Gives the helper this result's dependency, which the constructor declares as the
            // yield definition.
            yieldAtResult.Dependency = Dependency;
            var returnValues = new CalculationValues();
            var res = yieldAtResult.Calculate(source, limitStart, limitEnd, returnValues);
            if (res == EResultError.NoError)
            {
                // Example: if the lower yield reference point is 5 mm, work is computed from
                // limitStart to 5 mm, and the caller's limitEnd is ignored.
                var max = returnValues[yieldAtResult.Calculations[0].Id].ReferencePoint;

                return base.Calculate(source, limitStart, max, retValues);
            }

            // Any failure in the yield step, whatever its EResultError, is reported as
            // InvalidConfiguration, and retValues is left unfilled.
            return EResultError.InvalidConfiguration;
        }
    }
}
