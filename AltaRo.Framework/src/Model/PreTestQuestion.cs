/*
 * Models one pre-test question as an observable view model: the question text plus a
 * DualColumnTestInput whose concrete class encodes both the answer data type and the input type.
 * Setting AnswerDataType or InputType rebuilds that input object. Reset works the other way,
 * reading the current input's class back into the cached enum fields without running the setters.
 * The list-editing methods act only when the input is a TextRangeTestInput and edit its
 * RangeInputs. Save and Load move the question to and from a ForceTestDataSource, and Clone builds
 * a new question around a cloned input.
 */
using AltaRo.Common;
using DevExpress.Mvvm;
using DevExpress.Office;
using StandardUnits;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    [Serializable]
    public class PreTestQuestion : DialogHelperObservableObject, IEquatable<PreTestQuestion>, ICloneable<PreTestQuestion>
    {
        /// <summary>
        /// Holds the answer definition; its concrete class (boolean, free entry, automatic or
        /// range, each in text or numeric form) is what Reset reads to restore the two enum fields
        /// below.
        /// </summary>
        private DualColumnTestInput _preTestInput;
        /// <summary>
        /// Cached from the input's class by Reset and written by the setters; OnInputTypeChanged
        /// reads the answer type to pick a class, so it must be stored before any rebuild.
        /// </summary>
        private EInputType _inputType;
        private EPreTestAnswer _answerDataType;
        private EQuantity _quantityType;
        /// <summary>
        /// Pushed onto the input whenever it is set or the input is rebuilt, so a chosen unit
        /// survives an input-type switch if the new input supports units.
        /// </summary>
        private Unit _unit;
        private bool _useAsMachineVariable = false;
        private string _variableName;

        public Unit SelectedUnit
        {
            get { return _unit; }
            set
            {
                // Stored first because UpdatePreTestInputUnit copies the field, not the incoming
                // value, onto the input.
                _unit = value;
                UpdatePreTestInputUnit();
                RaisePropertiesChanged(nameof(SelectedUnit));
            }
        }

        public int QuestionID
        {
            get; private set;
        }
        public string Question { get; set; }

        public DualColumnTestInput PreTestInput
        {
            get
            {
                return _preTestInput;
            }
            set
            {
                _preTestInput = value;
                RaisePropertiesChanged(nameof(PreTestInput));
            }
        }

        public EInputType InputType
        {
            get
            {
                return _inputType;
            }
            set
            {
                // Any assignment, even of the current value, makes OnInputTypeChanged replace
                // PreTestInput with a new input, so existing range entries are discarded.
                _inputType = value;
                OnInputTypeChanged(value);
                RaisePropertiesChanged(nameof(InputType));
            }
        }

        public EPreTestAnswer AnswerDataType
        {
            get
            {
                return _answerDataType;
            }
            set
            {
                // Must be stored before UpdatePreTestInput, since the rebuild it triggers through
                // InputType reads AnswerDataType to choose the text or numeric input class.
                _answerDataType = value;
                UpdatePreTestInput(value);

                //make sure the Control Panel is updated
                RaisePropertiesChanged(nameof(AnswerDataType));
                RaisePropertiesChanged(nameof(PreTestInput));
            }
        }

        /// <summary>
        /// The quantity type of this input, such as Force or Length
        /// </summary>
        public EQuantity QuantityType
        {
            get
            {
                return _quantityType;
            }
            set
            {
                _quantityType = value;
                UpdateUnit();
                RaisePropertiesChanged(nameof(QuantityType));
            }
        }

        public bool UseAsMachineVariable
        {
            get { return _useAsMachineVariable; }
            set
            {
                _useAsMachineVariable = value;
                // Runs for both true and false; it only proposes a name while none is set.
                UpdateVariableName();
                RaisePropertiesChanged(nameof(UseAsMachineVariable));
            }
        }

        public string MachineVariableName
        {
            get { return _variableName; }
            set
            {
                _variableName = value;
                RaisePropertiesChanged(nameof(MachineVariableName));
            }
        }

        private void UpdateUnit()
        {
        }

        private void UpdatePreTestInputUnit()
        {
            // Inputs that do not derive from UnitEnabledTestInput have no unit and are left as
            // they are.
            if (_preTestInput is UnitEnabledTestInput)
            {
                ((UnitEnabledTestInput)_preTestInput).Unit = _unit;
            }
        }

        private void UpdateVariableName()
        {
            // A name is generated only when none exists yet and there is question text, so a name
            // typed by the user is never overwritten.
            if (string.IsNullOrWhiteSpace(_variableName) && !string.IsNullOrEmpty(Question))
            {
                // Every character outside ASCII letters and digits, spaces and accented letters
                // included, is dropped and the result cut to 20 characters: "Specimen thickness
                // before test" becomes "Specimenthicknessbeforetest" (27 characters) and then
                // "Specimenthicknessbef".
                Regex rgx = new Regex("[^a-zA-Z0-9]");
                string cleanString = rgx.Replace(Question, "");
                // Assigned through the property so the generated name raises its change
                // notification.
                MachineVariableName = cleanString.Length > 20 ? cleanString.Substring(0, 20) : cleanString;
            }
        }

        /// <summary>
        /// Resets the viewmodel to the current data
        /// </summary>
        internal void Reset()
        {
            //figure out the datatype from whatever the TestInput type is
            if (_preTestInput != null)
            {
                // Fields are written directly so no setter runs: the current input is kept instead
                // of rebuilt. A BooleanTestInput sets only the answer type and leaves _inputType
                // as it was, and an input matching none of these classes leaves both fields
                // unchanged; the first matching check wins.
                if (_preTestInput is BooleanTestInput)
                {
                    _answerDataType = EPreTestAnswer.Boolean;
                }
                else if (_preTestInput is FreeEntryTestInput)
                {
                    _answerDataType = EPreTestAnswer.String;
                    _inputType = EInputType.FreeEntry;
                }
                else if (_preTestInput is FreeEntryNumericTestInput)
                {
                    _answerDataType = EPreTestAnswer.Numeric;
                    _inputType = EInputType.FreeEntry;
                }
                else if (_preTestInput is AutoResultTestInput)
                {
                    _answerDataType = EPreTestAnswer.String;
                    _inputType = EInputType.Automatic;
                }
                else if (_preTestInput is AutoResultNumericTestInput)
                {
                    _answerDataType = EPreTestAnswer.Numeric;
                    _inputType = EInputType.Automatic;
                }
                else if (_preTestInput is TextRangeTestInput)
                {
                    _inputType = EInputType.Range;
                    _answerDataType = EPreTestAnswer.String;
                }
                else if (_preTestInput is NumericRangeTestInput)
                {
                    _inputType = EInputType.Range;
                    _answerDataType = EPreTestAnswer.Numeric;
                }

                // handle quantity and units if we support them
                if (_preTestInput is UnitEnabledTestInput unitEnabledTestInput)
                {
                    // A missing or None unit maps to Unitless. QuantityType goes through its
                    // setter here, so it does raise a notification; _unit itself is not read back
                    // from the input.
                    if (unitEnabledTestInput.Unit == null || unitEnabledTestInput.Unit == TypedUnits.Unit.None)
                    {
                        QuantityType = EQuantity.Unitless;
                        return;
                    }

                    // Otherwise the unit's UnitType is mapped to the matching EQuantity by
                    // UnitTypeMapper.
                    QuantityType = UnitTypeMapper.FromUnitType(unitEnabledTestInput.Unit.UnitType);
                }
            }
            else
            {
                // With no input at all the question falls back to a free-entry text answer with no
                // quantity or unit, while _preTestInput stays null.
                _inputType = EInputType.FreeEntry;
                _answerDataType = EPreTestAnswer.String;
                _quantityType = EQuantity.Unitless;
                _unit = null;
            }
        }

        /// <summary>
        /// Updates the control panel based on the on selection of a new
        /// answer type from the combo box
        /// </summary>
        private void UpdatePreTestInput(EPreTestAnswer value)
        {
            // Boolean answers get a Yes/No BooleanTestInput and return early, so InputType is
            // never assigned and no free-entry input is built.
            if (value == EPreTestAnswer.Boolean)
            {
                PreTestInput = new BooleanTestInput()
                {
                    Option1 = "Yes",
                    Option2 = "No"
                };

                // this reset the input type and the input type will ignoredd anyway because of the Boolean PreTestInput
                _inputType = EInputType.None;
                return;
            }
            else if (value == EPreTestAnswer.String)
            {
                // The flag is cleared through the field, so UseAsMachineVariable raises no
                // notification and no variable name is generated.
                _useAsMachineVariable = false;
            }

            // Every non-Boolean answer ends here; the InputType setter then builds
            // FreeEntryTestInput or FreeEntryNumericTestInput from the answer type stored just
            // before.
            InputType = EInputType.FreeEntry;
        }


        /// <summary>
        /// Called when the input type changes (from free entry/list/range)
        /// and the pretest input type must be changed
        /// </summary>
        private void OnInputTypeChanged(EInputType inputType)
        {
            // Based on the combination of the answertype and inputtype, we
            // need to create the appropriate underlying pretestinput type
            switch (inputType)
            {
                // Each case chooses the class from AnswerDataType. In FreeEntry and Range a
                // Boolean answer matches neither branch and keeps the current input, and
                // EInputType.None matches no case.
                case EInputType.FreeEntry:
                    if (AnswerDataType == EPreTestAnswer.String)
                    {
                        PreTestInput = new FreeEntryTestInput();
                    }
                    else if (AnswerDataType == EPreTestAnswer.Numeric)
                    {
                        PreTestInput = new FreeEntryNumericTestInput();
                    }
                    break;
                case EInputType.Range:
                    if (AnswerDataType == EPreTestAnswer.String)
                    {
                        PreTestInput = new TextRangeTestInput();
                    }
                    else if (AnswerDataType == EPreTestAnswer.Numeric)
                    {
                        PreTestInput = new NumericRangeTestInput() { AllowFloatEntry = true };
                    }
                    break;
                case EInputType.Automatic:
                    // Every answer type other than Numeric, Boolean included, gets the text
                    // variant of the automatic input.
                    if (AnswerDataType == EPreTestAnswer.Numeric)
                    {
                        PreTestInput = new AutoResultNumericTestInput();
                    }
                    else
                    {
                        PreTestInput = new AutoResultTestInput();
                    }
                    break;
            }

            // A newly built input starts without the chosen unit, so _unit is copied onto it when
            // it supports one.
            UpdatePreTestInputUnit();
        }

        public PreTestQuestion() :
            base()
        {
            _preTestInput = null;
            _preTestInput = new FreeEntryTestInput();

            // Reset derives String and FreeEntry from the FreeEntryTestInput assigned above.
            Reset();
        }

        public PreTestQuestion(string question)
            : base()
        {
            Question = question;
            // Unlike the other constructors, the input is set through the property, which raises
            // PreTestInput's change notification.
            PreTestInput = new FreeEntryTestInput();

            Reset();
        }

        public PreTestQuestion(string question, 
            DualColumnTestInput preTestInputType) :
            base()
        {
            Question = question;
            // The given input is used as is; a null input makes Reset fall back to the free-entry
            // text defaults.
            _preTestInput = preTestInputType;

            Reset();
        }

        internal void RemovePreTestAnswer(int index)
        {
            // List editing applies only to TextRangeTestInput; for any other input every list
            // method does nothing.
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                // Ask the user if they really want to delete this pretest answer
                var result = this.MessageBoxService.ShowMessage(LanguageManagerBase.GetLocalizedString("LOCMain_PreTestQ_MsgDeleteWarning"),
                    LanguageManagerBase.GetLocalizedString("LOCMain_PreTestQ_Header"),
                    MessageButton.YesNo,
                    MessageIcon.Question); ;
                // Nothing is removed unless the user confirms; index must be a valid position,
                // since RemoveAt throws otherwise.
                if (result == MessageResult.Yes)
                {
                    ObservableCollection<string> list = textRangeTestInput.RangeInputs;
                    list.RemoveAt(index);
                    // Selects the item that took the place of the deleted item. If the user deleted the last item in the list, then set the new last item to the selected item.
                    if (list.Count > 0)
                    {
                        // From [A, B, C], deleting index 0 leaves [B, C] and selects B; deleting
                        // index 2 leaves [A, B], and since 2 is not below the new count of 2,
                        // list[1] = B is selected. An emptied list leaves the selection untouched.
                        if (index < list.Count)
                        {
                            textRangeTestInput.SelectedInput = list[index];
                        }
                        else
                        {
                            textRangeTestInput.SelectedInput = list[index - 1];
                        }
                    }
                }
            }
        }

        internal void MovePreListAnswerDown(int index)
        {
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                ObservableCollection<string> list = textRangeTestInput.RangeInputs;
                // The item is read before the bounds check, so index must be valid even when
                // nothing moves; the last item stays in place.
                string answer = list[index];
                if (index < list.Count - 1)
                {
                    // Swaps with the next item and keeps the moved item selected: [A, B, C] at
                    // index 0 becomes [B, A, C] with A selected.
                    list[index] = list[index + 1];
                    list[index + 1] = answer;
                    textRangeTestInput.SelectedInput = answer;
                }
            }
        }

        internal void MovePreListAnswerUp(int index)
        {
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                ObservableCollection<string> list = textRangeTestInput.RangeInputs;
                string answer = list[index];
                // The first item stays in place; otherwise it swaps with its predecessor, so [A,
                // B, C] at index 2 becomes [A, C, B].
                if (index > 0)
                {
                    list[index] = list[index - 1];
                    list[index - 1] = answer;
                    textRangeTestInput.SelectedInput = answer;
                }
            }
        }

        internal void AddPreListAnswer(string answer)
        {
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                // answer must be non-null. Trimming first makes " A " a duplicate of "A", while
                // Contains compares strings case-sensitively, so "a" is added as a new entry.
                answer = answer.Trim();
                if (textRangeTestInput.RangeInputs.Contains(answer))
                {
                    // A duplicate only shows an error titled with the main window's title; the
                    // list and the entry box are left unchanged.
                    var result = this.MessageBoxService.ShowMessage(LanguageManagerBase.GetLocalizedString("LOCMain_PreTestQ_MsgDupAnswerWarning"), Application.Current.MainWindow.Title,
                        MessageButton.OK, MessageIcon.Error);
                }
                else
                {
                    // add to textboxlist
                    textRangeTestInput.RangeInputs.Add(answer);
                    // auto select new item so the user can easily see what they just added
                    textRangeTestInput.SelectedInput = answer;
                    // clear entry box
                    textRangeTestInput.Answer = string.Empty;
                }
            }
        }

        internal void MovePreListAnswerTop(int index)
        {
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                ObservableCollection<string> list = textRangeTestInput.RangeInputs;
                string answer = list[index];
                // Removes and reinserts at position 0: [A, B, C] at index 2 becomes [C, A, B].
                if (index > 0)
                {
                    list.RemoveAt(index);
                    list.Insert(0, answer);
                    textRangeTestInput.SelectedInput = answer;
                }
            }
        }

        internal void MovePreListAnswerBottom(int index)
        {
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                ObservableCollection<string> list = textRangeTestInput.RangeInputs;
                string answer = list[index];
                if (index < list.Count - 1)
                {
                    list.RemoveAt(index);
                    // After RemoveAt, list.Count is already one smaller, so inserting at
                    // list.Count appends: [A, B, C] at index 0 becomes [B, C, A].
                    list.Insert(list.Count, answer);
                    textRangeTestInput.SelectedInput = answer;
                }
            }
        }

        internal void Sort(bool isAscending)
        {
            if (_preTestInput is TextRangeTestInput textRangeTestInput)
            {
                if (isAscending)
                {
                    // RangeInputs is replaced by a new sorted collection rather than reordered in
                    // place, so code holding the old collection keeps the old order; the selection
                    // is not changed.
                    textRangeTestInput.RangeInputs = new ObservableCollection<string>(textRangeTestInput.RangeInputs.OrderBy(p => p));
                }
                else
                {
                    textRangeTestInput.RangeInputs = new ObservableCollection<string>(textRangeTestInput.RangeInputs.OrderByDescending(p => p));
                }
            }
        }

        public bool Equals(PreTestQuestion question)
        {
            if (question == null)
            {
                return false;
            }

            // Equality covers both enum fields, the quantity type, the question text and the
            // inputs; QuestionID, unit and machine-variable settings are not compared.
            return _answerDataType == question._answerDataType &&
                _inputType == question._inputType &&
                _quantityType == question._quantityType &&
                Question == question.Question &&
                _preTestInput.Equals(question._preTestInput);
        }

        internal void Save(ForceTestDataSource forceTestDataSource, int testID)
        {
            // QuestionID becomes the value returned by SavePreTestQuestion for this test.
            this.QuestionID = forceTestDataSource.SavePreTestQuestion(this, testID);
        }

        internal void Load(DataRow dRow)
        {
            int intQuestionID = 0;
            // An unparsable id leaves 0.
            int.TryParse(dRow["PretestQuestionID"].ToString(), out intQuestionID);
            this.QuestionID = intQuestionID;
            this.Question = dRow["Question"].ToString();

            // If AnswerType does not parse, TryParse yields the enum's default value. Assigning
            // through the setter rebuilds PreTestInput, so a loaded question gets a new input:
            // Yes/No for Boolean, free entry otherwise.
            Enum.TryParse(dRow["AnswerType"].ToString(), out EPreTestAnswer type);
            this.AnswerDataType = type;
        }

        public PreTestQuestion Clone()
        {
            // The constructor runs Reset on the cloned input to restore the enum fields.
            // QuestionID is copied through the initializer, but unit and machine-variable settings
            // are not. If the clone is not a DualColumnTestInput, the as cast gives null and
            // Reset's defaults apply.
            return new PreTestQuestion(Question, _preTestInput.Clone() as DualColumnTestInput)
            {
                QuestionID = this.QuestionID
            };
        }
    }
}
