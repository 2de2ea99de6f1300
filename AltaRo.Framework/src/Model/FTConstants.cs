/*
 * Holds every SQL statement the data layer runs against an SQLite database, as static strings:
 * table and view definitions, inserts, selects, updates and schema migrations. Texts with @names
 * take bound command parameters. Texts with {0}-style placeholders must first be filled in by
 * composite formatting, so those values become part of the SQL text. The Save inserts return no
 * key, so LastRowId is read on the same connection to get each new id before the rows that refer
 * to it are saved. Migration texts rename a table to a Temp name, create it again and copy the
 * rows back, often as several statements in one string.
 */
namespace AltaRo.Framework.Model
{
    /// <summary>
    /// All members are static. Each expression-bodied property returns its SQL text on every read.
    /// MergeSelectedGaugeToDataSourceInfo builds its text anew on each read because it interpolates
    /// other members. The statements are written for SQLite: they use AUTOINCREMENT, LIMIT,
    /// sqlite_master, sqlite_sequence and last_insert_rowid().
    /// </summary>
    internal static class FTConstants
    {
        /// <summary>
        /// Returns the rowid of the most recent successful INSERT on the same connection. It must
        /// run on the connection that did the insert, before any other insert there. This is how
        /// the id of a new Tests, StartLimit, StopLimit, BreakDetector, TestSetupParams or
        /// TestRecords row is obtained for the rows that refer to it.
        /// </summary>
        public static string LastRowId => "Select last_insert_rowid()";

        /// <summary>
        /// Template and normal tests are told apart by IsTemplate, which SaveTestInfo writes. A row
        /// whose IsTemplate is NULL matches neither this query nor the next one. Unlike
        /// SelectTests, neither query looks at IsDeleted.
        /// </summary>
        public static string SelectTemplateTests => "SELECT * FROM Tests WHERE IsTemplate = 1";

        public static string SelectNormalTests => "SELECT * FROM Tests WHERE IsTemplate = 0";

        /// <summary>
        /// SaveTestInfo does not write IsDeleted, so new tests hold NULL there. The IS NULL branch
        /// keeps them listed until DeleteTest sets the flag to 1.
        /// </summary>
        public static string SelectTests => "SELECT * FROM Tests WHERE IsDeleted = 0 OR IsDeleted IS NULL ";

        /// <summary>
        /// {0} is the TestID. The layout is a BLOB written by UpdateTestRunViewLayout, and it is
        /// NULL for a test whose layout was never saved.
        /// </summary>
        public static string SelectTestRunViewLayout => "SELECT RunViewLayout FROM Tests WHERE TestID = {0}";

        /// <summary>
        /// Ends with the comparison operator and no value, so a TestRecordID must be appended to
        /// the text before it runs. GetTestReadings is the same query with a {0} placeholder
        /// instead.
        /// </summary>
        public static string SearchTestReading => "SELECT * FROM TestReading WHERE TestRecordID =  ";

        /// <summary>
        /// Stores one row per sample. The table has no key column, so the readings of a record are
        /// found only through TestRecordID and Time.
        /// </summary>
        public static string InsertTestReading => @"INSERT INTO [TestReading] ([TestRecordID], [Time], [Force], [Length], [Torque])
                         VALUES (@TestRecordID, @Time, @Force, @Length, @Torque)";

        /// <summary>
        /// AutoZeroID is supplied by the caller because AutoZero has no auto-numbered key. The pair
        /// (AutoZeroID, Source) must be unique, so saving the same id and source twice fails with a
        /// constraint error. Several rows with one AutoZeroID and different Source values are
        /// allowed.
        /// </summary>
        public static string SaveAutoZero => @"INSERT INTO [AutoZero] (AutoZeroID, Source, Option)
                         VALUES (@AutoZeroID, @Source, @Option)";
        /// <summary>
        /// Start limit, stop limit and break detector settings each live in their own auto-numbered
        /// table. After one is saved, its new id is read with LastRowId and passed to SaveTestSetup
        /// as StartLimitID, StopLimitID or BreakDetectorID.
        /// </summary>
        public static string SaveStartLimit => @"INSERT INTO [StartLimit] (Enabled, LimitType, LimitValue, Unit, Speed)
                         VALUES (@Enabled, @LimitType, @LimitValue, @Unit, @Speed)";

        public static string SaveStopLimit => @"INSERT INTO [StopLimit] (Enabled, LimitType, LimitValue, Unit)
                         VALUES (@Enabled, @LimitType, @LimitValue, @Unit)";

        /// <summary>
        /// UseGaugeBreak is added to older tables by AddUseGaugeBreak, so such databases must be
        /// migrated before this insert can run.
        /// </summary>
        public static string SaveDetectorLimit => @"INSERT INTO [BreakDetector] (Enabled, BreakDetectorType, ActivationForce, ActivationForceUnit, BreakForce, BreakForceUnit, UseGaugeBreak)
                         VALUES (@Enabled, @BreakDetectorType, @ActivationForce, @ActivationForceUnit, @BreakForce, @BreakForceUnit, @UseGaugeBreak)";

        /// <summary>
        /// StartLimitID, StopLimitID, BreakDetectorID and TestID are declared foreign keys, so
        /// while foreign keys are enforced the referenced rows must already be saved. AutoZeroID
        /// has no declared key, but the TestRunInfo view joins on it, and a setup without a
        /// matching AutoZero row is missing from that view. ReadingMode is not written and stays
        /// NULL.
        /// </summary>
        public static string SaveTestSetup => @"INSERT INTO [TestSetupParams] (AutoReturn, DataRate, Unit, FilterOption, FilterValue, AutoZeroID, StartLimitID, StopLimitID,BreakDetectorID, SampleInfoValue, SampleInfoUnit, IsVariableSampleInfo, TestID)
                         VALUES (@AutoReturn, @DataRate, @Unit, @FilterOption, @FilterValue, @AutoZeroID, @StartLimitID, @StopLimitID, @BreakDetectorID, @SampleInfoValue, @SampleInfoUnit, @IsVariableSampleInfo, @TestID)";

        /// <summary>
        /// Writes no IsDeleted, XAxisID, YAxisID or RunViewLayout, so those stay NULL until other
        /// statements set them. The new TestID comes from LastRowId.
        /// </summary>
        public static string SaveTestInfo => @"INSERT INTO [Tests] (TestName, TestType, CreatedDate, LastUsedDate, Direction, Description, Icon, IsTemplate)
                         VALUES (@TestName, @TestType, @CreatedDate, @LastUsedDate, @Direction, @Description, @Icon, @IsTemplate)";

        /// <summary>
        /// Each data source row is tied to a test through TestID, with Type and Quantity stored as
        /// integers.
        /// </summary>
        public static string SaveTestDataSources => @"INSERT INTO [TestDataSources](TestID, [Type], Quantity)
                         VALUES (@TestID, @Type, @Quantity)";

        /// <summary>
        /// TestSetupParamID links the record to the setup used for the run, and GaugeID links it to
        /// a DataSourceInfo row. Peak values, status, result, comment, limit and reading count are
        /// not set here; the TestRecords UPDATE statements further down fill them in.
        /// </summary>
        public static string SaveTestRecord => @"INSERT INTO [TestRecords](SequenceNo, CreatedDate, TestID, ColorID, GraphThickness, LineStyle, TestSetupParamID, GaugeID, RememberAnswer, SampleInfo)
                         VALUES (@SequenceNo, @CreatedDate, @TestID, @ColorID, @GraphThickness, @LineStyle, @TestSetupParamID, @GaugeID, @RememberAnswer, @SampleInfo)";

        /// <summary>
        /// The selects with a trailing id note work the same way: the caller formats the id named
        /// there into {0}.
        /// </summary>
        public static string SelectTestDataSources => "SELECT * FROM TestDataSources WHERE TestID = {0}"; //testID

        public static string SelectTestRecords => "SELECT * FROM TestRecords WHERE TestID = {0}"; //testID

        public static string SelectTestSetupParams => "SELECT * FROM TestSetupParams WHERE TestID = {0}"; //testID
        /// <summary>
        /// Picks the AutoZero row with the highest AutoZeroID. If that id has several rows with
        /// different Source values, the query does not fix which one comes back. An empty table
        /// gives no row.
        /// </summary>
        public static string SelectLastAutoZero => "SELECT * FROM AutoZero ORDER BY AutoZeroID DESC LIMIT 1";
        public static string SelectAutoZero => "SELECT * FROM AutoZero WHERE AutoZeroID = {0}"; //AutoZeroID
        public static string SelectStartLimit => "SELECT * FROM StartLimit WHERE StartLimitID = {0}"; //StartLimitID

        public static string SelectStopLimit => "SELECT * FROM StopLimit WHERE StopLimitID = {0}"; //StopLimitID

        /// <summary>
        /// The value formatted into {0} is the BreakDetectorID stored in a TestSetupParams row.
        /// </summary>
        public static string SelectDetectortLimit => "SELECT * FROM BreakDetector WHERE BreakDetectorID = {0}"; //BreakDetectorID

        /// <summary>
        /// The table is created as PretestQuestions. SQLite matches table names without regard to
        /// case, so PreTestQuestions here names the same table.
        /// </summary>
        public static string SavePreTestQuestion => @"INSERT INTO [PreTestQuestions](Question, AnswerType, TestID)
                         VALUES (@Question, @AnswerType, @TestID)";

        /// <summary>
        /// {0} is the TestID and {1} the TestRecordID. Removes all question links of one record.
        /// The link table has no unique key to stop duplicates, so replacing a record's links means
        /// deleting with this first and then inserting each current link with
        /// SaveTestRecordPreTestQuestionLink.
        /// </summary>
        public static string RemoveTestRecordPreTestQuestionLink => "DELETE FROM TestRecordPretestQuestionLink WHERE TestID={0} AND TestRecordID={1};";

        public static string SaveTestRecordPreTestQuestionLink => @"INSERT INTO TestRecordPretestQuestionLink(TestID, TestRecordID, PretestQuestionID)
                         VALUES (@TestID, @TestRecordID, @PretestQuestionID)";

        /// <summary>
        /// Answers have no key of their own, and the table does not stop a second answer for the
        /// same record and question pair. GetPretestAnswer looks a pair up.
        /// </summary>
        public static string SavePretestAnswer => @"INSERT INTO [PretestAnswers](TestRecordID, PretestQuestionID, Answer)
                         VALUES (@TestRecordID, @PretestQuestionID, @Answer)";

        /// <summary>
        /// {0} is the TestRecordID and {1} the PretestQuestionID. More than one row can match.
        /// </summary>
        public static string GetPretestAnswer => "SELECT * FROM PretestAnswers WHERE TestRecordID = {0} AND PretestQuestionID = {1}";

