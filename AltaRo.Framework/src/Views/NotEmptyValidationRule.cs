/*
 * Fails any null, empty or whitespace-only value with the localized empty-value message. Any other
 * value passes, whatever its type, once it is converted with ToString.
 */
using AltaRo.Common;
using System.Globalization;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    public class NotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace((value ?? "").ToString()))
            {
                return new ValidationResult(false, LanguageManagerBase.GetLocalizedString("LOCMain_EmptyValueError"));
            }
            return ValidationResult.ValidResult;
        }
    }
}
