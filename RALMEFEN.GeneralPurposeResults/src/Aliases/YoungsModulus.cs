/*
 * Reports Young's modulus as an alias of ModulusOfElasticity with its own default modulus
 * configuration. Apart from its name and ids, it works like MOE.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class YoungsModulus : ResultSimpleAlias<ModulusOfElasticity>
    {
        public YoungsModulus()
            : base("Young's Modulus", new CategoryList { "Modulus" }, "Modulus of elasticity", ResultId, CalculationId, false, null, new ResultIdCollection())
        {
            ModulusAlias.Initialize(this);
        }

        public static Guid ResultId { get { return new Guid("676D40AA-AF53-498D-B618-3C9F49D639B6"); } }
        public static Guid CalculationId { get { return new Guid("D91BA754-98F0-4781-8F1E-0B6E1375E237"); } }
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            AliasOf.Properties[0].Value = this.Properties[0].Value;
            var config = Properties[0].Value as ModulusConfig;
            // Skips the base alias calculation. The copied configuration and true go to
            // Modulus.Calculate; a config that isn't a ModulusConfig arrives as null.
            return Modulus.Calculate(source, this, config, true, limitStart, limitEnd, retValues);
        }
    }
}
