using System;
using System.Linq;
using System.Threading;
using RALMEFEN.GeneralPurposeResults;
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
        private static IResult Create(Guid id, params DataSourceDataPoint[] points)
        {
            while (Manager.ReadyStatus != EResultStatus.Ready)
                Thread.Sleep(10);
            var result = Manager.CreateResult(Manager.GetResults()[id]);
            for (int i = 0; i < points.Length; i++)
                result.Properties[i].Value = points[i];
            return result;
        }

        private static double Value(Curve curve, IResult result)
        {
            Assert.Equal(EResultError.Success, result.Calculate(curve, null, null));
            return curve.GetCalculation(result.Calculations[0].Id, result.GetUniqueName(result.Calculations[0].Id)).Value.Value;
        }

        [Fact]
        public void PointResultsReportTheValueAtTheExtremeOrTheBreak()
        {
            var curve = Curve.Of(101, x => x <= 0.5 ? 200 * x : 150 - 100 * x);
            curve.BreakTime = 900;
            var load = Curve.Point(Curve.Load);
            var extension = Curve.Point(Curve.Extension);

            Assert.Equal(100, Value(curve, Create(ResultsAtMax.ResultId, load, load)), 3);
            Assert.Equal(0.5, Value(curve, Create(ResultsAtMax.ResultId, load, extension)), 3);
            Assert.Equal(0, Value(curve, Create(ResultsAtMin.ResultId, load, load)), 3);
            Assert.Equal(60, Value(curve, Create(ResultsAtBreak.ResultId, load)), 3);
        }
    }
}
