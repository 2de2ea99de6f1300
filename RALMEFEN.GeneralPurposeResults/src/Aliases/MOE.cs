/*
 * Reports the modulus of elasticity under the name MOE. It holds its own default modulus
 * configuration and declares no dependencies on other results.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MOE : ResultSimpleAlias<ModulusOfElasticity>
    {
        public MOE()
            : base("MOE", new CategoryList { "Modulus" }, "Modulus of elasticity", ResultId, CalculationId, false, null, new ResultIdCollection())
        {
            ModulusAlias.Initialize(this);
        }

        public static Guid ResultId { get { return new Guid("FF29FB9C-43A5-48BC-911A-6DDE25F3FD7B"); } }
        public static Guid CalculationId { get { return new Guid("1B19C3A8-EDBD-46C0-B42C-F72FA6C44BBF"); } }
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The configuration is copied to AliasOf first, so the aliased result matches what the
            // user set here.
            AliasOf.Properties[0].Value = this.Properties[0].Value;
            var config = Properties[0].Value as ModulusConfig;
            // The base alias calculation is skipped here; Modulus.Calculate does the work with
            // true. The cast gives a null config if property 0 isn't a ModulusConfig.
            return Modulus.Calculate(source, this, config, true, limitStart, limitEnd, retValues);
        }
    }
}
