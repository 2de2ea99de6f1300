using AltaRo.Common;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel.Annotation;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for AnnotationInfoView.xaml
    /// </summary>
    public partial class AnnotationInfoView : UserControl
    {
	    /// <summary>
	    /// The view shows its bound annotation; the runs list of the dialog's annotations view
	    /// model sets the annotation's runs here, as a list's chosen items can't be bound.
	    /// </summary>
	    public AnnotationInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the runs the annotation already applies to as chosen, then follows the choice, so
        /// an edit that keeps the runs keeps the annotation's own record array.
        /// </summary>
        private void OnTestRecordsLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is IDataPointAnnotationProxyViewModel annotation && annotation.TestRecords != null)
                annotation.TestRecords.Where(testRecordsListBox.Items.Contains).ToList().ForEach(p => testRecordsListBox.SelectedItems.Add(p));
            testRecordsListBox.SelectionChanged += OnTestRecordsChosen;
        }

        /// <summary>
        /// While the annotation doesn't apply to all tests, the runs chosen in the list are its
        /// runs.
        /// </summary>
        private void OnTestRecordsChosen(object sender, RoutedEventArgs e)
        {
            if (DataContext is IDataPointAnnotationProxyViewModel annotation && includeInAllTestCheckBox.IsChecked != true)
                annotation.TestRecords = testRecordsListBox.SelectedItems.Cast<TestRecord>().ToArray();
        }
    }
}
