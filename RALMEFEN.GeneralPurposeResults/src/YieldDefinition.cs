/*
 * A result with no calculations of its own, holding a YieldConfig that yield results such as
 * ResultsAtUpperYield declare as a dependency and read through its Configuration property.
 * Calculate does nothing and returns OK, and the unique name is empty.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable()]
    public class YieldDefinition : ResultBase
    {
        public YieldDefinition()
            : base(_resultId, "Yield Definition", "Yield", "Holds the yield configuration shared by the yield results", new CategoryList { "Yield" }, new ResultIdCollection(), GetCalculations(), null, false, false, null)
        {
            // Each instance gets its own YieldConfig. Dependents cast
            // Properties[Configuration].Value back to YieldConfig, so the stored value must stay
            // of that type.
            Properties[(int)EProp.Configuration] = new ResultProperty("Configuration", EPropertyType.Custom, new YieldConfig(), null, null, true);
        }

        public enum EProp
        {
            Configuration,          // Type = YieldConfig.
        }
        static private readonly Guid _resultId = new Guid("75CD4F58-CFB2-4FBA-8206-4115D6D94FEE");
        public static Guid ResultId { get { return _resultId; } }
        /// <summary>
        /// There is no calculation, so the id is Guid.Empty and the collection below is empty.
        /// </summary>
        public static Guid CalculationId { get { return Guid.Empty; } }

        public override object[] CalculationNameParams { get { return null; } }

        public static CalculationCollection GetCalculations()
        {
            return new CalculationCollection();
        }

        public override string GetUniqueName(Guid calculationId)
        {
            return string.Empty;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            return EResultError.OK;
        }
    } // End RALMEFEN.GeneralPurposeResults.
}
