/*
 * Stores and reads everything a force test needs in an SQLite database: test definitions, setup
 * limits, records, readings, results, pre-test questions, graph, report and export settings,
 * annotations and attached data sources. Almost every write follows one pattern on the inherited
 * _dbManager: CreateParameters(n) clears and sizes the parameter set, AddParameters fills it by
 * index, and one command from FTConstants runs with it. Inserts that others refer to return their
 * new row id by a LastRowId scalar read straight after the insert. Setup pieces must therefore be
 * saved before the rows that point at them: start limit, stop limit, break detector and auto zero
 * before SaveTestSetup, the test before its records. Upserts try the UPDATE first and run the
 * INSERT with the same parameters only when no row was touched. UpdateDB migrates an older schema
 * step by step inside one transaction.
 */
using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.DataAccess;
using AltaRo.Framework.Utilities;
using ForceTestResults;
using Newtonsoft.Json;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.DeviceAgent.Common;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;
using RALMEFEN.Test.Creation;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// This class acts as the data source for the force test
    /// </summary>
    public sealed class ForceTestDataSource : DataSource
    {
        #region constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public ForceTestDataSource() : base()
        {

        }

        /// <summary>
        /// Passes the database file name to the base DataSource; the default constructor above
        /// leaves the choice to the base.
        /// </summary>
        public ForceTestDataSource(string fileName) : base(fileName)
        {

        }

        #endregion constructors

        /// <summary>
        /// Exposes CURRENTVERSION, the same value UpdateVersion writes into the version table at
        /// the end of a migration.
        /// </summary>
        public string CurrentVersion { get { return CURRENTVERSION; } }

        #region Test Storage
        //Save/Update Operations
        internal DataTable LoadTests()
        {
            // Returns the whole result of FTConstants.SelectTests as a DataTable; no filtering
            // happens here.
            return ExecuteDBMethod(FTConstants.SelectTests);
        }

        /// <summary>
        /// Reads the stored run view layout blob of one test, written earlier by
        /// UpdateRunViewLayout.
        /// </summary>
        internal byte[] GetRunViewLayout(int testId)
        {
            // testId is formatted straight into the query text, so the lookup runs without
            // parameters.
            var dt = ExecuteDBMethod(string.Format(FTConstants.SelectTestRunViewLayout, testId));

            // Expects at least one row for testId; a DBNull in the first column means no layout
            // was ever saved and gives null instead of an empty array.
            if(dt.Rows[0][0] != DBNull.Value)
            {
                return (byte[])dt.Rows[0][0];
            }

            return null;
        }

        /// <summary>
        /// Appends one reading row to a test record; reading.Load goes to the Force column and
        /// reading.Extension to Length.
        /// </summary>
        internal void SaveTestReading(Int32 testRecordID, IGaugeReading reading)
        {
            // Five slots are created fresh each call, so values from an earlier command on
            // _dbManager never leak into this insert.
            _dbManager.CreateParameters(5);
            _dbManager.AddParameters(0, "@TestRecordID", testRecordID);
            _dbManager.AddParameters(1, "@Time", reading.Time);
            _dbManager.AddParameters(2, "@Force", reading.Load);
            _dbManager.AddParameters(3, "@Length", reading.Extension);
            _dbManager.AddParameters(4, "@Torque", reading.Torque);

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.InsertTestReading);
        }

        /// <summary>
        /// Computes the next auto zero id on the client side instead of letting the database assign
        /// one.
        /// </summary>
        internal int GetNewAutoZeroId()
        {
            var dt = ExecuteDBMethod(string.Format(FTConstants.SelectLastAutoZero));

            // An empty table gives 1; if the last stored AutoZeroID is 7 the result is 8.
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["AutoZeroID"]) + 1 : 1;
        }

        /// <summary>
        /// Writes one row per (data source, option) pair, all under the same autoZero.ID, which
        /// must already be set, for example from GetNewAutoZeroId; an empty list writes nothing.
        /// </summary>
        internal void SaveAutoZero(AutoZero autoZero)
        {
            foreach (var autoZeroDataSource in autoZero.AutoZeroDataSources)
            {
                // The parameter set is rebuilt on each pass so every row gets its own source and
                // option values.
                _dbManager.CreateParameters(3);
                _dbManager.AddParameters(0, "@AutoZeroID", autoZero.ID);
                // Both parts of the tuple are stored as their integer enum values, so reordering
                // those enums would change the meaning of stored rows.
                _dbManager.AddParameters(1, "@Source", (int)autoZeroDataSource.Item1.QuantityType);
                _dbManager.AddParameters(2, "@Option", (int)autoZeroDataSource.Item2);

                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveAutoZero);
            }
        }

        /// <summary>
        /// Inserts a start limit and returns its new row id, which SaveTestSetup later stores
        /// through StartLimit.ID.
        /// </summary>
        internal int SaveStartLimit(StartLimit limit)
        {
            _dbManager.CreateParameters(5);
            // Booleans are written as 1 or 0; LimitType is always 0 here.
            _dbManager.AddParameters(0, "@Enabled", limit.IsEnabled ? 1 : 0);
            _dbManager.AddParameters(1, "@LimitType", 0);
            // The amount is split into its numeric value and its unit symbol so it can be rebuilt
            // in the same unit when read back.
            _dbManager.AddParameters(2, "@LimitValue", limit.LimitValue.Value);
            _dbManager.AddParameters(3, "@Unit", limit.LimitValue.Unit.Symbol);
            _dbManager.AddParameters(4, "@Speed", limit.Speed);

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveStartLimit);
            // The row id must be read right after the insert; any other insert in between would
            // return that row's id instead.
            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Same layout as SaveStartLimit without the speed column; the returned id ends up in the
        /// setup through StopLimit.ID.
        /// </summary>
        internal int SaveStopLimit(StopLimit limit)
        {
            _dbManager.CreateParameters(4);
            _dbManager.AddParameters(0, "@Enabled", limit.IsEnabled ? 1 : 0);
            _dbManager.AddParameters(1, "@LimitType", 0);
            _dbManager.AddParameters(2, "@LimitValue", limit.LimitValue.Value);
            _dbManager.AddParameters(3, "@Unit", limit.LimitValue.Unit.Symbol);

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveStopLimit);

            //SELECT LAST_INSERT_ROWID(); This line returns the exact rowid, as simple as that.  
            //https://system.data.sqlite.org/index.html/artifact/162d3b9256c68216
            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Inserts the break detector settings and returns the new row id for the setup's
        /// BreakDetectorID.
        /// </summary>
        internal int SaveDetector(BreakDetector breakDetector)
        {

            _dbManager.CreateParameters(7);
            _dbManager.AddParameters(0, "@Enabled", breakDetector.IsEnabled ? 1 : 0);
            // The change type is stored by its enum name text, so renaming an enum member changes
            // what later reads must match.
            _dbManager.AddParameters(1, "@BreakDetectorType", breakDetector.ChangeType.ToString());
            // Threshold is stored as the activation force, with its unit symbol in the next slot.
            _dbManager.AddParameters(2, "@ActivationForce", breakDetector.Threshold.Value);
            _dbManager.AddParameters(3, "@ActivationForceUnit", breakDetector.Threshold.Unit.Symbol);
            _dbManager.AddParameters(4, "@BreakForce", breakDetector.ChangeValue.Value);
            _dbManager.AddParameters(5, "@BreakForceUnit", breakDetector.ChangeValue.Unit);
            _dbManager.AddParameters(6, "@UseGaugeBreak", breakDetector.UseGaugeBreak);


            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveDetectorLimit);

            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Inserts the setup row of a test, linking the limit, detector and auto zero rows that
        /// must already have been saved, and returns its row id.
        /// </summary>
        internal int SaveTestSetup(long testId, TestSetupParams testSetupParams)
        {
            _dbManager.CreateParameters(13);
            _dbManager.AddParameters(0, "@AutoReturn", testSetupParams.AutoReturn);
            _dbManager.AddParameters(1, "@DataRate", testSetupParams.DataRate);
            // The Unit column is always written empty.
            _dbManager.AddParameters(2, "@Unit", string.Empty);
            _dbManager.AddParameters(3, "@FilterOption", testSetupParams.Filter.Option);
            _dbManager.AddParameters(4, "@FilterValue", testSetupParams.Filter.Value);
            // These four ids are read from the nested objects, so they are only meaningful after
            // SaveStartLimit, SaveStopLimit, SaveDetector and SaveAutoZero have run and their ids
            // were assigned.
            _dbManager.AddParameters(5, "@StartLimitID", testSetupParams.StartLimit.ID);
            _dbManager.AddParameters(6, "@StopLimitID", testSetupParams.StopLimit.ID);
            _dbManager.AddParameters(7, "@BreakDetectorID", testSetupParams.BreakDetector.ID);
            _dbManager.AddParameters(8, "@AutoZeroID", testSetupParams.AutoZero.ID);
            // HasVariableData() is stored as 1 or 0.
            _dbManager.AddParameters(9, "@IsVariableSampleInfo", testSetupParams.HasVariableData() ? 1 : 0);
            _dbManager.AddParameters(10, "@TestID", testId);
            // The sample info slots hold the one extra figure of the setup type: specimen width
            // for peel, sledge weight for friction.
            if (testSetupParams is PeelTestSetupParams peelTestSetupParams)
            {
                _dbManager.AddParameters(11, "SampleInfoValue", peelTestSetupParams.SpecimenWidth.Value);
                _dbManager.AddParameters(12, "SampleInfoUnit", peelTestSetupParams.SpecimenWidth.Unit.Symbol);
            }
            else if (testSetupParams is FrictionTestSetupParams frictionTestSetupParams)
            {
                _dbManager.AddParameters(11, "SampleInfoValue", frictionTestSetupParams.SledgeWeight.Value);
                _dbManager.AddParameters(12, "SampleInfoUnit", frictionTestSetupParams.SledgeWeight.Unit.Symbol);
            }
            else
            {
                // Any other setup type stores 0.0 with the None unit symbol so both slots are
                // always filled.
                _dbManager.AddParameters(11, "SampleInfoValue", 0.0);
                _dbManager.AddParameters(12, "SampleInfoUnit", TypedUnits.Unit.None.Symbol);
            }

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveTestSetup);

            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Inserts the test header row and returns the new test id used by records, data sources,
        /// questions and settings.
        /// </summary>
        internal int SaveTestInfo(GeneralInfo generalInfo, Test test, string testType)
        {
            _dbManager.CreateParameters(8);
            _dbManager.AddParameters(0, "@TestName", generalInfo.Name);
            _dbManager.AddParameters(1, "@TestType", testType);
            // Dates are stored as DateTime tick counts in text form; UpdateLastUsedDate writes the
            // same format.
            _dbManager.AddParameters(2, "@CreatedDate", test.CreatedOn.Ticks.ToString());
            // A new test starts with its last used date equal to its creation date.
            _dbManager.AddParameters(3, "@LastUsedDate", test.CreatedOn.Ticks.ToString());
            _dbManager.AddParameters(4, "@Direction", test.Direction.ToString());
            _dbManager.AddParameters(5, "@Description", generalInfo.Description);
            _dbManager.AddParameters(6, "@Icon", generalInfo.Icon);
            _dbManager.AddParameters(7, "@IsTemplate", test.IsTemplate ? 1 : 0);

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveTestInfo);

            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Inserts one record (one run) of a test and returns its row id; testID is the test header
        /// row, while the record's own TestID becomes its sequence number within the test.
        /// </summary>
        internal int SaveTestRecord(TestRecord testRecord, int testID, int testSetupID, bool rememberAnswer)
        {
            _dbManager.CreateParameters(10);
            _dbManager.AddParameters(0, "@SequenceNo", testRecord.TestID);
            _dbManager.AddParameters(1, "@CreatedDate", testRecord.CreatedOn.Ticks.ToString());
            _dbManager.AddParameters(2, "@TestID", testID);
            _dbManager.AddParameters(3, "@ColorID", testRecord.Color.ToString());
            _dbManager.AddParameters(4, "@GraphThickness", testRecord.Thickness);
            // A null dash array stores null rather than an empty string.
            _dbManager.AddParameters(5, "@LineStyle", testRecord.LineDashArray?.ToString());
            _dbManager.AddParameters(6, "@TestSetupParamID", testSetupID);
            _dbManager.AddParameters(7, "@GaugeID", testRecord.GaugeId);
            _dbManager.AddParameters(8, "@RememberAnswer", rememberAnswer);
            _dbManager.AddParameters(9, "@SampleInfo", testRecord.SampleInfo);

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveTestRecord);

            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Stores which data sources a test uses, one insert per descriptor; an empty array writes
        /// nothing.
        /// </summary>
        internal void SaveTestDataSources(Int32 testID, DataSourceDescriptor[] dataSources)
        {
            foreach (var dataSource in dataSources)
            {
                _dbManager.CreateParameters(3);
                _dbManager.AddParameters(0, "@TestID", testID);
                _dbManager.AddParameters(1, "@Type", dataSource.Type);
                _dbManager.AddParameters(2, "@Quantity", dataSource.QuantityType);

                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveTestDataSources);
            }

        }

        /// <summary>
        /// The Get and Load readers below all format their key into the query text and return the
        /// raw DataTable for the caller to map.
        /// </summary>
        internal DataTable GetTestDataSources(long TestID)
        {
            string query = string.Format(FTConstants.SelectTestDataSources, TestID);
            return ExecuteDBMethod(query);
        }

        internal DataTable GetTestRecords(long TestID)
        {
            string query = string.Format(FTConstants.SelectTestRecords, TestID);
            return ExecuteDBMethod(query);
        }

        internal DataTable LoadTestSetupParams(long TestID)
        {
            string query = string.Format(FTConstants.SelectTestSetupParams, TestID);
            return ExecuteDBMethod(query);
        }

        internal DataTable GetAutoZero(int id)
        {
            string query = string.Format(FTConstants.SelectAutoZero, id);
            return ExecuteDBMethod(query);
        }

        internal DataTable GetStartLimit(int startLimitID)
        {
            string query = string.Format(FTConstants.SelectStartLimit, startLimitID);
            return ExecuteDBMethod(query);
        }

        internal DataTable GetStopLimit(int stopLimitID)
        {
            string query = string.Format(FTConstants.SelectStopLimit, stopLimitID);
            return ExecuteDBMethod(query);
        }

        internal DataTable GetBreakDetectorLimit(int breakDetectorId)
        {
            string query = string.Format(FTConstants.SelectDetectortLimit, breakDetectorId);
            return ExecuteDBMethod(query);
        }

        /// <summary>
        /// Inserts a pre-test question for a test and returns its row id, which the record links
        /// and answers refer to.
        /// </summary>
        internal int SavePreTestQuestion(PreTestQuestion preTestQuestion, int testID)
        {
            _dbManager.CreateParameters(3);
            _dbManager.AddParameters(0, "@Question", preTestQuestion.Question);
            // The answer data type is kept as its enum name.
            _dbManager.AddParameters(1, "@AnswerType", preTestQuestion.AnswerDataType.ToString());
            _dbManager.AddParameters(2, "@TestID", testID);

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SavePreTestQuestion);

            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Deletes every question link of one record within a test, so a caller can write the set
        /// again with SaveRecordPretestQuestionLink.
        /// </summary>
        internal void RemoveRecordPretestQuestionLink(int testId, int testRecordId)
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.RemoveTestRecordPreTestQuestionLink, testId, testRecordId));
        }

        internal void SaveRecordPretestQuestionLink(int testId, int testRecordId, int questionId)
        {
            _dbManager.CreateParameters(3);
            _dbManager.AddParameters(0, "@TestID", testId);
            _dbManager.AddParameters(1, "@TestRecordID", testRecordId);
            _dbManager.AddParameters(2, "@PretestQuestionID", questionId);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveTestRecordPreTestQuestionLink);
        }

        /// <summary>
        /// Stores the answer text for one question of one record; the question is identified by
        /// preTestAnswer.Question.QuestionID, so the question must have been saved first.
        /// </summary>
        internal void SavePreTestAnswer(PreTestAnswer preTestAnswer, int TestRowID)
        {
            _dbManager.CreateParameters(3);
            _dbManager.AddParameters(0, "@TestRecordID", TestRowID);
            _dbManager.AddParameters(1, "@PretestQuestionID", preTestAnswer.Question.QuestionID);
            _dbManager.AddParameters(2, "@Answer", preTestAnswer.Answer.ToString());
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SavePretestAnswer);
        }

        /// <summary>
        /// Inserts the selection of a result for a test and returns its row id, used as
        /// selectedResultId by property and config writes.
        /// </summary>
        internal int SaveSelectedResults(Guid guid, string name, int? dependencyResultRefId, int testID)
        {
            _dbManager.CreateParameters(4);
            _dbManager.AddParameters(0, "@GUID", guid.ToString());
            _dbManager.AddParameters(1, "@Name", name);
            _dbManager.AddParameters(2, "@TestID", testID);
            // A null dependency is passed through as is; UpdateSelectedResult can set it later
            // once the dependency row exists.
            _dbManager.AddParameters(3, "@Dependency", dependencyResultRefId);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveSelectedResult);

            //SELECT LAST_INSERT_ROWID(); This line returns the exact rowid, as simple as that.  
            //https://system.data.sqlite.org/index.html/artifact/162d3b9256c68216
            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Sets the dependency of an existing selection after both selections have row ids.
        /// </summary>
        internal void UpdateSelectedResult(int id, int dependencyResultRefId)
        {
            _dbManager.CreateParameters(2);
            _dbManager.AddParameters(0, "@ID", id);
            _dbManager.AddParameters(1, "@Dependency", dependencyResultRefId);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateDependencySelectedResult);
        }

        /// <summary>
        /// Writes one row per property that has a value, keyed by the property key; properties
        /// whose value is null get no row at all.
        /// </summary>
        internal void SaveResultProperties(IResult result, int selectedResultId)
        {
            foreach (var property in result.Properties)
            {
                if (property.Value.Value != null)
                {
                    _dbManager.CreateParameters(3);
                    _dbManager.AddParameters(0, "@SelectedResultId", selectedResultId);
                    _dbManager.AddParameters(1, "@PropertyId", property.Key);
                    // The value is stored as its ToString text.
                    _dbManager.AddParameters(2, "@Property", property.Value.Value?.ToString());
                    _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveResultProperty);
                }
            }
        }

        /// <summary>
        /// Inserts a result column configuration with limits and calculation range, then writes its
        /// new row id back into resultConfig.ResultColumnConfigID.
        /// </summary>
        internal void SaveResultConfig(ResultValueConfig resultConfig, string guid, int selectedResultID)
        {
            _dbManager.CreateParameters(25);
            _dbManager.AddParameters(0, "@DisplayName", resultConfig.GivenName);
            _dbManager.AddParameters(1, "@UniqueName", resultConfig.UniqueName);
            _dbManager.AddParameters(2, "@GUID", guid);
            _dbManager.AddParameters(3, "@DisplayUnit", resultConfig.DisplayUnit);
            _dbManager.AddParameters(4, "@PrecisionFormat", resultConfig.Precision.Format);
            _dbManager.AddParameters(5, "@PrecisionValue", resultConfig.Precision.Value);
            _dbManager.AddParameters(6, "@ShowOnGraph", resultConfig.ShowOnGraph);
            _dbManager.AddParameters(7, "@IsVisible", resultConfig.IsVisible);
            _dbManager.AddParameters(8, "@Unit", resultConfig.Unit);
            _dbManager.AddParameters(9, "@SelectedResultID", selectedResultID);
            _dbManager.AddParameters(10, "@LimitType", resultConfig.LimitType.ToString());
            // Only the columns of the chosen limit kind are filled and the others set to DBNull,
            // so a row never mixes nominal and range values.
            switch (resultConfig.LimitType)
            {
                case EResultLimit.Nominal:
                    // With LimitType Nominal the Limit object must be a ResultNominalLimit; any
                    // other type makes the as-cast null and the access throws.
                    _dbManager.AddParameters(11, "@LimitValue", (resultConfig.Limit as ResultNominalLimit).Value.Value);
                    _dbManager.AddParameters(12, "@LimitValueUnit", (resultConfig.Limit as ResultNominalLimit).Value.Unit.Symbol);
                    _dbManager.AddParameters(13, "@LimitPercentageValue", (resultConfig.Limit as ResultNominalLimit).Percentage);
                    _dbManager.AddParameters(14, "@LimitStartValue", DBNull.Value);
                    _dbManager.AddParameters(15, "@LimitStartUnit", DBNull.Value);
                    _dbManager.AddParameters(16, "@LimitEndValue", DBNull.Value);
                    _dbManager.AddParameters(17, "@LimitEndUnit", DBNull.Value);
                    break;

                case EResultLimit.Range:
                    _dbManager.AddParameters(11, "@LimitValue", DBNull.Value);
                    _dbManager.AddParameters(12, "@LimitValueUnit", DBNull.Value);
                    _dbManager.AddParameters(13, "@LimitPercentageValue", DBNull.Value);
                    // With LimitType Range the Limit object must be a RangeLimit for the same
                    // reason.
                    _dbManager.AddParameters(14, "@LimitStartValue", (resultConfig.Limit as RangeLimit).Start.Value);
                    _dbManager.AddParameters(15, "@LimitStartUnit", (resultConfig.Limit as RangeLimit).Start.Unit.Symbol);
                    _dbManager.AddParameters(16, "@LimitEndValue", (resultConfig.Limit as RangeLimit).End.Value);
                    _dbManager.AddParameters(17, "@LimitEndUnit", (resultConfig.Limit as RangeLimit).End.Unit.Symbol);
                    break;

                default:
                    _dbManager.AddParameters(11, "@LimitValue", DBNull.Value);
                    _dbManager.AddParameters(12, "@LimitValueUnit", DBNull.Value);
                    _dbManager.AddParameters(13, "@LimitPercentageValue", DBNull.Value);
                    _dbManager.AddParameters(14, "@LimitStartValue", DBNull.Value);
                    _dbManager.AddParameters(15, "@LimitStartUnit", DBNull.Value);
                    _dbManager.AddParameters(16, "@LimitEndValue", DBNull.Value);
                    _dbManager.AddParameters(17, "@LimitEndUnit", DBNull.Value);
                    break;
            }
            // The calculation range is always written, enabled or not, together with its colour as
            // text.
            _dbManager.AddParameters(18, "@RangeEnabled", resultConfig.CalculationRange.IsEnabled);
            _dbManager.AddParameters(19, "@RangeShowGraph", resultConfig.CalculationRange.ShowOnGraph);
            _dbManager.AddParameters(20, "@RangeStart", resultConfig.CalculationRange.Start.Value);
            _dbManager.AddParameters(21, "@RangeStartUnit", resultConfig.CalculationRange.Start.Unit.Symbol);
            _dbManager.AddParameters(22, "@RangeEnd", resultConfig.CalculationRange.End.Value);
            _dbManager.AddParameters(23, "@RangeEndUnit", resultConfig.CalculationRange.End.Unit.Symbol);
            _dbManager.AddParameters(24, "@Color", resultConfig.CalculationRange.Color.ToString());

            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveResultColumnConfig);

            // UpdateResultConfig and SaveCalculatedResult rely on this id being set on the config.
            resultConfig.ResultColumnConfigID = Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
        }

        /// <summary>
        /// Counts the rows the query returns, so the whole result set is loaded just to count it.
        /// </summary>
        internal int GetTestRecordsCount(Int32 testID)
        {
            var dt = ExecuteDBMethod(string.Format(FTConstants.GetTestRecordsCount, testID));
            return dt.Rows.Count;
        }

        /// <summary>
        /// Unlike GetTestRecordsCount, the count comes from one scalar query.
        /// </summary>
        internal int GetReadingsCount(Int32 testRecordId)
        {
            return Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, string.Format(FTConstants.GetReadingsCount, testRecordId)));
        }

        /// <summary>
        /// Returns true only when the tolerance query counts zero rows for the given column and
        /// bounds.
        /// </summary>
        internal bool InToleranceRange(int testRecordId, string dataColumn, double min, double max)
        {
            bool retVal = false;
            try
            {
                // InvariantCulture keeps a dot as decimal separator, so a min of 1.5 is written as
                // 1.5 and not 1,5 under a comma culture; dataColumn is inserted into the query as
                // text.
                var count = Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, string.Format(CultureInfo.InvariantCulture, FTConstants.ToleranceCheckQuery, testRecordId, dataColumn, min, max)));
                retVal = count == 0;
            }
            catch (Exception exp)
            {
                // Any failure is logged and gives false, the same answer as a failed tolerance
                // check.
                _logger.Error(exp, $"Error occured while querying the Tolerance range for {testRecordId} - {dataColumn} - BETWEEN {min} AND {max}");
            }
            return retVal;
        }

        /// <summary>
        /// Inserts one calculated value for a record; calcResult.ResultColumnConfigID must point at
        /// the saved column configuration.
        /// </summary>
        internal void SaveCalculatedResult(CalculatedResult calcResult, int recordID)
        {
            _dbManager.CreateParameters(4);
            _dbManager.AddParameters(0, "@TestRecordID", recordID);
            // The value is narrowed to single precision, so 12.3456789 is stored as about
            // 12.34568.
            _dbManager.AddParameters(1, "@ResultValue", Convert.ToSingle(calcResult.ResultValue));
            _dbManager.AddParameters(2, "@Interval", calcResult.TimeValue);
            _dbManager.AddParameters(3, "@ColumnConfigID", calcResult.ResultColumnConfigID);

            // A failed insert is logged and reported through RaygunService but not rethrown, so
            // the caller goes on without the row.
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveCalculatedResult);
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while saving the calculated result");
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Returns the column config id for a result GUID within a selection, or 0 when none
        /// exists.
        /// </summary>
        internal int GetResultColumnConfigID(string resultGUID, int selectedResultID)
        {
            var retVal = 0;

            var dt = ExecuteDBMethod(string.Format(FTConstants.GetResultColumnConfigID, resultGUID, selectedResultID));
            if (dt.Rows.Count > 0)
            {
                retVal = Convert.ToInt32(dt.Rows[0][0].ToString());
            }
            return retVal;
        }

        internal void RemoveSelectedResult(Guid guid, int testID)
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.RemoveSelectedResult, guid.ToString(), testID));
        }

        /// <summary>
        /// Removes all stored properties of a selection, the rows written by SaveResultProperties.
        /// </summary>
        internal void RemoveResultProperty(int selectedResultId)
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.RemoveResultProperty, selectedResultId));
        }

        internal DataTable LoadPretestQuestions(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetPretestQuestions, testID));
        }

        internal DataTable GetSelectedResults(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetSelectedResults, testID));
        }

        internal DataTable LoadPretestQuestionsForRecord(int testId, int testRecordId)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetPretestQuestionsForRecord, testId, testRecordId));
        }

        internal DataTable LoadTestReading(Int32 rowID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetTestReadings, rowID));
        }
        /// <summary>
        /// Fetches readings of a record at a given time value; both keys go into the query text.
        /// </summary>
        internal DataTable GetTimedTestReading(Int32 rowID, int time)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetTimedTestReading, rowID, time));
        }

        internal DataTable GetResultConfiguration(int selectedResultID, string guid)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetResultConfiguration, selectedResultID, guid));
        }

        internal DataTable GetResultProperties(int selectedResultID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetResultProperties, selectedResultID));
        }

        /// <summary>
        /// Looks up a data source by serial and model number; returns whether a row exists and on a
        /// hit also sets attachedDataSource.Id.
        /// </summary>
        internal bool GetDataSourceInfo(AttachedDataSourceDescriptor attachedDataSource,out bool liveEnabled,out bool isReadingSource)
        {
            var retVal = false;
            // These defaults are what the caller sees when no row exists or the query fails: live
            // on, not a reading source.
            liveEnabled = true;
            isReadingSource = false;

            try
            {
                var dt = ExecuteDBMethod(string.Format(FTConstants.GetDataSourceInfo, attachedDataSource.SNo, attachedDataSource.Model));
                retVal = dt.Rows.Count > 0;
                if (retVal)
                {
                    // Flags are stored as integers, and any positive value counts as true.
                    liveEnabled = Convert.ToInt32(dt.Rows[0]["Live"]) > 0;
                    isReadingSource = Convert.ToInt32(dt.Rows[0]["ReadingSource"]) > 0;
                    // Id is copied only when it parses as an integer; otherwise the descriptor
                    // keeps its previous Id.
                    if (int.TryParse(dt.Rows[0]["Id"].ToString(),out var id) )
                    {
                        attachedDataSource.Id = id;
                        _logger.Error("Id is retrieved for the datasource");
                    }
                    else
                    {
                        _logger.Error("Could not retrieve the id for the datasource");
                    }
                }

            }
            catch(Exception exp)
            {
                // Failures are logged and leave the return value false, which UpdateDataSourceInfo
                // then reads as a row to insert.
                _logger.Debug(exp, "Error occured while getting DataSourceInfo details");
            }

            return retVal;
        }

        /// <summary>
        /// Returns null instead of throwing when the query fails, so callers must check for null.
        /// </summary>
        internal DataTable GetDataSourceInfo(int id)
        {
            try
            {
                return ExecuteDBMethod(string.Format(FTConstants.GetDataSourceInfoOnId, id));
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while getting DataSourceInfo details on Id");
            }
            return null;
        }

        /// <summary>
        /// Returns the selection row id for a result GUID in a test, or 0 when there is none.
        /// </summary>
        internal int GetSelectedResultID(string resultGUID, int testID)
        {
            var retVal = 0;

            var dt = ExecuteDBMethod(string.Format(FTConstants.GetSelectedResultID, resultGUID, testID));
            if (dt.Rows.Count > 0)
            {
                retVal = Convert.ToInt32(dt.Rows[0][0].ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Reads all calculated values stored for one record.
        /// </summary>
        internal DataTable GetCalculatedResults(int recordID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetCalculatedResults, recordID));
        }

        /// <summary>
        /// Upsert of a test's report setup: the UPDATE runs first and the INSERT only when it
        /// touched no row.
        /// </summary>
        internal void SaveReportSetup(ReportSetupParams reportSetupParams, int testID)
        {
            _dbManager.CreateParameters(4);
            _dbManager.AddParameters(0, "@TestID", testID);
            _dbManager.AddParameters(1, "@ExportType", reportSetupParams.ExportType.ToString());
            _dbManager.AddParameters(2, "@UseDefaultTemplate", reportSetupParams.UseDefaultTemplate);
            _dbManager.AddParameters(3, "@CustomReportTemplate", reportSetupParams.CustomReportTemplate);

            // The same four parameters serve both commands because CreateParameters is not called
            // again; on the first save of a test the update affects 0 rows and the insert runs,
            // later saves only update.
            if (_dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateReportSetup) < 1)
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveReportSetup);
            }
        }

        /// <summary>
        /// Adds one result GUID to the results shown in the report of a test.
        /// </summary>
        internal void SaveSelectedResultForReport(int testID, string guid)
        {
            _dbManager.CreateParameters(2);
            _dbManager.AddParameters(0, "@TestID", testID);
            _dbManager.AddParameters(1, "@GUID", guid);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveSelectedResultForReport);
        }

        internal DataTable GetReportSetup(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetReportSetup, testID));
        }

        internal DataTable GetSelectedResultForReport(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetSelectedResultForReport, testID));
        }

        /// <summary>
        /// Deletes by ID through the report setup result link command.
        /// </summary>
        internal void DeleteReportSetup(int ID)
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.DeleteReportSetupResultLink, ID));
        }

        /// <summary>
        /// Persists serial port settings of a gauge for a test; a null device or any other device
        /// type writes nothing.
        /// </summary>
        internal void SaveGaugeCommSettings(GaugeDevice gaugeDevice, int testID)
        {
            if (gaugeDevice != null)
            {
                if (gaugeDevice is SerialPortGaugeDevice serialPortGaugeDevice)
                {
                    _dbManager.CreateParameters(10);
                    // Serial devices are flagged with 1 and the access code is always stored
                    // empty.
                    _dbManager.AddParameters(0, "@IsSerialPortType", 1);
                    _dbManager.AddParameters(1, "@BaudRate", serialPortGaugeDevice.Baudrate);
                    _dbManager.AddParameters(2, "@Parity", serialPortGaugeDevice.Parity.ToString());
                    _dbManager.AddParameters(3, "@StopBits", serialPortGaugeDevice.StopBits.ToString());
                    _dbManager.AddParameters(4, "@DataBits", serialPortGaugeDevice.DataBits);
                    _dbManager.AddParameters(5, "@Handshake", serialPortGaugeDevice.Handshake);
                    _dbManager.AddParameters(6, "@DeviceName", gaugeDevice.DeviceName);
                    _dbManager.AddParameters(7, "@Address", gaugeDevice.Address);
                    _dbManager.AddParameters(8, "@AccessCode", string.Empty);
                    _dbManager.AddParameters(9, "@TestID", testID);

                    // Upsert: the insert runs only when no existing row for the test was updated.
                    if (_dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateGaugeCommSettings) < 1)
                    {
                        _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveGaugeCommSettings);
                    }
                }

            }
        }

        internal DataTable GetGaugeCommSettings(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetGaugeCommSettings, testID));
        }

        /// <summary>
        /// Saves one graph axis with its title and both grid settings; isXAxis picks the X or Y
        /// axis tables.
        /// </summary>
        internal void SaveAxisSettings(GraphAxis graphAxis, int testID, bool isXAxis)
        {
            _dbManager.CreateParameters(22);
            _dbManager.AddParameters(0, "@TestID", testID);
            _dbManager.AddParameters(1, "@Color", graphAxis.LineColor.ToString());
            _dbManager.AddParameters(2, "@RangeMax", graphAxis.Max);
            _dbManager.AddParameters(3, "@RangeMin", graphAxis.Min);
            _dbManager.AddParameters(4, "@IsAutoRange", graphAxis.IsAutoRange);
            _dbManager.AddParameters(5, "@IsVisible", graphAxis.IsVisible);
            _dbManager.AddParameters(6, "@Interval", graphAxis.Interval);
            _dbManager.AddParameters(7, "@IsAutoInterval", graphAxis.IsAutoInterval);
            _dbManager.AddParameters(8, "@LineWidth", graphAxis.LineWidth);
            _dbManager.AddParameters(9, "@Unit", graphAxis.UnitString);
            _dbManager.AddParameters(10, "@DataChannel", graphAxis.DataChannel.ToString());
            _dbManager.AddParameters(11, "@Title", graphAxis.Title.Title);
            _dbManager.AddParameters(12, "@TitleIncludeUnit", graphAxis.Title.IncludeUnit);
            _dbManager.AddParameters(13, "@TitleIncludeDataSource", graphAxis.Title.IncludeDataSource);
            _dbManager.AddParameters(14, "@MajorGridVisible", graphAxis.MajorGrid.IsVisible);
            _dbManager.AddParameters(15, "@MajorGridInterval", graphAxis.MajorGrid.Interval);
            _dbManager.AddParameters(16, "@MajorGridLineWidth", graphAxis.MajorGrid.LineWidth);
            _dbManager.AddParameters(17, "@MajorGridLineColor", graphAxis.MajorGrid.LineColor.ToString());
            _dbManager.AddParameters(18, "@MinorGridVisible", graphAxis.MinorGrid.IsVisible);
            _dbManager.AddParameters(19, "@MinorGridInterval", graphAxis.MinorGrid.Interval);
            _dbManager.AddParameters(20, "@MinorGridLineWidth", graphAxis.MinorGrid.LineWidth);
            _dbManager.AddParameters(21, "@MinorGridLineColor", graphAxis.MinorGrid.LineColor.ToString());

            try
            {
                // Every call waits half a second before writing.
                Thread.Sleep(500);
                // Each axis uses its own update-then-insert pair, so X and Y settings of the same
                // test never overwrite each other.
                if (isXAxis)
                {
                    if (_dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateGraphXAxis) < 1)
                    {
                        _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveGraphXAxis);
                    }
                }
                else
                {
                    if (_dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateGraphYAxis) < 1)
                    {
                        _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveGraphYAxis);
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while saving the graph parameters");
            }
        }

        /// <summary>
        /// Deletes the stored X or Y axis of a test, chosen by IsXAxis.
        /// </summary>
        internal void DeleteAxisSettings(int testID, bool IsXAxis)
        {
            if (IsXAxis)
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.DeleteGraphXAxis, testID));
            }
            else
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.DeleteGraphYAxis, testID));
            }
        }

        internal DataTable LoadXAxis(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetXAxisSettings, testID));
        }

        internal DataTable LoadYAxis(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetYAxisSettings, testID));
        }

        internal DataTable LoadAnnotations(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetAnnotations, testID));
        }

        /// <summary>
        /// Stores both peak registers and the extension at each peak on the record row picked by
        /// TestRowID.
        /// </summary>
        internal void SavePeakRegisters(TestRecord testRecord)
        {
            _dbManager.CreateParameters(4);
            // The negative direction peak goes to TPK and the positive direction peak to CPK; the
            // e-prefixed columns hold the extension at those peaks.
            _dbManager.AddParameters(0, "@TPK", testRecord.NegativeDirectionPeakRegister);
            _dbManager.AddParameters(1, "@CPK", testRecord.PositiveDirectionPeakRegister);
            _dbManager.AddParameters(2, "@eTPK", testRecord.ExtensionAtNegativeDirectionPeakRegister);
            _dbManager.AddParameters(3, "@eCPK", testRecord.ExtensionAtPositiveDirectionPeakRegister);

            try
            {
                // Failures are logged with both peak values, reported, and not rethrown.
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.SavePeakRegisters, testRecord.TestRowID));
            }
            catch (Exception exp)
            {
                _logger.Error(exp, $"Ërror occured while saving the peak registers with the values tpk-{testRecord.NegativeDirectionPeakRegister}, cpk-{testRecord.PositiveDirectionPeakRegister}");
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Stores the time at which a break was detected, or DBNull when no break was detected.
        /// </summary>
        internal void SaveBreak(TestRecord testRecord)
        {
            _dbManager.CreateParameters(1);
            if (testRecord.BreakDetectedValue == null)
            {
                _dbManager.AddParameters(0, "@BreakInterval", DBNull.Value);
            }
            else
            {
                _dbManager.AddParameters(0, "@BreakInterval", testRecord.BreakDetectedValue.Time);
            }

            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.SaveBreakInterval, testRecord.TestRowID));
        }

        /// <summary>
        /// Stores the record's limit value as text, or DBNull when it has none.
        /// </summary>
        internal void SaveLimitValue(TestRecord testRecord)
        {
            _dbManager.CreateParameters(1);
            if (testRecord.LimitValue == null)
            {
                _dbManager.AddParameters(0, "@LimitVal", DBNull.Value);

            }
            else
            {
                // InvariantCulture keeps the decimal point fixed, so 2.5 is stored as 2.5 whatever
                // the machine culture.
                _dbManager.AddParameters(0, "@LimitVal", testRecord.LimitValue.ToString(CultureInfo.InvariantCulture));
            }

            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.SaveLimitValue, testRecord.TestRowID));
        }

        /// <summary>
        /// Writes the status and stop reason by their enum names onto the record row.
        /// </summary>
        internal void UpdateTestStatus(TestRecord testRecord)
        {
            _dbManager.CreateParameters(2);
            _dbManager.AddParameters(0, "@TestStatus", testRecord.TestStatus.ToString());
            _dbManager.AddParameters(1, "@StopReason", testRecord.StopReason.ToString());

            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateTestStatus, testRecord.TestRowID));
        }

        /// <summary>
        /// Rewrites the colour, thickness and dash style of an existing record row, with the same
        /// fields SaveTestRecord stored.
        /// </summary>
        internal void UpdateTestGraphAppearance(TestRecord testRecord)
        {
            _dbManager.CreateParameters(3);
            _dbManager.AddParameters(0, "@ColorID", testRecord.Color.ToString());
            _dbManager.AddParameters(1, "@GraphThickness", testRecord.Thickness);
            _dbManager.AddParameters(2, "@LineStyle", testRecord.LineDashArray?.ToString());

            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateTestGraphAppearance, testRecord.TestRowID));
        }

        /// <summary>
        /// Stores the reading count on the record row so it can be read without counting readings.
        /// </summary>
        internal void UpdateReadingsCount(TestRecord testRecord, int readingsCount)
        {
            _dbManager.CreateParameters(1);
            _dbManager.AddParameters(0, "@ReadingsCount", readingsCount);
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateReadingsCount, testRecord.TestRowID));
        }

        /// <summary>
        /// Stores a pass or fail outcome: null stays null, true becomes 1, false becomes 0.
        /// </summary>
        internal void UpdateTestResult(TestRecord testRecord, bool? testResult)
        {
            try
            {
                _dbManager.CreateParameters(1);
                _dbManager.AddParameters(0, "@TestResult", testResult == null ? (object)null : (object)(testResult == true ? 1 : 0));
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateTestResult, testRecord.TestRowID));
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while updating the TestResult in db");
            }
        }

        /// <summary>
        /// Runs FTConstants.DeleteTest for the test id.
        /// </summary>
        internal void MarkAsDelete(int testID)
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.DeleteTest, testID));
        }

        /// <summary>
        /// The date is stored as its tick count in text form, matching SaveTestInfo.
        /// </summary>
        internal void UpdateLastUsedDate(int testID, DateTime date)
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.LastUsedDate, date.Ticks.ToString(), testID));
        }

        /// <summary>
        /// Stores the layout blob that GetRunViewLayout reads back.
        /// </summary>
        internal void UpdateRunViewLayout(int testId, byte[] layout)
        {
            _dbManager.CreateParameters(1);
            _dbManager.AddParameters(0, "@RunViewLayout", layout);
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateTestRunViewLayout, testId));
        }

        /// <summary>
        /// Returns true and the DBVersion text of the first row when the version table has a row;
        /// otherwise false and an empty string.
        /// </summary>
        internal bool VersionExist(out string version)
        {
            version = string.Empty;
            var dt = ExecuteDBMethod(FTConstants.CurrentVersion);
            if (dt.Rows.Count > 0)
            {
                version = dt.Rows[0]["DBVersion"].ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Migrates the schema from the stored version to the current one in a single transaction
        /// and returns whether it committed.
        /// </summary>
        internal bool UpdateDB(string version)
        {
            var retVal = false;
            EnableForeignKeyConstraint(false);
            try
            {
                _dbManager.BeginTransaction();

                // Each action at index i moves the schema from versionConstants[i] to the next
                // version, so both lists must stay the same length and in step when a migration is
                // added.
                List<Action> updateActions =
                [
                    UpdateTo102,
                    UpdateTo103,
                    UpdateTo104,
                    UpdateTo105,
                    UpdateTo106,
                    UpdateTo107,
                    UpdateTo108,
                    UpdateTo109,
                    UpdateTo110,
                    UpdateTo111,
                    UpdateTo112,
                    UpdateTo113,
                    UpdateTo114,
                    UpdateTo115,
                    UpdateTo116,
                    UpdateTo117,
                    UpdateTo118,
                    UpdateTo119,
                    UpdateTo120,
                    UpdateTo200,
                    UpdateTo201,
                    UpdateTo202,
                    UpdateTo203,
                    UpdateTo204,
                    UpdateTo205,
                    UpdateTo206,
                    UpdateTo207,
                    UpdateTo208,
                    UpdateTo209,
                    UpdateTo2010,
                    UpdateTo210,
                    UpdateTo211,
                    UpdateTo212
                ];

                List<string> versionConstants =
                [
                    "1.0.1",
                    "1.0.2",
                    "1.0.3",
                    "1.0.4",
                    "1.0.5",
                    "1.0.6",
                    "1.0.7",
                    "1.0.8",
                    "1.0.9",
                    "1.1.0",
                    "1.1.1",
                    "1.1.2",
                    "1.1.3",
                    "1.1.4",
                    "1.1.5",
                    "1.1.6",
                    "1.1.7",
                    "1.1.8",
                    "1.1.9",
                    "1.2.0",
                    "2.0.0",
                    "2.0.1",
                    "2.0.2",
                    "2.0.3",
                    "2.0.4",
                    "2.0.5",
                    "2.0.6",
                    "2.0.7",
                    "2.0.8",
                    "2.0.9",
                    "2.0.10",
                    "2.1.0",
                    "2.1.1"
                ];

                // A stored 1.0.1 has index 0 and runs all 33 steps; a stored 2.0.9 has index 29
                // and runs UpdateTo2010, UpdateTo210, UpdateTo211 and UpdateTo212.
                int versionIndex = versionConstants.IndexOf(version);
                // A version not in the list gives index -1, the first call then throws, and the
                // whole update rolls back and returns false.
                for (int i = versionIndex; i < updateActions.Count; i++)
                {
                    // Steps that catch their own errors only log them, so the loop goes on; steps
                    // without a try block abort the update and roll everything back.
                    updateActions[i]();
                }

                // Views and indexes are rebuilt and the version row written only after all steps,
                // inside the same transaction.
                CreateViews();
                CreateIndexes();
                UpdateVersion();

                _dbManager.CommitTransaction();
                retVal = true;
            }
            catch (Exception exp)
            {
                // Only the message of the exception is logged here before the rollback.
                _logger.Error("Update DB failed with exception: " + exp.Message);
                _dbManager.RollbackTransaction();
            }
            EnableForeignKeyConstraint(true);

            return retVal;
        }

        /// <summary>
        /// Steps with an empty body keep their place in the list so the index mapping in UpdateDB
        /// stays correct.
        /// </summary>
        private void UpdateTo209()
        {
            ///Nothing found to be updated here.
        }

        /// <summary>
        /// Merges SelectedGauge into DataSourceInfo with foreign keys turned off; a failure is
        /// logged and UpdateDB continues with the next step.
        /// </summary>
        private void UpdateTo2010()
        {
            EnableForeignKeyConstraint(false);
            try
            {
                _dbManager.BeginTransaction();

                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.MergeSelectedGaugeToDataSourceInfo);

                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while merging the SelectedGauge to DataSourceInfo");
            }
            EnableForeignKeyConstraint(true);
        }

        /// <summary>
        /// Adds the extension-at-peak columns that SavePeakRegisters writes as eTPK and eCPK.
        /// </summary>
        private void UpdateTo210()
        {
            try
            {

                _dbManager.BeginTransaction();

                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestRecordToAddExtensionPeakResults);

                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while adding eCPK and eTPK");
            }

        }

        private void UpdateTo211()
        {
            ///Nothing found to be updated here.
        }

        private void UpdateTo212()
        {
            ///Nothing found to be updated here.
        }

        /// <summary>
        /// All three column additions share one try block, so if the first fails the other two are
        /// skipped and only the error is logged.
        /// </summary>
        private void UpdateTo208()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestSetupParamsToIncludeIsVariableSampleInfo);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestRecordToAddSampleInfo);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterColumnConfigToAddColorInfo);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while adding the SampleInfo to TestRecords table");
            }
        }

        /// <summary>
        /// Adds a text colour column for annotations, the value SaveAnnotation writes from
        /// annotation.Foreground.
        /// </summary>
        private void UpdateTo207()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterAnnotationsToAddTextColor);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while adding the TextColor to Annotation table");
            }
        }

        /// <summary>
        /// Adds the stop reason column that UpdateTestStatus writes.
        /// </summary>
        private void UpdateTo206()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestRecordsToAddStopReason);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while adding the Stop Reason to TestRecord table");
            }
        }

        /// <summary>
        /// Adds the run view layout column used by UpdateRunViewLayout and GetRunViewLayout.
        /// </summary>
        private void UpdateTo205()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestsToAddRunViewLayout);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while adding the RunViewLayout to Tests table");
            }
        }

        /// <summary>
        /// Adds the record line style and the annotation limit-to-measurement column in one block;
        /// an error stops both.
        /// </summary>
        private void UpdateTo204()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddLineStyle);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterAnnotationsToAddLimitToMeasurement);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while adding the LineStyle to TestRecord table");
            }
        }

        /// <summary>
        /// Adds the filter option column of the test setup, written by SaveTestSetup from
        /// Filter.Option.
        /// </summary>
        private void UpdateTo203()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestSetupParamsToIncludeFilterOption);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while creating Result Properties table to support version 2.0.0");
            }
        }

        /// <summary>
        /// Adds the auto return column of the test setup.
        /// </summary>
        private void UpdateTo202()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestSetupParamsToIncludeAutoReturn);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while altering the test setup parameters to include auto rertun. version 2.0.2");
            }
        }

        /// <summary>
        /// Adds the dependency column of selected results, set by SaveSelectedResults and
        /// UpdateSelectedResult.
        /// </summary>
        private void UpdateTo201()
        {
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterSelecetedResultsToIncludeDependency);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while altering the SelectedResults table to include dependncy result - Support version 2.0.1");
            }
        }

        /// <summary>
        /// Renames tempTable to actualTable only when the temp table exists and the real one does
        /// not; with both present, or no temp table, nothing happens.
        /// </summary>
        private void VerifyAndAlterTable(string tempTable, string actualTable)
        {
            if (HasTable(tempTable) && !HasTable(actualTable))
            {
                try
                {
                    _logger.Debug($"{tempTable} table found but not {actualTable}. Renaming it...");
                    // Table names are joined into the statement as text, so only the fixed names
                    // passed by UpdateTo120 reach it.
                    _dbManager.ExecuteNonQuery(CommandType.Text, "ALTER TABLE " + tempTable + " RENAME TO " + actualTable);
                    _logger.Debug($"Renaming {tempTable} to {actualTable} is completed...");
                }
                catch (Exception exp)
                {
                    _logger.Error(exp, "Error occurred while renaming " + tempTable + " to " + actualTable);
                }
            }
        }

        /// <summary>
        /// Creates the result property, data source info, auto zero and test data source tables and
        /// extends existing tables, all in one try block, so a failure skips the statements after
        /// it.
        /// </summary>
        private void UpdateTo200()
        {
            try
            {

                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateResultPropertyTable);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateDataSourceInfoTable);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateAutoZero);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestDataSourcesTable);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestSetupParamsToIncludeAutoZeroID);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterTestReadingToIncludeDataSource);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterStartLimitToIncludeSpeed);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.RenameColumnConfigTimeRangeColumns);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while creating Result Properties table to support version 2.0.0");
            }
        }

        /// <summary>
        /// Recovers ReportSetup and Annotations where only their Temp copies are left.
        /// </summary>
        private void UpdateTo120()
        {
            VerifyAndAlterTable("ReportSetupTemp", "ReportSetup");
            VerifyAndAlterTable("AnnotationsTemp", "Annotations");
        }

        /// <summary>
        /// Runs one fixed update on result GUIDs; a failure is logged and the migration continues.
        /// </summary>
        private void UpdateTo119()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateMaxMinResultGuid);
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while updating view to support version 1.1.9");
            }
        }
        /// <summary>
        /// Empties the unit conversion table first because UpdateUnitConversionTable only fills it
        /// when it has zero rows.
        /// </summary>
        private void UpdateTo118()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.ClearUnitConversionTable);
                UpdateUnitConversionTable();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occurred while updating view to support version 1.1.8");
            }

        }

        private void UpdateTo117()
        {

        }

        /// <summary>
        /// Changes the annotation created column with foreign keys off; errors are logged and not
        /// rethrown.
        /// </summary>
        private void UpdateTo116()
        {
            EnableForeignKeyConstraint(false);
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterAnnotationsCreatedType);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while upgrading the db to 1.1.6");
            }
            EnableForeignKeyConstraint(true);
        }

        private void UpdateTo115()
        {

        }

        /// <summary>
        /// Creates UnitConversionTable, which CreateViews checks for, and sets the default test
        /// result on existing rows.
        /// </summary>
        private void UpdateTo114()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateUnitConversionTable);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateTestResultForAllWithDefault);
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while creating UnitConversionTables in version 1.1.4");
            }
        }

        private void UpdateTo113()
        {

        }

        /// <summary>
        /// Changes the annotation test id column with foreign keys off; errors are logged and not
        /// rethrown.
        /// </summary>
        private void UpdateTo112()
        {
            EnableForeignKeyConstraint(false);
            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AlterAnnotationsTestIdType);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while upgrading the db to 1.1.2");
            }
            EnableForeignKeyConstraint(true);

        }

        /// <summary>
        /// Replaces the report setup table with foreign keys off; errors are logged and not
        /// rethrown.
        /// </summary>
        private void UpdateTo111()
        {
            EnableForeignKeyConstraint(false);

            try
            {
                _dbManager.BeginTransaction();
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.ReplaceReportSetup);
                _dbManager.CommitTransaction();
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while upgrading the db to 1.1.1");
            }
            EnableForeignKeyConstraint(true);
        }

        private void UpdateTo110()
        {

        }

        /// <summary>
        /// Adds the ReadingsCount column and fills it for existing records; UpdateReadingsCount
        /// maintains it afterwards.
        /// </summary>
        private void UpdateTo109()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddReadingsCount);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.FillReadingsCount);
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while adding ReadingsCount column and filling it");
            }
        }

        /// <summary>
        /// Creating the annotation table is outside the try block, so its failure aborts UpdateDB;
        /// a failure adding the graph thickness column is taken to mean the column already exists.
        /// </summary>
        private void UpdateTo108()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateAnnotation);
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddGraphThickness);
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Ignoring the query " + FTConstants.AddGraphThickness + " by assuming that changes already done");
            }
        }

        /// <summary>
        /// Adds the UseGaugeBreak column that SaveDetector writes; errors are logged and not
        /// rethrown.
        /// </summary>
        private void UpdateTo107()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddUseGaugeBreak);
            }
            catch(Exception exp)
            {
                _logger.Error(exp, "Error occured while upgrading the db to 1.0.7");
            }
        }

        /// <summary>
        /// Rebuilds the calculated results table in four steps whose order matters: the existing
        /// table is renamed, the new one created, the data copied from the renamed table, and that
        /// table dropped last; any failure aborts UpdateDB.
        /// </summary>
        private void UpdateTo106()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.RenameCalculatedResults);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateCalculatedResults);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.InsertDataIntoCalculatedResults);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.DropCalculatedResultsTemp);
        }

        /// <summary>
        /// Adds the remember answer column written by SaveTestRecord; a failure aborts the whole
        /// migration.
        /// </summary>
        private void UpdateTo105()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddRememberAnswer);
        }

        /// <summary>
        /// Runs FTConstants.AddAllResults with no error handling, so a failure rolls back the whole
        /// migration.
        /// </summary>
        private void UpdateTo104()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddAllResults);
        }

        /// <summary>
        /// Adds the two auto export columns written by SaveDataExportSetup.
        /// </summary>
        private void UpdateTo103()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddAutoExportResult);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddAutoExportStatistics);
        }

        /// <summary>
        /// Creates the export setup table used by SaveDataExportSetup and GetDataExportSetup.
        /// </summary>
        private void UpdateTo102()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateExportSetup);
        }

        /// <summary>
        /// Records CURRENTVERSION as the database version; a failure is logged and reported but
        /// does not stop UpdateDB from committing.
        /// </summary>
        private void UpdateVersion()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.InsertVersion, CURRENTVERSION));
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while updating the DB Version to 2.1.2");
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Checks sqlite_master for a table with this exact name; any error gives false.
        /// </summary>
        private bool HasTable(string tableName)
        {
            bool doesTableExist = false;
            try
            {
                // The name is joined into the query as text, so names containing a single quote
                // would break the statement.
                string queryTestTable = "SELECT* FROM sqlite_master WHERE name = '" + tableName + "' and type = 'table'";
                var dt = ExecuteDBMethod(queryTestTable);
                doesTableExist = dt.Rows.Count > 0;
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while checking IF EXISTS UnitConversionTable");
            }
            return doesTableExist;
        }

        /// <summary>
        /// Switches SQLite foreign key enforcement for the connection; errors are only logged, so
        /// the setting may stay as it was.
        /// </summary>
        private void EnableForeignKeyConstraint(bool enable)
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, "PRAGMA foreign_keys=" + (enable ? "on" : "off") + ";");
            }
            catch (Exception exp)
            {
                _logger.Error(exp, $"Error occured while setting foreign_keys to {enable}");
            }
        }

        /// <summary>
        /// Skips building views on a database that has no UnitConversionTable yet; UpdateTo114
        /// creates that table.
        /// </summary>
        public override void CreateViews()
        {
            if (HasTable("UnitConversionTable"))
            {
                base.CreateViews();
            }
        }

        /// <summary>
        /// Rewrites one stored property of a selection as JSON text; a null value writes nothing.
        /// </summary>
        internal void UpdateResultProperties(IResultProperty resultProperty, int propertyId, int selectedResultId)
        {
            if (resultProperty.Value != null)
            {
                _dbManager.CreateParameters(1);
                _dbManager.AddParameters(0, "@Property", JsonConvert.SerializeObject(resultProperty.Value));

                try
                {
                    // Waits 200 ms before every update of a property.
                    Thread.Sleep(200);
                    _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateResultProperty, propertyId, selectedResultId));
                }
                catch (Exception exp)
                {
                    _logger.Error(exp, "Error occured while updating the result properties");
                    RaygunService.SendInBackground(exp);
                }
            }
        }

        /// <summary>
        /// Upsert of a data source keyed by serial and model number: existing rows get only their
        /// Live and ReadingSource flags changed, new rows are inserted with all fields.
        /// </summary>
        internal void UpdateDataSourceInfo(AttachedDataSourceDescriptor attachedDataSource, bool isLiveEnabled, bool isReadingSource)
        {
            try
            {
                // This lookup also sets attachedDataSource.Id when the row exists; the flags it
                // returns are discarded because the new ones are passed in.
                if (GetDataSourceInfo(attachedDataSource,out _,out _))
                {
                    _logger.Debug("Update DataSourceInfo...");
                    _dbManager.CreateParameters(2);
                    _dbManager.AddParameters(0, "@Live", isLiveEnabled);
                    _dbManager.AddParameters(1, "@ReadingSource", isReadingSource);
                    _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateDataSourceInfo, attachedDataSource.SNo, attachedDataSource.Model));
                }
                else
                {
                    _logger.Debug("Saving DataSourceInfo...");
                    // Name, numbers, quantity and type are only written on insert; later calls
                    // never change them.
                    _dbManager.CreateParameters(7);
                    _dbManager.AddParameters(0, "@Name", attachedDataSource.Name);
                    _dbManager.AddParameters(1, "@SNo", attachedDataSource.SNo);
                    _dbManager.AddParameters(2, "@MNo", attachedDataSource.Model);
                    _dbManager.AddParameters(3, "@Quantity", attachedDataSource.DataSource.QuantityType);
                    _dbManager.AddParameters(4, "@Type", attachedDataSource.DataSource.Type);
                    _dbManager.AddParameters(5, "@Live", isLiveEnabled);
                    _dbManager.AddParameters(6, "@ReadingSource", isReadingSource);
                    _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.SaveDataSourceInfo);

                    //SELECT LAST_INSERT_ROWID(); This line returns the exact rowid, as simple as that.  
                    //https://system.data.sqlite.org/index.html/artifact/162d3b9256c68216
                    var lastInsertedId = _dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId);
                    // The new row id is parsed from its text; if parsing fails, the descriptor
                    // keeps its old Id and an error is logged.
                    if (int.TryParse(lastInsertedId.ToString(),out var id))
                    {
                        attachedDataSource.Id = id;
                    }
                    else
                    {
                        _logger.Error("Could not retrieve last inserted id for the datasource");
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while updating the DataSource Info");
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Rewrites a saved result column configuration identified by its ResultColumnConfigID;
        /// GUID, unique name and selection cannot change here.
        /// </summary>
        internal void UpdateResultConfig(ResultValueConfig resultConfig)
        {
            // Slots follow SaveResultConfig but sit three places earlier because those three
            // fields are left out.
            _dbManager.CreateParameters(22);
            _dbManager.AddParameters(0, "@DisplayName", resultConfig.GivenName);
            _dbManager.AddParameters(1, "@DisplayUnit", resultConfig.DisplayUnit);
            _dbManager.AddParameters(2, "@PrecisionFormat", resultConfig.Precision.Format);
            _dbManager.AddParameters(3, "@PrecisionValue", resultConfig.Precision.Value);
            _dbManager.AddParameters(4, "@ShowOnGraph", resultConfig.ShowOnGraph);
            _dbManager.AddParameters(5, "@IsVisible", resultConfig.IsVisible);
            _dbManager.AddParameters(6, "@Unit", resultConfig.Unit);
            _dbManager.AddParameters(7, "@LimitType", resultConfig.LimitType.ToString());
            // As in SaveResultConfig, only the columns of the chosen limit kind get values and the
            // Limit object must match LimitType.
            switch (resultConfig.LimitType)
            {
                case EResultLimit.Nominal:
                    _dbManager.AddParameters(8, "@LimitValue", (resultConfig.Limit as ResultNominalLimit).Value.Value);
                    _dbManager.AddParameters(9, "@LimitValueUnit", (resultConfig.Limit as ResultNominalLimit).Value.Unit.Symbol);
                    _dbManager.AddParameters(10, "@LimitPercentageValue", (resultConfig.Limit as ResultNominalLimit).Percentage);
                    _dbManager.AddParameters(11, "@LimitStartValue", DBNull.Value);
                    _dbManager.AddParameters(12, "@LimitStartUnit", DBNull.Value);
                    _dbManager.AddParameters(13, "@LimitEndValue", DBNull.Value);
                    _dbManager.AddParameters(14, "@LimitEndUnit", DBNull.Value);
                    break;
                case EResultLimit.Range:
                    _dbManager.AddParameters(8, "@LimitValue", DBNull.Value);
                    _dbManager.AddParameters(9, "@LimitValueUnit", DBNull.Value);
                    _dbManager.AddParameters(10, "@LimitPercentageValue", DBNull.Value);
                    _dbManager.AddParameters(11, "@LimitStartValue", (resultConfig.Limit as RangeLimit).Start.Value);
                    _dbManager.AddParameters(12, "@LimitStartUnit", (resultConfig.Limit as RangeLimit).Start.Unit.Symbol);
                    _dbManager.AddParameters(13, "@LimitEndValue", (resultConfig.Limit as RangeLimit).End.Value);
                    _dbManager.AddParameters(14, "@LimitEndUnit", (resultConfig.Limit as RangeLimit).End.Unit.Symbol);
                    break;
                default:
                    _dbManager.AddParameters(8, "@LimitValue", DBNull.Value);
                    _dbManager.AddParameters(9, "@LimitValueUnit", DBNull.Value);
                    _dbManager.AddParameters(10, "@LimitPercentageValue", DBNull.Value);
                    _dbManager.AddParameters(11, "@LimitStartValue", DBNull.Value);
                    _dbManager.AddParameters(12, "@LimitStartUnit", DBNull.Value);
                    _dbManager.AddParameters(13, "@LimitEndValue", DBNull.Value);
                    _dbManager.AddParameters(14, "@LimitEndUnit", DBNull.Value);
                    break;
            }

            _dbManager.AddParameters(15, "@RangeEnabled", resultConfig.CalculationRange.IsEnabled);
            _dbManager.AddParameters(16, "@RangeShowGraph", resultConfig.CalculationRange.ShowOnGraph);
            _dbManager.AddParameters(17, "@RangeStart", resultConfig.CalculationRange.Start.Value);
            _dbManager.AddParameters(18, "@RangeStartUnit", resultConfig.CalculationRange.Start.Unit.Symbol);
            _dbManager.AddParameters(19, "@RangeEnd", resultConfig.CalculationRange.End.Value);
            _dbManager.AddParameters(20, "@RangeEndUnit", resultConfig.CalculationRange.End.Unit.Symbol);
            _dbManager.AddParameters(21, "@Color", resultConfig.CalculationRange.Color);

            try
            {
                // Waits 200 ms before the update; failures are logged and reported, not rethrown.
                Thread.Sleep(200);
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateResultColumnConfig, resultConfig.ResultColumnConfigID));
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while updating the result configuration");
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Stores the record's user comment as a byte blob on the record row picked by testRowID.
        /// </summary>
        internal void SaveTestRecordNote(byte[] note, int testRowID)
        {
            _dbManager.CreateParameters(1);
            _dbManager.AddParameters(0, "@UserComment", note);
            _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateTestComment, testRowID));
        }

        /// <summary>
        /// Rewrites a calculated value of a record, matched by record row and column config id.
        /// </summary>
        internal void UpdateCalculatedResult(CalculatedResult calcResult, int TestRowID)
        {
            _dbManager.CreateParameters(2);
            // The value is narrowed to single precision and the time value converted to an integer
            // before storing.
            _dbManager.AddParameters(0, "@ResultValue", Convert.ToSingle(calcResult.ResultValue));
            _dbManager.AddParameters(1, "@Interval", Convert.ToInt32(calcResult.TimeValue));

            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, string.Format(FTConstants.UpdateCalculatedResult, TestRowID, calcResult.ResultColumnConfigID));
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Error occured while updating the calculated result for " + calcResult.ColumnConfig?.UniqueName);
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Returns the id of the calculated value for a record and column, or 0 when none exists.
        /// </summary>
        internal int GetCalculatedResultID(int TestRowID, int columnConfigID)
        {
            var retVal = 0;

            var dt = ExecuteDBMethod(string.Format(FTConstants.GetCalculatedResultID, TestRowID, columnConfigID));
            if (dt.Rows.Count > 0)
            {
                retVal = Convert.ToInt32(dt.Rows[0][0].ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Reads the value of the ds quantity at a given interval of a test; NaN means no row was
        /// found.
        /// </summary>
        internal float GetBreakDetectorValue(int testID, int interval, EQuantity ds)
        {
            var retVal = float.NaN;

            // ds is formatted by its enum name into the query text.
            var dt = ExecuteDBMethod(string.Format(FTConstants.GetBreakDetectedValue, ds, testID, interval));
            if (dt.Rows.Count > 0)
            {
                // A row whose value does not parse, such as DBNull, leaves retVal at 0 rather than
                // NaN, because TryParse sets its out value to 0 on failure.
                float.TryParse(dt.Rows[0][0].ToString(), out retVal);
            }

            return retVal;
        }

        internal DataTable GetPretestAnswer(int testRowId, int questionID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetPretestAnswer, testRowId, questionID));
        }

        /// <summary>
        /// Upsert of the data export setup of a test; IsAllTestRecord is always stored as true.
        /// </summary>
        internal void SaveDataExportSetup(DataExportSetupParams dataExportSetupParams, int testID)
        {
            _dbManager.CreateParameters(7);
            _dbManager.AddParameters(0, "@AutoExport", dataExportSetupParams.IsAutoExport);
            _dbManager.AddParameters(1, "@AutoExportResults", dataExportSetupParams.IsAutoExportResults);
            _dbManager.AddParameters(2, "@AutoExportStatistics", dataExportSetupParams.IsAutoExportStatistics);
            _dbManager.AddParameters(3, "@IsAllTestRecord", true);
            _dbManager.AddParameters(4, "@ExportType", dataExportSetupParams.ExportType.ToString());
            _dbManager.AddParameters(5, "@Separator", dataExportSetupParams.Separator);
            _dbManager.AddParameters(6, "@TestID", testID);

            if (_dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateDataExportSetup) < 1)
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.InsertDataExportSetup);
            }
        }

        /// <summary>
        /// Inserts or updates one annotation; a positive UniqueId means the row exists and is
        /// updated, otherwise the new row id becomes its UniqueId.
        /// </summary>
        internal void SaveAnnotation(IAnnotationModel annotation, EAnnotation type)
        {
            _dbManager.CreateParameters(17);
            _dbManager.AddParameters(0, "@TestID", annotation.TestID);
            // The linked records are stored as one CSV text of their TestID sequence numbers, not
            // of their row ids.
            _dbManager.AddParameters(1, "@TestRecordID", SerializationHelper.ToCsv<int>(annotation.TestRecords?.Select(p => p.TestID)));
            _dbManager.AddParameters(2, "@Created", annotation.CreatedAt.ToString());
            _dbManager.AddParameters(3, "@Name", annotation.Name);
            _dbManager.AddParameters(4, "@Type", ((int)type).ToString());
            // Thickness only exists on line annotations; all other kinds store DBNull.
            _dbManager.AddParameters(5, "@Thickness", (object)(annotation as LineAnnotationModelBase)?.Thickness ?? DBNull.Value);
            _dbManager.AddParameters(6, "@DisplayName", annotation.Text);
            _dbManager.AddParameters(7, "@Color", annotation.Background.ToString());
            _dbManager.AddParameters(8, "@TextColor", annotation.Foreground.ToString());
            _dbManager.AddParameters(9, "@Editable", annotation.IsEditable ? 1 : 0);
            _dbManager.AddParameters(10, "@Coordinates", annotation.CoordinatesToString());
            _dbManager.AddParameters(11, "@ShowValues", annotation.ShowValues ? 1 : 0);
            _dbManager.AddParameters(12, "@IsUserDefined", annotation.IsUserDefined ? 1 : 0);
            _dbManager.AddParameters(13, "@XUnit", annotation.XQuantityInfo?.UnitSymbol);
            _dbManager.AddParameters(14, "@YUnit", annotation.YQuantityInfo?.UnitSymbol);
            _dbManager.AddParameters(15, "@LimitToMeasurement", annotation.LimitToMeasurement);

            try
            {
                // Waits half a second before writing.
                Thread.Sleep(500);

                if (annotation.UniqueId > 0)
                {
                    // Slot 16 is filled only for updates, so the insert command runs with that
                    // slot left empty.
                    _dbManager.AddParameters(16, "@ID", annotation.UniqueId);
                    _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.UpdateAnnotation);
                }
                else
                {
                    // After the insert the new row id is written back, which needs the model to be
                    // an AnnotationModel.
                    _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.AddAnnotation);

                    (annotation as AnnotationModel).UniqueId = Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.LastRowId));
                }
            }
            catch (Exception exp)
            {
                // Failures are logged with the id and type and reported but not rethrown.
                _logger.Error($"Error occured while update/inserting the annotation {annotation.UniqueId}:{type}");
                RaygunService.SendInBackground(exp);
            }
        }

        /// <summary>
        /// Deletes an annotation by test id, creation text and name; single quotes in the name are
        /// doubled, so it's becomes it''s inside the SQL literal.
        /// </summary>
        internal void RemoveAnnotation(IAnnotationModel annotation) => _dbManager.ExecuteNonQuery(
            CommandType.Text, string.Format(FTConstants.RemoveAnnotation, annotation.TestID, annotation.CreatedAt, annotation.Name?.Replace("'", "''")));

        /// <summary>
        /// Fills the unit conversion table once: when it already has rows, nothing happens.
        /// </summary>
        internal void UpdateUnitConversionTable()
        {
            try
            {
                var rowCount = Convert.ToInt32(_dbManager.ExecuteScalar(CommandType.Text, FTConstants.UnitConversionRowCount));
                if (rowCount == 0)
                {
                    _dbManager.BeginTransaction();

                    // Runs over the enum values from 1 upward, skipping 0, and casts each index to
                    // EQuantity, which assumes the members are numbered without gaps.
                    for (int index = 1; index < Enum.GetValues(typeof(EQuantity)).Length; index++)
                    {
                        EQuantity quantity = (EQuantity)index;

                        // Every row of a quantity is stored next to that quantity's default base
                        // unit.
                        TypedUnits.Unit baseUnit = QuantityHelper.GetDefaultBaseUnit(quantity);

                        try
                        {
                            foreach (TypedUnits.Unit unit in UnitProvider.GetUnits(quantity))
                            {
                                _dbManager.CreateParameters(6);
                                _dbManager.AddParameters(0, "@Measurement", quantity.ToString());
                                _dbManager.AddParameters(1, "@BaseUnitType", baseUnit.Name);
                                _dbManager.AddParameters(2, "@BaseUnit", baseUnit.Symbol);
                                _dbManager.AddParameters(3, "@UnitType", unit.Name);
                                _dbManager.AddParameters(4, "@Unit", unit.Symbol);
                                // The factor is baseUnit.Factor / unit.Factor; with a base factor
                                // of 1 and a unit factor of 1000 the stored factor is 0.001.
                                _dbManager.AddParameters(5, "@ConversionFactor", baseUnit.Factor / unit.Factor);
                                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.InsertUnitConversion);
                            }
                        }
                        catch (Exception exp)
                        {
                            Console.WriteLine(exp);
                        }
                    }

                    _dbManager.CommitTransaction();
                }
            }
            catch (Exception exp)
            {
                _logger.Debug(exp, "Error occured while insert/updating the Unit Conversion Table");
                _dbManager.RollbackTransaction();
            }

        }

        internal DataTable GetDataExportSetup(int testID)
        {
            return ExecuteDBMethod(string.Format(FTConstants.GetDataExportSetup, testID));
        }

        /// <summary>
        /// Returns the max or min value from the matching query for a data source in a test, or 0
        /// when there is no row or the value does not parse.
        /// </summary>
        internal float GetTestReadingMinMax(int testID, DataSourceDescriptor dataSource, bool max)
        {
            var retVal = 0.0;

            // max picks MaxTimeOfTest, otherwise MinTimeOfTest; the quantity type is formatted
            // into the query by its enum name.
            var dt = ExecuteDBMethod(string.Format(max ? FTConstants.MaxTimeOfTest : FTConstants.MinTimeOfTest, dataSource.QuantityType, testID));
            if (dt.Rows.Count > 0)
            {
                double.TryParse(dt.Rows[0][0].ToString(), out retVal);
            }

            return Convert.ToSingle(retVal);
        }

        /// <summary>
        /// Maps a start and end amount measured in one quantity to the matching values of another
        /// quantity from the stored readings of a test.
        /// </summary>
        internal bool ConvertResultRangeLimit(int testID, TypedUnits.Amount start, TypedUnits.Amount end, EQuantity source, EQuantity convertTo, out TypedUnits.Amount convertedStart,
            out TypedUnits.Amount convertedEnd)
        {
            // Both outputs stay null whenever false is returned.
            convertedStart = convertedEnd = null;
            var retVal = false;

            // Both bounds are converted to the base unit of source so they compare with the stored
            // readings.
            var convertedStartSource = start.ConvertedTo(BaseUnits.GetBaseUnit(source));
            var convertedEndSource = end.ConvertedTo(BaseUnits.GetBaseUnit(source));
            // Reversed bounds are swapped for the query, so a start of 50 and an end of 10 search
            // from 10 to 50.
            var swapValues = convertedStartSource > convertedEndSource;
            // Bounds use InvariantCulture so the decimal point stays a dot in the query text.
            var dt = ExecuteDBMethod(string.Format(FTConstants.RangeQuery,
                convertTo, testID, source, !swapValues ? convertedStartSource.Value.ToString(CultureInfo.InvariantCulture) : convertedEndSource.Value.ToString(CultureInfo.InvariantCulture), source, !swapValues ? convertedEndSource.Value.ToString(CultureInfo.InvariantCulture) : convertedStartSource.Value.ToString(CultureInfo.InvariantCulture)));
            // No row in the range means no conversion, and false is returned.
            if (dt.Rows.Count > 0)
            {
                var count = dt.Rows.Count;

                double firstValue, lastValue;
                // The first and last rows, in the order the query returns them, give the converted
                // start and end; a value that does not parse becomes 0.
                double.TryParse(dt.Rows[0][0].ToString(), out firstValue);
                // Results are expressed in the base unit of convertTo and narrowed to float.
                convertedStart = new((float)firstValue, BaseUnits.GetBaseUnit(convertTo));

                double.TryParse(dt.Rows[count - 1][0].ToString(), out lastValue);
                convertedEnd = new((float)lastValue, BaseUnits.GetBaseUnit(convertTo));

                retVal = true;
            }

            return retVal;
        }
        #endregion Test Storage
    }
}
