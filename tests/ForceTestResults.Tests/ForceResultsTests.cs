using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using AltaRo.Common;
using ForceTestResults.FrictionResults;
using ForceTestResults.PeelingResults;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;
using Xunit;

namespace ForceTestResults.Tests
{
    public class ForceResultsTests
    {
        /// <summary>
        /// The time and load channels as MainViewModel declares them.
        /// </summary>
        private static readonly DataSourceDescriptor[] Sources =
        {
            new DataSourceDescriptor("Time", (EDataSource)((int)EDataSource.Primary + (int)EQuantity.Time), EQuantity.Time, true),
            new DataSourceDescriptor("Load", (EDataSource)((int)EDataSource.Primary + (int)EQuantity.Force), EQuantity.Force, false),
        };

        private static readonly ForceResultManager Manager = new ForceResultManager();

        /// <summary>
        /// A run's readings, as TestRecord hands them to ForceResultData.
        /// </summary>
        private class Run : IDataProvider<IGaugeReading>
        {
            public List<IGaugeReading> Readings = new List<IGaugeReading>();
            public IQueryable<IGaugeReading> All() => Readings.AsQueryable();
        }

        /// <summary>
        /// Loads in N every 100 ms.
        /// </summary>
        private static ForceResultData Data(params float[] loads)
        {
            var run = new Run();
            for (int i = 0; i < loads.Length; i++)
                run.Readings.Add(new GaugeReading(1, i * 100, loads[i]));
            return new ForceResultData(1, run, Sources);
        }

        /// <summary>
        /// A result a test of the given kind offers (FrictionTest and PeelTest leave out the other
        /// kind's group), made as ForceResultManager.CreateResult and ResultSelectionViewModel make
        /// it, but for the column configuration: ResultValueConfig's constructor makes a
        /// ResultRangeLimit, which holds a WPF Color that Mono cannot load.
        /// </summary>
        private static IForceResult Create(string testType, string excludeGroup, Guid id)
        {
            var template = Manager.GetResults(testType, Sources, excludeGroup).Single(p => p.Id == id);
            var result = new ForceResult(Manager.ResultManager.CreateResult(template.Metadata), template.Unit, template.Constraints, template.RangeConstraints, template.Annotation);
            result.UpdateDataSource(Sources);
            result.UpdateProperties(DataSourceDataPoint.GetDataSourceDataPoints(Sources));
            return result;
        }

        /// <summary>
        /// As TestRecord: calculate, and read the value back when CalculationCompleted reports it.
        /// </summary>
        private static CalculationItem Calculate(IForceResult result, ForceResultData data, Amount start = null, Amount end = null)
        {
            CalculationItem item = null;
            data.CalculationCompleted += (s, e) => item = data.GetCalculation(e.CalculationId, e.Result.GetUniqueName(e.CalculationId));
            Assert.Equal(EResultError.Success, result.Calculate(data, start, end));
            return item;
        }

        private static ForceResultData Sliding()
        {
            // The sled holds to 1.2 N at 300 ms, then slides at 0.8 to 1.0 N; it weighs 200 g, a
            // normal force of 200 / 101.97 = 1.961 N.
            var data = Data(0.2f, 0.6f, 1.0f, 1.2f, 0.8f, 1.0f, 0.8f, 1.0f, 0.9f);
            data.TestParameter[ETestParameter.Load] = new Amount(200, MassUnits.Gram);
            return data;
        }

        [Fact]
        public void FrictionTestGivesStaticAndKineticLoadsAndCoefficients()
        {
            Assert.DoesNotContain(Manager.GetResults("Friction", Sources, "Peel"), p => p.Categories.Contains("Peel"));
            var data = Sliding();

            var staticLoad = Calculate(Create("Friction", "Peel", StaticLoad.ResultId), data);
            Assert.Equal(1.2, staticLoad.Value.Value, 3);
            Assert.Equal(300, staticLoad.ReferencePoint.Value, 3);
            Assert.Equal(0.9, Calculate(Create("Friction", "Peel", KineticLoad.ResultId), data).Value.Value, 3);
            Assert.Equal(1.2 / 1.96133, Calculate(Create("Friction", "Peel", CoefficientOfStaticFriction.ResultId), data).Value.Value, 3);
            Assert.Equal(0.9 / 1.96133, Calculate(Create("Friction", "Peel", CoefficientOfKineticFriction.ResultId), data).Value.Value, 3);
        }

        [Fact]
        public void KineticFrictionOverARangeAveragesTheRange()
        {
            var start = new Amount(0.4, TimeUnits.Second);
            var end = new Amount(0.6, TimeUnits.Second);

            Assert.Equal((0.8 + 1.0 + 0.8) / 3 / 1.96133, Calculate(Create("Friction", "Peel", CoefficientOfKineticFriction.ResultId), Sliding(), start, end).Value.Value, 3);
            Assert.Equal((0.8 + 1.0 + 0.8) / 3, Calculate(Create("Friction", "Peel", KineticLoad.ResultId), Sliding(), start, end).Value.Value, 3);
        }

