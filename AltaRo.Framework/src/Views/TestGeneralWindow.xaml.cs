using AltaRo.Common;
using AltaRo.Framework.ViewModel;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for TestGeneralWindow.xaml: the name and description of a test before it
    /// is saved.
    /// </summary>
    public partial class TestGeneralWindow : MetroWindow, IDialogServiceableParam
    {
        private TestViewModel _testViewModel;
        private List<TestViewModel> _existingTests;

        public TestGeneralWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The test is the view model itself, or, when the main view model opens the window for a
        /// new test, its pending test, whose kind is then chosen here. The argument is the list
        /// whose names the new name must not repeat.
        /// </summary>
        public void SetParams(ExtendedViewModelBase extendedViewModel, params object[] args)
        {
            testKindPanel.Visibility = extendedViewModel is MainViewModel ? Visibility.Visible : Visibility.Collapsed;
            _testViewModel = extendedViewModel as TestViewModel ?? (extendedViewModel as MainViewModel)?.LastCreatedTestViewModel;
            _existingTests = args?.OfType<List<TestViewModel>>().FirstOrDefault();
            generalInfoPanel.DataContext = _testViewModel?.GeneralInfo;
        }

        /// <summary>
        /// A name the test name rule refuses, or one already in the list, keeps the window open.
        /// For a new test of the main view model, Next commits it before the window closes.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            var name = _testViewModel?.GeneralInfo.Name;
            var result = new InvalidTestNameRule().Validate(name, CultureInfo.CurrentCulture);
            string error = null;
            if (!result.IsValid)
                error = result.ErrorContent.ToString();
            else if (_existingTests?.Any(p => p.GeneralInfo.Name == name) == true)
                error = string.Format(LanguageManagerBase.GetLocalizedString("LOCTest_NameExistError"), name);

            if (error != null)
            {
                MessageBox.Show(error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (DataContext is MainViewModel mainViewModel)
                mainViewModel.NextCommand.Execute(null);
            DialogResult = true;
        }
    }
}
