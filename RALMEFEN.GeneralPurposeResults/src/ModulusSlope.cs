/*
 * Registers the slope of load over extension as a result with one calculation and no
 * test-parameter constraint, sharing the modulus event names. It computes the value through
 * Modulus.Calculate with the flag set to false, reading the same kind of ModulusConfig as the
 * modulus of elasticity.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class ModulusSlope : ResultBase
    {
        public ModulusSlope()
            : base(_resultId, "Slope", "Slope", "Slope of load over extension", new CategoryList { "Modulus" }, new ResultIdCollection(), GetCalculations(), null, false, false, ModulusConfig.EventNames)
        {
            Aliases.ModulusAlias.Initialize(this);
        }

        #region Private Variables

        /// <summary>
        /// Fixed ids; NonProportionalExtension lists ResultId as its dependency and links to this
        /// result's Configuration property.
        /// </summary>
        private static readonly Guid _resultId = new Guid("A0236A75-034B-4787-9878-5F76B8AF044B");

        private static readonly Guid _calculationId = new Guid("8C08A394-34F7-4C13-ACE9-0368498D8210");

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
            calculations.Add(new Calculation(_calculationId, "Slope", true, null));
            return calculations;
        }
        public override string GetUniqueName(Guid calculationId)
        {
            return this.Calculations[0].Name;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Property 0 holds the configuration; a value of another type reaches
            // Modulus.Calculate as null.
            ModulusConfig p = this.Properties[0].Value as ModulusConfig;

            return Modulus.Calculate(source, this, p, false, limitStart, limitEnd, retValues);
        }

        #endregion
    }
}
