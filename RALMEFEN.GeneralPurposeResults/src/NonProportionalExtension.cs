/*
 * Computes the extension at a reference point minus its elastic part, where the elastic part is
 * the load at that point divided by the slope that a ModulusSlope dependency computes. The
 * configuration property is linked to the dependency's configuration, which picks the load and
 * extension channels. Calculate finds the reference point and reads both channels there. It then
 * runs the dependency into a local buffer and either returns the value through retValues or stores
 * it on the source.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;
using RALMEFEN.Test.Common;
using RALMEFEN.ResultManager.Force;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class NonProportionalExtension : ResultFromPoint
    {
        public NonProportionalExtension()
            : base(_resultId, "Non Proportional Extension", "NPE", "Extension at the chosen point less its elastic part", new CategoryList { "Elongation" }, new ResultIdCollection { ModulusSlope.ResultId }, GetCalculations(), null, false, false, null)
        {
            // Slot 1 is bound to the dependency's Configuration slot, which is index 0 in
            // ModulusSlope.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusSlope.EProp.Configuration, true);
        }

        #region Private Variables

        private static readonly Guid _resultId = new Guid("2A2ABAE7-8B04-4BF0-A6BC-F51BBC6E33D8");

        private static readonly Guid _calculationId = new Guid("E45FBAE8-48EB-40FF-97ED-291CBDFBBC5B");

        private static readonly Guid _calculationIdPercentElongation = new Guid("5089FFDC-0BF7-4971-8EDF-D12788144393");

        #endregion

        #region Enums

        public enum EProp { Configuration = 1 }

        #endregion

        #region Static Methods

        private static CalculationCollection GetCalculations()
        {
            CalculationCollection calculations = new CalculationCollection();
            calculations.Add(new Calculation(_calculationId, "Non Proportional Extension ({0})", true, null));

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

        public override string GetUniqueName(Guid calculationId)
        {
            return string.Format(GetCalculationFormat(calculationId), CalculationNameParams);
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // MissingEvents is returned unless a value is produced, including when the calculation
            // is not selected.
            EResultError error = EResultError.MissingEvents;

            
            // The crosshead and load defaults are replaced by the dependency's channels; with no
            // dependency the method throws instead.
            DataSourceDataPoint extensionDp = ResultDataPointHelper.CrossheadDataPoint;
            DataSourceDataPoint stressDp = ResultDataPointHelper.LoadDataPoint;
            IResult modulusResult = this.Dependency;
            
            if (modulusResult != null)
            {
                extensionDp = (modulusResult.Properties[0].Value as ModulusConfig).ExtensionDataSource;
                stressDp = (modulusResult.Properties[0].Value as ModulusConfig).LoadDataSource;
            }
            else
            {
                throw new ResultCalculationException(EResultError.MissingDependency);
            }
            
            // The point is chosen by the base class; a null point, or no data point there, ends
            // with MissingEvents.
            Amount referencePoint = GetReferencePointOfPointResult(source, limitStart, limitEnd);

            if (referencePoint == null)
                return error;

            ResultDataPoint datapoint = source.SelectDataPoint(referencePoint);

            if (datapoint == null)
                return error;

            Amount yie = datapoint[stressDp];

            if (yie == null)
                return EResultError.MissingEvents;

            IResult result = this;

            if (Calculations.Find(x => x.Id == _calculationId).IsSelected)
            {
                CalculationValues values = new CalculationValues();
                Amount mod = null;
                
                // The dependency writes into a local buffer, not into the source, and the value of
                // its first calculation is the slope.
                if (modulusResult.Calculate(source, limitStart, limitEnd, values) == EResultError.None)
                {
                    mod = values[modulusResult.Calculations[0].Id].Value;
                }

                // No slope yields MissingDependency rather than MissingEvents.
                if (mod == null)
                    return EResultError.MissingDependency;

                Amount yr = datapoint[extensionDp];

                if (yr != null)
                {
                    // Load over slope gives the elastic extension, converted to the extension's
                    // unit: with 2 mm, 100 N and 200 N/mm, 100 / 200 = 0.5 mm and the result is
                    // 1.5 mm.
                    Amount vic = yr - (yie / mod).ConvertedTo(yr.Unit);

                    // With a buffer the value goes only there; otherwise it is stored on the
                    // source with the formatted name and the limits.
                    if (retValues != null)
                    {
                        retValues[_calculationId] = new CalculationItem(vic);
                    }
                    else
                    {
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
