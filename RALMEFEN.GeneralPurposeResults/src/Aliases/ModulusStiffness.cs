/*
 * Reports stiffness, the slope of load over extension, as an alias of ModulusSlope with its own
 * default modulus configuration. Calculate copies that configuration to the aliased result. It
 * then computes through Modulus.Calculate instead of the base alias calculation.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class ModulusStiffness : ResultSimpleAlias<ModulusSlope>
    {
        public ModulusStiffness()
            : base("Stiffness", new CategoryList { "Modulus" }, "Slope of load over extension", ResultId, CalculationId, false, null, new ResultIdCollection())
        {
            ModulusAlias.Initialize(this);
        }

        public static Guid ResultId { get { return new Guid("753FD4F6-1082-48E4-B586-DCD697E91038"); } }
        public static Guid CalculationId { get { return new Guid("F054E501-1984-4030-8DB3-C180DA646276"); } }
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            AliasOf.Properties[0].Value = this.Properties[0].Value;
            // Get modulus configuration
            var config = Properties[0].Value as ModulusConfig;
            // Passing false here differs from the true passed by MOE and YoungsModulus. A property
            // value that isn't a ModulusConfig arrives as a null config.
            return Modulus.Calculate(source, this, config, false, limitStart, limitEnd, retValues);
        }
    }
}
