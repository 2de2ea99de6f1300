/*
 * Registers the modulus of elasticity result: a single calculation under fixed ids, in the Modulus
 * category, using the modulus event names. It computes the value by passing the stored
 * ModulusConfig to Modulus.Calculate with the flag set to true.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;
using RALMEFEN.ResultManager.Force;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class ModulusOfElasticity : ResultBase
    {
        public ModulusOfElasticity()
            : base(_resultId, "Modulus of Elasticity", "E", "Modulus of elasticity from stress and strain", new CategoryList { "Modulus" }, new ResultIdCollection(), GetCalculations(), null, false, false, ModulusConfig.EventNames)
        {
            Aliases.ModulusAlias.Initialize(this);
        }

        #region Private Variables

        private static readonly Guid _resultId = new Guid("EEFA622A-2582-40F4-A803-B1C11BF5F4AA");

        private static readonly Guid _calculationId = new Guid("49DC3636-9647-4805-8ED1-652A4B01A926");

        public enum EProp { Configuration }

        #endregion

        #region Public Properties

        public static Guid ResultId
        {
            get { return _resultId; }
        }

        public static Guid CalculationId { get { return _calculationId; } }

        #endregion

        #region Public Methods

        public static CalculationCollection GetCalculations()
        {
            CalculationCollection calculations = new CalculationCollection();
            // The test-parameter constraint receives a one-element array holding the default
            // ETestParameter value.
            calculations.Add(new Calculation(_calculationId, "Modulus of Elasticity", true, new ForceTestParameterConstraint(new ETestParameter[1])));
            return calculations;
        }
        /// <summary>
        /// Ignores calculationId, because only one calculation is registered.
        /// </summary>
        public override string GetUniqueName(Guid calculationId)
        {
            return this.Calculations[0].Name;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The as cast gives null if property 0 holds something other than a ModulusConfig; the
            // true flag is the only difference from the ModulusSlope call.
            ModulusConfig p = this.Properties[0].Value as ModulusConfig;

            return Modulus.Calculate(source, this, p, true, limitStart, limitEnd, retValues);
        }

        #endregion
    }
}
