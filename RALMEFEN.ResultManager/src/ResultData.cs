/*
 * Computes test results from the stored data points of one test. Every query is a Dynamic LINQ
 * string built here: a filter on the test id, an optional range on one channel, an order on the
 * reference channel, and the chosen columns. The first row or the whole result table is then
 * turned into Amount values. The data sources given at construction choose the ordered reference
 * channel. Calculated sources from the constraint data are added on first use. SetCalculation
 * keeps computed values in a concurrent bag keyed by result id and unique name, which the
 * GetCalculation overloads read back. Tables from GetDataPoints are kept and disposed with the
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Abstract base: derived classes supply the detector firing time, the extensometer strain
    /// source and the handling of result updates. Construction needs a non-null provider and a
    /// source list with an ordered entry.
    /// </summary>
    public abstract class ResultData : IResultData, IDisposable
    {
        #region Private members
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Receives the result passed to each SetCalculation call in call order, duplicates
        /// included; nothing in this class removes entries.
        /// </summary>
        private ResultCollection _completedResults = new ResultCollection();
        /// <summary>
        /// Stored calculations, matched by test id, result id and unique name. Every lookup is a
        /// linear FirstOrDefault scan. The bag allows adds from several threads.
        /// </summary>
        private ConcurrentBag<TestResultValue> _resultValues = new ();
        /// <summary>
        /// Filter prefix that starts most queries here; a test id of 42 gives "TestID == 42".
        /// </summary>
        private string WhereTestId { get { return $"TestID == {_testId}"; } }
        private int _testId;
        /// <summary>
        /// Volatile so that a value set on one thread is seen by readers on another.
        /// </summary>
        private volatile bool _cancel;
        /// <summary>
        /// Caches for TestStart and TestEnd; null means not looked up yet, or that the test had no
        /// rows at the last lookup.
        /// </summary>
        private Amount _testStart;
        private Amount _testEnd;
        /// <summary>
        /// Maps each source name to its default data point. MapDataSources fills it on the first
        /// SelectDataPoint call, and each ResultDataPoint receives it.
        /// </summary>
        private DataPointFieldMapper _fieldMapper = new DataPointFieldMapper();

        // Cache for large data tables
        private List<LargeDataTable> _largeDataTables = new List<LargeDataTable>();

        // Abstract method for derived classes to implement detector firing time
        protected abstract Amount GetTimeAtDetectorFiring(Amount limitStart, Amount limitEnd);

        #endregion Private members
        #region Protected members
        /// <summary>
        /// Assigned once in the constructor and checked there for null; every query starts from its
        /// All().
        /// </summary>
        private readonly IDataProvider<IEntity> _dataPovider;
        /// <summary>
        /// Run sources followed by calculated sources, built on the first GetAllDataSources call;
        /// setting DataSources later does not rebuild it.
        /// </summary>
        RALMEFEN.Test.Common.DataSourceDescriptor[] _allDataSources;
        RALMEFEN.Test.Common.DataSourceDescriptor[] _dataSources;
        /// <summary>
        /// The first ordered run source; its name is the column that orders the rows and supplies
        /// reference values.
        /// </summary>
        RALMEFEN.Test.Common.DataSourceDescriptor _referencePointDataSource;
        /// <summary>
        /// Base unit of the reference quantity; reference points are converted to it before storing
        /// and are returned in it.
        /// </summary>
        Unit _referencePointDefaultUnit;

        /// <summary>
        /// Works out each source's quantity by building a zero Amount with the unit symbol and
        /// reading its unit type. It then registers a default data point under the source name.
        /// Empty names are skipped, and when names repeat the first source wins.
        /// </summary>
        private void MapDataSources()
        {
            foreach (RALMEFEN.Test.Common.DataSourceDescriptor descriptor in GetAllDataSources())
            {
                EQuantity unitType = UnitTypeMapper.FromUnitType(new Amount(0.0, descriptor.Unit.Symbol).Unit.UnitType);
                DataSourceDataPoint dataPoint = DataSourceDataPoint.GetDefaultDataPoint(descriptor, unitType, true);
                if (descriptor.Name.Length > 0 && !_fieldMapper.ContainsKey(descriptor.Name))
                    _fieldMapper[descriptor.Name] = dataPoint;
            }
        }


        public IDataProvider<IEntity> DataProvider { get { return _dataPovider; } }

        public RALMEFEN.Test.Common.DataSourceDescriptor[] DataSources
        {
            get { return _dataSources; }
            // Setting the array also re-derives the reference source and its unit, and throws when
            // no source is ordered.
            protected set { _dataSources = value; OnDataSourcesChanged(); }
        }

        public RALMEFEN.Test.Common.DataSourceDescriptor[] GetAllDataSources()
        {
            if (_allDataSources == null)
            {
                // Copied into a list so the added calculated sources do not alter the DataSources
                // array.
                List<RALMEFEN.Test.Common.DataSourceDescriptor> dataSources = _dataSources?.ToList();
                // Calculated sources are asked for only when there are run sources and constraint
                // data exists. If TestConstraintData is set after the first call, the cache
                // already built has none.
                if (dataSources != null && dataSources.Any() && TestConstraintData != null)
                {
                    RALMEFEN.Test.Common.DataSourceDescriptor[] calculatedSources = TestConstraintData.GetCalculatedDataSources(dataSources.ToArray());
                    if (calculatedSources != null)
                        dataSources.AddRange(calculatedSources);
                }
                _allDataSources = dataSources.ToArray();
            }
            return _allDataSources;
        }

        private string GetReferenceDataSourceName()
        {
            return _referencePointDataSource?.Name;
        }

        private  DataSourceDataPoint GetActualDataSourceDataPoint(DataSourceDataPoint dp)
        {
            if (dp.IsActualDataSource)
            {
                return dp;
            }
            else
            {
                // The same source among the run's, else the run's first source of that quantity
                // (the fixed "Load"/"Crosshead"/"Time" points stand for the run's channels); null
                // when the run has neither.
                RALMEFEN.Test.Common.DataSourceDescriptor actualDP = GetAllDataSources().FirstOrDefault(p => p == dp.DataSource)
                    ?? GetAllDataSources().FirstOrDefault(p => p.QuantityType == dp.DataSource.QuantityType);
                if (actualDP != default(RALMEFEN.Test.Common.DataSourceDescriptor))
                    return DataSourceDataPoint.GetDataSourceDataPoint(actualDP);
            }
            return null;
        }

        /// <summary>
        /// Runs from the DataSources setter, so a null array or one with no ordered source makes
        /// the constructor throw ArgumentException.
        /// </summary>
        private void OnDataSourcesChanged()
        {
            _referencePointDataSource = _dataSources?.FirstOrDefault(p => p.IsOrdered);
            if (_referencePointDataSource != default(RALMEFEN.Test.Common.DataSourceDescriptor))
                _referencePointDefaultUnit = BaseUnits.GetBaseUnit(_referencePointDataSource.QuantityType);
            else throw new ArgumentException("DataSource for reference data point is missing");
        }

        /// <summary>
        /// Picks the run source whose quantity matches the unit type of the start limit, or of the
        /// end limit when there is no start. A start limit in a length unit selects the first
        /// length source. Calculated sources are not searched, and null comes back when both limits
        /// are null.
        /// </summary>
        private RALMEFEN.Test.Common.DataSourceDescriptor GetLimitDataSource(Amount limitStart, Amount limitEnd)
        {
            if (limitStart != null)
            {
                return DataSources.FirstOrDefault(p => p.QuantityType == UnitTypeMapper.FromUnitType(limitStart.Unit.UnitType));
            }
            else if (limitEnd != null)
            {
                return DataSources.FirstOrDefault(p => p.QuantityType == UnitTypeMapper.FromUnitType(limitEnd.Unit.UnitType));
            }
            return null;
        }

        /// <summary>
        /// Example trace for "Peak [X2] #[Y3]" with null params. Tag extraction gives x = 2 and y =
        /// 3 and leaves "Peak [X]". Restoring the tags then gives "Peak 2 #3". With params,
        /// string.Format runs on the tag-free text, so {0} style holes are filled while the numbers
        /// are set aside.
        /// </summary>
        internal string GetCalculationName(string defaultName, object[] @params)
        {
            //Extracting X and Y values from calculation name according to the format:
            //"[X]" - embedded, "#[Y]" - suffix
            int? x = null;
            int? y = null;

            PreProcessValueTags(out x, out y, ref defaultName);

            // Without params the name is not formatted, so literal braces in it stay as written.
            string name = @params != null ? string.Format(defaultName, @params) : defaultName;

            PostProcessValueTags(x, y, ref name);

            return name;
        }

        /// <summary>
        /// Delegates the check to the constraint data; when there is none the call does nothing.
        /// </summary>
        private void VerifyDataPointSelection(DataSourceDataPoint dp)
        {
            TestConstraintData?.VerifyDataSource(dp.DataSource);
        }

        /// <summary>
        /// Hook for derived classes; the base returns the unit unchanged.
        /// </summary>
        protected virtual Unit GetDefaultUnitOf(Unit unit)
        {
            return unit;
        }

        /// <summary>
        /// Hook for derived classes; the base returns the untranslated name built from the tags and
        /// parameters.
        /// </summary>
        protected virtual string GetTranslatedCalculationName(string defaultName, object[] parms)
        {
            return GetCalculationName(defaultName, parms);
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Builds a range clause on the descriptor's column, with the limits converted to the given
        /// unit, or to the descriptor's own unit when the unit types differ. For column "P" with
        /// limits 1 and 5 the clause is "P &gt;= 1 &amp;&amp; P &lt;= 5". InvariantCulture keeps
        /// "." as the decimal point in any locale. A null descriptor or two null limits give an
        /// empty string, and callers then filter on the test id alone.
        /// </summary>
        public static string GetCalculationLimitClause(RALMEFEN.Test.Common.DataSourceDescriptor descriptor, Amount limitStart, Amount limitEnd, Unit unit)
        {
            string limitClause = string.Empty;
            if (descriptor != (RALMEFEN.Test.Common.DataSourceDescriptor)null)
            {
                if (descriptor.Unit.UnitType != unit.UnitType)
                    unit = descriptor.Unit;

                double start = limitStart != null ? limitStart.ConvertedTo(unit).Value : 0.0;
                double end = limitEnd != null ? limitEnd.ConvertedTo(unit).Value : 0.0;
                if (limitStart != null && limitEnd != null)
                    limitClause = $"{descriptor.Name} >= {start.ToString(CultureInfo.InvariantCulture)} && {descriptor.Name} <= {end.ToString(CultureInfo.InvariantCulture)}";
                else if (limitStart != null)
                    limitClause = descriptor.Name + " >= " + start.ToString(CultureInfo.InvariantCulture);
                else if (limitEnd != null)
                    limitClause = descriptor.Name + " <= " + end.ToString(CultureInfo.InvariantCulture);
            }
            return limitClause;
        }

        private string CommaIfNotEmpty(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            else
                return ",";
        }

        /// <summary>
        /// Puts the reference column first, aliased to its own name, then the selected columns,
        /// e.g. "R as R,&lt;selected columns&gt;". With excludeReferenceDataSource only the
        /// selected columns remain.
        /// </summary>
        private string GetFieldList(ChooseDataPoints ds, bool excludeReferenceDataSource = false)
        {
            string fieldList = excludeReferenceDataSource ? string.Empty : GetReferenceDataSourceName() + " as " + GetReferenceDataSourceName();
            fieldList += CommaIfNotEmpty(fieldList) + ds.GetQueryString();
            return fieldList;
        }

        const string embTagSym = "X"; const string embTagName = "[X]";
        const string sufTagSym = "Y"; const string sufTagName = "[Y]";
        const string suffixTag = " #[Y]";

        /// <summary>
        /// Finds the first "[" + sym followed by digits. It rewrites every copy of that numbered
        /// tag to the bare form and returns the digits, so "A [X12]" becomes "A [X]" and yields
        /// "12". It returns null when no numbered tag exists. The scan stops three characters
        /// before the end, so a tag must start before that point.
        /// </summary>
        protected static string ExtractTagName(string sym, ref string resultName)
        {
            string tagName = "[" + sym;

            for (int limit = resultName.Length - tagName.Length - 1, index = 0; index < limit; index++)
            {
                // search for [X
                if (resultName.Substring(index, 2) == tagName)
                {
                    // found the [X expect a number to follow
                    index += 2;
                    string tag_index = string.Empty;
                    while (index < resultName.Length && char.IsDigit(resultName[index]))
                        tag_index += resultName[index++];
                    if (tag_index.Length > 0)
                    {
                        string target = tagName + tag_index +"]";
                        resultName = resultName.Replace(target, tagName + "]");
                        return tag_index;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns the extracted digits into an int. A digit run beyond the int range makes
        /// Convert.ToInt32 throw OverflowException.
        /// </summary>
        protected static int? ExtractTagValue(string sym, ref string resultName)
        {
            string tag_index = ExtractTagName(sym, ref resultName);

            if (tag_index != null && tag_index.Length > 0)
                //numeric index already exists
                return Convert.ToInt32(tag_index);

            return null;
        }

        /// <summary>
        /// Reads a public instance property by reflection, so the anonymous rows that Dynamic LINQ
        /// projects can be read by column name. It returns null when the property does not exist.
        /// </summary>
        public static object GetPropertyValue(object source, string propertyName)
        {
            var propertyInfo = source.GetType().GetProperty(propertyName);
            return propertyInfo?.GetValue(source, null);
        }

        // extracts X and Y from result name
        protected static void PreProcessValueTags(out int? x, out int? y, ref string name)
        {
            // X is taken before Y; each call rewrites the name, so the second scan sees the
            // shortened text.
            x = ExtractTagValue(embTagSym, ref name);
            y = ExtractTagValue(sufTagSym, ref name);

            // Removes the suffix form so string.Format in GetCalculationName never sees it.
            name = name.Replace(suffixTag, string.Empty);
        }

        // restores extracted  X and Y into thier tags 
        protected static void PostProcessValueTags(int? x, int? y, ref string name)
        {
            // An [X] with no value is removed rather than left in place.
            name = name.Replace(embTagName, x.HasValue ? x.ToString() : string.Empty);
            // The suffix is appended only when a Y value exists, and the next line then fills its
            // [Y].
            if (y.HasValue)
                name += suffixTag;
            name = name.Replace(sufTagName, y.HasValue ? y.ToString() : string.Empty);
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The provider check comes before DataSources is set. A missing provider therefore fails
        /// with InvalidDBConnection before any data-source checks run.
        /// </summary>
        public ResultData(int testId, IDataProvider<IEntity> dataProvider, RALMEFEN.Test.Common.DataSourceDescriptor[] dataSources)
        {
            _testId = testId;
            _dataPovider = dataProvider;

            if (_dataPovider == null)
                throw new ResultCalculationException(EResultError.InvalidDBConnection);

            DataSources = dataSources;
        }
        #endregion
        #region IResultData Members
        public int TestID
        {
            get { return _testId; }
            internal set { _testId = value; }
        }
        public Amount TestStart
        {
            get
            {
                // Looked up on first read; a null result from an empty test is not cached, so the
                // next read queries again.
                if (_testStart == null)
                {
                    // Smallest reference value of the test. For readings at 0.0 to 12.5 this is
                    // 0.0, and TestEnd reads 12.5.
                    _testStart = GetTestLimit(false);
                    _logger.Trace("TestStart = " + _testStart);
                }
                return _testStart;
            }
            internal set
            {
                _testStart = value;
            }
        }

        public Amount TestEnd
        {
            get
            {
                if (_testEnd == null)
                {
                    _testEnd = GetTestLimit(true);
                    _logger.Trace("TestEnd = " + _testEnd);
                }
                return _testEnd;
            }
            internal set
            {
                _testEnd = value;
            }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        public ResultCollection CompletedResults
        {
            get { return _completedResults; }
        }

        /// <summary>
        /// Static, so all instances of every derived class share one lock object.
        /// </summary>
        private static object _syncWrite = new ();
        public object SyncObj { get { return _syncWrite; } }

        /// <summary>
        /// Set by derived classes. While null, no calculated sources are added and data point
        /// checks are skipped.
        /// </summary>
        public ITestConstraintData TestConstraintData { get; protected set; }

        /// <summary>
        /// First runs a Count over the primary extension source within the limits and returns null
        /// when that yields no value. It then filters by test id and limit clause, projects the
        /// reference and chosen columns, and converts the rows to a table. The table is cached, so
        /// Dispose releases it even if the caller does not.
        /// </summary>
        public LargeDataTable GetDataPoints(ChooseDataPoints ds, Amount limitStart, Amount limitEnd)
        {
            // query if there are any points available
            Amount timeAtDetectorFiring = null;
            var limitDS = DataSources.FirstOrDefault(p => p.IsPrimaryExtension);
            var limitDP = DataSourceDataPoint.GetDataSourceDataPoint(limitDS);
            if (SelectCalculate(EQueryFunction.Count, limitDP, limitStart, limitEnd, out timeAtDetectorFiring) == null)
                return null;

            string fieldList = GetFieldList(ds);
            string limitClause = GetCalculationLimitClause(GetLimitDataSource(limitStart, limitEnd), limitStart, limitEnd, _referencePointDefaultUnit);
            string where = WhereTestId + (limitClause.Length > 0 ? " AND " + limitClause : string.Empty);

            // execute query requesting chosen columns
            var data = _dataPovider.All().Where(where)
                                            .Select("new(" + fieldList + ")")
                                            .Cast<object>();
            // convert query results to table
            LargeDataTable table = new LargeDataTable(LargeDataTable.QueryableToDataTable(data));

            // Cache the large data table and return the data table
            _largeDataTables.Add(table);
            return table;
        }

        /// <summary>
        /// Public form that drops the reference point. The limits play no part in the lookup; only
        /// test id, result id and unique name do.
        /// </summary>
        public Amount GetCalculation(Guid id, string uniqueName, Amount limitStart, Amount limitEnd)
        {
            Amount refPoint;
            return GetCalculation(id, uniqueName, limitStart, limitEnd, out refPoint);
        }

        /// <summary>
        /// Returns a value stored earlier by SetCalculation. The stored reference point is rebuilt
        /// as an Amount in the reference default unit. Null comes back when no entry matches.
        /// </summary>
        private Amount GetCalculation(Guid id, string uniqueName, Amount limitStart, Amount limitEnd, out Amount referenceDataSourceValue)
        {
            referenceDataSourceValue = null;
            //Get calculation from test result if available
            TestResultValue result =  _resultValues.FirstOrDefault(p => p.TestId == TestID && p.ResultId == id && p.UniqueName == uniqueName);
            if (result != null)
            {
                if (result.CalculatedValue.ReferencePoint != null)
                    referenceDataSourceValue = new Amount(result.CalculatedValue.ReferencePoint.Value, _referencePointDefaultUnit);

                return result.CalculatedValue.Value;
            }

            return null;
        }

        /// <summary>
        /// Returns the whole stored item, with its events and lines, instead of only the value.
        /// </summary>
        public CalculationItem GetCalculation(Guid id, string uniqueName)
        {
            //Get calculation from test result if available
            TestResultValue result = _resultValues.FirstOrDefault(p => p.TestId == TestID && p.ResultId == id && p.UniqueName == uniqueName);
            return result?.CalculatedValue;
        }

        public Amount GetCalculationReferencePoint(Guid id, string uniqueName, Amount limitStart, Amount limitEnd)
        {
            GetCalculation(id, uniqueName, limitStart, limitEnd, out var refPoint);
            return refPoint;
        }

        /// <summary>
        /// Sorts the test's rows by the reference column, descending for the end and ascending for
        /// the start. It keeps the first row's reference value.
        /// </summary>
        private Amount GetTestLimit(bool isEnd)
        {
            dynamic data = _dataPovider.All()
                    .Where($"TestId = {_testId}")
                    .OrderBy(GetReferenceDataSourceName() + " " + (isEnd ? "descending" : "ascending"))
                    .Select("new (" + GetReferenceDataSourceName() + " as " + GetReferenceDataSourceName() + ")")
                    .FirstOrDefault();
            // An empty test has no limit yet; a found value is cached by TestStart and TestEnd.
            if (data == null)
                return null;
            // The projected row is an anonymous Dynamic LINQ type, so its single column is read by
            // reflection under the reference name.
            return new Amount(Convert.ToDouble(GetPropertyValue(data, GetReferenceDataSourceName())), _referencePointDefaultUnit);
        }

        /// <summary>
        /// Returns every source's reading, reference column excluded, at one reference value. The
        /// match is exact equality after converting to the reference base unit, so a value between
        /// two readings finds nothing. Null comes back when the table has no rows.
        /// </summary>
        public ResultDataPoint SelectDataPoint(Amount referencePoint)
        {
            if (_fieldMapper.Count == 0)
                MapDataSources();

            double x = referencePoint.ConvertedTo(_referencePointDefaultUnit).Value;
            ChooseDataPoints ds = new ChooseDataPoints();

            foreach (var dataSource in GetAllDataSources())
                ds.SetSelected(new DataSourceDataPoint(dataSource));

            string fieldList = GetFieldList(ds, true);

            dynamic data = _dataPovider.All()
                    .Where($"{WhereTestId} && {GetReferenceDataSourceName()} = {x.ToString(CultureInfo.InvariantCulture)}")
                    .OrderBy(GetReferenceDataSourceName() + " ascending")
                    .Select("new(" + fieldList + ")")
                    .FirstOrDefault();

            DataTable qResult = LargeDataTable.QueryableToDataTable(new dynamic[] { data }.AsQueryable());
            if (qResult != null && qResult.Rows.Count > 0)
                return new ResultDataPoint(qResult, _fieldMapper);
            else
                return null;
        }

        /// <summary>
        /// Chooses the column used to order Max, Min, AbsMax and the cycle searches. Actual and
        /// ordered sources use their own expression; other sources use the expression of their
        /// first dependency.
        /// </summary>
        private string GetPrimaryFieldName(DataSourceDataPoint dp)
        {
            DataSourceDataPoint actualDp = GetActualDataSourceDataPoint(dp);

            if (actualDp.IsActualDataSource || actualDp.IsOrdered)
                return actualDp.DataSource.Expression;
            else
                return actualDp.DataSource?.DependsOn?.FirstOrDefault()?.Expression;        // using first found
        }

        /// <summary>
        /// Finds the reference value where the channel reaches the given value, within the limits.
        /// The forward query keeps rows at or above the value in ascending reference order. The
        /// reverse query keeps rows at or below the value in descending reference order.
        /// </summary>
        public Amount SelectIntercept(Amount value, DataSourceDataPoint dp, Amount limitStart, Amount limitEnd, bool acceptFirstExceeding = false)
        {
            VerifyDataPointSelection(dp);
            DataSourceDataPoint actualDp = GetActualDataSourceDataPoint(dp);

            Amount refPoint = null;
            // verify the agruments
            UnitType valUnitType = value.Unit != null ? value.Unit.UnitType : UnitType.None;
            UnitType fldUnitType = actualDp.Unit != null ? actualDp.Unit.UnitType : UnitType.None;
            // The value must have the same unit type as the resolved data point, both None
            // included; otherwise UnexpectedUnitType is thrown.
            if (!valUnitType.Equals(fldUnitType))
                throw new ResultCalculationException(EResultError.UnexpectedUnitType);

            // The comparison number is the value expressed in the base unit of its own quantity.
            var u = (value != null && value.Unit != null
                        ? BaseUnits.GetBaseUnit(UnitTypeMapper.FromUnitType(valUnitType))
                        : Unit.None);

            string limitClause = GetCalculationLimitClause(GetLimitDataSource(limitStart, limitEnd), limitStart, limitEnd, _referencePointDefaultUnit);
            string where = WhereTestId + (limitClause.Length > 0 ? " and " + limitClause : string.Empty);

            // The doubled braces keep a {0} slot after interpolation, later filled with ">=" or
            // "<=", e.g. "F {0} 250" becomes "F >= 250".
            string searchRule = $"{actualDp.FieldName} {{0}} {value.ConvertedTo(u).Value.ToString(CultureInfo.InvariantCulture)}";

            ChooseDataPoints choose = new ChooseDataPoints();
            choose.SetSelected(actualDp);


            //search forwards         
            Amount forwardsDP = null;
            double? forwardsref = null;

            var fwQuery = _dataPovider.All().Where(where)
                .OrderBy(GetReferenceDataSourceName() + " ascending")
                .Select("new (" + GetFieldList(choose) + ")")
                .Where(string.Format(searchRule, ">="))
                .Cast<object>();
            DataTable qResult = LargeDataTable.QueryableToDataTable(fwQuery);
            if (qResult != null && qResult.Rows.Count > 0)
            {
                // Column 0 is the reference and column 1 the channel. The scan keeps stepping
                // while the channel does not rise. For readings 12, 11, 13 at references 1, 2, 3
                // with value 10, it stops at 11 with reference 2.
                for (var i = 0; i < qResult.Rows.Count; i++)
                {
                    if (!qResult.Rows[0].IsNull(0))
                    {
                        Amount rowVal = new Amount(Convert.ToDouble(Convert.ToDecimal(qResult.Rows[i][1])), actualDp.Unit);
                        if (forwardsDP != null && rowVal > forwardsDP)
                            break;

                        forwardsref = Convert.ToDouble(Convert.ToDecimal(qResult.Rows[i][0]));
                        forwardsDP = rowVal;
                    }
                }
            }

            // The first-exceeding mode skips the reverse query and returns the forward reference
            // point, or null when none was found.
            if (acceptFirstExceeding)
            {
                if (forwardsref.HasValue)
                    refPoint = new Amount(forwardsref.Value, _referencePointDefaultUnit);
            }
            else //search in reverse
            {
                Amount reverseDP = null;
                double? reverseRef = null;

                var rsQuery = _dataPovider.All().Where(where)
                .OrderBy(GetReferenceDataSourceName() + " descending")
                .Select("new (" + GetFieldList(choose) + ")")
                .Where(string.Format(searchRule, "<="))
                .Cast<object>();

                qResult = LargeDataTable.QueryableToDataTable(rsQuery);
                if (qResult != null && qResult.Rows.Count > 0)
                {
                    for (var i = 0; i < qResult.Rows.Count; i++)
                    {
                        if (!qResult.Rows[0].IsNull(0))
                        {
                            Amount rowVal = new Amount(Convert.ToDouble(Convert.ToDecimal(qResult.Rows[0][1])), actualDp.Unit);
                            if (reverseDP != null && rowVal > reverseDP)
                                break;

                            reverseRef = Convert.ToDouble(Convert.ToDecimal(qResult.Rows[0][0]));
                            reverseDP = rowVal;
                        }
                    }
                }

                // Both sides are needed; the smaller distance from the value wins. For value 10,
                // forward 11 and reverse 9.5, the reverse reference is used, and a tie also goes
                // to the reverse side. With one side missing the result is null.
                if (forwardsDP != null && reverseDP != null)
                {
                    // return nearest intercept value
                    Amount diffForwards = forwardsDP - value;
                    Amount diffReverse = (value - reverseDP).ConvertedTo(diffForwards.Unit);

                    refPoint = new Amount((Math.Abs(diffForwards.Value) < Math.Abs(diffReverse.Value) ? forwardsref : reverseRef).Value, _referencePointDefaultUnit);
                }
            }

            return refPoint;
        }

        /// <summary>
        /// Applies one aggregate or row-picking function to a data point within the limits. Column
        /// 0 of the one-row result becomes the value, in the data point's unit. Row-picking
        /// functions also read the reference column into referencePoint. A missing row or null
        /// value gives null.
        /// </summary>
        public Amount SelectCalculate(EQueryFunction fn, DataSourceDataPoint dp, Amount limitStart, Amount limitEnd, out Amount referencePoint)
        {
            DataSourceDataPoint actualDp = GetActualDataSourceDataPoint(dp);
            VerifyDataPointSelection(dp);

            referencePoint = null;
            bool fReference = false;
            ChooseDataPoints ds = new ChooseDataPoints();
            ds.SetSelected(actualDp);

            string fieldList = GetFieldList(ds, true);

            // The reference column is added unless the data point is the reference itself, so
            // picked rows always carry a reference value.
            string select = (actualDp.DataSource == _referencePointDataSource)
                            ? "new (" + fieldList + ")"
                            : $"new ({fieldList},{GetReferenceDataSourceName()} as {GetReferenceDataSourceName()})";

            string limitClause = GetCalculationLimitClause(GetLimitDataSource(limitStart, limitEnd), limitStart, limitEnd, _referencePointDefaultUnit);
            string where = WhereTestId + (limitClause.Length > 0 ? " and " + limitClause : string.Empty);

            // Cycle filter template; the cycle queries that use it apply only the test id, not the
            // limit clause.
            string nth = WhereTestId + " && CycleNo = {0}";


            dynamic qResult = null;
            switch (fn)
            {
                case EQueryFunction.Avg:
                    var query = _dataPovider.All().Where(where)
                                                    .Select(actualDp.FieldName);
                    // Average is computed as sum over count; values 2, 4 and 9 give 15 / 3 = 5. No
                    // rows give null.
                    double? avg = query.Any() ? ((double?)Convert.ToDouble(Convert.ToDecimal(query.Sum()))) / query.Count() : null;
                    qResult = new { DataSourceValue = avg };
                    break;
                case EQueryFunction.Count:
                    // Row count wrapped in an anonymous object so column 0 holds it; the result
                    // carries no unit.
                    qResult = new { DataSourceValue = _dataPovider.All().Where(where).Select("new (" + fieldList + ")").Count() };
                    break;
                case EQueryFunction.Detector:
                    // A null firing time from the derived class ends the call with null and leaves
                    // referencePoint unset. The search that follows applies the test id but not
                    // the limit clause.
                    Amount timeAtFiring = GetTimeAtDetectorFiring(limitStart, limitEnd);
                    if (timeAtFiring == null)
                        return null;

                    var refTime = timeAtFiring.ConvertedTo(_referencePointDefaultUnit);
                    // get the nearest first point that has time and equal or greater(chronologically earlier) as the firing time
                    var dataQueryable = _dataPovider.All().Where(WhereTestId + $" && {GetReferenceDataSourceName()} <= {refTime.Value.ToString(CultureInfo.InvariantCulture)}")
                        .OrderBy(GetReferenceDataSourceName() + " descending")
                        .Select(select);
                    qResult = dataQueryable.FirstOrDefault();
                    fReference = true;
                    break;
                // First and Last take the earliest or latest row by reference value within the
                // limits.
                case EQueryFunction.First:
                    qResult = _dataPovider.All().Where(where)
                                                    .OrderBy(GetReferenceDataSourceName() + " ascending")
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                case EQueryFunction.Last:
                    qResult = _dataPovider.All().Where(where)
                                                    .OrderBy(GetReferenceDataSourceName() + " descending")
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                // Max and Min sort on the primary field name, so a derived source is ranked by its
                // first dependency.
                case EQueryFunction.Max:                    
                    qResult = _dataPovider.All().Where(where)
                                                    .OrderBy(GetPrimaryFieldName(actualDp) + " descending")
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                case EQueryFunction.Min:
                    qResult = _dataPovider.All().Where(where)
                                                    .OrderBy(GetPrimaryFieldName(actualDp) + " ascending")
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                // Values -7 and 5 give -7, since its magnitude is larger.
                case EQueryFunction.AbsMax:
                    // The row of largest magnitude, whatever its sign; its signed value is returned.
                    qResult = _dataPovider.All().Where(where)
                                                    .OrderBy(string.Format("({0} < 0 ? -{0} : {0}) descending", GetPrimaryFieldName(actualDp)))
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                case EQueryFunction.NormalizedArea:
                    // The area under the channel along the reference axis divided by the length of
                    // that axis: the mean of the channel weighted by the spacing of the readings.
                    var points = LargeDataTable.QueryableToDataTable(_dataPovider.All().Where(where)
                                                    .OrderBy(GetReferenceDataSourceName() + " ascending")
                                                    .Select(select)
                                                    .Cast<object>()).Rows.Cast<DataRow>()
                        .Where(r => !r.IsNull(actualDp.DataSource.Name) && !r.IsNull(GetReferenceDataSourceName()))
                        .Select(r => Tuple.Create(Convert.ToDouble(r[GetReferenceDataSourceName()]), Convert.ToDouble(r[actualDp.DataSource.Name])))
                        .ToList();
                    // Trapezoid sum over the ordered points. Points (0,2), (1,4), (3,4) give area
                    // 3 + 8 = 11 and span 3, so the result is about 3.67. Fewer than two points or
                    // a zero span give null.
                    double area = 0;
                    for (int i = 1; i < points.Count; i++)
                        area += (points[i].Item1 - points[i - 1].Item1) * (points[i].Item2 + points[i - 1].Item2) / 2;
                    double span = points.Count > 1 ? points.Last().Item1 - points[0].Item1 : 0;
                    qResult = new { DataSourceValue = span > 0 ? (double?)(area / span) : null };
                    break;
                case EQueryFunction.Sum:
                    // No rows give null rather than zero.
                    query = _dataPovider.All().Where(where)
                                                    .Select(actualDp.FieldName);
                    double? total = query.Any() ? ((double?)Convert.ToDouble(Convert.ToDecimal(query.Sum()))) : null;
                    qResult = new { DataSourceValue = total };
                    break;

                // Finds the lowest cycle number within the limits, then the row of largest primary
                // value in that cycle over the whole cycle.
                case EQueryFunction.FirstCycle:
                    dynamic selected = _dataPovider.All().Where(where)
                                                    .OrderBy("CycleNo ascending")
                                                    .Select("new (CycleNo)")
                                                    .FirstOrDefault();
                    if (selected == null)
                        break;
                    qResult = _dataPovider.All().Where(string.Format(nth, (int)selected.CycleNo))
                                                    .OrderBy(GetPrimaryFieldName(actualDp) + " descending")
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                // The highest cycle number within the limits. LastCycle picks its maximum primary
                // value and LastMinimum its minimum.
                case EQueryFunction.LastCycle:
                case EQueryFunction.LastMinimum:
                    selected = _dataPovider.All().Where(where)
                                                    .OrderBy("CycleNo descending")
                                                    .Select("new (CycleNo)")
                                                    .FirstOrDefault();
                    if (selected == null)
                        break;
                    qResult = _dataPovider.All().Where(string.Format(nth, (int)selected.CycleNo))
                                                    .OrderBy(GetPrimaryFieldName(actualDp) + (fn == EQueryFunction.LastMinimum ? " ascending" : " descending"))
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;

                // The earliest row by reference value in the first cycle; a query failure is
                // written to the console and rethrown.
                case EQueryFunction.CompleteFirstCycle:
                    selected = _dataPovider.All().Where(where)
                                                    .OrderBy("CycleNo ascending")
                                                    .Select("new (CycleNo)")
                                                    .FirstOrDefault();
                    if (selected == null)
                        break;
                    try
                    {
                        qResult = _dataPovider.All().Where(string.Format(nth, (int)selected.CycleNo))
                                                        .OrderBy(GetReferenceDataSourceName() + " ascending")
                                                        .Select(select)
                                                        .FirstOrDefault();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        throw;
                    }
                    fReference = true;
                    break;
                // The earliest row by reference value in the last cycle, i.e. the start of that
                // cycle.
                case EQueryFunction.CompleteLastCycle:
                    selected = _dataPovider.All().Where(where)
                                                    .OrderBy("CycleNo descending")
                                                    .Select("new (CycleNo)")
                                                    .FirstOrDefault();
                    if (selected == null)
                        break;
                    qResult = _dataPovider.All().Where(string.Format(nth, (int)selected.CycleNo))
                                                    .OrderBy(GetReferenceDataSourceName() + " ascending")
                                                    .Select(select)
                                                    .FirstOrDefault();
                    fReference = true;
                    break;
                default:
                    // Any function not listed above is reported as an internal calculation error.
                    throw new ResultCalculationException(EResultError.InternalCalculationError); // unknown function
            }

            // The single picked row is wrapped in a one-element sequence so the same table
            // conversion handles every function.
            DataTable fResult = LargeDataTable.QueryableToDataTable(new dynamic[] { qResult }.AsQueryable());
            if (fResult != null && fResult.Rows.Count > 0)
            {
                if (fReference)
                {
                    // The "?? \"\"" keeps the column lookup from receiving null when the reference
                    // name is null.
                    if (!fResult.Rows[0].IsNull(GetReferenceDataSourceName() ?? ""))
                        referencePoint = new Amount(Convert.ToDouble(fResult.Rows[0][GetReferenceDataSourceName() ?? ""]), _referencePointDefaultUnit);
                }
                if (!fResult.Rows[0].IsNull(0))
                {
                    // The value passes through decimal; values outside decimal's range make
                    // Convert.ToDecimal throw.
                    double fieldValue = Convert.ToDouble(Convert.ToDecimal(fResult.Rows[0][0]));
                    Unit funcUnit = (fn == EQueryFunction.Count) ? null : actualDp.Unit;
                    return new Amount(fieldValue, funcUnit);
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the unique name from the tags and parameters, then adds a new entry or updates
        /// the matching one. A new entry gets its events renamed with the same parameters. An
        /// update replaces the events and lines as given. The reference point is stored in the
        /// reference default unit. Errors are logged and rethrown before the result is recorded or
        /// the update hook runs.
        /// </summary>
        public void SetCalculation(IResult result, Guid id, Amount value, string calculationName, Amount limitStart, Amount limitEnd, object[] parms = null, Amount referencePoint = null, List<ResultEvent> events = null, List<ResultLine> lines = null)
        {
            int resultColumnConfigId = 0;
            try
            {                
                string uniqueName = GetCalculationName(calculationName, parms);
                var existingResult = _resultValues.FirstOrDefault(p => p.TestId == TestID && p.ResultId == id && p.UniqueName == uniqueName);
                if (existingResult == null)
                {
                    UpdateEventNames(events, parms);                    

                    TestResultValue testResult = new TestResultValue(id, uniqueName, _testId, new DataSourceCalculationItem(value, null, referencePoint?.ConvertedTo(_referencePointDefaultUnit), new DataSourceDataPoint(_referencePointDataSource)) { Events = events, Lines = lines });
                    _resultValues.Add(testResult);
                }
                else
                {
                    existingResult.UpdateValue(value, referencePoint?.ConvertedTo(_referencePointDefaultUnit));
                    existingResult.CalculatedValue.Events = events;
                    existingResult.CalculatedValue.Lines = lines;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SetCalculation failed: {0}", ex.Message);
                throw;
            }

            // Added on every call, so updating the same result twice lists it twice.
            if (result != null)
                _completedResults.Add(result);

            // The hook always receives 0 as the column config id.
            OnResultUpdated(result, id, resultColumnConfigId);
        }

        private void UpdateEventNames(List<ResultEvent> events, object[] parms)
        {
            // Each event name goes through the same tag handling as the calculation name.
            events?.ForEach(p => p.UniqueName = GetCalculationName(p.UniqueName, parms));
        }

        /// <summary>
        /// Wraps the text in double quotes, e.g. abc becomes "abc".
        /// </summary>
        protected internal static string Quoted(string s)
        {
            return '\"' + s + '\"';
        }

        /// <summary>
        /// Binary search on the major column, expected in ascending order, returning the minor
        /// value at an exact match. The loop also stops when the midpoint repeats. For major 0, 10,
        /// 20, 30 and lookup 15, the midpoints go 1, 2, 1, 1, so row 1's minor is returned. When
        /// the first major exceeds the last, the loop is skipped and the value is clamped to the
        /// first or last row.
        /// </summary>
        private double Intercept(DataTable data, string major, string minor, double lookup)
        {
            int n = data.Rows.Count;
            int s = 0, e = n - 1;
            double f = Convert.ToDouble(data.Rows[s][major]);
            double l = Convert.ToDouble(data.Rows[e][major]);
            int q = 0;
            while (f <= l)
            {
                int i = (s + e) / 2;    // binary search
                double x = Convert.ToDouble(data.Rows[i][major]);
                if (lookup == x) // found
                    return  Convert.ToDouble(data.Rows[i][minor]);

                if (lookup < x)  // left
                    e = i - 1;
                else            // right
                    s = i + 1;


                if (i == q)
                {
                    return Convert.ToDouble(data.Rows[i][minor]);
                }
                q = i;
            }
            // return extrapolated values
            if (lookup <= f)
                return Convert.ToDouble(data.Rows[0][minor]);
            else if (lookup >= l)
                return Convert.ToDouble(data.Rows[n - 1][minor]);

            return 0;
        }



        /// <summary>
        /// Calculates area under shape
        /// </summary>
        /// <param name="majorAxis">represents the X axis of the graph</param>
        /// <param name="minorAxis">represents the Y axis of the graph</param>
        public Amount Integrate(DataSourceDataPoint majorAxis, DataSourceDataPoint minorAxis, Amount limitStart, Amount limitEnd)
        {
            // Before integrating, negative readings on both axes are replaced in the table by
            // their magnitudes.
            string minor = minorAxis.FieldName;
            string major = majorAxis.FieldName;

            Amount result = null;
            ChooseDataPoints choose = new ChooseDataPoints();
            choose.SetSelected(GetActualDataSourceDataPoint(majorAxis));
            choose.SetSelected(GetActualDataSourceDataPoint(minorAxis));

            LargeDataTable data =  GetDataPoints(choose, limitStart, limitEnd);

            DataTable qResult = (DataTable)data;
            if (qResult != null && qResult.Rows.Count > 0)
            {

                for (int i = 0; i < qResult.Rows.Count; i++)
                {
                    // abs values
                    double x = Convert.ToDouble(qResult.Rows[i][major]);
                    if (x < 0)
                        qResult.Rows[i][major] = Math.Abs(x);

                    x = Convert.ToDouble(qResult.Rows[i][minor]);
                    if (x < 0)
                        qResult.Rows[i][minor] = Math.Abs(x);
                }

                // The trapezoids between successive readings, in the order the readings came; data
                // running downward along the major axis gives the same area. The product unit is
                // minor times major, e.g. N times mm, then converted to its base unit.
                double area = 0;
                for (int i = 1; i < qResult.Rows.Count; i++)
                    area += (Convert.ToDouble(qResult.Rows[i][major]) - Convert.ToDouble(qResult.Rows[i - 1][major])) * (Convert.ToDouble(qResult.Rows[i][minor]) + Convert.ToDouble(qResult.Rows[i - 1][minor])) / 2;
                // Readings (0,0), (2,10), (4,10) give 10 + 20 = 30 in minor times major units,
                // which is then converted to the base unit of the product.
                result = new Amount(Math.Abs(area), minorAxis.Unit) * (new Amount(1, majorAxis.Unit));
                //merge units to their base units.
                Unit tuBase = BaseUnits.GetBaseUnit(UnitTypeMapper.FromUnitType(result.Unit.UnitType));
                result = result.ConvertedTo(tuBase);
            }
            // The table is released here once the area is computed.
            data?.Dispose();
            return result;
        }

        /// <summary>
        /// Estimates the sampling interval from a short window starting at limitStart, or at
        /// TestStart when no start is given. The window width is 1/Factor in limitStart's unit.
        /// Only positive gaps between successive column-0 values are counted, and the most frequent
        /// gap wins: gaps 0.1, 0.1, 0.2 give 0.1. Null comes back when no positive gap exists.
        /// </summary>
        public Amount GetDataPointInterval(Amount limitStart)
        {
            if (limitStart == null)
                limitStart = TestStart;


            LargeDataTable points = GetDataPoints(new ChooseDataPoints(), limitStart, limitStart + new Amount(1.0 / limitStart.Unit.Factor, limitStart.Unit));
            DataTable d2 = (DataTable)points;
            if (d2 != null && d2.Rows.Count > 0)
            {
                Dictionary<double, int> intervals = new Dictionary<double, int>();
                for (int r = 1; r < d2.Rows.Count; r++)
                {
                    double t1 = Convert.ToDouble(d2.Rows[r - 1][0]); 
                    double interval = Convert.ToDouble(d2.Rows[r][0]) - t1;

                    if (interval > 0)
                    {
                        if (!intervals.ContainsKey(interval))
                            intervals[interval] = 1;
                        else
                            intervals[interval]++;
                    }

                }

                int occurrences = 0;
                double targetInterval = 0;

                // display the first interval value that is generated most often
                foreach (var kvp in intervals)
                {
                    // Strictly greater, so on a tie the gap the dictionary yields first is kept.
                    if (kvp.Value > occurrences)
                    {
                        occurrences = kvp.Value;
                        targetInterval = kvp.Key;
                    }
                }

                if (targetInterval > 0)
                    return new Amount(targetInterval, limitStart.Unit);
            }
            points?.Dispose();
            return null;
        }

        /// <summary>
        /// Takes the highest CycleNo within the limits as the count, so cycles numbered 1 to 5 give
        /// 5. Zero comes back when the table has no rows.
        /// </summary>
        public int GetCyclesCount(Amount limitStart, Amount limitEnd)
        {
            string limitClause = GetCalculationLimitClause(GetLimitDataSource(limitStart, limitEnd), limitStart, limitEnd, _referencePointDefaultUnit);
            string where = WhereTestId + (limitClause.Length > 0 ? " and " + limitClause : string.Empty);

            dynamic qResult = _dataPovider.All().Where(where)
                                                .OrderBy("CycleNo descending")
                                                .Select("new (CycleNo as CycleNo)")
                                                .FirstOrDefault();
            DataTable fResult = LargeDataTable.QueryableToDataTable(new dynamic[] { qResult }.AsQueryable());
            if (fResult != null && fResult.Rows.Count > 0)
                return Convert.ToInt32(fResult.Rows[0][0]);
            return 0;
        }

        /// <summary>
        /// Progress hook; the base does nothing.
        /// </summary>
        public virtual void Progress(IResult result, float percent) { }

        /// <summary>
        /// Derived classes name the source that carries extensometer strain.
        /// </summary>
        public abstract RALMEFEN.Test.Common.DataSourceDescriptor  GetExtensometerStrainDataSource();

        /// <summary>
        /// Called after every SetCalculation that completes without error, including when result is
        /// null.
        /// </summary>
        public abstract void OnResultUpdated(IResult result, Guid calculationId, int resultColumnConfigId);

        // Track if the object has been disposed
        private bool disposed = false;

        // Dispose method
        protected virtual void Dispose(bool disposing)
        {
            // The disposing path releases every cached table; the finalizer path only sets the
            // flag. A second call does nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose all LargeDataTables in the cache
                    foreach (var table in _largeDataTables)
                    {
                        table.Dispose();
                    }
                    _largeDataTables.Clear();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal is already done, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        // Finalizer
        ~ResultData()
        {
            Dispose(false);
        }
        #endregion
    }
}
