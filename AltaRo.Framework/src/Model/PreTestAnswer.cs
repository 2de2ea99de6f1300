/*
 * Keeps the answers to pre-test questions, one answer object per question, built in the order the
 * questions are given. Each answer stores a raw value. For Boolean questions that raw value is the
 * Option1 or Option2 text of the BooleanTestInput, and the Answer property turns it into a bool
 * and back. An answer starts from a default drawn from the question's input, or is read from the
 * data source for a given test row. Validate reports blank answers into a localized list, and save
 * hands the answer to the data source.
 */
using AltaRo.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AltaRo.Framework.Model
{
	[Serializable]
	public class PreTestAnswerCollection : List<PreTestAnswer>
	{
		/// <summary>
		/// Because the ID is NonSerialized, it comes back as 0 after a serialization round trip.
		/// </summary>
		[NonSerialized()] private long _id;
		public long ID
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}

		public PreTestAnswerCollection(IEnumerable<PreTestQuestion> preTestQuestions)
		{
			// Adds one default answer per question and keeps the question order.
			foreach (PreTestQuestion question in preTestQuestions)
				this.Add(new PreTestAnswer(question));
		}
		public PreTestAnswerCollection() { }
	}

	[Serializable]
	public class PreTestAnswer : ExtendedViewModelBase
	{
		/// <summary>
		/// Only the raw answer is serialized; the question link is not.
		/// </summary>
		[NonSerialized()]
		private PreTestQuestion _question;

		private object _answer;

		[NonSerialized()]
		private NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
		public PreTestQuestion Question
		{
			get
			{
				return this._question;
			}
			//for the reason that we dont want to update the question from out side the object we choose the access modifier as internal and in factory methods will set as the correct value
			internal set
			{
				_question = value;
			}
		}
		public object Answer
		{
			get
			{
				// For a Boolean question the result is true only when the stored text equals
				// Option1, and a null stored value gives false; for example, with Option1 "Yes", a
				// stored "No" returns false.
				if (this.Question.AnswerDataType == EPreTestAnswer.Boolean)
					return _answer?.ToString() == ((BooleanTestInput)Question.PreTestInput).Option1;

				return _answer;
			}
			set
			{
				// A Boolean question requires a value that casts to bool. For any other question a
				// bool value is ignored, although the change notice is still raised.
				if (Question.AnswerDataType == EPreTestAnswer.Boolean)
					_answer = ((bool)value) ? ((BooleanTestInput)this.Question.PreTestInput).Option1 : ((BooleanTestInput)this.Question.PreTestInput).Option2;
				else if (!(value is bool))
					_answer = value;

				RaisePropertiesChanged("Answer");
			}

		}

		public PreTestAnswer(PreTestQuestion question, int testRowId, ForceTestDataSource forceTestDataSource)
		{
			_question = question;
			LoadAnswer(question.QuestionID, testRowId, forceTestDataSource);
		}

		public PreTestAnswer(PreTestQuestion question)
		{
			_question = question;

			if (Question.AnswerDataType == EPreTestAnswer.Boolean)
				_answer = ((BooleanTestInput)Question.PreTestInput).Option1;
			else if (Question.PreTestInput is AutoResultTestInput)
				_answer = ((AutoResultTestInput)Question.PreTestInput).DefaultData;
			else if (Question.PreTestInput is AutoResultNumericTestInput)
				_answer = ((AutoResultNumericTestInput)Question.PreTestInput).DefaultData;
			else if (Question.PreTestInput is FreeEntryNumericTestInput)
				_answer = 0F;
		}

		private void LoadAnswer(int questionID, int testRowId, ForceTestDataSource forceTestDataSource)
		{
			DataTable dt = forceTestDataSource.GetPretestAnswer(testRowId, questionID);
			// When no row is found, the answer stays null.
			if (dt.Rows.Count > 0)
			{
				string val = dt.Rows[0]["Answer"].ToString();

				switch (_question.AnswerDataType)
				{
					case EPreTestAnswer.String:
						_answer = val;
						break;
					case EPreTestAnswer.Boolean:
						// Only the exact text "True" maps to Option1; any other text maps to
						// Option2.
						_answer = val == "True" ? ((BooleanTestInput)Question.PreTestInput).Option1 : ((BooleanTestInput)Question.PreTestInput).Option2;
						break;
					case EPreTestAnswer.Numeric:
						//check the flag whether float or int
						_answer = ((FreeEntryNumericTestInput)_question.PreTestInput).AllowFloatEntry ? Convert.ToDouble(val) : Convert.ToInt32(val);
						break;
					default:
						// Any other answer type leaves the answer null.
						break;
				}
			}
		}
		internal void Validate(PairItemCollection<string, string> emptyFields)
		{
			// A Boolean answer is never reported here, because the getter returns a bool whose
			// text is "True" or "False".
			if (string.IsNullOrWhiteSpace(Answer?.ToString()))
			{
				emptyFields.Add(new PairItem<string, string>(LanguageManagerBase.GetLocalizedString("LOCTest_PreTestQuestions"), string.Format("\"{0}\" {1}{2}", Question.Question, LanguageManagerBase.GetLocalizedString("LOCMain_PreTestMsgEmptyWarning"), Environment.NewLine)));
			}
		}

		internal void save(ForceTestDataSource forceTestDataSource, int TestRowID)
		{
			// The whole answer object is passed, so the data source reads the question and the
			// value from it.
			forceTestDataSource.SavePreTestAnswer(this, TestRowID);
		}
	}
}
