/*
 * Validates a test name in three steps: it must not be blank, it must contain none of \ / : * ? "
 * < > |, and it must not equal the name of a stored test. The stored tests come from a main view
 * model captured by the owner-aware Validate overload. That overload takes it from the binding's
 * TestCreationViewModel and then calls the base class, which calls the two-argument Validate.
 */
using AltaRo.Common;
using AltaRo.Framework.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Data;

namespace AltaRo.Framework.Views
{
    public class InvalidTestNameRule : ValidationRule
    {
        private MainViewModel _mainViewModel;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace((value ?? "").ToString()))
            {
                return new ValidationResult(false, "Test Name is required.");
            }

            // The negated character class is anchored at both ends, so a single forbidden
            // character anywhere fails the name. For example, "Run:1" is rejected.
            if (!Regex.IsMatch(value?.ToString(), @"^[^\\\\/:*?\""<>|]+$"))
            {
                return new ValidationResult(false, "A test name can't contain any of the following characters:" + Environment.NewLine + "\\/:*?\"<>|");
            }
            // The duplicate check is skipped while no main view model has been captured. The
            // comparison is exact and case-sensitive, so "Test1" and "test1" are treated as
            // different names.
            if (_mainViewModel?.StoredTest.FirstOrDefault(p => p.GeneralInfo.Name == value.ToString()) != null)
            {
                return new ValidationResult(false, string.Format(LanguageManagerBase.GetLocalizedString("LOCTest_NameExistError"), value.ToString()));
            }
            return ValidationResult.ValidResult;
        }

        /// <summary>
        /// This overload updates _mainViewModel only when the binding's DataItem is a
        /// TestCreationViewModel. Otherwise the view model captured by an earlier call stays in
        /// use.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            if (owner is BindingExpression expression)
            {
                if (expression.DataItem is TestCreationViewModel vm)
                {
                    _mainViewModel = vm.MainViewModel;
                }
            }

            return base.Validate(value, cultureInfo, owner);
        }
    }
}
