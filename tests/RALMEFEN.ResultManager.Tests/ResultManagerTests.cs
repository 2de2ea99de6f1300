using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using RALMEFEN.GeneralPurposeResults;
using RALMEFEN.GeneralPurposeResults.Aliases;
using RALMEFEN.ResultManager.Force;
using StandardUnits;
using TypedUnits;
using Xunit;

namespace RALMEFEN.ResultManager.Tests
{
    public class ResultManagerTests
    {
        private static readonly ResultManager Manager = new ResultManager(string.Empty);

        /// <summary>
        /// As the program does: wait for the plug-in scan, then create a fresh result from the
        /// metadata the scan found, with its data point properties on the run's channels.
        /// </summary>
        private static IResult Create(Guid id)
        {
            while (Manager.ReadyStatus != EResultStatus.Ready)
                Thread.Sleep(10);
            var result = Manager.CreateResult(Manager.GetResults()[id]);
            OnChannels(result.Properties);
            if (result is IAlias alias)
                OnChannels(alias.AliasResult.Properties);
            return result;
        }

        /// <summary>
        /// As ForceResult.UpdateProperties (008): a data point takes the channel of its quantity.
        /// </summary>
        private static void OnChannels(PropertiesCollection properties)
        {
            var channels = DataSourceDataPoint.GetDataSourceDataPoints(new[] { Curve.Time, Curve.Load, Curve.Extension });
            foreach (var property in properties.Values)
            {
                if (property.Value is DataSourceDataPoint dp)
                    property.Value = channels.FirstOrDefault(p => p.QuantityType == dp.QuantityType) ?? channels[1];
                else if (property.Value is IResult sub)
                    OnChannels(sub.Properties);
            }
        }

        private static IResult Create(Guid id, params object[] values)
        {
            var result = Create(id);
            for (int i = 0; i < values.Length; i++)
                result.Properties[i].Value = values[i];
            return result;
        }

        private static double Value(Curve curve, IResult result)
        {
            Assert.Equal(EResultError.Success, result.Calculate(curve, null, null));
            return curve.GetCalculation(result.Calculations[0].Id, result.GetUniqueName(result.Calculations[0].Id)).Value.Value;
        }

        [Fact]
        public void PointResultsReportTheValueAtTheExtremeTheBreakOrTheEnd()
        {
            var curve = Curve.Of(101, x => x <= 0.5 ? 200 * x : 150 - 100 * x);
            curve.BreakTime = 900;
            var load = Curve.Point(Curve.Load);
            var extension = Curve.Point(Curve.Extension);

            Assert.Equal(100, Value(curve, Create(ResultsAtMax.ResultId)), 3);
            Assert.Equal(0.5, Value(curve, Create(ResultsAtMax.ResultId, load, extension)), 3);
            Assert.Equal(0, Value(curve, Create(ResultsAtMin.ResultId)), 3);
            Assert.Equal(60, Value(curve, Create(ResultsAtBreak.ResultId)), 3);
            Assert.Equal(50, Value(curve, Create(ResultsAtEnd.ResultId)), 3);
            // A compression run: the maximum is the load of largest magnitude.
            Assert.Equal(-100, Value(Curve.Of(101, x => -100 * x), Create(ResultsAtMax.ResultId)), 3);
        }

        [Fact]
        public void TheMeanOfAChannelOverTheRun()
        {
            var curve = Curve.Of(101, x => 100 * x);
            Assert.Equal(50, Value(curve, Create(AverageResult.ResultId)), 3);
        }