        [Fact]
        public void FrictionWithoutSlidingHasNoKineticValue()
        {
            var data = Data(0.2f, 0.6f, 1.0f);
            data.TestParameter[ETestParameter.Load] = new Amount(200, MassUnits.Gram);

            Assert.Equal(EResultError.NoValue, Create("Friction", "Peel", KineticLoad.ResultId).Calculate(data, null, null));
            Assert.Equal(EResultError.NoValue, Create("Friction", "Peel", CoefficientOfKineticFriction.ResultId).Calculate(data, null, null));
            Assert.Equal(EResultError.NoValue, Create("Friction", "Peel", StaticLoad.ResultId).Calculate(Data(), null, null));
        }

        [Fact]
        public void PeelTestGivesPeelingLoadsAndResistances()
        {
            Assert.DoesNotContain(Manager.GetResults("Peel", Sources, "Friction"), p => p.Categories.Contains("Friction"));

            // A 25 mm wide strip peeled at 4 to 6 N; resistances in N/mm, the base unit of load per width.
            var data = Data(4f, 6f, 5f, 4.5f, 5.5f);
            data.TestParameter[ETestParameter.SpecimenWidth] = new Amount(25, LengthUnits.MilliMeter);

            Assert.Equal(5, Calculate(Create("Peel", "Friction", new PeelingLoad().Id), data).Value.Value, 3);
            Assert.Equal(6, Calculate(Create("Peel", "Friction", new MaximumPeelingLoad().Id), data).Value.Value, 3);
            Assert.Equal(4, Calculate(Create("Peel", "Friction", new MinimumPeelingLoad().Id), data).Value.Value, 3);
            Assert.Equal(6 / 25.0, Calculate(Create("Peel", "Friction", MaximumPeelingResistance.ResultId), data).Value.Value, 4);
            Assert.Equal(4 / 25.0, Calculate(Create("Peel", "Friction", MinimumPeelingResistance.ResultId), data).Value.Value, 4);
            // The area under the load along time over the time span: 2025 N ms / 400 ms.
            Assert.Equal(2025 / 400.0 / 25, Calculate(Create("Peel", "Friction", PeelingResistance.ResultId), data).Value.Value, 4);
        }

        /// <summary>
        /// The program's language manager, which result columns listen to.
        /// </summary>
        private class Languages : LanguageManagerBase
        {
            public override void ChangeLanguage(string langaugeName) { }
            public override Language CurrentLangauge() => new Language(CultureInfo.InvariantCulture);
            public override string GetString(string ID) => ID;
        }

        /// <summary>
        /// A result column with the limit the result dialog sets. ResultValueConfig's constructor
        /// makes a ResultRangeLimit, whose WPF Color Mono cannot load, so the column is made through
        /// its base's constructor.
        /// </summary>
        private static ResultValueConfig Column(string unit, EResultLimit limitType, IResultLimit limit)
        {
            if (LanguageManagerBase.Instance == null)
                new Languages();
            var config = (ResultValueConfig)FormatterServices.GetUninitializedObject(typeof(ResultValueConfig));
            typeof(ResultConfigBase).GetConstructor(new[] { typeof(string), typeof(string), typeof(bool) }).Invoke(config, new object[] { "Result", "Result", true });
            config.Precision = new ResultValuePrecision(EPrecisionFormat.NoOfDecimals, 2);
            config.Unit = unit;
            config.DisplayUnit = unit;
            config.LimitType = limitType;
            config.Limit = limit;
            return config;
        }

        /// <summary>
        /// As TestRecord shows a calculated value in its column.
        /// </summary>
        private static bool Passes(double value, ResultValueConfig column)
        {
            return new CalculatedResult { ColumnConfig = column, TestID = 1, ResultValue = Convert.ToSingle(value), ResultValueType = TypeCode.Single, ResultType = EResultType.CalculatedResult }.IsPassed;
        }

        [Fact]
        public void ResultsPassWithinTheirRangeOrNominalTolerance()
        {
            var data = Sliding();
            var staticFriction = Calculate(Create("Friction", "Peel", CoefficientOfStaticFriction.ResultId), data).Value.Value;
            var kineticFriction = Calculate(Create("Friction", "Peel", CoefficientOfKineticFriction.ResultId), data).Value.Value;
            var staticLoad = Calculate(Create("Friction", "Peel", StaticLoad.ResultId), data).Value.Value;
            var range = new RangeLimit(new BindableAmount(0.4, Unit.None), new BindableAmount(0.5, Unit.None)) { IsEnabled = true };
            var nominal = new ResultNominalLimit(new BindableAmount(1.25, ForceUnits.Newton), 0.05) { IsEnabled = true };

            // 0.46 lies in [0.40, 0.50], 0.61 does not; 1.2 N lies within 1.25 N +- 5 %, 1.31 N does not.
            Assert.True(Passes(kineticFriction, Column("", EResultLimit.Range, range)));
            Assert.False(Passes(staticFriction, Column("", EResultLimit.Range, range)));
            Assert.True(Passes(staticLoad, Column("N", EResultLimit.Nominal, nominal)));
            Assert.False(Passes(1.32, Column("N", EResultLimit.Nominal, nominal)));
        }
    }
}
