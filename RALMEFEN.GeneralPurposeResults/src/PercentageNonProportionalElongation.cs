/*
 * Computes percent strain at the point chosen by the base class's reference point, minus the
 * elastic part taken from a modulus dependency. Calculate first reads the load and extension
 * channels from the dependency's ModulusConfig, then finds the data point at the reference point
 * and checks that the load channel has a value. It then runs the modulus into a private collection
 * and applies the formula. The value goes to the caller's collection when one is given, or else
 * onto the source. Missing inputs or an unselected calculation return MissingEvents, a failed
 * modulus returns MissingDependency, and no dependency throws.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;
using RALMEFEN.Test.Common;
using RALMEFEN.ResultManager.Force;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Percent strain at the reference point minus stress divided by the modulus, for tests that
    /// have stress.
    /// </summary>
    [Serializable]
    public class PercentageNonProportionalElongation : ResultFromPoint
    {
        public PercentageNonProportionalElongation()
            : base(_resultId, "Percentage Non-Proportional Elongation", "PNPE", "Percentage strain at the chosen point less its elastic part", new CategoryList { "Elongation" }, new ResultIdCollection { ModulusOfElasticity.ResultId }, GetCalculations(), null, false, false, null)
        {
            // Slot 1 of Properties is bound to the dependency's Configuration property, which sits
            // at index 0 in ModulusOfElasticity.EProp.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusOfElasticity.EProp.Configuration, true);
        }

        #region Private Variables

        private static readonly Guid _resultId = new Guid("AA2D8CA7-A03B-40BE-AD19-ADBB16B18F17");

        /// <summary>
        /// Same value as the id that NonProportionalExtension keeps for this calculation.
        /// </summary>
        private static readonly Guid _calculationId = new Guid("5089FFDC-0BF7-4971-8EDF-D12788144393");

        #endregion

        #region Enums

        /// <summary>
        /// The value 1 is the Properties index that the constructor replaces.
        /// </summary>
        public enum EProp { Configuration = 1 }

        #endregion

        #region Static Methods

        private static CalculationCollection GetCalculations()
        {
            CalculationCollection calculations = new CalculationCollection();
            calculations.Add(new Calculation(_calculationId, "Percentage Non-Proportional Elongation ({0})", true, new ForceTestParameterConstraint(new ETestParameter[] { ETestParameter.Stress })));

            return calculations;
        }
        #endregion

        #region Public Properties

        public static Guid ResultId
        {
            get { return _resultId; }
        }

        public static Guid CalculationId { get { return _calculationId; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// The calculation's format holds one placeholder, {0}, which is filled from
        /// CalculationNameParams.
        /// </summary>
        public override string GetUniqueName(Guid calculationId)
        {
            return string.Format(GetCalculationFormat(calculationId), CalculationNameParams);
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            EResultError error = EResultError.MissingEvents;

            
            // Crosshead and load are only defaults: a dependency replaces them, and without one
            // the method throws.
            DataSourceDataPoint extensionDp = ResultDataPointHelper.CrossheadDataPoint;
            DataSourceDataPoint stressDp = ResultDataPointHelper.LoadDataPoint;
            IResult modulusResult = this.Dependency;
            
            if (modulusResult != null)
            {
                 // If the dependency's first property is not a ModulusConfig, the as cast yields
                 // null and these reads throw.
                 extensionDp = (modulusResult.Properties[0].Value as ModulusConfig).ExtensionDataSource;
                 stressDp = (modulusResult.Properties[0].Value as ModulusConfig).LoadDataSource;
            }
            else
            {
                throw new ResultCalculationException(EResultError.MissingDependency);
            }
            
            Amount referencePoint = GetReferencePointOfPointResult(source, limitStart, limitEnd);
            
            // A missing reference point or data point ends the calculation with MissingEvents.
            if (referencePoint == null)
                return error;

            ResultDataPoint datapoint = source.SelectDataPoint(referencePoint);

            if (datapoint == null)
                return error;

            // This read only checks that the load channel has a value; the formula reads stress
            // and percent strain from their own fixed data points.
            Amount stress = datapoint[stressDp];

            if (stress == null)
                return EResultError.MissingEvents;

            IResult result = this;

            // When the calculation is not selected, nothing is stored and MissingEvents is
            // returned.
            if (Calculations.Find(x => x.Id == _calculationId).IsSelected)
            {
                CalculationValues values = new CalculationValues();
                Amount mod = null;
                
                // The modulus runs into a local collection, so its own value is not stored on the
                // source.
                if (modulusResult.Calculate(source, limitStart, limitEnd, values) == EResultError.None)
                {
                    // Only the modulus's first calculation id is read.
                    mod = values[modulusResult.Calculations[0].Id].Value;
                }

                if (mod == null)
                    return EResultError.MissingDependency;

                Amount percStrain = datapoint[ResultDataPointHelper.CrossheadPercentageStrainDataPoint];
                Amount stressVal = datapoint[ResultDataPointHelper.StressDataPoint];

                // If either value is missing, error stays MissingEvents.
                if (percStrain != null && stressVal != null)
                {
                    // Stress over modulus is turned into a percent number to subtract from percent
                    // strain: 2 % minus 200 MPa / 20000 MPa gives 2 - 1.
                    Amount vic = percStrain - (stressVal / mod).ConvertedTo(Unit.None) * 100;

                    if (retValues != null)
                    {
                        retValues[_calculationId] = new CalculationItem(vic);
                    }
                    else
                    {
                        // With no caller collection, the value is stored on the source along with
                        // its limits and name parameters.
                        source.SetCalculation(result, _calculationId, vic, GetCalculationFormat(_calculationId), limitStart, limitEnd, CalculationNameParams);
                    }

                    result = null;
                    error = EResultError.None;
                }
            }
            
            return error;
        }

        #endregion
    }
}