        [Fact]
        public void AFixedChannelIsTheRunsChannelOfItsNameElseOfItsQuantity()
        {
            // A 100 mm grip separation adds the strain channels to the run's own.
            var curve = Curve.Of(101, x => 100 * x);
            ((ForceTestConstraintData)curve.TestConstraintData).Values[ETestParameter.GripSeparation] = new Amount(100, LengthUnits.MilliMeter);

            // The crosshead is the run's extension.
            Assert.Equal(1.0, curve.SelectCalculate(EQueryFunction.Max, ResultDataPointHelper.CrossheadDataPoint, null, null, out var at).Value, 3);
            Assert.Equal(1000, at.Value, 3);
            // Of the two strain channels, the one of the same name: 1 mm of 100 mm is 1 %.
            Assert.Equal(1.0, curve.SelectCalculate(EQueryFunction.Max, ResultDataPointHelper.CrossheadPercentageStrainDataPoint, null, null, out _).Value, 3);

            // Where the decimal separator is a comma, a 12.5 mm grip separation still makes 1 mm 8 %.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                curve = Curve.Of(101, x => 100 * x);
                ((ForceTestConstraintData)curve.TestConstraintData).Values[ETestParameter.GripSeparation] = new Amount(12.5, LengthUnits.MilliMeter);
                Assert.Equal(8.0, curve.SelectCalculate(EQueryFunction.Max, ResultDataPointHelper.CrossheadPercentageStrainDataPoint, null, null, out _).Value, 3);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NonProportionalExtensionTakesTheElasticPartAtTheModulusSlopeOff()
        {
            var curve = Curve.Of(101, x => x <= 0.5 ? 200 * x : 100 + 20 * (x - 0.5));
            var load = Curve.Point(Curve.Load);
            var slope = Create(ModulusSlope.ResultId);
            var config = (ModulusConfig)slope.Properties[0].Value;
            config.LoadDataSource = load;
            config.ExtensionDataSource = Curve.Point(Curve.Extension);

            Assert.Equal(200, Value(curve, slope), 0);

            var npe = Create(NonProportionalExtension.ResultId, Create(ResultsAtMax.ResultId));
            npe.Dependency = slope;
            Assert.Equal(1.0 - 110.0 / 200, Value(curve, npe), 2);
        }

        [Fact]
        public void YieldIsThePeakBeforeTheDropAndTheLowestPointBeforeTheRise()
        {
            var curve = Curve.Of(101, x => x <= 0.5 ? 200 * x : x <= 0.6 ? 100 - 100 * (x - 0.5) : 90 + 50 * (x - 0.6));
            var definition = Create(YieldDefinition.ResultId);
            ((YieldConfig)definition.Properties[0].Value).LoadDataSource = Curve.Point(Curve.Load);
            var upper = Create(LoadAtUpperYieldResult.ResultId);
            var lower = Create(ResultsAtLowerYield.ResultId);
            upper.Dependency = definition;
            lower.Dependency = definition;

            Assert.Equal(100, Value(curve, upper), 3);
            Assert.Equal(90, Value(curve, lower), 3);

            // A threshold the load never reaches gives no yield.
            ((YieldConfig)definition.Properties[0].Value).Threshold = new Amount(150, "N");
            Assert.NotEqual(EResultError.Success, upper.Calculate(curve, null, null));
        }

        [Fact]
        public void WorkIsTheAreaUnderLoadOverExtensionUpToThePointChosen()
        {
            // In joules: 100 N over 1 mm gives 0.05 J; the triangle with its peak of 100 N at
            // 0.5 mm also 0.05 J, and to its peak 0.025 J.
            Assert.Equal(0.05, Value(Curve.Of(101, x => 100 * x), Create(Work.ResultId)), 6);
            var triangle = Curve.Of(101, x => x <= 0.5 ? 200 * x : 200 * (1 - x));
            Assert.Equal(0.05, Value(triangle, Create(Work.ResultId)), 6);
            Assert.Equal(0.025, Value(triangle, Create(Work.ResultId, Create(ResultsAtMax.ResultId))), 6);
        }

        [Fact]
        public void ACalculationRunReportsEachResultThatCannotBeComputedAndGoesOn()
        {
            var curve = Curve.Of(101, x => 100 * x);
            var npe = Create(NonProportionalExtension.ResultId, Create(ResultsAtMax.ResultId));
            var atBreak = Create(ResultsAtBreak.ResultId);
            var max = Create(ResultsAtMax.ResultId);

            var status = Manager.Calculate(new ResultCollection { npe, atBreak, max }, curve, null, null);
            while (status.Code == EResultStatus.InProgress)
                Thread.Sleep(10);

            // No modulus to depend on, and no break detected in the run.
            Assert.Equal(EResultStatus.Error, status.Code);
            Assert.Equal(new[] { EResultError.MissingDependency, EResultError.MissingEvents },
                status.Errors.OrderBy(e => e.Data == npe ? 0 : 1).Select(e => e.Code).ToArray());
            Assert.Equal(100, curve.GetCalculation(ResultsAtMax.CalculationId, max.GetUniqueName(ResultsAtMax.CalculationId)).Value.Value, 3);
            // A result without the one it depends on says so by the name TestRecord shows as no value.
            Assert.Equal(EResultError.NoDependentResult, Create(LoadAtUpperYieldResult.ResultId).Calculate(curve, null, null));
            // A run with no readings yet has neither start nor end.
            var empty = Curve.Of(0, x => 0);
            Assert.Null(empty.TestStart);
            Assert.Null(empty.TestEnd);
        }
    }
}
