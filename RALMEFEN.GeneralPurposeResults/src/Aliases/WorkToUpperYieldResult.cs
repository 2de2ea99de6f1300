/*
 * Reports work done up to the upper yield point. Calculate first runs a LoadAtUpperYieldResult
 * that shares this result's dependency. It then runs the base Work calculation ending at that
 * result's reference point instead of limitEnd.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class WorkToUpperYieldResult : ResultSimpleAlias<Work>
    {
        public WorkToUpperYieldResult()
            : base("Work To Upper Yield", new CategoryList { "Work" }, "Work done up to the upper yield point", new Guid("E710ADB8-701D-4AA4-B681-51D0DDD03E1E"), new Guid("E710ADB8-701D-4AA4-B681-51D0DDD03E1E"), false, null, new ResultIdCollection { YieldDefinition.ResultId })
        {
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<YieldConfig>(this, "Configuration", (int)YieldDefinition.EProp.Configuration, true);
        }

        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // First calc yield at upper yield to get load point
            IResult yieldAtResult;
            yieldAtResult = new LoadAtUpperYieldResult();

            // The helper gets this result's dependency so its yield calculation uses the yield
            // definition declared in the constructor.
            yieldAtResult.Dependency = Dependency;
            var returnValues = new CalculationValues();
            var res = yieldAtResult.Calculate(source, limitStart, limitEnd, returnValues);
            if (res == EResultError.NoError)
            {
                // Example: if the upper yield reference point is 3 mm, work is integrated over
                // limitStart to 3 mm even when limitEnd is further along.
                var max = returnValues[yieldAtResult.Calculations[0].Id].ReferencePoint;
                return base.Calculate(source, limitStart, max, retValues);
            }

            // Any error from the upper-yield step is reported as InvalidConfiguration, and
            // retValues is left untouched.
            return EResultError.InvalidConfiguration;
        }
    }
}
