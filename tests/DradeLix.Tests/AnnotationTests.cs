using AltaRo.Common;
using AltaRo.Framework.Model;
using StandardUnits;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// The annotation models, AnnotationsViewModel and TestRecord hold WPF colours and do not
    /// load under Mono; a range annotation sets a run's tolerance limit, and TestRecord asks the data
    /// source whether every stored reading lies in it. These tests ask the data source as TestRecord does.
    /// </summary>
    public class AnnotationTests
    {
        private static bool InRange(string column, double min, double max, params float[] loads)
        {
            _ = ProgramFolders.AppData;
            var dataSource = new ForceTestDataSource("DradeLixTests_Tolerance");
            dataSource.SetConnection();
            try
            {
                for (var i = 0; i < loads.Length; i++)
                    dataSource.SaveTestReading(3, new GaugeReading(0, i * 10, loads[i]));
                return dataSource.InToleranceRange(3, column, min, max);
            }
            finally
            {
                dataSource.CloseConnection();
            }
        }

        [Fact]
        public void A_run_with_one_reading_outside_the_range_fails()
        {
            Assert.False(InRange(EQuantity.Force.ToString(), 1, 3, 1f, 3.5f, 2f));
        }
    }
}
