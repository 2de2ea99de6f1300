/*
 * Backs the editor for a test setup's pre-test questions. The view binds to PreTestQuestions,
 * SelectedQuestion and Question, and triggers lazily created commands that reorder, add, remove or
 * sort items in the collection owned by the TestViewModel's Setup. Each operation reads that
 * collection from the setup, edits it in place, then reassigns SelectedQuestion so the moved or
 * new item stays selected. Answer edits are passed on to the selected question object. The
 * instance registers with the TestViewModel when built, and refreshes the list binding when the
 * test stops or the record selection changes.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AltaRo.Framework.ViewModel
{
#pragma warning disable 1591
  /// <summary>
  /// Describes the ViewModel for editing the pre-test questions of a test setup
  /// </summary>
  public class PreTestQuestionsViewModel : ExtendedViewModelBase, IReceiver<ETestStatus>
  {
    #region Fields
    /// <summary>
    /// Source of the Setup whose question collection every operation edits; also the sender of test
    /// status updates.
    /// </summary>
    private TestViewModel _testViewModel;
    private PreTestQuestion _selectedQuestion;
    private ICommand _addQuestionCommand;
    private ICommand _removeQuestionCommand;
    private ICommand _moveUpCommand;
    private ICommand _moveDownCommand;
    private ICommand _moveTopCommand;
    private ICommand _moveBottomCommand;
    private ICommand _sortAscendingCommand;
    private ICommand _sortDescendingCommand;
    private ICommand _saveCommand;
    private string _question;


    #endregion

    #region Commands
    /// <summary>
    /// Each command is created on first access and the same instance is returned afterwards, so
    /// bindings share one object.
    /// </summary>
    public ICommand MoveQuestionDownCommand
    {
      get
      {
        if (_moveDownCommand == null)
        {
          _moveDownCommand = new RelayCommand(p =>
          {
            MoveQuestionDown();
          });
        }

        return _moveDownCommand;
      }
    }

    public ICommand MoveQuestionUpCommand
    {
      get
      {
        if (_moveUpCommand == null)
        {
          _moveUpCommand = new RelayCommand(p =>
          {
            MoveQuestionUp();
          });
        }

        return _moveUpCommand;
      }
    }

    public ICommand MoveQuestionBottomCommand
    {
      get
      {
        if (_moveBottomCommand == null)
        {
          _moveBottomCommand = new RelayCommand(p =>
          {
            MoveQuestionBottom();
          });
        }

        return _moveBottomCommand;
      }
    }

    public ICommand MoveQuestionTopCommand
    {
      get
      {
        if (_moveTopCommand == null)
        {
          _moveTopCommand = new RelayCommand(p =>
          {
            MoveQuestionTop();
          });
        }

        return _moveTopCommand;
      }
    }

    public ICommand RemoveQuestionCommand
    {
      get
      {
        if (_removeQuestionCommand == null)
        {
          // Removal is only enabled while a question is selected.
          _removeQuestionCommand = new RelayCommand(p =>
          {
            RemovePreTestQuestion();
          }, p => SelectedQuestion != null);
        }

        return _removeQuestionCommand;
      }
    }

    public ICommand AddQuestionCommand
    {
      get
      {
        if (_addQuestionCommand == null)
        {
          // The command parameter carries the text to add, so the view passes the typed question
          // rather than relying on the Question property.
          _addQuestionCommand = new RelayCommand(p => AddPreTestQuestion(p));
        }

        return _addQuestionCommand;
      }
    }

    public ICommand SortAscendingCommand
    {
      get
      {
        if (_sortAscendingCommand == null)
        {
          _sortAscendingCommand = new RelayCommand(p =>
          {
            SortPreTestQuestions(true);
          });
        }

        return _sortAscendingCommand;
      }
    }

    public ICommand SortDescendingCommand
    {
      get
      {
        if (_sortDescendingCommand == null)
        {
          _sortDescendingCommand = new RelayCommand(p =>
          {
            SortPreTestQuestions(false);
          });
        }

        return _sortDescendingCommand;
      }
    }

    public ICommand SaveCommand
    {
      get
      {
        if (_saveCommand == null)
        {
          _saveCommand = new RelayCommand(p => OnSave(p));
        }

        return _saveCommand;
      }
    }
    #endregion

    #region Properties
    public PreTestQuestion SelectedQuestion
    {
      get
      {
        return _selectedQuestion;
      }
      set
      {
        _selectedQuestion = value;
        RaisePropertiesChanged("SelectedQuestion");
      }
    }

    public PreTestQuestionCollection PreTestQuestions
    {
      get
      {
        // Not cached: the getter reads the current Setup each time, so raising a change for this
        // name makes bindings pick up a replaced setup or collection.
        return _testViewModel.Setup.PreTestQuestions;
      }
    }

    public string Question
    {
      get
      {
        return _question;
      }
      set
      {
        _question = value;
        RaisePropertiesChanged("Question");
      }
    }
    #endregion

    #region Methods

    private void MoveQuestionDown()
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      if (SelectedQuestion != null)
      {
        // Example: [A,B,C] with B selected gives index 1; B is swapped with C to give [A,C,B]. The
        // last item and an item not in the list (-1) are left alone.
        var index = preTestQuestions.IndexOf(SelectedQuestion);
        if (index != preTestQuestions.Count - 1)
        {
          if (index > -1 && index < preTestQuestions.Count - 1)
          {
            var question = preTestQuestions[index];
            preTestQuestions[index] = preTestQuestions[index + 1];
            preTestQuestions[index + 1] = question;
            // Reassigned after the swap so the selection notification fires again for the moved
            // item.
            SelectedQuestion = question;
          }
        }
      }
    }

    private void MoveQuestionUp()
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      if (SelectedQuestion != null)
      {
        var index = preTestQuestions.IndexOf(SelectedQuestion);
        // Example: [A,B,C] with B selected gives index 1, and the swap with A gives [B,A,C]. The
        // first item and -1 are skipped.
        if (index != 0)
        {
          if (index > 0)
          {
            var question = preTestQuestions[index];
            preTestQuestions[index] = preTestQuestions[index - 1];
            preTestQuestions[index - 1] = question;
            SelectedQuestion = question;
          }
        }
      }
    }

    private void MoveQuestionTop()
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      if (SelectedQuestion != null)
      {
        var index = preTestQuestions.IndexOf(SelectedQuestion);
        if (index != 0)
        {
          if (index > -1)
          {
            var question = SelectedQuestion;
            // After RemoveAt the remaining items shift down one place, and inserting at 0 puts the
            // question first. Example: C in [A,B,C] becomes [C,A,B].
            preTestQuestions.RemoveAt(index);
            preTestQuestions.Insert(0, question);
            SelectedQuestion = question;
          }
        }
      }
    }

    private void MoveQuestionBottom()
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      if (SelectedQuestion != null)
      {
        var index = preTestQuestions.IndexOf(SelectedQuestion);
        if (index != preTestQuestions.Count - 1)
        {
          if (index > -1)
          {
            var question = SelectedQuestion;
            preTestQuestions.RemoveAt(index);
            // Count was reduced by RemoveAt, so inserting at Count appends. Example: A in [A,B,C]
            // is removed to give [B,C], then inserted at 2 to give [B,C,A].
            preTestQuestions.Insert(preTestQuestions.Count, question);
            SelectedQuestion = question;
          }
        }
      }
    }

    private void AddPreTestQuestion(object question)
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      {
        // A null parameter becomes an empty string, so null, empty and whitespace-only input all
        // return without any message.
        if (string.IsNullOrWhiteSpace((question ?? "").ToString()))
        {
          return;
        }
      }
      // Text that fails the pattern check is ignored without feedback. Only valid text goes on to
      // the duplicate check.
      if (ValidQuestion(question?.ToString()))
      {
        // Duplicates are found by exact, case-sensitive string equality with existing questions. A
        // question differing only in case is therefore added.
        if (!preTestQuestions.Any(p => p.Question == question.ToString()))
        {
          preTestQuestions.Add(new PreTestQuestion(question.ToString()));
          SelectedQuestion = preTestQuestions[preTestQuestions.Count - 1];
          // Clearing Question empties the bound input after a successful add. It is left as typed
          // when the question is a duplicate.
          Question = string.Empty;
        }
        else
        {
          MessageBox.Show(LanguageManagerBase.GetLocalizedString("LOCTest_PreTestQ_MsgDupQ"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    private void RemovePreTestQuestion()
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      if (MessageBox.Show(LanguageManagerBase.GetLocalizedString("LOCTest_PreTestQ_MsgDelQWarning"), "Pre-Test Questions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        // The index is taken before removal so the next selection can be chosen by position.
        // Example: with [A,B,C] and C removed, index 2 is no longer below Count 2, so B is
        // selected. With B removed, C moves into index 1 and is selected. If the list becomes
        // empty, SelectedQuestion is not changed.
        var index = preTestQuestions.IndexOf(SelectedQuestion);
        preTestQuestions.Remove(SelectedQuestion);
        if (preTestQuestions.Count > 0 && index > -1)
        {
          if (index < preTestQuestions.Count)
          {
            SelectedQuestion = preTestQuestions[index];
          }
          else
          {
            SelectedQuestion = preTestQuestions[index - 1];
          }
        }
      }
    }

    private void SortPreTestQuestions(bool isAscending = true)
    {
      var preTestQuestions = _testViewModel.Setup.PreTestQuestions;
      // An empty or single-item list needs no sorting.
      if (preTestQuestions.Count > 1)
      {
        var selectedQuestion = SelectedQuestion;
        PreTestQuestion[] questions = null;
        if (isAscending)
        {
          // ToArray creates the sorted array before Save clears the same collection. A deferred
          // query would otherwise enumerate an emptied list. Ordering uses the default string
          // comparer on the question text.
          questions = preTestQuestions.OrderBy(p => p.Question).ToArray();
        }
        else
        {
          questions = preTestQuestions.OrderByDescending(p => p.Question).ToArray();
        }
        Save(questions);
        // Now, select the question since the save would refresh the question list in PreTestQ DropDownbox
        SelectedQuestion = selectedQuestion;
      }
    }

    /// <summary>
    /// Rebuilds the setup's collection in place rather than replacing it, so existing bindings and
    /// subscribers keep the same collection object.
    /// </summary>
    private void Save(PreTestQuestion[] preTestQuestions)
    {
      _testViewModel.Setup.PreTestQuestions.Clear(); // This will fire the CollectionChanged event, which invokes UI refresh and updates the save button state

      foreach (var preTestQuestion in preTestQuestions)
      {
        _testViewModel.Setup.PreTestQuestions.Add(preTestQuestion);
      }
    }

    private void OnSave(object obj)
    {

    }
    #endregion

    internal PreTestQuestionsViewModel()
    {
    }

    /// <summary>
    /// These answer operations call the selected question directly, so SelectedQuestion must be set
    /// before any of them is called.
    /// </summary>
    internal void RemovePreTestAnswer(int index)
    {
      _selectedQuestion.RemovePreTestAnswer(index);
    }

    internal void MovePreListAnswerDown(int index)
    {
      _selectedQuestion.MovePreListAnswerDown(index);
    }

    internal void MovePreListAnswerUp(int index)
    {
      _selectedQuestion.MovePreListAnswerUp(index);
    }

    internal void AddPreListAnswer(string answer)
    {
      _selectedQuestion.AddPreListAnswer(answer);
    }

    internal void MovePreListAnswerTop(int index)
    {
      _selectedQuestion.MovePreListAnswerTop(index);
    }

    internal void MovePreListAnswerBottom(int index)
    {
      _selectedQuestion.MovePreListAnswerBottom(index);
    }

    internal void SortAnswers(bool isAscending = true)
    {
      _selectedQuestion.Sort(isAscending);
    }

    public PreTestQuestionsViewModel(TestViewModel testVM)
    {
      _testViewModel = testVM;
      // Registering makes the TestViewModel call Update with each test status change.
      _testViewModel.Register(this);
    }

    public void Update(ETestStatus testStatus)
    {
      // Only the Stop status causes a refresh. Other statuses are ignored.
      if (testStatus == ETestStatus.Stop)
      {
        RaisePropertiesChanged("PreTestQuestions");
      }
    }

    public void OnTestRecordSelectionChanged()
    {
      RaisePropertiesChanged("PreTestQuestions");
    }

    public static bool ValidQuestion(string question)
    {
      // The match succeeds when the text starts with an ASCII letter. The rest of the pattern can
      // match zero characters and there is no end anchor, so later characters do not change the
      // result. A null argument is passed straight to Regex.IsMatch.
      return Regex.IsMatch(question, @"^[a-zA-Z][\w\s-]*");
    }
  }
}
