/*
 * Collects the answers to a test's pre-test questions and its variable sample value before a test
 * record runs. The constructor builds one answer per question. When the last question collection
 * asks to remember answers, it fills them from the newest test record that is not ignored.
 * Validate gathers the fields that fail their checks. Save then copies the answers and the first
 * sample entry onto the executing test record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaRo.Common;
using AltaRo.Framework.Model;
using RALMEFEN.ResultManager.Force;

namespace AltaRo.Framework.ViewModel
{
    public class PreTestInformationViewModel : ExtendedViewModelBase
    {
        //This class contain all the pre test information which will be displayed when the test is initiated.
        private TestViewModel _testVM;
        private PreTestAnswerCollection _preTestAnswers;

        //variable sample information
        public IReadOnlyDictionary<RALMEFEN.ResultManager.Force.ETestParameter, BindableAmount> VariableSampleInfo { get; }

        public PreTestAnswerCollection PreTestAnswers
        {
            get => _preTestAnswers;
            private set => SetProperty(ref _preTestAnswers, value);
        }

        public TestViewModel TestVM => _testVM;

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private void UpdateAnswers()
        {
            try
            {
                if (_testVM.TestRecords.Count > 0)
                {
                    TestRecord testRecord = null;

                    // Records are scanned from newest to oldest, and the first one that is not
                    // ignored wins: for [A, B(ignored), C(ignored)] it is A. If every record is
                    // ignored, testRecord stays null.
                    for (int i = _testVM.TestRecords.Count - 1; i >= 0; i--)
                    {
                        testRecord = ((TestRecordViewModel)_testVM.TestRecords[i]).TestRecord;

                        if (!testRecord.IsIgnored)
                            break;
                        else
                            testRecord = null;
                    }

                    if (testRecord != null)
                    {
                        var answers = testRecord.Answers;

                        if (answers!=null && answers.Any())
                        {
                            foreach (var testAnswer in _preTestAnswers)
                            {
                                // An answer carries over only if both the question text and the
                                // answer data type match; unmatched answers keep their initial
                                // value.
                                var ans = answers.FirstOrDefault(p => p.Question.Question == testAnswer.Question.Question && p.Question.AnswerDataType==testAnswer.Question.AnswerDataType);
                                if (ans != null)
                                {
                                    testAnswer.Answer = ans.Answer;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so construction continues with whatever
                // answers were filled.
                _logger.Error("Error while assigning previous test answers " + ex.Message, ex);
            }
        }

        internal void Save()
        {
            if (_testVM.HasPreTestQuestions)
                _testVM.ExecutingTestRecord.PreTestAnswers = _preTestAnswers;

            if (this.VariableSampleInfo != null)
            {
                // Only the first dictionary entry is written, so ElementAt(0) needs at least one
                // entry.
                var sampleInfo = this.VariableSampleInfo.ElementAt(0);
                _testVM.ExecutingTestRecord.UpdateSampleInfo(sampleInfo.Key, sampleInfo.Value.Amount);
            }
        }

        internal bool Validate(out PairItemCollection<string, string> emptyFields)
        {
            PairItemCollection<string, string> errorFields = new PairItemCollection<string, string>();

            // Each answer adds its own failures to errorFields. With no pre-test questions the
            // list stays empty, which counts as valid.
            if (_testVM.HasPreTestQuestions)            
                _preTestAnswers.ForEach(p => p.Validate(errorFields));
            
            emptyFields = errorFields;

            if (errorFields.Count == 0)
                return true;
            else
                return false;
        }

        public PreTestInformationViewModel(TestViewModel vm)
        {
            _testVM = vm;

            if (_testVM.HasPreTestQuestions)
            {
                // The answers must exist before UpdateAnswers runs, because it iterates them.
                _preTestAnswers = new PreTestAnswerCollection(_testVM.PreTestQuestions);

                // The remember-answers flag is read from the last question collection only.
                var ques = _testVM.Test.PreTestQuestionsCollection.Last();

                if (ques.IsRememberAnswersEnabled)
                {
                    UpdateAnswers();
                }
            }

            // Null when the test has no variable data, which makes Save skip the sample update.
            VariableSampleInfo = _testVM.HasVariableData() ? _testVM.TestParameters.GetSampleInfo() : null;
        }
    }
}