        /// <summary>
        /// GUID names the kind of result, and the auto-numbered ID names the row for one test.
        /// GetSelectedResultID turns a GUID and TestID back into that ID, which ColumnConfig and
        /// ResultProperty rows refer to.
        /// </summary>
        public static string SaveSelectedResult => @"INSERT INTO [SelectedResults](GUID, Name, TestID, Dependency)
                         VALUES (@GUID, @Name, @TestID, @Dependency)";

        /// <summary>
        /// Changes Dependency through a bound parameter, finding the row by its ID rather than by
        /// GUID.
        /// </summary>
        public static string UpdateDependencySelectedResult => @"UPDATE [SelectedResults] SET Dependency=@Dependency where ID=@ID";

        /// <summary>
        /// ColumnConfigID is left out, so SQLite assigns it: a single INTEGER column declared
        /// PRIMARY KEY is the rowid. Without AUTOINCREMENT, a freed highest id can be handed out
        /// again. Color is listed, so a NULL bound for it is stored as NULL and the table default
        /// does not apply.
        /// </summary>
        public static string SaveResultColumnConfig => @"INSERT INTO [ColumnConfig](DisplayName, UniqueName, GUID, DisplayUnit, PrecisionFormat, PrecisionValue, ShowOnGraph, IsVisible, Unit, SelectedResultID,
                                     LimitType, LimitValue,LimitValueUnit,LimitPercentageValue,LimitStartValue,LimitStartUnit,LimitEndValue,LimitEndUnit,
                                     RangeEnabled,RangeShowGraph,RangeStart,RangeStartUnit,RangeEnd,RangeEndUnit, Color)
                         VALUES (@DisplayName, @UniqueName, @GUID, @DisplayUnit, @PrecisionFormat, @PrecisionValue, @ShowOnGraph, @IsVisible, @Unit, @SelectedResultID, @LimitType,
                                 @LimitValue, @LimitValueUnit, @LimitPercentageValue, @LimitStartValue, @LimitStartUnit, @LimitEndValue, @LimitEndUnit,
                                 @RangeEnabled, @RangeShowGraph, @RangeStart, @RangeStartUnit, @RangeEnd, @RangeEndUnit, @Color)";

        /// <summary>
        /// UpdateResultProperty later finds a row by PropertyId together with SelectedResultId. The
        /// table does not make that pair unique.
        /// </summary>
        public static string SaveResultProperty => @"INSERT INTO [ResultProperty](SelectedResultId, PropertyId, Property)
                         VALUES (@SelectedResultId,@PropertyId, @Property)";

        /// <summary>
        /// SNo and MNo together must be unique in DataSourceInfo, so inserting a pair that already
        /// exists fails. UpdateDataSourceInfo changes an existing pair.
        /// </summary>
        public static string SaveDataSourceInfo => @"INSERT INTO [DataSourceInfo](Name, SNo, MNo, Quantity, Type, Live, ReadingSource)
                         VALUES (@Name, @SNo, @MNo, @Quantity, @Type, @Live, @ReadingSource)";

        /// <summary>
        /// Stores one computed value per record and result column, with Interval kept next to the
        /// value. GetCalculatedResultID finds a pair again, and UpdateCalculatedResult changes it.
        /// </summary>
        public static string SaveCalculatedResult => @"INSERT INTO [CalculatedResult](TestRecordID, ResultValue, Interval, ColumnConfigID)
                         VALUES (@TestRecordID, @ResultValue, @Interval, @ColumnConfigID)";

        /// <summary>
        /// {0} is the GUID, which the text puts inside quotes, and {1} is the SelectedResultID.
        /// </summary>
        public static string GetResultColumnConfigID => "SELECT ColumnConfigID FROM ColumnConfig WHERE GUID = '{0}' AND SelectedResultID = {1}";

        /// <summary>
        /// Deletes by GUID and TestID. While foreign keys are enforced, the ON DELETE CASCADE on
        /// ColumnConfig and ResultProperty removes their rows as well. CalculatedResult rows then
        /// go with the removed ColumnConfig rows.
        /// </summary>
        public static string RemoveSelectedResult => "DELETE FROM SelectedResults WHERE GUID = '{0}' AND TestID = {1}";

        /// <summary>
        /// Removes every property row of one selected result; {0} is its SelectedResults ID.
        /// </summary>
        public static string RemoveResultProperty => "DELETE FROM ResultProperty WHERE SelectedResultId = {0}";

        public static string GetPretestQuestions => "SELECT * FROM PretestQuestions WHERE TestID = {0}"; //testID

        /// <summary>
        /// Each returned ID is the SelectedResultID that ColumnConfig and ResultProperty rows use.
        /// </summary>
        public static string GetSelectedResults => "SELECT * FROM SelectedResults WHERE TestID = {0}"; //testID

        /// <summary>
        /// {0} is the TestID and {1} the TestRecordID. The rows give the PretestQuestionID values
        /// linked to that record.
        /// </summary>
        public static string GetPretestQuestionsForRecord => "SELECT * FROM TestRecordPretestQuestionLink WHERE TestID={0} AND TestRecordID = {1}"; //testID, recordID

        /// <summary>
        /// Matches Time exactly, so {1} must be written in the stored INTEGER form.
        /// </summary>
        public static string GetTimedTestReading => "SELECT * FROM TestReading WHERE TestRecordID = {0} and Time = {1}"; //testRecordID

        public static string GetTestReadings => "SELECT * FROM TestReading WHERE TestRecordID = {0}"; //testRecordID

        /// <summary>
        /// Returns the readings of every record of one test in a single query. The subquery turns
        /// the TestID in {0} into its record ids.
        /// </summary>
        public static string GetAllTestReadings => "SELECT * FROM TestReading WHERE TestReading.TestRecordID IN (SELECT TestRecords.TestRecordID FROM TestRecords WHERE TestRecords.TestID={0})"; //testId

        /// <summary>
        /// BETWEEN includes both ends: with {1} = 100 and {2} = 200, readings at Time 100 and at
        /// Time 200 are both returned.
        /// </summary>
        public static string GetTestReadingsForRange => "SELECT * FROM TestReading WHERE TestRecordID = {0} AND [Time] BETWEEN {1} AND {2}"; //testRecordID

        /// <summary>
        /// {0} is compared with SelectedResultID, and {1} with GUID, which the text quotes.
        /// </summary>
        public static string GetResultConfiguration => "SELECT * FROM ColumnConfig WHERE SelectedResultID = {0} and GUID = '{1}'";//testId - guid

        /// <summary>
        /// Returns only the id and text of each property of one selected result.
        /// </summary>
        public static string GetResultProperties => "SELECT PropertyId, Property FROM ResultProperty WHERE SelectedResultId = {0}"; //selectedID

        /// <summary>
        /// Because SNo and MNo are unique together, at most one row can match. ORDER BY Id DESC
        /// LIMIT 1 returns that row or none.
        /// </summary>
        public static string GetDataSourceInfo => "SELECT * FROM DataSourceInfo WHERE SNo = '{0}' AND  MNo = '{1}' ORDER BY Id DESC LIMIT 1";

        /// <summary>
        /// The Id is placed in quotes. SQLite converts the text to a number when it compares it
        /// with the INTEGER key column, so a numeric {0} still matches.
        /// </summary>
        public static string GetDataSourceInfoOnId => "SELECT * FROM DataSourceInfo WHERE Id = '{0}'";

        /// <summary>
        /// {0} is the GUID and {1} the TestID. Nothing in SelectedResults makes this pair unique,
        /// so more than one ID can come back.
        /// </summary>
        public static string GetSelectedResultID => "SELECT ID FROM SelectedResults WHERE GUID = '{0}' and TestID = {1}";//guid - testId

        public static string GetCalculatedResults => "SELECT * FROM CalculatedResult WHERE TestRecordID = {0}";//recordID

        /// <summary>
        /// Report settings are stored per test and are changed through UpdateReportSetup, which
        /// matches on TestID.
        /// </summary>
        public static string SaveReportSetup => @"INSERT INTO [ReportSetup](TestID, UseDefaultTemplate, CustomReportTemplate) 
                         VALUES (@TestID, @UseDefaultTemplate, @CustomReportTemplate)";

        /// <summary>
        /// Link rows hold the result GUID rather than the SelectedResults ID, and the link table
        /// declares no foreign keys.
        /// </summary>
        public static string SaveSelectedResultForReport => @"INSERT INTO [SelectedResultForReportLink](TestID, GUID) 
                         VALUES (@TestID, @GUID)";

        public static string GetReportSetup => "SELECT * FROM ReportSetup WHERE TestID = {0}"; //testId

        public static string GetSelectedResultForReport => "SELECT * FROM SelectedResultForReportLink WHERE TestID = {0}"; //testId

        /// <summary>
        /// Deleting the setup leaves SelectedResultForReportLink untouched;
        /// DeleteReportSetupResultLink removes those rows separately.
        /// </summary>
        public static string DeleteReportSetup => "DELETE FROM ReportSetup WHERE TestID = {0}"; //testId

        public static string DeleteReportSetupResultLink => "DELETE FROM SelectedResultForReportLink WHERE TestID = {0}"; //testId

        //Gauge Setting
        public static string SaveGaugeCommSettings => @"INSERT INTO [GaugeCommunicationSettings](IsSerialPortType, BaudRate, Parity, StopBits, DataBits, DeviceName, Address, AccessCode, TestID) 
                         VALUES (@IsSerialPortType, @BaudRate, @Parity, @StopBits, @DataBits, @DeviceName, @Address, @AccessCode, @TestID)";

        /// <summary>
        /// Matches on TestID, so every settings row of that test is overwritten. Handshake is
        /// written neither by this update nor by the insert above, so it keeps whatever it held.
        /// </summary>
        public static string UpdateGaugeCommSettings => @"UPDATE [GaugeCommunicationSettings] SET IsSerialPortType=@IsSerialPortType, BaudRate=@BaudRate, Parity=@Parity, StopBits=@StopBits,
                        DataBits=@DataBits, DeviceName=@DeviceName, Address=@Address, AccessCode=@AccessCode WHERE TestID=@TestID";

        /// <summary>
        /// TestID is not unique in this table, so more than one row can come back.
        /// </summary>
        public static string GetGaugeCommSettings => "SELECT * FROM GaugeCommunicationSettings WHERE TestID = {0}";

        /// <summary>
        /// The table cascades deletes from Tests, but DeleteTest only sets IsDeleted. The settings
        /// of a deleted test therefore stay until this statement runs.
        /// </summary>
        public static string DeleteGaugeCommSettings => "DELETE FROM GaugeCommunicationSettings WHERE TestID = {0}";

