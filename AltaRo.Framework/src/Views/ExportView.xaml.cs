using System;
using System.Linq;
using System.Windows.Controls;
using AltaRo.Framework.Enums;
using AltaRo.Framework.ViewModel;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for ExportView.xaml
    /// </summary>
    public partial class ExportView : UserControl
    {
        /// <summary>
        /// The data export command's parameters: the kind of data to export.
        /// </summary>
        public static readonly Tuple<bool, object> Readings = Tuple.Create<bool, object>(true, EDataType.Readings);
        public static readonly Tuple<bool, object> Results = Tuple.Create<bool, object>(true, EDataType.Results);

        /// <summary>
        /// Code-behind loads the XAML and makes the chosen runs the test's selected runs (as the
        /// runs list does), which the data export starts from, and the export and report setups'
        /// runs; the other options come from bindings.
        /// </summary>
        public ExportView()
        {
            InitializeComponent();
        }

        private void OnRunsSelected(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is TestViewModel test)
            {
                var selected = ((ListBox)sender).SelectedItems.OfType<TestRecordViewModel>().ToList();
                test.SelectedTestRecords = selected;
                var runs = selected.Select(p => (object)p.TestRecord).ToList();
                test.DataExportViewModel.SetupParams.SelectedTestRecordObjects = runs;
                test.ReportViewModel.SetupParams.SelectedTestRecordObjects = runs.ToList();
            }
        }
    }
}
