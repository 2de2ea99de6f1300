/*
 * Holds one report line as header, value and grouping key, all set once in the constructor. The
 * statistics item adds a unit. The result item groups by its test run number and starts as passed
 * and typed as string, and its flags, type and unit can be changed later.
 */
namespace AltaRo.Framework.Model
{
    public class ReportItem : IReportItem
    {
        #region Properties

        public string Header { get; private set; }

        public object Value { get; private set; }

        public object Group { get; private set; }

        #endregion

        /// <summary>
        /// Properties have private setters, so an item cannot change after it is built.
        /// </summary>
        public ReportItem(string header, object value, object group)
        {
            Header = header;
            Value = value;
            Group = group;
        }
    }


    public class StatisticsReportItem : ReportItem
    {
        #region Properties

        public string Unit { get; private set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public StatisticsReportItem(string header, object value, string unit, object group) : base(header, value, group)
        {
            Unit = unit;
        }
    }

    public class ResultReportItem : ReportItem
    {
        #region Properties

        public int TestRunNumber { get; private set; }

        public bool IsPassed { get; set; }

        public System.TypeCode Type { get; set; }

        public string Unit { get; set; }


        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ResultReportItem(int testRunNo, string header, object value) : base(header, value, testRunNo)
        {
            TestRunNumber = testRunNo;
            IsPassed = true;
            Type = System.TypeCode.String;
        }
    }

}