        //Chart Axis
        public static string SaveGraphXAxis => @"INSERT INTO [ChartXAxis](TestID, Color, RangeMax, RangeMin, IsAutoRange, IsVisible, Interval,
                         IsAutoInterval, LineWidth, Unit, DataChannel, Title, TitleIncludeUnit, TitleIncludeDataSource,
                         MajorGridVisible, MajorGridInterval, MajorGridLineWidth,MajorGridLineColor,MinorGridVisible,MinorGridInterval,MinorGridLineWidth,MinorGridLineColor) 
                         VALUES (@TestID, @Color, @RangeMax, @RangeMin, @IsAutoRange, @IsVisible, @Interval, 
                         @IsAutoInterval, @LineWidth, @Unit, @DataChannel, @Title, @TitleIncludeUnit, @TitleIncludeDataSource,
                         @MajorGridVisible, @MajorGridInterval, @MajorGridLineWidth,@MajorGridLineColor,@MinorGridVisible,@MinorGridInterval,@MinorGridLineWidth,@MinorGridLineColor)";

        /// <summary>
        /// ChartXAxis has no key beyond a NOT NULL TestID, so this update rewrites every X axis row
        /// of the test. It changes nothing while the test has no row, so SaveGraphXAxis must have
        /// stored one first.
        /// </summary>
        public static string UpdateGraphXAxis => @"UPDATE ChartXAxis SET Color=@Color, RangeMax=@RangeMax, RangeMin=@RangeMin, IsAutoRange=@IsAutoRange, IsVisible=@IsVisible, Interval=@Interval, 
                         IsAutoInterval=@IsAutoInterval, LineWidth=@LineWidth, Unit=@Unit, DataChannel=@DataChannel, Title=@Title, TitleIncludeUnit=@TitleIncludeUnit, 
                         TitleIncludeDataSource=@TitleIncludeDataSource, MajorGridVisible=@MajorGridVisible, MajorGridInterval=@MajorGridInterval, MajorGridLineWidth=@MajorGridLineWidth,
                         MajorGridLineColor=@MajorGridLineColor, MinorGridVisible=@MinorGridVisible, MinorGridInterval=@MinorGridInterval, MinorGridLineWidth=@MinorGridLineWidth,
                        MinorGridLineColor=@MinorGridLineColor WHERE TestID=@TestID";

        /// <summary>
        /// Uses the same column list as SaveGraphXAxis, written to the Y axis table.
        /// </summary>
        public static string SaveGraphYAxis => @"INSERT INTO [ChartYAxis](TestID, Color, RangeMax, RangeMin, IsAutoRange, IsVisible, Interval,
                         IsAutoInterval, LineWidth, Unit, DataChannel, Title, TitleIncludeUnit, TitleIncludeDataSource,
                         MajorGridVisible, MajorGridInterval, MajorGridLineWidth,MajorGridLineColor,MinorGridVisible,MinorGridInterval,MinorGridLineWidth,MinorGridLineColor) 
                         VALUES (@TestID, @Color, @RangeMax, @RangeMin, @IsAutoRange, @IsVisible, @Interval, 
                         @IsAutoInterval, @LineWidth, @Unit, @DataChannel, @Title, @TitleIncludeUnit, @TitleIncludeDataSource,
                         @MajorGridVisible, @MajorGridInterval, @MajorGridLineWidth,@MajorGridLineColor,@MinorGridVisible,@MinorGridInterval,@MinorGridLineWidth,@MinorGridLineColor)";

        /// <summary>
        /// Rewrites all Y axis rows of the test. It matches no row until SaveGraphYAxis has stored
        /// one.
        /// </summary>
        public static string UpdateGraphYAxis => @"UPDATE ChartYAxis SET Color=@Color, RangeMax=@RangeMax, RangeMin=@RangeMin, IsAutoRange=@IsAutoRange, IsVisible=@IsVisible, Interval=@Interval, 
                         IsAutoInterval=@IsAutoInterval, LineWidth=@LineWidth, Unit=@Unit, DataChannel=@DataChannel, Title=@Title, TitleIncludeUnit=@TitleIncludeUnit, 
                         TitleIncludeDataSource=@TitleIncludeDataSource, MajorGridVisible=@MajorGridVisible, MajorGridInterval=@MajorGridInterval, MajorGridLineWidth=@MajorGridLineWidth,
                         MajorGridLineColor=@MajorGridLineColor, MinorGridVisible=@MinorGridVisible, MinorGridInterval=@MinorGridInterval, MinorGridLineWidth=@MinorGridLineWidth,
                        MinorGridLineColor=@MinorGridLineColor WHERE TestID=@TestID";

        public static string DeleteGraphXAxis => "DELETE FROM ChartXAxis WHERE TestID = {0}";//testid

        public static string DeleteGraphYAxis => "DELETE FROM ChartYAxis WHERE TestID = {0}";//testid

        /// <summary>
        /// TestUnitConversionView joins the DataChannel and Unit read here with UnitConversionTable
        /// to find conversion factors.
        /// </summary>
        public static string GetXAxisSettings => "SELECT * FROM ChartXAxis WHERE TestID = {0}";//test id

        public static string GetYAxisSettings => "SELECT * FROM ChartYAxis WHERE TestID = {0}";//test id

        //Annotations
        public static string GetAnnotations => "SELECT * FROM Annotations WHERE TestID = {0}";//test id

        //TestRecords
        public static string SavePeakRegisters => "UPDATE TestRecords SET TPK=@TPK, CPK=@CPK, eTPK=@eTPK, eCPK=@eCPK WHERE TestRecordID = {0}";

        /// <summary>
        /// As in SavePeakRegisters above and the updates below, the value is bound as a parameter
        /// while the TestRecordID is formatted into {0}. LimitVal is a TEXT column.
        /// </summary>
        public static string SaveLimitValue => "UPDATE TestRecords SET LimitVal=@LimitVal WHERE TestRecordID = {0}";

        /// <summary>
        /// AlterTestRecordsToAddStopReason reads BreakInterval: an AutoStop record with
        /// BreakInterval above 0 gets StopReason 'Break'.
        /// </summary>
        public static string SaveBreakInterval => "UPDATE TestRecords SET BreakInterval=@BreakInterval WHERE TestRecordID = {0}";

        /// <summary>
        /// Writes status and stop reason together. AlterTestRecordsToAddStopReason maps older
        /// status values onto this pair.
        /// </summary>
        public static string UpdateTestStatus => "UPDATE TestRecords SET TestStatus=@TestStatus, StopReason=@StopReason WHERE TestRecordID = {0}";

        /// <summary>
        /// Changes the colour, thickness and line style that SaveTestRecord first stored.
        /// </summary>
        public static string UpdateTestGraphAppearance => "UPDATE TestRecords SET ColorID=@ColorID, GraphThickness=@GraphThickness, LineStyle=@LineStyle WHERE TestRecordID = {0}";

        /// <summary>
        /// FillReadingsCount computes the same figure in bulk for existing rows.
        /// </summary>
        public static string UpdateReadingsCount => "UPDATE TestRecords SET ReadingsCount=@ReadingsCount WHERE TestRecordID = {0}";

        public static string UpdateTestResult => "UPDATE TestRecords SET TestResult=@TestResult WHERE TestRecordID = {0}";//recordID

        /// <summary>
        /// Has no WHERE clause, so every TestRecords row gets TestResult 1.
        /// </summary>
        public static string UpdateTestResultForAllWithDefault => "UPDATE TestRecords SET TestResult=1";

        /// <summary>
        /// AUTOINCREMENT makes TestIDs keep growing and never reuse the id of a removed row.
        /// DeleteTest only flags rows through IsDeleted.
        /// </summary>
        public static string CreateTestTable => @"CREATE TABLE Tests (
	                    TestID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    TestName	TEXT,
	                    TestType	TEXT,
	                    CreatedDate	TEXT,
	                    LastUsedDate	TEXT,
	                    Direction	TEXT,
	                    Description	TEXT,
	                    IsTemplate	INTEGER,
	                    Icon	BLOB,
	                    XAxisID	INTEGER,
	                    YAxisID	INTEGER,
	                    IsDeleted	INTEGER,
                        RunViewLayout BLOB)";

        public static string CreateTestDataSourcesTable => @"CREATE TABLE TestDataSources (
	                    TestDataSourceID INTEGER PRIMARY KEY AUTOINCREMENT,
	                    TestID	INTEGER ,
	                    Type	INTEGER,
	                    Quantity	INTEGER,
	                    FOREIGN KEY(TestID) REFERENCES Tests)";

        /// <summary>
        /// TestSetupParams refers to each row through BreakDetectorID.
        /// </summary>
        public static string CreateBreakDetector => @"CREATE TABLE BreakDetector (
	                    BreakDetectorID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    Enabled	INTEGER,
	                    BreakDetectorType	TEXT,
	                    ActivationForce	REAL,
	                    ActivationForceUnit	TEXT,
	                    BreakForce	REAL,
	                    BreakForceUnit	TEXT,
                        UseGaugeBreak INTEGER)";

        //Table AutoZero has been created independent of TestSetupParams table, because it makes the last autozero of the test easy, for pre-fill of AutoZero dialog
        public static string CreateAutoZero => @"CREATE TABLE AutoZero (
	                    AutoZeroID INTEGER,
	                    Source	INTEGER,        
	                    Option INTEGER,
	                    UNIQUE(AutoZeroID, Source))";

        /// <summary>
        /// AlterStartLimitToIncludeSpeed adds the Speed column to older databases.
        /// </summary>
        public static string CreateStartLimit => @"CREATE TABLE StartLimit (
	                    StartLimitID INTEGER PRIMARY KEY AUTOINCREMENT,
	                    Enabled	INTEGER,
	                    LimitType TEXT,
	                    LimitValue	REAL,
	                    Unit TEXT,
                        Speed TEXT)";

        public static string CreateStopLimit => @"CREATE TABLE StopLimit (
	                    StopLimitID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    Enabled	INTEGER,
	                    LimitType TEXT,
	                    LimitValue REAL,
	                    Unit TEXT)";

        /// <summary>
        /// None of the statements here write ReadingMode. AutoZeroID has no foreign key because
        /// AutoZero has no primary key for it to refer to.
        /// </summary>
        public static string CreateTestSetupParams => @"CREATE TABLE TestSetupParams (
	                    TestSetupParamsID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    AutoReturn	INTEGER,
	                    DataRate	INTEGER,
	                    Unit	TEXT,
	                    FilterOption	INTEGER,
	                    FilterValue	INTEGER,
	                    ReadingMode	TEXT,
	                    AutoZeroID	INTEGER,
	                    StartLimitID	INTEGER,
	                    StopLimitID	INTEGER,
	                    BreakDetectorID	INTEGER,
	                    SampleInfoValue	REAL,
	                    SampleInfoUnit	TEXT,
	                    IsVariableSampleInfo	INTEGER,
	                    TestID	INTEGER,
	                    FOREIGN KEY(StartLimitID) REFERENCES StartLimit,
	                    FOREIGN KEY(StopLimitID) REFERENCES StopLimit,
	                    FOREIGN KEY(BreakDetectorID) REFERENCES BreakDetector,
	                    FOREIGN KEY(TestID) REFERENCES Tests)";

        /// <summary>
        /// TestSetupParamID is TEXT while TestSetupParams has an INTEGER key. The TestRunInfo join
        /// still matches because SQLite applies numeric affinity to the TEXT side when it compares
        /// it with an INTEGER column. GaugeID refers to DataSourceInfo.
        /// </summary>
        public static string CreateTestRecords => @"CREATE TABLE TestRecords (
	                    TestRecordID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    SequenceNo	INTEGER,
	                    CreatedDate	TEXT,
	                    ColorID	TEXT,
	                    GraphThickness REAL,
	                    LineStyle TEXT,
	                    TPK	REAL,
	                    CPK	REAL,
                        eTPK	REAL,
	                    eCPK	REAL,          
	                    TestID	INTEGER,
	                    TestResult	INTEGER,
	                    TestStatus	TEXT,
	                    StopReason	TEXT,
	                    UserComment	BLOB,
	                    TestSetupParamID	TEXT,
	                    GaugeID	INTEGER,
                        BreakInterval INTEGER,
                        LimitVal TEXT,
                        RememberAnswer INTEGER,
                        SampleInfo TEXT,
                        ReadingsCount INTEGER,
	                    FOREIGN KEY(TestID) REFERENCES Tests,
	                    FOREIGN KEY(GaugeID) REFERENCES DataSourceInfo)";           

        /// <summary>
        /// Readings have no primary key. CreateTestReadingIndex adds an index led by TestRecordID
        /// and Time for per-record lookups.
        /// </summary>
        public static string CreateTestReading => @"CREATE TABLE TestReading (
	                    TestRecordID	INTEGER,
	                    [Time]	INTEGER,
	                    Force	REAL,
	                    Length	REAL,
	                    Torque	REAL,
	                    FOREIGN KEY(TestRecordID) REFERENCES TestRecords)";

        /// <summary>
        /// Questions belong to a test. Answers per record go to PretestAnswers, and the questions
        /// linked to a record are listed in TestRecordPretestQuestionLink.
        /// </summary>
        public static string CreatePretestQuestions => @"CREATE TABLE PretestQuestions (
	                    PretestQuestionID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    Question	TEXT,
	                    AnswerType	TEXT,
	                    TestID	INTEGER,
	                    FOREIGN KEY(TestID) REFERENCES Tests)";

        /// <summary>
        /// ColumnConfig and ResultProperty rows point to ID and are removed by cascade when a row
        /// here is deleted while foreign keys are on.
        /// </summary>
        public static string CreateSelectedResults => @"CREATE TABLE SelectedResults (
	                    ID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    GUID	TEXT,
	                    Name	TEXT,
	                    TestID	INTEGER,
	                    Dependency	INTEGER,
	                    FOREIGN KEY(TestID) REFERENCES Tests)";


        /// <summary>
        /// ReplaceReportSetup contains this same definition and rebuilds older ReportSetup tables
        /// into it.
        /// </summary>
        public static string CreateReportSetup => @"CREATE TABLE ReportSetup ( 
                        ID INTEGER PRIMARY KEY AUTOINCREMENT, 
                        UseDefaultTemplate INTEGER, 
                        CustomReportTemplate TEXT, 
                        TestID INTEGER, 
                        FOREIGN KEY(TestID) REFERENCES Tests ON DELETE CASCADE);";


        /// <summary>
        /// ID is neither a key nor auto-numbered, and InsertDataExportSetup does not write it, so
        /// rows are told apart only by TestID.
        /// </summary>
        public static string CreateExportSetup => @"CREATE TABLE DataExportSetup (
                    	ID	INTEGER,
	                    AutoExport	INTEGER,
                        AutoExportResults INTEGER,
                        AutoExportStatistics INTEGER,
                        IsAllTestRecord INTEGER,
	                    ExportType	TEXT,
	                    Separator	TEXT,
	                    TestID	INTEGER,
	                    FOREIGN KEY(TestID) REFERENCES Tests)";

        /// <summary>
        /// TestID is NOT NULL but not unique, so a test can hold more than one X axis row, and
        /// UpdateGraphXAxis and DeleteGraphXAxis act on all of them.
        /// </summary>
        public static string CreateChartXAxis => @"CREATE TABLE ChartXAxis (
	                    TestID	INTEGER NOT NULL,
	                    Color	TEXT,
	                    RangeMax	REAL,
	                    RangeMin	REAL,
	                    IsAutoRange	INTEGER,
	                    IsVisible	REAL,
	                    Interval	REAL,
	                    IsAutoInterval	INTEGER,
	                    LineWidth	INTEGER,
	                    Unit	TEXT,
	                    DataChannel	TEXT,
	                    Title	TEXT,
	                    TitleIncludeUnit	INTEGER,
	                    TitleIncludeDataSource	INTEGER,
	                    MajorGridVisible	INTEGER,
	                    MajorGridInterval	REAL,
	                    MajorGridLineWidth	INTEGER,
	                    MajorGridLineColor	TEXT,
	                    MinorGridVisible	INTEGER,
	                    MinorGridInterval	REAL,
	                    MinorGridLineWidth	INTEGER,
	                    MinorGridLineColor	TEXT)";

        /// <summary>
        /// Has the same layout as ChartXAxis; TestUnitConversionView reads DataChannel and Unit
        /// from both tables.
        /// </summary>
        public static string CreateChartYAxis => @"CREATE TABLE ChartYAxis (
	                    TestID	INTEGER NOT NULL,
	                    Color	TEXT,
	                    RangeMax	REAL,
	                    RangeMin	REAL,
	                    IsAutoRange	INTEGER,
	                    IsVisible	REAL,
	                    Interval	REAL,
	                    IsAutoInterval	INTEGER,
	                    LineWidth	INTEGER,
	                    Unit	TEXT,
	                    DataChannel	TEXT,
	                    Title	TEXT,
	                    TitleIncludeUnit	INTEGER,
	                    TitleIncludeDataSource	INTEGER,
	                    MajorGridVisible	INTEGER,
	                    MajorGridInterval	REAL,
	                    MajorGridLineWidth	INTEGER,
	                    MajorGridLineColor	TEXT,
	                    MinorGridVisible	INTEGER,
	                    MinorGridInterval	REAL,
	                    MinorGridLineWidth	INTEGER,
	                    MinorGridLineColor	TEXT)";

        /// <summary>
        /// Handshake is part of the table but not of the save or update statements. While foreign
        /// keys are on, deleting a Tests row removes its settings by cascade.
        /// </summary>
        public static string CreateGaugeCommunicationSettings => @"CREATE TABLE GaugeCommunicationSettings (
	                    ID	INTEGER PRIMARY KEY AUTOINCREMENT,
	                    IsSerialPortType	INTEGER,
	                    BaudRate	INTEGER,
	                    Parity	TEXT,
	                    StopBits	TEXT,
	                    DataBits	INTEGER,
	                    Handshake	TEXT,
	                    DeviceName	TEXT,
	                    Address	TEXT,
	                    AccessCode	TEXT,
	                    TestID	INTEGER,
	                    FOREIGN KEY(TestID) REFERENCES Tests ON DELETE CASCADE)";

        /// <summary>
        /// PRIMARY KEY(ColumnConfigID) on a single INTEGER column makes it the rowid, so an insert
        /// that omits it gets the next id. The Color default applies only to inserts that leave
        /// Color out, such as InsertDataToColumnConfig during migration.
        /// </summary>
        public static string CreateColumnConfig => @"CREATE TABLE ColumnConfig (
	                     ColumnConfigID	INTEGER,
	                     DisplayName	TEXT,
	                     UniqueName	TEXT,
	                     GUID	TEXT,
	                     DisplayUnit	TEXT,
	                     PrecisionFormat	TEXT,
	                     PrecisionValue	INTEGER,
	                     ShowOnGraph	INTEGER,
	                     IsVisible	INTEGER,
	                     Unit	TEXT,
	                     SelectedResultID	INTEGER,
	                     LimitType	TEXT,
	                     LimitValue	REAL,
	                     LimitValueUnit	TEXT,
	                     LimitPercentageValue	REAL,
	                     LimitStartValue	REAL,
	                     LimitStartUnit	TEXT,
	                     LimitEndValue	REAL,
	                     LimitEndUnit	TEXT,
	                     RangeEnabled	INTEGER,
	                     RangeShowGraph	INTEGER,
	                     RangeStart	REAL,
	                     RangeStartUnit	TEXT,
	                     RangeEnd	REAL,
	                     RangeEndUnit	TEXT,
	                     Color	TEXT DEFAULT '#FFB5E61D',
	                     PRIMARY KEY(ColumnConfigID),
	                     FOREIGN KEY(SelectedResultID) REFERENCES SelectedResults ON DELETE CASCADE)";

        /// <summary>
        /// While foreign keys are enforced, deleting a TestRecords or ColumnConfig row removes its
        /// calculated results.
        /// </summary>
        public static string CreateCalculatedResults => @"CREATE TABLE CalculatedResult (
                        CalculatedResultID INTEGER PRIMARY KEY AUTOINCREMENT, 	                    
	                    TestRecordID	INTEGER,
	                    ResultValue	REAL,
	                    Interval	REAL,
	                    ColumnConfigID	INTEGER,
	                    FOREIGN KEY(TestRecordID) REFERENCES TestRecords ON DELETE CASCADE,
	                    FOREIGN KEY(ColumnConfigID) REFERENCES ColumnConfig ON DELETE CASCADE)";

        /// <summary>
        /// Has no key; each row ties one answer to a record and a question.
        /// </summary>
        public static string CreatePretestAnswers => @"CREATE TABLE PretestAnswers (
	                    TestRecordID	INTEGER,
	                    PretestQuestionID	INTEGER,
	                    Answer	TEXT,
	                    FOREIGN KEY(TestRecordID) REFERENCES TestRecords,
	                    FOREIGN KEY(PretestQuestionID) REFERENCES PretestQuestions)";

        /// <summary>
        /// Holds only TestID and GUID pairs with no foreign keys, so rows stay until
        /// DeleteReportSetupResultLink removes them.
        /// </summary>
        public static string CreateSelectedResultForReportLink => @"CREATE TABLE SelectedResultForReportLink (
	                    TestID	INTEGER,
	                    GUID	TEXT)";


        /// <summary>
        /// Has no key or constraint. RemoveTestRecordPreTestQuestionLink and
        /// SaveTestRecordPreTestQuestionLink manage its rows.
        /// </summary>
        public static string CreateTestRecordPretestQuestionLink => @"CREATE TABLE TestRecordPretestQuestionLink (
	                    TestID	INTEGER,
	                    TestRecordID	INTEGER,
	                    PretestQuestionID	INTEGER)";

        /// <summary>
        /// Soft delete: the row and everything that refers to it stay in the database, so no ON
        /// DELETE CASCADE fires. SelectTests then skips the test because IsDeleted is 1.
        /// </summary>
        public static string DeleteTest => "UPDATE Tests SET IsDeleted=1 WHERE TestID = {0}";

        /// <summary>
        /// {0} is the date text, placed in quotes, and {1} is the TestID. The column is TEXT, so
        /// the text is stored in whatever form the caller formats.
        /// </summary>
        public static string LastUsedDate => "UPDATE Tests SET LastUsedDate='{0}' WHERE TestID = {1}";

        /// <summary>
        /// The layout is bound as a BLOB parameter; {0} is the TestID.
        /// </summary>
        public static string UpdateTestRunViewLayout => "UPDATE Tests SET RunViewLayout=@RunViewLayout WHERE TestID = {0}";

        //Versioning
        public static string CreateVersion => @"CREATE TABLE Version (
	                    DBVersion TEXT)";

        /// <summary>
        /// IF NOT EXISTS leaves an existing Annotations table as it is. Older tables therefore keep
        /// their columns until the Alter statements below change them.
        /// </summary>
        public static string CreateAnnotation => @"CREATE TABLE IF NOT EXISTS Annotations (
            ID INTEGER PRIMARY KEY AUTOINCREMENT,
            TestID INTEGER NOT NULL,
            TestRecordID TEXT,
            Created TEXT NOT NULL,
            Name TEXT NOT NULL,
            Type TEXT NOT NULL,
            Thickness REAL,
            DisplayName TEXT,
            Color TEXT,
            TextColor TEXT,
            Editable INTEGER,
            Coordinates TEXT,
            ShowValues INTEGER,
            IsUserDefined INTEGER,
            XUnit TEXT,
            YUnit TEXT,
            LimitToMeasurement INTEGER)";

        /// <summary>
        /// Each row gives a ConversionFactor for one Unit of one Measurement, and
        /// TestUnitConversionView joins on those two columns. UnitConversionRowCount tells whether
        /// the table holds any rows.
        /// </summary>
        public static string CreateUnitConversionTable => @"CREATE TABLE IF NOT EXISTS UnitConversionTable ( 
            Id INTEGER PRIMARY KEY AUTOINCREMENT, 
            Measurement TEXT NOT NULL, 
            BaseUnitType INTEGER, 
            BaseUnit TEXT NOT NULL, 
            UnitType TEXT, 
            Unit INTEGER NOT NULL, 
            ConversionFactor REAL )";

        /// <summary>
        /// ResultProperty rows go with their SelectedResults row by cascade, or are removed
        /// explicitly by RemoveResultProperty.
        /// </summary>
        public static string CreateResultPropertyTable => @"CREATE TABLE ResultProperty (
            Id	INTEGER PRIMARY KEY AUTOINCREMENT,
            SelectedResultId	INTEGER,
            PropertyId	INTEGER,
            Property	TEXT,
            FOREIGN KEY(SelectedResultId) REFERENCES SelectedResults ON DELETE CASCADE)";

        /// <summary>
        /// Backquotes are identifier quotes that SQLite accepts. UNIQUE(SNo, MNo) keeps one row per
        /// SNo and MNo pair, and GetDataSourceInfo and UpdateDataSourceInfo both find rows by that
        /// pair.
        /// </summary>
        public static string CreateDataSourceInfoTable => @"CREATE TABLE `DataSourceInfo` (
	        `Id`	INTEGER PRIMARY KEY AUTOINCREMENT,
	        `Name`	TEXT,
	        `SNo`	text,
	        `MNo`	text,
	        `Quantity`	text,
	        `Type`	text,
	        `Live`	INTEGER,
	        `ReadingSource`	INTEGER,
	        UNIQUE(`SNo`,`MNo`));";


        /// <summary>
        /// Deletes every row but keeps the table and its AUTOINCREMENT counter, so rows inserted
        /// afterwards get ids above the old ones.
        /// </summary>
        public static string ClearUnitConversionTable => "DELETE FROM UnitConversionTable";

        /// <summary>
        /// Lists the conversion factors that apply to each test. A UnitConversionTable row is kept
        /// when an X or Y axis of the test has that Measurement as its DataChannel and that Unit.
        /// UNION drops duplicate rows, so the same channel and unit on both axes yields one row. A
        /// test whose axes match no row is absent, and TestRunReadings then falls back to a factor
        /// of 1.
        /// </summary>
        public static string CreateTestUnitConversionView => @"CREATE VIEW IF NOT EXISTS TestUnitConversionView AS
            Select ChartXAxis.TestID AS TestID, UnitConversionTable.Measurement AS Measurement, UnitConversionTable.Unit AS Unit, UnitConversionTable.ConversionFactor AS ConversionFactor from UnitConversionTable 
            JOIN ChartXAxis on ChartXAxis.DataChannel = UnitConversionTable.Measurement AND ChartXAxis.Unit = UnitConversionTable.Unit
            union
            Select ChartYAxis.TestID AS TestID, UnitConversionTable.Measurement AS Measurement, UnitConversionTable.Unit AS Unit, UnitConversionTable.ConversionFactor AS ConversionFactor from UnitConversionTable 
            JOIN ChartYAxis on ChartYAxis.DataChannel = UnitConversionTable.Measurement AND ChartYAxis.Unit = UnitConversionTable.Unit";

        /// <summary>
        /// Pairs each stored answer with its question text. The inner join leaves out answers whose
        /// question row is gone.
        /// </summary>
        public static string CreatePreTestInformationView => @"CREATE VIEW IF NOT EXISTS PreTestInformation AS 
            Select PretestAnswers.TestRecordID, PretestQuestions.Question, PretestAnswers.Answer 
            From PretestAnswers 
            JOIN PretestQuestions on PretestAnswers.PretestQuestionID = PretestQuestions.PretestQuestionID";

        /// <summary>
        /// Scales raw readings. Time is multiplied by 0.001 and by the test's Time factor, or by 1
        /// when no factor is found: a stored Time of 2500 gives 2.5 with no factor and 150 with a
        /// factor of 60. Reading is Force times the first factor found for Force or Torque.
        /// Extension is Length times the Length factor. LIMIT 1 keeps each lookup to one value, and
        /// a NULL Force or Length gives NULL.
        /// </summary>
        public static string CreateTestRunReadingsView => @"CREATE VIEW IF NOT EXISTS TestRunReadings AS 
            Select TestRecords.TestRecordID, TestRecords.TestResult, TestRecords.CreatedDate, TestRecords.ColorID, 
            TestReading.Time* (0.001*(select IFNULL((select TestUnitConversionView.ConversionFactor from TestUnitConversionView where TestUnitConversionView.TestID = TestRecords.TestID AND TestUnitConversionView.Measurement='Time' LIMIT 1), 1))) [Time], 
            TestReading.Force* (select IFNULL((select TestUnitConversionView.ConversionFactor from TestUnitConversionView where TestUnitConversionView.TestID = TestRecords.TestID AND (TestUnitConversionView.Measurement='Force' OR TestUnitConversionView.Measurement='Torque') LIMIT 1), 1.0))  [Reading],
            TestReading.Length* (select IFNULL((select TestUnitConversionView.ConversionFactor from TestUnitConversionView where TestUnitConversionView.TestID = TestRecords.TestID AND (TestUnitConversionView.Measurement='Length') LIMIT 1), 1.0))  [Extension]
            From TestReading JOIN TestRecords on TestRecords.TestRecordID = TestReading.TestRecordID";

        /// <summary>
        /// Flattens a test, its records and each record's setup into one row per record. All joins
        /// are inner joins, so a record appears only when its setup row and the AutoZero,
        /// StartLimit, StopLimit and BreakDetector rows it points to all exist. GROUP BY
        /// TestSetupParamsID keeps one row per setup even when several AutoZero rows share an
        /// AutoZeroID; SQLite then takes Source and Option from one of those rows.
        /// </summary>
        public static string CreateTestRunInfoView => @"CREATE VIEW IF NOT EXISTS TestRunInfo As 
            Select Tests.CreatedDate [TestCreated], Tests.LastUsedDate [TestLastUsed], 
            Tests.TestName, Tests.Description, Tests.TestType, Tests.Direction, Tests.Icon,
            TestRunDetails.* 
            from Tests 
            join 
                (select TestRecords.TestRecordID, TestRecords.SequenceNo, TestRecords.CreatedDate, 
                TestRecords.ColorID, TestRecords.GraphThickness,TestRecords.LineStyle, TestRecords.TestID, 
                TestRecords.TestStatus, TestRecords.StopReason, TestRecords.TestResult, TestRecords.UserComment, 
                TestParams.* 
                from TestRecords 
                join 
                    (select TestSetupParams.TestSetupParamsID, TestSetupParams.AutoReturn, 
                    TestSetupParams.DataRate, TestSetupParams.Unit, TestSetupParams.FilterOption, 
                    TestSetupParams.FilterValue, TestSetupParams.SampleInfoValue, 
                    TestSetupParams.SampleInfoUnit, AutoZero.Source [AutoZeroSource], 
                    AutoZero.Option [AutoZeroOption], StartLimit.Enabled [StartLimitEnabled], 
                    StartLimit.LimitType [StartLimitType], StartLimit.LimitValue [StartLimitValue], 
                    StartLimit.Unit [StartLimitUnit], StopLimit.Enabled [StopLimitEnabled], 
                    StopLimit.LimitType [StopLimitType], StopLimit.LimitValue [StopLimitValue], 
                    StopLimit.Unit [StopLimitUnit], BreakDetector.Enabled [BreakDetectorEnabled], 
                    BreakDetector.BreakDetectorType, BreakDetector.ActivationForce, BreakDetector.ActivationForceUnit, 
                    BreakDetector.BreakForce, BreakDetector.BreakForceUnit 
                    from TestSetupParams 
                    join AutoZero on TestSetupParams.AutoZeroID = AutoZero.AutoZeroID 
                    join StartLimit on TestSetupParams.StartLimitID = StartLimit.StartLimitID 
                    join StopLimit on TestSetupParams.StopLimitID = StopLimit.StopLimitID 
                    join BreakDetector on TestSetupParams.BreakDetectorID = BreakDetector.BreakDetectorID GROUP BY TestSetupParams.TestSetupParamsID) 
                TestParams on TestRecords.TestSetupParamID = TestParams.TestSetupParamsID )TestRunDetails 
            on Tests.TestID = TestRunDetails.TestID";

        /// <summary>
        /// Returns one row per calculated result with its column settings. The join to
        /// SelectedResults adds no columns; it only drops results whose column belongs to no
        /// existing selected result.
        /// </summary>
        public static string CreateTestRunResultsView => @"CREATE VIEW IF NOT EXISTS TestRunResults AS 
            select TestRecords.TestRecordID, ColumnConfig.ColumnConfigID, ColumnConfig.DisplayName,ColumnConfig.UniqueName, CalculatedResult.ResultValue, 
            ColumnConfig.DisplayUnit, CalculatedResult.Interval, ColumnConfig.PrecisionFormat, 
            ColumnConfig.PrecisionValue, ColumnConfig.LimitType, ColumnConfig.LimitValue, 
            ColumnConfig.LimitValueUnit, ColumnConfig.LimitPercentageValue, ColumnConfig.LimitStartValue, 
            ColumnConfig.LimitStartUnit, ColumnConfig.LimitEndValue, ColumnConfig.LimitEndUnit, 
            ColumnConfig.RangeStart, ColumnConfig.RangeStartUnit,ColumnConfig.RangeEnd, 
            ColumnConfig.RangeEndUnit, ColumnConfig.Color
            from CalculatedResult 
            join TestRecords on CalculatedResult.TestRecordID = TestRecords.TestRecordID 
            join ColumnConfig on CalculatedResult.ColumnConfigID = ColumnConfig.ColumnConfigID
			join SelectedResults on ColumnConfig.SelectedResultID = SelectedResults.ID";

        /// <summary>
        /// Each DROP uses IF EXISTS, so a name that has no view is passed over without an error.
        /// </summary>
        public static string DeleteAllViews => @"DROP VIEW IF EXISTS TestUnitConversionTable;
            DROP VIEW IF EXISTS PreTestInformation;
            DROP VIEW IF EXISTS TestRunReadings;
            DROP VIEW IF EXISTS TestRunInfo;
            DROP VIEW IF EXISTS TestRunResults;";


        /// <summary>
        /// Returns one row when a table named Version exists and none otherwise, which tells
        /// whether the versioning table still has to be created.
        /// </summary>
        public static string Version => "SELECT name FROM sqlite_master WHERE type='table' AND name='Version'";
        /// <summary>
        /// ROWID DESC with LIMIT 1 takes the most recently inserted row, so the newest DBVersion
        /// wins when Version holds several rows. An empty table gives no row.
        /// </summary>
        public static string CurrentVersion => "SELECT DBVersion FROM Version ORDER BY ROWID DESC LIMIT 1";

        /// <summary>
        /// Starts a rebuild of ColumnConfig. After the rename, a new ColumnConfig must be created
        /// before InsertDataToColumnConfig copies from ColumnConfigTemp, and DropColumnConfigToTemp
        /// must come last because the copy reads the Temp table.
        /// </summary>
        public static string RenameColumnConfigToTemp => "ALTER TABLE ColumnConfig RENAME TO ColumnConfigTemp";

        public static string DropColumnConfigToTemp => "DROP TABLE ColumnConfigTemp";

        /// <summary>
        /// Copies only ten columns. ColumnConfigID is not listed, so the new table numbers the rows
        /// itself. Limit and range columns stay NULL, and Color takes its declared default.
        /// </summary>
        public static string InsertDataToColumnConfig => @"INSERT INTO [ColumnConfig] (DisplayName, UniqueName, GUID, DisplayUnit,PrecisionFormat,PrecisionValue,ShowOnGraph,IsVisible,Unit,SelectedResultID)
                        SELECT DisplayName, UniqueName, GUID, DisplayUnit,PrecisionFormat,PrecisionValue,ShowOnGraph,IsVisible,Unit,SelectedResultID FROM ColumnConfigTemp";

        /// <summary>
        /// Follows the same rename, create, copy and drop order as ColumnConfig: a new
        /// CalculatedResult must exist before InsertDataIntoCalculatedResults runs, and
        /// DropCalculatedResultsTemp comes last.
        /// </summary>
        public static string RenameCalculatedResults => "ALTER TABLE CalculatedResult RENAME TO CalculatedResultTemp";

        /// <summary>
        /// CalculatedResultID is not copied, so rows get new ids in the recreated table. The
        /// record, value, interval and column links are kept.
        /// </summary>
        public static string InsertDataIntoCalculatedResults => @"INSERT INTO [CalculatedResult] (TestRecordID, ResultValue, Interval, ColumnConfigID)
                        SELECT TestRecordID, ResultValue, Interval, ColumnConfigID FROM CalculatedResultTemp";

        public static string DropCalculatedResultsTemp => "DROP TABLE CalculatedResultTemp";

        /// <summary>
        /// Updates one row, found by its id in {0}. GUID, UniqueName and SelectedResultID are not
        /// changed, so this statement cannot move a column to another result.
        /// </summary>
        public static string UpdateResultColumnConfig => @"UPDATE ColumnConfig SET DisplayName = @DisplayName, DisplayUnit = @DisplayUnit, PrecisionFormat =@PrecisionFormat, PrecisionValue = @PrecisionValue,
                        ShowOnGraph = @ShowOnGraph, IsVisible = @IsVisible, Unit=@Unit, LimitType =@LimitType, LimitValue=@LimitValue, LimitValueUnit=@LimitValueUnit, LimitPercentageValue=@LimitPercentageValue,
                        LimitStartValue=@LimitStartValue, LimitStartUnit=@LimitStartUnit, LimitEndValue=@LimitEndValue, LimitEndUnit=@LimitEndUnit,RangeEnabled=@RangeEnabled,RangeShowGraph=@RangeShowGraph,
                        RangeStart=@RangeStart,RangeStartUnit=@RangeStartUnit,RangeEnd=@RangeEnd,RangeEndUnit=@RangeEndUnit,Color=@Color WHERE ColumnConfigID = {0}";

        /// <summary>
        /// {0} is the PropertyId and {1} the SelectedResultId; only Property is bound.
        /// </summary>
        public static string UpdateResultProperty => "UPDATE ResultProperty SET Property = @Property WHERE PropertyId = {0} and SelectedResultId = {1}";

        /// <summary>
        /// Changes only Live and ReadingSource. The row is found by SNo in {0} and MNo in {1}, both
        /// quoted.
        /// </summary>
        public static string UpdateDataSourceInfo => "UPDATE DataSourceInfo SET Live = @Live, ReadingSource = @ReadingSource WHERE SNo = '{0}' and MNo = '{1}'";

        /// <summary>
        /// UserComment is a BLOB column and is bound as a parameter.
        /// </summary>
        public static string UpdateTestComment => "UPDATE TestRecords SET UserComment=@UserComment WHERE TestRecordID = {0}";

        /// <summary>
        /// Matches on record and column id and changes nothing while the pair has no row yet.
        /// GetCalculatedResultID tells whether to use this update or SaveCalculatedResult.
        /// </summary>
        public static string UpdateCalculatedResult => "UPDATE CalculatedResult SET ResultValue = @ResultValue, Interval = @Interval  WHERE TestRecordID = {0} AND ColumnConfigID = {1} ";

        public static string GetCalculatedResultID => "SELECT CalculatedResultID FROM CalculatedResult WHERE TestRecordID = {0} AND ColumnConfigID = {1} ";

        /// <summary>
        /// {0} is a column name, not a value, so it goes into the text unquoted. {1} is the
        /// TestRecordID and {2} the Time.
        /// </summary>
        public static string GetBreakDetectedValue => "SELECT {0} FROM TestReading WHERE TestRecordID = {1} AND [Time] = {2}";//PropertyName -TestRecordID - time  

        /// <summary>
        /// The ADD COLUMN statements that follow bring older TestRecords tables up to the columns
        /// CreateTestRecords already has. ALTER TABLE ADD COLUMN fails when the column already
        /// exists, so each one fits only a database that lacks it.
        /// </summary>
        public static string AddBreakInterval => "ALTER TABLE TestRecords ADD COLUMN BreakInterval INTEGER";

        public static string AddGraphThickness => "ALTER TABLE TestRecords ADD COLUMN GraphThickness REAL";

        public static string AddLineStyle => "ALTER TABLE TestRecords ADD COLUMN LineStyle TEXT";

        public static string AddReadingsCount => "ALTER TABLE TestRecords ADD COLUMN ReadingsCount INTEGER ";

        public static string AddLimitVal => "ALTER TABLE TestRecords ADD COLUMN LimitVal TEXT";

        /// <summary>
        /// Removes every version row, so InsertVersion or InsertDefaultVersion can write one fresh
        /// row.
        /// </summary>
        public static string DeleteVersion => "DELETE FROM Version";

        /// <summary>
        /// The correlated subquery counts each record's readings. A record with 3 readings gets 3.
        /// A record with none gets NULL, not 0, because the grouped subquery then yields no row.
        /// </summary>
        public static string FillReadingsCount => "UPDATE TestRecords SET ReadingsCount = (SELECT COUNT(tr.TestRecordID) from TestReading tr WHERE TestRecords.TestRecordID=tr.TestRecordID GROUP BY tr.TestRecordID)";

        /// <summary>
        /// The Version table declares no default, so this row holds a NULL DBVersion.
        /// </summary>
        public static string InsertDefaultVersion => "INSERT INTO Version(DBVersion) DEFAULT VALUES";
        /// <summary>
        /// {0} is the version text, quoted inside the statement.
        /// </summary>
        public static string InsertVersion => "INSERT INTO Version(DBVersion) VALUES ('{0}')";

        /// <summary>
        /// Has no WHERE clause, so every row in Version gets the new value.
        /// </summary>
        public static string UpdateVersion => "UPDATE Version SET DBVersion='{0}'";

        /// <summary>
        /// Rows are matched by TestID. When the test has no row yet, InsertDataExportSetup is
        /// needed instead.
        /// </summary>
        public static string UpdateDataExportSetup => @"UPDATE DataExportSetup SET AutoExport=@AutoExport, AutoExportResults=@AutoExportResults, AutoExportStatistics=@AutoExportStatistics, 
                        IsAllTestRecord=@IsAllTestRecord, ExportType=@ExportType, Separator=@Separator WHERE TestID=@TestID";

        public static string InsertDataExportSetup => @"INSERT INTO DataExportSetup(AutoExport,AutoExportResults, AutoExportStatistics, IsAllTestRecord, ExportType, Separator, TestID)
                        VALUES (@AutoExport, @AutoExportResults, @AutoExportStatistics, @IsAllTestRecord, @ExportType, @Separator, @TestID)";


        /// <summary>
        /// Matches on TestID; a test without a ReportSetup row is left unchanged.
        /// </summary>
        public static string UpdateReportSetup => @"UPDATE ReportSetup SET UseDefaultTemplate=@UseDefaultTemplate, CustomReportTemplate=@CustomReportTemplate WHERE TestID=@TestID";

        public static string GetDataExportSetup => "SELECT * FROM DataExportSetup WHERE TestID = {0}";

        /// <summary>
        /// Returns the matching rows themselves, not a number; the count is how many rows are read.
        /// Records whose TestStatus is 'Ignore' are left out. So are records with a NULL
        /// TestStatus, because comparing NULL with != is not true.
        /// </summary>
        public static string GetTestRecordsCount => "SELECT * FROM TestRecords WHERE TestID = {0} AND TestStatus != 'Ignore'";

        /// <summary>
        /// Counts directly from the readings table. ReadingsCount in TestRecords holds the same
        /// figure once it has been filled.
        /// </summary>
        public static string GetReadingsCount => "SELECT COUNT(*) FROM TestReading WHERE TestRecordID = {0}";

        /// <summary>
        /// AutoExportResults, AutoExportStatistics and IsAllTestRecord are added one at a time to
        /// older DataExportSetup tables. InsertDataExportSetup and UpdateDataExportSetup name all
        /// three, so they fail until these have run.
        /// </summary>
        public static string AddAutoExportResult => "ALTER TABLE DataExportSetup ADD COLUMN AutoExportResults INTEGER";

        public static string AddUseGaugeBreak => "ALTER TABLE BreakDetector ADD COLUMN UseGaugeBreak INTEGER";

        public static string AddAutoExportStatistics => "ALTER TABLE DataExportSetup ADD COLUMN AutoExportStatistics INTEGER";

        public static string AddAllResults => "ALTER TABLE DataExportSetup ADD COLUMN IsAllTestRecord INTEGER";

        public static string AddRememberAnswer => "ALTER TABLE TestRecords ADD COLUMN RememberAnswer INTEGER";
        /// <summary>
        /// Rebuilds ReportSetup with ON DELETE CASCADE on TestID. Only TestID is carried over:
        /// every copied row gets UseDefaultTemplate 1, CustomReportTemplate is NULL, and IDs are
        /// assigned anew. The statements must run in the written order, because the copy reads
        /// ReportSetupTemp before it is dropped.
        /// </summary>
        public static string ReplaceReportSetup => @"ALTER TABLE ReportSetup RENAME TO ReportSetupTemp;
                                    CREATE TABLE ReportSetup ( 
                                                ID INTEGER PRIMARY KEY AUTOINCREMENT, 
                                                UseDefaultTemplate INTEGER, 
                                                CustomReportTemplate TEXT, 
                                                TestID INTEGER, 
                                                FOREIGN KEY(TestID) REFERENCES Tests ON DELETE CASCADE);
                                    INSERT INTO ReportSetup(UseDefaultTemplate,TestID)
                                                SELECT 1,TestID
                                                FROM ReportSetupTemp;
                                     DROP table ReportSetupTemp;";

        /// <summary>
        /// Rebuilds Annotations with Created as INTEGER. IF NOT EXISTS still creates the table,
        /// because the rename has just freed the name. ID is not copied, so annotations are
        /// renumbered. The new table has no TextColor or LimitToMeasurement column, so values in
        /// those columns are not carried over when this runs after the statements that add them.
        /// </summary>
        public static string AlterAnnotationsTestIdType => @"ALTER TABLE Annotations RENAME TO AnnotationsTemp;
                                    CREATE TABLE IF NOT EXISTS Annotations (
                                                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                                    TestID INTEGER NOT NULL,
                                                    TestRecordID TEXT,
                                                    Created INTEGER NOT NULL,
                                                    Name TEXT NOT NULL,
                                                    Type TEXT NOT NULL,
                                                    Thickness REAL,
                                                    DisplayName TEXT,
                                                    Color TEXT,
                                                    Editable INTEGER,
                                                    Coordinates TEXT,
                                                    ShowValues INTEGER,
                                                    IsUserDefined INTEGER,
                                                    XUnit TEXT,
                                                    YUnit TEXT);
                                    INSERT INTO Annotations(TestID,TestRecordID, Created, Name, Type, Thickness, DisplayName, Color, Editable, Coordinates, ShowValues, IsUserDefined, XUnit, YUnit) 
                                                            Select TestID,TestRecordID, Created, Name, Type, Thickness, DisplayName, Color, Editable, Coordinates, ShowValues, IsUserDefined, XUnit, YUnit from AnnotationsTemp;
                                    Drop TABLE AnnotationsTemp;";

        /// <summary>
        /// Runs the same rebuild as AlterAnnotationsTestIdType but makes Created TEXT again. TEXT
        /// affinity stores values copied from the INTEGER column as text. IDs are renumbered again,
        /// and TextColor and LimitToMeasurement are not carried over.
        /// </summary>
        public static string AlterAnnotationsCreatedType => @"ALTER TABLE Annotations RENAME TO AnnotationsTemp;
                                    CREATE TABLE IF NOT EXISTS Annotations(
                                                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                                    TestID INTEGER NOT NULL,
                                                    TestRecordID TEXT,
                                                    Created TEXT NOT NULL,
                                                    Name TEXT NOT NULL,
                                                    Type TEXT NOT NULL,
                                                    Thickness REAL,
                                                    DisplayName TEXT,
                                                    Color TEXT,
                                                    Editable INTEGER,
                                                    Coordinates TEXT,
                                                    ShowValues INTEGER,
                                                    IsUserDefined INTEGER,
                                                    XUnit TEXT,
                                                    YUnit TEXT);
                                    INSERT INTO Annotations(TestID,TestRecordID, Created, Name, Type, Thickness, DisplayName, Color, Editable, Coordinates, ShowValues, IsUserDefined, XUnit, YUnit) 
                                                    Select TestID,TestRecordID, Created, Name, Type, Thickness, DisplayName, Color, Editable, Coordinates, ShowValues, IsUserDefined, XUnit, YUnit from AnnotationsTemp;
                                    Drop TABLE AnnotationsTemp;";

        /// <summary>
        /// RemoveAnnotation later matches on TestID, Created and Name, while UpdateAnnotation uses
        /// the generated ID.
        /// </summary>
        public static string AddAnnotation => @"INSERT INTO [Annotations]([TestID], [TestRecordID], [Created], [Name], [Type], [Thickness], [DisplayName], [Color], [TextColor], [Editable], [Coordinates], [ShowValues], [IsUserDefined], [XUnit], [YUnit], [LimitToMeasurement])
                        VALUES (@TestID, @TestRecordID, @Created, @Name, @Type, @Thickness, @DisplayName, @Color,@TextColor, @Editable, @Coordinates, @ShowValues, @IsUserDefined, @XUnit, @YUnit, @LimitToMeasurement)";

        /// <summary>
        /// TestID, Created, Name and Type are not updated and keep their first saved values.
        /// </summary>
        public static string UpdateAnnotation => @"UPDATE Annotations SET TestRecordID=@TestRecordID, Thickness=@Thickness, DisplayName=@DisplayName, Color=@Color,TextColor=@TextColor, Editable=@Editable, Coordinates=@Coordinates, ShowValues=@ShowValues, IsUserDefined=@IsUserDefined, XUnit=@XUnit, YUnit=@YUnit, LimitToMeasurement=@LimitToMeasurement
                         WHERE ID=@ID";

        /// <summary>
        /// All three values are placed in quotes. TestID is compared as text with an INTEGER
        /// column, and SQLite converts it to a number. Every annotation matching all three values
        /// is deleted.
        /// </summary>
        public static string RemoveAnnotation => "DELETE FROM Annotations WHERE TestID = '{0}' AND Created = '{1}' AND Name = '{2}'";

        /// <summary>
        /// {0} is the TestRecordID, {1} a column name, and {2} and {3} the bounds. BETWEEN includes
        /// both ends, so with bounds 5 and 10, readings of 4, 7 and 11 give a count of 2. A NULL
        /// reading is not counted. A result of 0 means every reading lies within the bounds.
        /// </summary>
        public static string ToleranceCheckQuery => "SELECT COUNT(*) FROM TestReading where  TestRecordID={0} AND {1} NOT BETWEEN {2} AND {3}";

        /// <summary>
        /// IF NOT EXISTS leaves an existing index in place. The index leads with TestRecordID and
        /// Time, which fit the per-record and time-range reading queries. It covers Force and
        /// Torque but not Length.
        /// </summary>
        public static string CreateTestReadingIndex => "CREATE INDEX IF NOT EXISTS ReadingIndex on TestReading(TestRecordID, [Time], [Force], [Torque])";

        /// <summary>
        /// Measurement is NOT NULL, so counting it gives the full row count; 0 means the table is
        /// empty.
        /// </summary>
        public static string UnitConversionRowCount => "SELECT COUNT(Measurement) FROM UnitConversionTable";

        /// <summary>
        /// Measurement, BaseUnit and Unit are NOT NULL in the table, so binding NULL to any of them
        /// makes the insert fail.
        /// </summary>
        public static string InsertUnitConversion => @"INSERT INTO [UnitConversionTable] ([Measurement], [BaseUnitType], [BaseUnit], [UnitType], [Unit], [ConversionFactor])
                         VALUES (@Measurement, @BaseUnitType, @BaseUnit, @UnitType, @Unit , @ConversionFactor)";

        /// <summary>
        /// {0} is the column to take the maximum of and {1} the TestID. When the test has no
        /// readings the result is NULL. MinTimeOfTest below works the same way with Min.
        /// </summary>
        public static string MaxTimeOfTest => "select Max(TestReading.{0}) from TestReading where TestReading.TestRecordID in (select TestRecordId from TestRecords where TestRecords.TestID = {1})";

        public static string MinTimeOfTest => "select Min(TestReading.{0}) from TestReading where TestReading.TestRecordID in (select TestRecordId from TestRecords where TestRecords.TestID = {1})";

        /// <summary>
        /// {0} is the column returned and {1} the TestID. {2} and {4} are the columns compared, and
        /// {3} and {5} the lower and upper bounds, both inclusive. Passing the same column in {2}
        /// and {4} selects a closed range, for example Time from 100 to 200.
        /// </summary>
        public static string RangeQuery => "select TestReading.{0} from TestReading where TestReading.TestRecordID in (select TestRecordId from TestRecords where TestRecords.TestID = {1}) AND TestReading.{2} >= {3} AND TestReading.{4} <= {5}";


        /// <summary>
        /// Rebuilds TestReading with separate Force, Length and Torque columns and moves the old
        /// reading values by the test's TestType: tests of type 'Torque' put the value in Torque,
        /// all others in Force. select * copies the Temp table's columns in order, so it must yield
        /// exactly three columns. A test whose TestType is NULL matches neither condition, so its
        /// readings are not copied.
        /// </summary>
        public static string AlterTestReadingToIncludeDataSource => @"ALTER TABLE TestReading RENAME TO TestReadingTemp;
            CREATE TABLE TestReading (
                            TestRecordID	INTEGER,
                            [Time]	INTEGER,
                            Force	REAL,
                            Length	REAL,
                            Torque REAL,
                            FOREIGN KEY(TestRecordID) REFERENCES TestRecords);
            INSERT INTO TestReading(TestRecordID, [Time], Force) select* from TestReadingTemp where TestRecordID IN(select TestRecordID from TestRecords where TestID IN (Select TestID from Tests where TestType != 'Torque'));
            INSERT INTO TestReading(TestRecordID, [Time], Torque) select* from TestReadingTemp where TestRecordID IN(select TestRecordID from TestRecords where TestID IN (Select TestID from Tests where TestType = 'Torque'));";

        /// <summary>
        /// Runs six renames in order in one text. Each fails when its old column is absent, so the
        /// text fits only tables that still have the TimeRange column names.
        /// </summary>
        public static string RenameColumnConfigTimeRangeColumns => @"ALTER TABLE ColumnConfig RENAME COLUMN TimeRangeEnabled TO RangeEnabled;
            ALTER TABLE ColumnConfig RENAME COLUMN TimeRangeShowGraph TO RangeShowGraph;
            ALTER TABLE ColumnConfig RENAME COLUMN TimeRangeStart TO RangeStart;
            ALTER TABLE ColumnConfig RENAME COLUMN TimeRangeStartUnit TO RangeStartUnit;
            ALTER TABLE ColumnConfig RENAME COLUMN TimeRangeEnd TO RangeEnd;
            ALTER TABLE ColumnConfig RENAME COLUMN TimeRangeEndUnit TO RangeEndUnit;";

        /// <summary>
        /// These ALTER statements each add one column to older TestSetupParams tables, and existing
        /// rows get NULL in it.
        /// </summary>
        public static string AlterTestSetupParamsToIncludeAutoZeroID => "ALTER TABLE TestSetupParams ADD COLUMN AutoZeroID INTEGER";

        public static string AlterTestSetupParamsToIncludeIsVariableSampleInfo => "ALTER TABLE TestSetupParams ADD COLUMN IsVariableSampleInfo INTEGER";

        public static string AlterTestSetupParamsToIncludeAutoReturn => "ALTER TABLE TestSetupParams ADD COLUMN AutoReturn INTEGER";

        /// <summary>
        /// Holds two statements in one string, so the command that runs it must execute both.
        /// Existing rows get the defaults, FilterOption 0 and FilterValue 250, instead of NULL.
        /// </summary>
        public static string AlterTestSetupParamsToIncludeFilterOption =>
            "ALTER TABLE TestSetupParams ADD COLUMN FilterOption INTEGER DEFAULT 0;" +
            "ALTER TABLE TestSetupParams ADD COLUMN FilterValue INTEGER DEFAULT 250;";

        public static string AlterStartLimitToIncludeSpeed => "ALTER TABLE StartLimit ADD COLUMN Speed TEXT";

        /// <summary>
        /// Adds Dependency to older SelectedResults tables; existing rows get NULL.
        /// </summary>
        public static string AlterSelecetedResultsToIncludeDependency => "ALTER TABLE SelectedResults ADD COLUMN Dependency TEXT";

        public static string AlterAnnotationsToAddLimitToMeasurement => "ALTER TABLE Annotations ADD COLUMN LimitToMeasurement INTEGER";

        public static string AlterTestsToAddRunViewLayout => "ALTER TABLE Tests ADD COLUMN RunViewLayout BLOB";

        /// <summary>
        /// Adds StopReason, then moves the old status values into the TestStatus and StopReason
        /// pair. Order matters: 'Break' is assigned before 'Limit'. An AutoStop record with both
        /// BreakInterval and LimitVal above 0 therefore ends as Break, because after the first
        /// update its status is no longer 'AutoStop'. An AutoStop record matching neither keeps its
        /// status and gets a NULL reason.
        /// </summary>
        public static string AlterTestRecordsToAddStopReason => @"ALTER TABLE TestRecords ADD COLUMN StopReason TEXT;
              UPDATE TestRecords SET TestStatus = 'Stop', StopReason='Manual' where TestStatus='ManualStop';
              UPDATE TestRecords SET TestStatus = 'Stop', StopReason = 'Break' where TestStatus = 'AutoStop' and BreakInterval > 0;
              UPDATE TestRecords SET TestStatus = 'Stop', StopReason = 'Limit' where TestStatus = 'AutoStop' and LimitVal > 0;
              UPDATE TestRecords SET TestStatus = 'Stop', StopReason = 'Overload' where TestStatus = 'Overload';
              UPDATE TestRecords SET TestStatus = 'Stop', StopReason = 'Abort' where TestStatus = 'Abort';";

        /// <summary>
        /// Existing rows get the declared default text. TextColor in CreateAnnotation has no
        /// default, so a new table gets no such default.
        /// </summary>
        public static string AlterAnnotationsToAddTextColor => "ALTER TABLE Annotations ADD COLUMN TextColor TEXT DEFAULT '#FF000000'";

        public static string AlterTestRecordToAddSampleInfo => "ALTER TABLE TestRecords ADD COLUMN SampleInfo TEXT;";

        /// <summary>
        /// Uses the same default as CreateColumnConfig, so older and newer tables give the same
        /// Color to rows that do not write one.
        /// </summary>
        public static string AlterColumnConfigToAddColorInfo => "ALTER TABLE ColumnConfig ADD COLUMN Color TEXT DEFAULT '#FFB5E61D';";

        /// <summary>
        /// Holds two ADD COLUMN statements in one string, and both must run.
        /// </summary>
        public static string AlterTestRecordToAddExtensionPeakResults => "ALTER TABLE TestRecords ADD COLUMN eTPK REAL;ALTER TABLE TestRecords ADD COLUMN eCPK REAL;";

        /// <summary>
        /// Replaces DataSourceInfo with one row per SelectedGauge row, then rebuilds TestRecords.
        /// Deleting from sqlite_sequence resets the AUTOINCREMENT counter, so the new Ids start at
        /// 1 again. Each gauge gets SNo 'NA/' followed by its TestID, for example 'NA/7', and its
        /// Model as both Name and MNo. TestRecords is copied out, dropped, created from
        /// CreateTestRecords and filled back, which gives it the GaugeID foreign key to
        /// DataSourceInfo.
        /// </summary>
        public static string MergeSelectedGaugeToDataSourceInfo => $@"DELETE FROM DataSourceInfo;
                delete from sqlite_sequence where name='DataSourceInfo';
                INSERT INTO DataSourceInfo(Name, SNo, MNo, Quantity, Type, Live, ReadingSource) Select Model, 'NA/'||TestID, Model, 8, 8, 1 ,1 from SelectedGauge;
                CREATE TABLE TestRecordsTemp AS SELECT * FROM TestRecords;
                DROP TABLE TestRecords;
                {CreateTestRecords};
                INSERT INTO TestRecords({GetAllTestRecordColumns()}) SELECT {GetAllTestRecordColumns()} FROM TestRecordsTemp;
                DROP TABLE TestRecordsTemp;";

        /// <summary>
        /// Supplies both the target and the source column lists in
        /// MergeSelectedGaugeToDataSourceInfo, so the copied values line up by position.
        /// </summary>
        private static string GetAllTestRecordColumns()
        {
            return @"TestRecordID, SequenceNo, CreatedDate, ColorID, GraphThickness,
                    LineStyle,TPK, CPK, TestID, TestResult, TestStatus, StopReason, UserComment,
                    TestSetupParamID, GaugeID, BreakInterval, LimitVal, RememberAnswer, SampleInfo, ReadingsCount";
        }

        /// <summary>
        /// Declared as a field with an initializer, unlike the properties around it, so its text is
        /// assigned once when the class is first used. It swaps two GUID values for two others in
        /// ColumnConfig, SelectedResults and SelectedResultForReportLink. This keeps the three
        /// tables matching, since their rows are paired by GUID. Rows with any other GUID are
        /// untouched.
        /// </summary>
        public static string UpdateMaxMinResultGuid = @"UPDATE ColumnConfig SET GUID='e1a2fc03-def5-4805-bdb0-5be47876517b' WHERE ColumnConfig.GUID='44f885ab-54e7-4dfc-993e-7d88f49ac534';
            UPDATE ColumnConfig SET GUID='c62800d1-9968-4e5c-a9f1-31edfdb4bdb9' WHERE ColumnConfig.GUID='4a4b1e5f-e53b-42a5-b075-84ca17f3c7d5';

            UPDATE SelectedResults SET GUID='e1a2fc03-def5-4805-bdb0-5be47876517b' WHERE SelectedResults.GUID='44f885ab-54e7-4dfc-993e-7d88f49ac534';
            UPDATE SelectedResults SET GUID='c62800d1-9968-4e5c-a9f1-31edfdb4bdb9' WHERE SelectedResults.GUID='4a4b1e5f-e53b-42a5-b075-84ca17f3c7d5';

            UPDATE SelectedResultForReportLink SET GUID='e1a2fc03-def5-4805-bdb0-5be47876517b' WHERE SelectedResultForReportLink.GUID='44f885ab-54e7-4dfc-993e-7d88f49ac534';
            UPDATE SelectedResultForReportLink SET GUID='c62800d1-9968-4e5c-a9f1-31edfdb4bdb9' WHERE SelectedResultForReportLink.GUID='4a4b1e5f-e53b-42a5-b075-84ca17f3c7d5';";
    }
}
