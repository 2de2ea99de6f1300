/*
 * Note editor dialog: OK copies the text box into the TestRecord DataContext and closes with true,
 * and cancel closes with false.
 */
using AltaRo.Framework.Model;
using MahApps.Metro.Controls;
using System.Windows;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for TestRecordNoteView.xaml
    /// </summary>
    public partial class TestRecordNoteView : MetroWindow
    {
        public TestRecordNoteView()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // A DataContext that is not a TestRecord is not changed, but the dialog still closes
            // with true.
            if (DataContext is TestRecord testRecord)
            {
                testRecord.Note = TextBoxNote.Text;
            }

            DialogResult = true;
        }

        private void OnCacel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
