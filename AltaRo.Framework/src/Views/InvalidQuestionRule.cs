/*
 * A validation rule for a question field. A null or empty value passes, and any other text must
 * satisfy PreTestQuestionsViewModel.ValidQuestion or it fails with the localized question-criteria
 * message.
 */
using AltaRo.Common;
using AltaRo.Framework.ViewModel;
using System.Globalization;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    public class InvalidQuestionRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value becomes an empty string here, so a blank field counts as valid.
            if (!string.IsNullOrEmpty((value ?? "").ToString()))
            {
                if (!PreTestQuestionsViewModel.ValidQuestion(value?.ToString()))
                {
                    return new ValidationResult(false, LanguageManagerBase.GetLocalizedString("LOCTest_QuestionCriteria"));
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
