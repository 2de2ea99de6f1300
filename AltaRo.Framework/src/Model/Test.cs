/*
 * Models one stored force test definition. It ties the test's info and data sources to a current
 * test setup, to histories of the setup parameters and pre-test questions its records used, to the
 * selected results and to the records themselves, and it persists all of these through a
 * ForceTestDataSource. Assigning DataSources is the step that builds the current setup, so a
 * stored test is restored with LoadTestInfo first, then Load, then LoadTestRecord for each record
 * and finally AssignCurrentSetup. During a run, StartNew saves the setup only when it differs from
 * the last record's, and StopTest detaches the current setup from the finished record. UnloadTest
 * writes the remaining state and clears the in-memory lists.
 */
using NLog;

using RALMEFEN.Jallatix.Devices;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;

using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.Framework.Converters;
using AltaRo.Framework.Enums;
using ForceTestResults;

using JallatixCommon.Enums;

using System;
using System.Linq;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using StandardUnits;
using System.Data;
using System.ComponentModel.DataAnnotations;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// View model in which TestSetupParamsCollection and PreTestQuestionsCollection act as parallel
    /// histories. Their last entries describe the setup the newest record ran with, and StartNew,
    /// LoadTestRecord and Rollback compare against or trim those tail entries.
    /// </summary>
    public class Test : ExtendedViewModelBase
    {
        #region | Variables |

        /// <summary>
        /// Creation time as DateTime ticks, set from the local clock in the constructor and
        /// replaced by the stored value in LoadTestInfo.
        /// </summary>
        private long _createdTicks;
        private ICalculatedResultManager _calculatedResultManager;
        /// <summary>
        /// Pool of every pre-test question defined for this test, filled by LoadPretestQuestions.
        /// Records and templates pick their questions from this pool by QuestionID.
        /// </summary>
        private List<PreTestQuestion> _pretestQuestions;
        private bool _newGauge;
        /// <summary>
        /// Result collection that new setups are built on and that dependency GUIDs are resolved
        /// against. It is taken from the setup in OnDataSourcesChanged and replaced by
        /// LoadSelectedResults.
        /// </summary>
        private RangeObservableCollection<IForceResult> _results;
        private DataSourceDescriptor[] _dataSources;
        private ITestSetup _currentTestSetup;

        private Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion
        #region | Ev ent |

        public event EventHandler DataSourcesChanged;

        #endregion
        #region | Properties |

        /// <summary>
        /// Built from the stored ticks on each read. Ticks of 0, as left by a failed parse in
        /// LoadTestInfo, give DateTime.MinValue.
        /// </summary>
        public DateTime CreatedOn
        {
            get
            {
                return new DateTime(_createdTicks);
            }
        }

        /// <summary>
        /// The quantity this test measures, read from TestInfo.PrimarySource. CanRunTest and
        /// LoadTestInfo compare against it.
        /// </summary>
        public EQuantity Type { get { return TestInfo.PrimarySource; } }

        public ITestSetup CurrentTestSetup
        {
            get
            {
                return _currentTestSetup;
            }
            // Each non-null assignment passes the gauge currently in ConnectedGauge to the new
            // setup, so set ConnectedGauge first when both change.
            private set
            {
                _currentTestSetup = value;

                _currentTestSetup?.OnGaugeAttached(ConnectedGauge);
            }
        }

        /// <summary>
        /// History of setup parameters, one entry per distinct setup. OnDataSourcesChanged,
        /// SaveCurrentSetupIfNew and LoadTestSetupParams append to it, and its last entry is
        /// treated as the current parameters.
        /// </summary>
        public List<TestSetupParams> TestSetupParamsCollection { get; protected set; }

        /// <summary>
        /// History of pre-test question sets, kept in step with TestSetupParamsCollection. Rollback
        /// removes the last entry of both together.
        /// </summary>
        public List<PreTestQuestionCollection> PreTestQuestionsCollection { get; protected set; }

        public EDirection Direction { get; set; }
        /// <summary>
        /// Copies the current setup's results into a new array, so changes to the array do not
        /// touch the setup. This throws while no setup exists.
        /// </summary>
        public IForceResult[] Results { get { return CurrentTestSetup.Results.ToArray(); } }
        public ObservableCollection<TestRecord> TestRecords { get; private set; }
        public DateTime LastUsed { get; private set; }
        public ForceResultManager ResultManager { get; internal set; }
        public ICalculatedResultManager CalculatedResultManager { get { return _calculatedResultManager; } }
        /// <summary>
        /// Gets the test ID
        /// </summary>
        public int TestID { get; private set; }
        /// <summary>
        /// Gets the connected gauge device
        /// </summary>
        public GaugeDevice GaugeDevice { get; internal set; }
        /// <summary>
        /// Determines whether this test instance is a template or not
        /// </summary>
        public bool IsTemplate { get; internal set; }
        /// <summary>
        /// Gets the settings
        /// </summary>
        public GeneralSettings Settings { get; internal set; }
        /// <summary>
        /// Gets the user-defined graph annotations
        /// </summary>
        public List<IAnnotationModel> UserDefinedAnnotations { get; private set; }
        /// <summary>
        /// Gets the number of test under this test type.
        /// </summary>
        public int TestCount { get; private set; }
        /// <summary>
        /// Gets or sets the gauge attached to this test
        /// </summary>
        public Gauge ConnectedGauge { get; set; }
        /// <summary>
        /// Indicates whether the connected gauge is compatible to run this test
        /// </summary>
        public bool CanRunTest { get { return ConnectedGauge != null && ConnectedGauge.Type == Type; } }
        /// <summary>
        /// Fixed at construction. It supplies the name, icon and primary quantity, and it is passed
        /// into every TestSetup built here.
        /// </summary>
        public ITestInfo TestInfo { get; }
        /// <summary>
        /// Gets or sets the data access layer for this test
        /// </summary>
        public ForceTestDataSource ForceTestDataSource { get; internal set; }

        /// <summary>
        /// Serialized run view layout. UnloadTest writes what Get returns, and SetRunViewLayout
        /// feeds the stored bytes back through Set, both only when a layout object is attached.
        /// </summary>
        public ISupportSerialization<byte[]> RunViewLayout { get; set; }
        public DataSourceDescriptor[] DataSources
        {
            get
            {
                return _dataSources;
            }
            // Every assignment, even of the same array, validates the sources and replaces
            // CurrentTestSetup with a fresh one. CopyFrom writes the field directly to avoid this.
            set
            {
                _dataSources = value;
                OnDataSourcesChanged();
            }
        }

        #endregion

        #region | Constructor |

        /// <summary>
        /// Builds a test instance
        /// </summary>
        /// <param name="testInfo">
        /// The test information that will provide the test setup and resources
        /// </param>
        /// <param name="direction">
        /// The direction in which the readings is to be interpreted
        /// </param>
        public Test(ITestInfo testInfo, EDirection direction)
        {
            TestInfo = testInfo;
            Direction = direction;
            // Uses local time, as UpdateLastUsedDate does.
            _createdTicks = DateTime.Now.Ticks;
            UserDefinedAnnotations = new List<IAnnotationModel>();
            TestSetupParamsCollection = new List<TestSetupParams>();
            PreTestQuestionsCollection = new List<PreTestQuestionCollection>();
            TestRecords = new ObservableCollection<TestRecord>();
            // The calculated result manager is bound to this instance. UnloadTest sets it to null
            // and Load creates a new one.
            _calculatedResultManager = new CalculatedResultManager(this);
            _pretestQuestions = new List<PreTestQuestion>();
        }

        #endregion

        #region | Methods |

        #region | Internal |

        /// <summary>
        /// Gets the number of tests
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        internal void GetTestCount(ForceTestDataSource forceTestDataSource)
        {
            // Reads the stored record count for TestID, so SaveGeneralInfo or LoadTestInfo must
            // have set the ID first.
            TestCount = forceTestDataSource.GetTestRecordsCount(TestID);
        }

        /// <summary>
        /// Call this method if one test is to be removed
        /// </summary>
        internal void Remove()
        {
            // Adjusts only the in-memory count. Nothing is removed from TestRecords or from the
            // database here.
            TestCount--;
        }

        /// <summary>
        /// Calling this method will clear the peak loads register and create a new record instance
        /// </summary>
        protected internal TestRecord StartNew(ForceTestDataSource forceTestDataSource, int sequenceNo)
        {
            // Reads through CurrentTestSetup and its TestSetupParams, so a setup must exist before
            // a record is started.
            _logger.Debug($"Break detector is enabled? :{CurrentTestSetup.TestSetupParams.BreakDetector.ManualDetectEnabled}");
            ITestSetup testSetup = CurrentTestSetup;
            // Works on a local reference so SaveCurrentSetupIfNew can swap in the last record's
            // setup instance when nothing changed, leaving CurrentTestSetup itself untouched.
            SaveCurrentSetupIfNew(forceTestDataSource, ConnectedGauge, ref testSetup);

            // The final false marks a newly run record, while LoadTestRecord passes true. The
            // record gets the test's current data sources.
            TestRecord record = new TestRecord(
                sequenceNo,
                TestID,
                Direction,
                testSetup,
                ConnectedGauge,
                _calculatedResultManager,
                forceTestDataSource,
                this.Settings,
                false)
            { DataSources = DataSources };

            // Only the first range annotation is considered, and only when it is not tied to
            // specific records. Its range limit becomes the new record's tolerance.
            IAnnotationModel toleranceLineAnnotaion = UserDefinedAnnotations.FirstOrDefault(p => p is RangeAnnotationModel);
            if (toleranceLineAnnotaion != null && toleranceLineAnnotaion.TestRecords == null)
            {
                record.ToleranceLimit = ((RangeAnnotationModel)toleranceLineAnnotaion).RangeLimit;
            }

            TestRecords.Add(record);
            // TestCount tracks stored records, so it grows here alongside TestRecords.
            TestCount++;
            return record;
        }

        #endregion
        #region | Protected virtual |

        /// <summary>
        /// Creates a test setup instance based on the test resources of the test package
        /// </summary>
        /// <param name="dataSources"></param>
        /// <returns></returns>
        protected virtual ITestSetup NewTestSetup(DataSourceDescriptor[] dataSources)
        {
            // Each setup gets its own Df3Test over the given sources, with its TcmMode taken from
            // the test's Direction.
            return new TestSetup(TestInfo, new Df3Test(dataSources) { TcmMode = Direction }, dataSources);
        }

        /// <summary>
        /// Gets the available results of this test instance
        /// </summary>
        /// <returns></returns>
        public virtual IForceResult[] GetResults()
        {
            // Asks ResultManager for the results available to this test name and data sources,
            // passing the peel and friction result names. LoadSelectedResults looks up stored
            // selections in this list.
            return ResultManager.GetResults(TestInfo.Name, this.DataSources, NewtonResult.Peel.ToString(), NewtonResult.Friction.ToString());
        }

        protected virtual void OnDataSourceValidation()
        {
            // Every test needs a force source. A missing one throws before any setup is built, and
            // the field already holds the rejected array when this happens.
            DataSourceDescriptor dataSource = DataSources.FirstOrDefault(p => p.QuantityType == EQuantity.Force);
            if (dataSource == null)
            {
                throw new MissingFieldException("Force data source missing from the set of attached data sources");
            }
        }

        private void OnDataSourcesChanged()
        {
            OnDataSourceValidation();

            // The setup is built only after validation passes. The CurrentTestSetup setter then
            // passes it ConnectedGauge.
            CurrentTestSetup = NewTestSetup(DataSources);
            CurrentTestSetup.GeneralInfo.Icon = BinaryToImageConverter.UriSourceToBinaryImage(TestInfo.ResourceIcon);
            // From here on, _results is the same collection the setup holds, so AppendResults and
            // dependency lookups see each other's changes until LoadSelectedResults replaces it.
            _results = CurrentTestSetup.Results;
            // The new setup's parameters and questions form a fresh history entry, which Load and
            // AssignCurrentSetup later read back with Last.
            TestSetupParamsCollection.Add(CurrentTestSetup.TestSetupParams);
            PreTestQuestionsCollection.Add(CurrentTestSetup.PreTestQuestions);
            this.DataSourcesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateRecordPreTestQuestionLink(ForceTestDataSource forceTestDataSource)
        {
            // Record ID 0 holds the test-level question links. The old links are removed, then one
            // link is written per current question, or a single link with question ID 0 when there
            // are none. AssignCurrentSetup reads these links back. Failures are only logged at
            // debug level.
            try
            {
                forceTestDataSource.RemoveRecordPretestQuestionLink(TestID, 0);
                if (CurrentTestSetup.PreTestQuestions.Any())
                {
                    CurrentTestSetup.PreTestQuestions.ForEach(p => forceTestDataSource.SaveRecordPretestQuestionLink(TestID, 0, p.QuestionID));
                }
                else
                {
                    forceTestDataSource.SaveRecordPretestQuestionLink(TestID, 0, 0);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Error occurred while updating the Record-PreTestQuestion link");
            }
        }

        private void SaveCurrentSetupIfNew(ForceTestDataSource forceTestDataSource, Gauge connectedGauge, ref ITestSetup testSetup)
        {
            // With no records yet, the else branch saves the whole setup unconditionally.
            if (TestRecords.Any())
            {
                _logger.Info("Saving all the test records...");
                // If the last record already ran with an equal setup, its instance is reused.
                // Consecutive records then share one setup and nothing is saved.
                if (TestRecords.Last().TestSetup.Equals(this.CurrentTestSetup))
                {
                    testSetup = TestRecords.Last().TestSetup;
                }
                else
                {
                    TestSetupParams lastSetupParams = TestSetupParamsCollection.LastOrDefault();
                    // Parameters are saved only when they differ from the last history entry,
                    // which is passed along as the previous value. An empty history saves no
                    // parameters here.
                    if (lastSetupParams != null && !lastSetupParams.Equals(CurrentTestSetup.TestSetupParams))
                        try
                        {
                            this.CurrentTestSetup.TestSetupParams.Save(forceTestDataSource, lastSetupParams, TestID, false);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Error while saving TestSetupParams");
                        }
                    PreTestQuestionCollection lastPreTestSetup = PreTestQuestionsCollection.LastOrDefault();
                    foreach (var question in CurrentTestSetup.PreTestQuestions)
                    {
                        // A question counts as new when the last history set has no entry with the
                        // same text and answer type. Only such questions are saved, and with no
                        // history set every question is saved.
                        if (lastPreTestSetup?.FirstOrDefault(x => x.Question == question.Question
                        && x.AnswerDataType == question.AnswerDataType) == null)
                        {
                            try
                            {
                                question.Save(forceTestDataSource, TestID);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Error while saving Pretest Question");
                            }
                        }
                    }

                    // The current setup becomes the record's setup and a new history entry, so the
                    // next record compares against it.
                    testSetup = CurrentTestSetup;
                    TestSetupParamsCollection.Add(CurrentTestSetup.TestSetupParams);
                    PreTestQuestionsCollection.Add(CurrentTestSetup.PreTestQuestions);
                }
            }
            else
            {
                // For the first record, parameters are saved with no previous value and every
                // current question is saved. Exceptions in this branch are not caught.
                testSetup.TestSetupParams.Save(forceTestDataSource, null, TestID, false);
                foreach (PreTestQuestion q in CurrentTestSetup.PreTestQuestions)
                {
                    q.Save(forceTestDataSource, TestID);
                }
            }
        }

        public virtual void StopTest(EStopOption stopOption)
        {
            // Does nothing when no record exists.
            if (TestRecords.Count > 0)
            {
                var lastRecord = TestRecords.Last();
                if (!lastRecord.HasStopped)
                {
                    lastRecord.Stop(stopOption);
                }
                _logger.Debug("Ending reading consumer queue");
                // Closes the record's readings queue to further additions, even when the record
                // had already stopped.
                lastRecord.TestReadingsQ.CompleteAdding();

                // After StartNew the finished record and the test can share one setup instance.
                // Cloning gives the test its own copy, so later edits to the current setup cannot
                // change the record's setup. The comparison is by reference.
                if (CurrentTestSetup == lastRecord.TestSetup)
                {
                    CurrentTestSetup = lastRecord.TestSetup.Clone() as ITestSetup;
                }
            }
        }
        #endregion

        #region results

        private void UpdateResultDependencies(IForceResult result)
        {
            if (result.Dependencies != null)
            {
                foreach (var dResultGuid in result.Dependencies)
                {
                    // Each listed GUID is looked up in _results. When several match, the last one
                    // found becomes Dependency, and unmatched GUIDs leave it unchanged.
                    var dependantResult = _results.FirstOrDefault(p => p.Id == dResultGuid);
                    if (dependantResult != null)
                    {
                        result.Dependency = dependantResult;
                    }
                }
            }
        }

        private void OnResultPropertyChanged(object sender, ResultPropertyEventArgs e)
        {
            // Only ResultValueConfig senders are written back, through the ForceTestDataSource
            // property, which must be set.
            ResultValueConfig resultConfig = sender as ResultValueConfig;
            if (resultConfig != null)
            {
                this.ForceTestDataSource.UpdateResultConfig(resultConfig);
            }
        }

        private void TrackResultPropertyChanges(IForceResult result, bool register)
        {
            if (result.Configuration != null)
            {
                // Removing the handler first keeps a result from being subscribed twice when
                // registered again. With register false this only unsubscribes.
                result.Configuration.ColumnModified -= OnResultPropertyChanged;
                if (register)
                {
                    result.Configuration.ColumnModified += OnResultPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Appends the provided result
        /// </summary>
        /// <param name="results"></param>
        public void AppendResults(params IForceResult[] results)
        {
            // Null or empty input is ignored.
            if (results != null && results.Any())
            {
                CurrentTestSetup.Results.AddRange(results);
                // Dependencies are resolved against _results after the add. A result can therefore
                // depend on another from the same call when _results is the setup's collection.
                results.ForEach(UpdateResultDependencies);
                results.ForEach(p =>
                {
                    TrackResultPropertyChanges(p, true);
                });
            }
        }

        /// <summary>
        /// Removes the provided test result
        /// </summary>
        /// <param name="result"></param>
        public void DeleteResult(IForceResult result)
        {
            try
            {
                // Unsubscribes before removing. Any exception is logged and not rethrown.
                TrackResultPropertyChanges(result, false);
                CurrentTestSetup.Results.Remove(result);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while DeleteResult:{0}", ex);
            }
        }

        #endregion

        #region db

        /// <summary>
        /// Updates the current setup of this test with the given copy
        /// </summary>
        /// <param name="record"></param>
        public void OverwriteCurrentSetup(TestRecord record)
        {
            // The record's setup instance is shared, not copied, and the setter passes it
            // ConnectedGauge.
            CurrentTestSetup = record.TestSetup;
        }

        /// <summary>
        /// saves this test information to the database
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        internal void SaveGeneralInfo(ForceTestDataSource forceTestDataSource, string testType)
        {
            // TestID comes from this save, so the data sources must be written after it, under the
            // new ID.
            TestID = forceTestDataSource.SaveTestInfo(CurrentTestSetup.GeneralInfo, this, testType);
            forceTestDataSource.SaveTestDataSources(TestID, this.DataSources);
        }

        internal void LoadTestInfo(DataRow dRow, ForceTestDataSource forceTestDataSource, DataSourceDescriptor[] dataSources)
        {
            // Unparsable values leave 0: TestID becomes 0, and so do the creation and last-used
            // ticks.
            int.TryParse(dRow[DbColumn.TestInfo.TestID.ToString()].ToString(), out int testID);
            TestID = testID;
            long.TryParse(dRow[DbColumn.TestInfo.CreatedDate.ToString()].ToString(), out long createdTicks);
            _createdTicks = createdTicks;
            long.TryParse(dRow[DbColumn.TestInfo.LastUsedDate.ToString()].ToString(), out long lastUsedTicks);
            this.LastUsed = new DateTime(lastUsedTicks);
            // Direction is set before DataSources below, because NewTestSetup reads it for the
            // Df3Test mode.
            Direction = dRow[DbColumn.TestInfo.Direction.ToString()].ToString().Parse<EDirection>();
            string testName = dRow[DbColumn.TestInfo.TestName.ToString()].ToString();
            string desription = dRow[DbColumn.TestInfo.Description.ToString()].ToString();

            byte[] icon = null;
            if (dRow[DbColumn.TestInfo.Icon.ToString()] != DBNull.Value)
            {
                icon = (byte[])dRow[DbColumn.TestInfo.Icon.ToString()];
            }

            var dataSourcesReturned = forceTestDataSource.GetTestDataSources(testID);

            // The default sources are every given descriptor for force or for this test's own
            // quantity.
            var testSpecificDataSources = dataSources.Where(p => p.QuantityType == EQuantity.Force || p.QuantityType == Type).ToList();

            // Stored sources replace the defaults when any exist. For each stored row, the first
            // given descriptor with the stored quantity is added.
            if (dataSourcesReturned.Rows.Count > 0)
            {
                testSpecificDataSources.Clear();
                foreach (DataRow row in dataSourcesReturned.Rows)
                {
                    int type = Convert.ToInt32(row[DbColumn.TestType.Type.ToString()]);
                    EQuantity quantity = (EQuantity)Convert.ToInt32(row[DbColumn.TestType.Quantity.ToString()]);
                    testSpecificDataSources.Add(dataSources.FirstOrDefault(p => p.QuantityType == quantity));
                }
            }

            // Assigning DataSources runs OnDataSourcesChanged, which creates CurrentTestSetup. The
            // general info load below depends on that setup existing.
            this.DataSources = testSpecificDataSources.ToArray();

            CurrentTestSetup.GeneralInfo.Load(testName, desription, icon);
        }

        /// <summary>
        /// Update database after all readings are taken
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        internal void UnloadTest(ForceTestDataSource forceTestDataSource)
        {
            // The order is gauge settings, then any unsaved setup change, then the test-level
            // question links. Only after that are the histories cleared, since
            // SaveCurrentSetupIfNew reads them.
            forceTestDataSource.SaveGaugeCommSettings(this.GaugeDevice, TestID);

            var setup = CurrentTestSetup;
            // Passes null as the gauge. The setup returned through ref is not used afterwards;
            // only the saves matter.
            SaveCurrentSetupIfNew(forceTestDataSource, null, ref setup);

            UpdateRecordPreTestQuestionLink(forceTestDataSource);

            TestSetupParamsCollection.Clear();
            PreTestQuestionsCollection.Clear();

            // TestRecords is cleared through DispatcherInvoke, and the run view layout is saved in
            // the same call. A failure saving the layout is logged at debug level.
            DispatcherInvoke(() =>
            {
                TestRecords.Clear();
                try
                {
                    this.ForceTestDataSource.UpdateRunViewLayout(TestID, RunViewLayout?.Get());
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "Error occured while saving Run View Layout");
                }

            });

            this.CalculatedResultManager.ClearAll();
            // StartNew and LoadTestRecord would pass null to new records from here until Load
            // creates a new manager.
            _calculatedResultManager = null;
        }

        internal TestRecord LoadTestRecord(ForceTestDataSource forceTestDataSource, DataRow dRow)
        {
            _logger.Debug("Begin - Load test record");
            TestRecord record = null;

            // Finds the stored parameter set in the history by ID, so LoadTestSetupParams must
            // have run first. An unknown or unparsable ID gives null parameters.
            int.TryParse(dRow["TestSetupParamID"].ToString(), out int testParamsId);
            TestSetupParams testSetupParams = TestSetupParamsCollection.FirstOrDefault(x => x.TestSetupParamID == testParamsId);

            int.TryParse(dRow[DbColumn.TestRecord.SequenceNo.ToString()].ToString(), out int sequenceNo);
            int.TryParse(dRow[DbColumn.TestInfo.TestRecordID.ToString()].ToString(), out int testRecordId);

            // Remember-answers is enabled only when the stored text is exactly "1".
            bool isRememberAnswerEnabled = dRow["RememberAnswer"].ToString() == "1" ? true : false;
            //Load pretest questions
            var preTestQuestions = LoadPretestQuestionForRecord(forceTestDataSource, testRecordId, out bool foundEntries);
            preTestQuestions.IsRememberAnswersEnabled = isRememberAnswerEnabled;
            // Each loaded record adds its question set to the history, in parallel with the
            // parameter history.
            PreTestQuestionsCollection.Add(preTestQuestions);
            TestSetup testSetup;
            _logger.Debug("Creating a TestSetup instance...");
            // The record's setup uses the shared _results and the current setup's general info.
            testSetup = new TestSetup(TestInfo,
                this.CurrentTestSetup.GeneralInfo,
                testSetupParams,
                _results,
                preTestQuestions)
            { GeneralInfo = CurrentTestSetup.GeneralInfo };

            // When the previous record's setup has equal parameters and the same questions, its
            // instance is reused. Runs of identical records then share one setup, as StartNew
            // makes them.
            if (this.TestRecords.Count > 0 && this.CompareSetup(this.TestRecords.Last().TestSetup, testSetup))  // if anything mathces in test setup,
            {
                testSetup = this.TestRecords.Last().TestSetup as TestSetup;// use the same test setup instead of creating different ones;
            }

            _logger.Debug("Creating a TestRecord instance...");
            // No gauge is attached to a loaded record, and true marks it as loaded rather than
            // newly run.
            record = new TestRecord(sequenceNo, TestID, Direction, testSetup, null, _calculatedResultManager, forceTestDataSource, this.Settings, true)
            { DataSources = DataSources };

            // The record's own data is read from the same row after construction.
            record.Load(dRow, testRecordId);

            _logger.Debug("Adding test record to the collection");
            this.TestRecords.Add(record);
            _logger.Debug("End - Load test record");
            return record;
        }

        private bool ComparePreTestQuestions(PreTestQuestionCollection preTestQuestions, PreTestQuestionCollection compareWith)
        {
            bool setupEqual = true;
            // The sets are equal only when they have the same size and every question in each has
            // a match in the other by text and answer type. Both directions matter: for [A, A]
            // against [A, B], the first loop passes and only the second loop finds that B is
            // unmatched.
            if (preTestQuestions.Count != compareWith.Count)
            {
                setupEqual = false;
            }
            else
            {
                foreach (var question in preTestQuestions)
                {
                    if (compareWith.FirstOrDefault(x => x.Question == question.Question
                    && x.AnswerDataType == question.AnswerDataType) == null)
                    {
                        setupEqual = false;
                        break;
                    }
                }
                if (setupEqual)
                {
                    foreach (var question in compareWith)
                    {
                        if (preTestQuestions.FirstOrDefault(x => x.Question == question.Question
                        && x.AnswerDataType == question.AnswerDataType) == null)
                        {
                            setupEqual = false;
                            break;
                        }
                    }
                }
            }
            return setupEqual;
        }

        private bool CompareSetupParams(TestSetupParams setupParams, TestSetupParams compareWith)
        {
            // The comparison rests entirely on TestSetupParams.Equals.
            bool areEqual = setupParams.Equals(compareWith);
            return areEqual;
        }

        private bool CompareSetup(ITestSetup testSetup, ITestSetup setup)
        {
            // Parameters are compared first, and questions only when the parameters are equal.
            return this.CompareSetupParams(testSetup.TestSetupParams, setup.TestSetupParams) && this.ComparePreTestQuestions(testSetup.PreTestQuestions, setup.PreTestQuestions);
        }

        /// <summary>
        /// Loads the pre test questions of a record
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        /// <param name="testRecordId"></param>
        /// <returns></returns>
        private PreTestQuestionCollection LoadPretestQuestionForRecord(ForceTestDataSource forceTestDataSource, int testRecordId, out bool foundEntries)
        {
            _logger.Debug("Begin - Loading Pre-test questions for record");
            var pretestQuestions = new PreTestQuestionCollection();
            // Links for record ID 0 are the test-level set written by
            // UpdateRecordPreTestQuestionLink.
            DataTable recordPretestQuestions = forceTestDataSource.LoadPretestQuestionsForRecord(TestID, testRecordId);
            // foundEntries reflects stored rows, not matches. A lone link with question ID 0 sets
            // it true yet yields an empty collection unless some question has ID 0.
            foundEntries = recordPretestQuestions.Rows.Count > 0;
            foreach (DataRow dr in recordPretestQuestions.Rows)
            {
                int.TryParse(dr[DbColumn.PretestQuestions.PretestQuestionID.ToString()].ToString(), out int qId);
                // Questions are taken from _pretestQuestions by ID, so LoadPretestQuestions must
                // have run first. Unknown IDs are skipped.
                PreTestQuestion q = _pretestQuestions.FirstOrDefault(x => x.QuestionID == qId);

                if (q != null)
                {
                    pretestQuestions.Add(q);
                }
            }
            _logger.Debug("End - Loading Pre-test questions for record");
            return pretestQuestions;
        }

        /// <summary>
        /// Loads a test
        /// </summary>
        internal void Load(ForceTestDataSource forceTestDataSource, ITestInfo tInfo, bool loadForTemplate = false)
        {
            // UnloadTest leaves the manager null, so a reload recreates it here.
            if (_calculatedResultManager == null)
            {
                _calculatedResultManager = new CalculatedResultManager(this);
            }
            // Order matters. Parameters and questions fill the histories and the pool that
            // LoadTestRecord and the template branch read, and the results need the DataSources
            // set by LoadTestInfo.
            LoadGaugeDevice(forceTestDataSource);
            LoadTestSetupParams(forceTestDataSource, tInfo);
            LoadPretestQuestions(forceTestDataSource);
            LoadSelectedResults(forceTestDataSource);

            if (loadForTemplate)
            {
                LoadAnnotations(forceTestDataSource);//Need this to plot right results in the result view window. 
                //Or else all result plots will be lost. when result arrangement in profile details is changed.
                PreTestQuestionCollection preTestQuestions = new PreTestQuestionCollection(_pretestQuestions);
                PreTestQuestionsCollection.Add(preTestQuestions);
                // The template setup is built from the last stored parameters, so Last throws when
                // none were stored. It also reads GeneralInfo from the setup created by
                // LoadTestInfo.
                CurrentTestSetup = new TestSetup(
                    this.TestInfo,
                    this.CurrentTestSetup.GeneralInfo,
                    this.TestSetupParamsCollection.Last(),
                    _results,
                    preTestQuestions);
            }
        }

        private void LoadGaugeDevice(ForceTestDataSource forceTestDataSource)
        {
            //Serial Port Gauge
            DataTable dtGauges = forceTestDataSource.GetGaugeCommSettings(TestID);
            GaugeDevice g = null;
            // Only the first stored row is used, and only a serial port entry produces a device.
            // Otherwise GaugeDevice is set to null.
            if (dtGauges.Rows.Count > 0)
            {
                string deviceName = dtGauges.Rows[0]["DeviceName"].ToString();
                string addr = dtGauges.Rows[0]["Address"].ToString();
                if (dtGauges.Rows[0]["IsSerialPortType"].ToString() == "1")
                {
                    g = new SerialPortGaugeDevice(addr, deviceName);
                    int baudRate = 0;
                    // A failed parse leaves 0 for the baud rate and data bits. Enum.TryParse
                    // resets parity, stop bits and handshake to their zero values, which are None
                    // for each.
                    int.TryParse(dtGauges.Rows[0]["BaudRate"].ToString(), out baudRate);
                    (g as SerialPortGaugeDevice).Baudrate = baudRate;

                    System.IO.Ports.Parity parity = System.IO.Ports.Parity.None;
                    Enum.TryParse(dtGauges.Rows[0]["Parity"].ToString(), out parity);
                    (g as SerialPortGaugeDevice).Parity = parity;

                    System.IO.Ports.StopBits stopBits = System.IO.Ports.StopBits.None;
                    Enum.TryParse(dtGauges.Rows[0]["StopBits"].ToString(), out stopBits);
                    (g as SerialPortGaugeDevice).StopBits = stopBits;

                    int dataBits = 0;
                    int.TryParse(dtGauges.Rows[0]["DataBits"].ToString(), out dataBits);

                    System.IO.Ports.Handshake handshake = System.IO.Ports.Handshake.None;
                    Enum.TryParse(dtGauges.Rows[0]["Handshake"].ToString(), out handshake);
                    (g as SerialPortGaugeDevice).Handshake = handshake;
                }
            }
            GaugeDevice = g;
        }

        /// <summary>
        /// Loads the result configurations that was associated with this test
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        private void LoadSelectedResults(ForceTestDataSource forceTestDataSource)
        {
            List<IForceResult> results = new List<IForceResult>();
            // Stored selections refer to entries of the full available list from GetResults.
            IForceResult[] allResults = GetResults();
            DataTable dtSelectedResults = forceTestDataSource.GetSelectedResults(TestID);
            foreach (DataRow row in dtSelectedResults.Rows)
            {
                string guid = row[DbColumn.SelectedResults.GUID.ToString()].ToString();//Result GUID

                // A null dependency column becomes -1.
                int dependencyResultRefId = Convert.IsDBNull(row[DbColumn.SelectedResults.Dependency.ToString()]) ? -1 : Convert.ToInt32(row[DbColumn.SelectedResults.Dependency.ToString()]);
                int dbRefId;
                int.TryParse(row[DbColumn.SelectedResults.ID.ToString()].ToString(), out dbRefId);
                // The stored GUID is upper-cased and mapped through ResultManager. The mapped
                // value must parse as a GUID, or the Guid constructor throws.
                string resultActualGuid = ResultManager.GetMappedGuid(guid.ToUpper());
                IForceResult myRes = allResults.FirstOrDefault(x => x.Id == new Guid(resultActualGuid));

                IForceResult newResult = null;
                if (myRes != null)
                {
                    newResult = ResultManager.CreateResult(myRes, this.DataSources);
                    DataTable dtConfig = forceTestDataSource.GetResultConfiguration(dbRefId, guid);
                    // Only results with stored configuration are kept. The others still get their
                    // properties loaded but are not added.
                    if (dtConfig.Rows.Count > 0)
                    {
                        newResult.LoadConfiguration(dtConfig);
                        ((ResultValueConfig)newResult.Configuration).CalculationID = guid;
                        newResult.DbReferenceId = dbRefId;
                        if (newResult.HasDependency)
                        {
                            // A dependency is matched by database reference ID among results
                            // already added, so it resolves only when the dependency's row came
                            // earlier.
                            newResult.Dependency = results.FirstOrDefault(p => p.DbReferenceId == dependencyResultRefId);
                        }
                        // Tag holds the result's position in the list: 0 for the first kept
                        // result, 1 for the next.
                        newResult.Result.Tag = results.Count;
                        results.Add(newResult);
                    }
                    newResult.LoadProperties(forceTestDataSource.GetResultProperties(dbRefId), this.DataSources);
                }
            }

            // The loaded list replaces _results. The setup built in OnDataSourcesChanged still
            // holds the old collection until a new TestSetup is built from _results.
            _results = new RangeObservableCollection<IForceResult>(results);
            _results.ForEach(p =>
            {
                TrackResultPropertyChanges(p, true);
            });
            // GUID-based dependencies are resolved last, and they overwrite any dependency found
            // by reference ID when they match.
            _results.ForEach(UpdateResultDependencies);
        }

        /// <summary>
        /// Loads the test setup parameters of the package
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        public virtual void LoadTestSetupParams(ForceTestDataSource forceTestDataSource, ITestInfo tInfo)
        {
            // Creates one parameter set per stored row, each on its own Df3Test for the current
            // DataSources and Direction, appended in table order. The last row becomes the
            // parameters that Load and AssignCurrentSetup use.
            DataTable dt = forceTestDataSource.LoadTestSetupParams(TestID);
            foreach (DataRow row in dt.Rows)
            {
                Df3Test df3Test = new Df3Test(DataSources);
                df3Test.TcmMode = Direction;
                TestSetupParams t = new TestSetupParams(df3Test, DataSources);
                t.Load(row, forceTestDataSource);
                TestSetupParamsCollection.Add(t);
            }
        }

        /// <summary>
        /// Loads the annotation definitions
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        public void LoadAnnotations(ForceTestDataSource forceTestDataSource)
        {
            try
            {
                // Any exception, including an unknown type name or an unsupported type, is caught
                // below and ends the loop. The annotations loaded so far remain.
                UserDefinedAnnotations.Clear();
                DataTable dt = forceTestDataSource.LoadAnnotations(TestID);
                foreach (DataRow row in dt.Rows)
                {
                    IAnnotationModel annotation;
                    var annotationType = (EAnnotation)Enum.Parse(typeof(EAnnotation), row["Type"].ToString());
                    string name = row["Name"].ToString();
                    switch (annotationType)
                    {
                        case EAnnotation.Line:
                            annotation = new LineAnnotationModel(name);
                            break;
                        case EAnnotation.HLine:
                            annotation = new HorizontalLineAnnotationModel(name);
                            break;
                        case EAnnotation.VLine:
                            annotation = new VerticalLineAnnotationModel(name);
                            break;
                        case EAnnotation.VerticalRangeLine:
                            annotation = new VerticalResultRangeAnnotationModel(name);
                            break;
                        case EAnnotation.HorizontalRangeLine:
                            annotation = new HorizontalResultRangeAnnotationModel(name);
                            break;
                        case EAnnotation.Text:
                            annotation = new LabelAnnotationModel(name);
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                    annotation.Load(row);
                    annotation.TestID = TestID;
                    if (row["TestRecordID"] != DBNull.Value)
                    {
                        // A linked annotation keeps only the records already in TestRecords whose
                        // TestID is in the stored list, and it is dropped when none match.
                        // Unlinked annotations are always kept.
                        int[] recordIds = row["TestRecordID"].ToString().FromCsv<int>().ToArray();
                        var assossiatedTestRecords = TestRecords.Where(p => recordIds.Contains(p.TestID)).ToArray();
                        annotation.TestRecords = assossiatedTestRecords;
                        if (annotation.TestRecords == null || assossiatedTestRecords.Any() == false) continue;
                    }
                    UserDefinedAnnotations.Add(annotation);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occurred while loading the annotations.");
            }
        }

        public string GetResultHeaders(string seperator)
        {
            // Each header is the result's given name plus a space, followed by the display unit in
            // braces for calculated results that have one. With separator ",", a calculated result
            // Peak with unit N and a plain result Count give the column part "Peak {N},Count ".
            string[] headers = this.CalculatedResultManager.ResultCollection.Select(p => $"{p.ColumnConfig.GivenName} {(p is CalculatedResult && !string.IsNullOrEmpty(((ResultValueConfig)p.ColumnConfig).DisplayUnit) ? "{" + ((ResultValueConfig)p.ColumnConfig).DisplayUnit + "}" : String.Empty)}").ToArray();
            // The localized status and note columns frame the result headers.
            return $"{LanguageManagerBase.GetLocalizedString("LOCResult_Status")}{seperator}{string.Join(seperator, headers)}{seperator}{LanguageManagerBase.GetLocalizedString("LOCResult_Note")}";
        }

        /// <summary>
        /// Loads the pre test questions
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        private void LoadPretestQuestions(ForceTestDataSource forceTestDataSource)
        {
            // Appends to the pool without clearing it, so loading twice duplicates the questions.
            DataTable dt = forceTestDataSource.LoadPretestQuestions(TestID);
            foreach (DataRow row in dt.Rows)
            {
                PreTestQuestion question = new PreTestQuestion();
                question.Load(row);
                _pretestQuestions.Add(question);
            }
        }

        #endregion

        #region gauge

        internal void UpdatePeakRegisters()
        {
            // Acts on the newest record; Last throws when there is none.
            this.TestRecords.Last().SavePeakRegistersValue();
        }

        #endregion

        #region | Templates |

        /// <summary>
        /// Copies the specified test instance
        /// </summary>
        /// <param name="test"></param>
        internal void CopyFrom(Test test, TestRecord testRecord, bool isTemplate)
        {
            IsTemplate = isTemplate;
            // Writes the field directly, so no validation, new setup or history entry happens
            // here.
            _dataSources = test.DataSources;

            // A given record's setup takes precedence over the source test's current setup.
            ITestSetup setup = testRecord != null ? testRecord.TestSetup : test.CurrentTestSetup;//programmatic access will require this feature
            // The setup is cloned so edits to the copy leave the source untouched.
            CurrentTestSetup = setup.Clone() as ITestSetup;

            if (CurrentTestSetup.PreTestQuestions.Any())
            {
                PreTestQuestionsCollection.Add(CurrentTestSetup.PreTestQuestions);
            }
            
            // The copy starts with an empty name and description but keeps a cloned copy of the
            // icon bytes.
            CurrentTestSetup.GeneralInfo.Load(string.Empty, string.Empty, setup.GeneralInfo.Icon?.Clone() as byte[]);

            // Without a record, every annotation is copied. With a record, only unlinked
            // annotations and those linked to that record are copied.
            IEnumerable<IAnnotationModel> annotations = testRecord == null
                ? test.UserDefinedAnnotations
                : test.UserDefinedAnnotations.Where(p => p.TestRecords == null || p.TestRecords.Contains(testRecord));

            foreach (IAnnotationModel annotation in annotations)
            {
                IAnnotationModel model = annotation.Copy();
                // Copies take this test's current TestID, and SaveAnnotations stamps it again
                // before saving.
                model.TestID = TestID;
                UserDefinedAnnotations.Add(model);
            }
        }

        /// <summary>
        /// Saving the current test setup to the database 
        /// </summary>
        /// <param name="forceTestDataSource"></param>
        internal void SaveModifiedTestSetup(ForceTestDataSource forceTestDataSource, bool isExport = false)
        {
            // Saves the full current setup with no previous parameters to compare against.
            CurrentTestSetup.TestSetupParams.Save(forceTestDataSource, null, TestID, isExport);

            foreach (PreTestQuestion q in CurrentTestSetup.PreTestQuestions)
            {
                q.Save(forceTestDataSource, TestID);
            }

            foreach (IForceResult res in CurrentTestSetup.Results)
            {
                // Each selected result gets a new database reference ID. The dependency's ID is
                // read as it stands at this point, so a dependency earlier in the list already
                // carries its new ID.
                int dbReferenceId = forceTestDataSource.SaveSelectedResults(res.Metadata.Id, res.Metadata.Name, res.Dependency?.DbReferenceId, this.TestID);
                forceTestDataSource.SaveResultConfig(res.Configuration as ResultValueConfig, res.Metadata.Id.ToString(), dbReferenceId);

                res.DbReferenceId = dbReferenceId;
            }

            UpdateLastUsedDate(forceTestDataSource);
        }

        internal void SaveAnnotations(ForceTestDataSource forceTestDataSource)
        {
            foreach (IAnnotationModel model in this.UserDefinedAnnotations)
            {
                model.TestID = TestID;
                model.Save(forceTestDataSource);
            }
        }

        #endregion

        #region test record
        internal void UpdateTestRecordStatus()
        {
            this.TestRecords.Last().UpdateStatus();
        }

        /// <summary>
        /// Deletes this test instance
        /// </summary>
        internal void Delete(ForceTestDataSource forceTestDataSource)
        {
            // Only marks the test as deleted in the data source; the in-memory state is left as it
            // is.
            forceTestDataSource.MarkAsDelete(TestID);
        }

        /// <summary>
        /// Rolls back to the last test setup state and deletes the last test record
        /// </summary>
        internal void Rollback()
        {
            int i = 0;

            // With at least two records, the second-to-last record is compared to the current
            // setup. When they differ, the newest setup had added a history entry, so the last
            // parameter and question entries are dropped. With three records, the record at index
            // 1 is compared and the one at index 2 is removed.
            if (this.TestRecords.Count > 1)
            {
                i = TestRecords.Count - 2;
                TestRecord lastRecord = this.TestRecords.ElementAt(i);
                if (!this.CurrentTestSetup.Equals(lastRecord.TestSetup))
                {
                    i = TestSetupParamsCollection.Count - 1;
                    TestSetupParamsCollection.RemoveAt(i);

                    i = PreTestQuestionsCollection.Count - 1;
                    PreTestQuestionsCollection.RemoveAt(i);
                }
            }

            i = this.TestRecords.Count - 1;
            // Removes the newest record if there is one. TestCount is not changed here.
            if (i > -1)
            {
                this.TestRecords.RemoveAt(i);
            }
        }
        #endregion

        /// <summary>
        /// Updates the last used date of this test in database
        /// </summary>
        internal void UpdateLastUsedDate(ForceTestDataSource forceTestDataSource)
        {
            // Stores local time, both in the property and in the database.
            this.LastUsed = DateTime.Now;
            forceTestDataSource.UpdateLastUsedDate(this.TestID, this.LastUsed);
        }

        internal void UpdateResultConfig(ForceTestDataSource forceTestDataSource, ResultValueConfig resultValueConfig)
        {
            // Persists the given configuration directly and leaves the test's own state unchanged.
            forceTestDataSource.UpdateResultConfig(resultValueConfig);
        }

        /// <summary>
        /// Applies the most recent test record setup to current test setup
        /// </summary>
        internal void AssignCurrentSetup(ForceTestDataSource forceTestDataSource)
        {
            if (TestRecords.Count > 0)
            {
                // Only the newest record's readings are loaded.
                TestRecords.Last().LoadReadings();
            }

            // Record ID 0 holds the test-level questions. They are added to the history only when
            // links were stored.
            var preTestQuestions = LoadPretestQuestionForRecord(forceTestDataSource, 0, out bool foundEntries);
            if (foundEntries)
            {
                this.PreTestQuestionsCollection.Add(preTestQuestions);
            }

            // Builds the setup from the last parameters, the last question set and _results.
            // Cloning keeps the current setup separate from any record's setup. Last throws when
            // no parameters were loaded.
            var testSetup = new TestSetup(
            this.TestInfo,
            this.CurrentTestSetup.GeneralInfo,
            this.TestSetupParamsCollection.Last(),
            _results,
            this.PreTestQuestionsCollection.LastOrDefault());
            CurrentTestSetup = testSetup.Clone() as ITestSetup;
        }

        internal int GetTestRecordsWithResult(ResultConfigBase resultConfig)
        {
            // Counts records that include a calculated result whose column config equals
            // resultConfig by ==.
            return TestRecords.Count(p => p.ResultCollection.Any(r => r is CalculatedResult && ((CalculatedResult)r).ColumnConfig == resultConfig));
        }

        /// <summary>
        /// Updates all the Break detector and limit values to last record.
        /// </summary>
        internal void UpdateBreakAndLimit()
        {
            // Break settings are saved before limit values, both on the newest record.
            var lastRecord = this.TestRecords.Last();
            lastRecord.SaveBreak();
            lastRecord.SaveLimitVal();
        }

        internal void SetRunViewLayout()
        {
            // Reads through the ForceTestDataSource property, which must be set. Nothing is read
            // when no layout object is attached.
            RunViewLayout?.Set(ForceTestDataSource.GetRunViewLayout(TestID));
        }
        #endregion
    }
}
