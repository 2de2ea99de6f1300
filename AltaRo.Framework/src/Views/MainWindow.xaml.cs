/*
 * Creates and hosts the main view model. The constructor builds it with the window's dispatcher,
 * gives it dialog services for the windows it may open and subscribes to language and test
 * changes. The view model becomes the DataContext only when the window loads. When the view model
 * reports a test change, the test's own dialog and progress services are attached on the UI
 * thread. Closing asks before stopping a running test, then runs the view model's exit, closes the
 * data source and saves the configuration. Other handlers open folder, message, gauge, result and
 * note dialogs, and keep the height of the bottom grid row across visibility changes.
 */
using AltaRo.Common;
using AltaRo.Framework.ViewModel;
using AltaRo.Framework.Views.Report;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using MahApps.Metro.Controls;
using NLog;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IDisposable
    {
        private MainViewModel _viewModel;
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        public IViewDataProvider GraphDataProvider => null;
        public static string ApplicationID => "ForceTest_3.0";
        /// <summary>
        /// This is the height given back to row 3 of mainGrid when it becomes visible again. It
        /// starts at 250 and is overwritten with the row's actual height each time the row hides.
        /// </summary>
        private double _testRecordHeight = 250;

        #region Constructors
        /// <summary>
        /// The language subscription and every view-model service are set up before
        /// InitializeComponent. DataContext is assigned later, in OnLoad.
        /// </summary>
        public MainWindow()
        {
            LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChange;

            _viewModel = new MainViewModel(Dispatcher);
            _viewModel.TestChanged += OnTestChanged;

            _viewModel.TestGeneralDialogService = new DialogService<TestGeneralWindow>();
            _viewModel.ConfigurationViewModel.GaugeSelectionDialogService = new DialogService<GaugeView>();
            _viewModel.AboutDialogService = new DialogService<About>();
            _viewModel.LicenseViewModel.LicenseDialogService = new DialogService<LicenseActivationWindow>();
            _viewModel.LoadProgressDialogService = new ProgressDialogService();

            InitializeComponent();
        }

        /// <summary>
        /// A null test view model is ignored. Dispatcher.Invoke runs the assignments synchronously
        /// on the UI thread, so the event can be raised from another thread and the raiser waits
        /// until the services are in place.
        /// </summary>
        private void OnTestChanged(object sender, TestViewModelEventArgs e)
        {
            var testVM = e.TestVM;
            if (testVM != null)
            {
                Dispatcher.Invoke(() =>
                {
                    testVM.PreTestQuestionService = new DialogService<PreTestInformationView>();
                    testVM.ResultViewModel.ProgressDialogService = new ProgressDialogService();
                    testVM.ReportViewModel.ReportPreviewDialogService = new DialogService<TestReportViewer>();
                    testVM.ReportViewModel.ReportDesignerDialogService = new DialogService<TestReportDesigner>();
                    testVM.ReportViewModel.ProgressDialogService = new ProgressDialogService();
                    testVM.DataExportViewModel.ProgressDialogService = new ProgressDialogService();
                    testVM.AnnotationInfoService = new  DialogService<AnnotationSetupWindow>();
                    // Switches this thread's cultures back to the process-wide defaults when their
                    // names differ. For example, a thread left on en-US while
                    // DefaultThreadCurrentUICulture is de-DE is switched to de-DE.
                    if (CultureInfo.DefaultThreadCurrentUICulture.Name != Thread.CurrentThread.CurrentUICulture.Name)
                    {
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;
                    }
                    if (CultureInfo.DefaultThreadCurrentCulture.Name != Thread.CurrentThread.CurrentCulture.Name)
                    {
                        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// Assigning the DataContext on Loaded rather than in the constructor means bindings
        /// resolve against the view model only once the visual tree exists.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            DataContext = _viewModel;
        }

        /// <summary>
        /// Shows the message and answers with the button the user chose.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(DialogEventArgs args)
        {
            // This method is static so it can be called without a window reference. OnClosing uses
            // it for the running-test warning.
            return MessageBox.Show(args.MessageBoxText, args.Caption, args.Button, args.Icon, args.DefaultResult, args.Options);
        }

        /// <summary>
        /// Returns the chosen folder, or null when the dialog ends with anything other than OK. If
        /// the args leave them null, the root folder defaults to the desktop and the new-folder
        /// button is shown.
        /// </summary>
        private string ShowOpenFolderDialog(object sender, SelectFolderDialogEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                RootFolder = e.RootFolder ?? System.Environment.SpecialFolder.Desktop,
                Description = e.Description,
                SelectedPath = e.SelectedPath,
                ShowNewFolderButton = e.ShowNewFolderButton ?? true
            };

            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.SelectedPath;
            }
            return null;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_viewModel != null)
            {
                if (_viewModel.SelectedTestViewModel != null)
                {
                    if (_viewModel.SelectedTestViewModel.IsRunning)
                    {
                        // The result starts as Yes, so with an expired license the running test is
                        // stopped without asking.
                        var result = MessageBoxResult.Yes;
                        if (_viewModel.LicenseViewModel.LicenseStatus != License.ELicenseStatus.Expired)
                        {
                            result = ShowMessageBox(new DialogEventArgs(LanguageManagerBase.GetLocalizedString("LOCMain_AppCloseWarningOnTestRun"), Title, MessageBoxButton.YesNo, MessageBoxImage.Warning));
                        }
                        if (result == MessageBoxResult.Yes)
                        {
                            // Stops the running test before the exit steps below, passing true as
                            // the command parameter.
                            _viewModel.SelectedTestViewModel.StopCommand.Execute(true);
                        }
                        else
                        {
                            // Cancelling the close and returning skips every step below, so the
                            // window stays open and the test keeps running.
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                // An exception from SafeExit is logged with its message only, and the data source
                // is still closed and the configuration still saved.
                try
                {
                    _viewModel.SafeExit();
                }
                catch(Exception exc)
                {
                    _logger.Error("Error while closing:{0}", exc.Message);
                }

                _logger.Error("Initiating DataSource closing");
                _viewModel.ForceTestDataSource.CloseConnection();
                _logger.Error("Closing of DataSource is completed");
                // The configuration is saved last, after the data-source connection is closed.
                _viewModel.SaveConfiguration();
            }
        }

        private void OnLanguageChange(object sender, LanguageChangedEventArgs e)
        {
            OnLanguageChange();
        }

        private void OnLanguageChange()
        {
            // Setting the window's Language from CurrentCulture makes culture-sensitive binding
            // formats, such as numbers and dates, follow the newly chosen language.
            base.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        private void OnShowHelp(object sender, EventArgs e)
        {
            // Help.html is looked up in the application's base directory, and the full path is
            // passed to HelpCommand as its parameter.
            _viewModel.HelpCommand.Execute(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help.html"));
        }

        /// <summary>
        /// When the element hides, row 3 remembers its actual height and switches to Auto. When the
        /// element shows again, the row gets that height back. For example, a row dragged to 320
        /// returns at 320 rather than at the starting value of 250.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                _testRecordHeight = mainGrid.RowDefinitions[3].ActualHeight;
                mainGrid.RowDefinitions[3].Height = GridLength.Auto;
            }
            else
            {
                mainGrid.RowDefinitions[3].Height = new GridLength(_testRecordHeight);
            }

            // This is applied in both states, so even the Auto-sized row keeps a height of at
            // least 150.
            mainGrid.RowDefinitions[3].MinHeight = 150;
        }

        #region IDisposable Support
        /// <summary>
        /// Set on the first Dispose so that repeated calls do nothing.
        /// </summary>
        private bool disposedValue = false; // Para detectar llamadas redundantes

        /// <summary>
        /// After disposal the view model field is null, so the guarded steps in OnClosing no longer
        /// run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_viewModel != null)
                    {
                        _viewModel.Dispose();
                        _viewModel = null;
                    }
                }

                disposedValue = true;
            }
        }
        #endregion // IDisposable Support

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Opens a gauge view modally over the application's main window, with the configuration
        /// view model as its data context. This is done directly rather than through the
        /// GaugeSelectionDialogService set in the constructor.
        /// </summary>
        private void OnSelectGauge(object sender, RoutedEventArgs e)
        {
            GaugeView gs = new GaugeView();
            gs.DataContext = _viewModel.ConfigurationViewModel;

            gs.Owner = Application.Current.MainWindow;
            gs.ShowDialog();     
        }

        /// <summary>
        /// The runs chosen in the runs list become the test's selected runs, which the run actions
        /// (delete, copy) work on.
        /// </summary>
        private void OnRunSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is cast without a type check, so this handler has to be attached to a
            // ListView. Each selection change replaces the test's list with a fresh copy of the
            // selected items.
            var runs = (ListView)sender;
            if (runs.DataContext is TestViewModel testViewModel)
                testViewModel.SelectedTestRecords = runs.SelectedItems.Cast<TestRecordViewModel>().ToList();
        }

        /// <summary>
        /// Opens the properties of the result whose column header holds the button: OK commits
        /// them to the column, Cancel sets them back.
        /// </summary>
        private void OnEditResult(object sender, RoutedEventArgs e)
        {
            // The result is either the sender's own DataContext or the DataContext of a
            // FrameworkContentElement found there. Nothing opens unless the window's DataContext
            // is a MainViewModel with a selected test.
            var context = ((FrameworkElement)sender).DataContext;
            if ((context as ForceTestResults.IDisplayResult ?? (context as FrameworkContentElement)?.DataContext as ForceTestResults.IDisplayResult) is ForceTestResults.IDisplayResult result
                && DataContext is MainViewModel main && main.SelectedTestViewModel is not null)
            {
                // The dialog service is looked up by key in the main view model's service
                // container, so nothing is shown if no service is registered under that key. The
                // dialog title is the column's given name.
                var properties = new ResultPropertiesViewModel(main.SelectedTestViewModel, result);
                ((ISupportServices)main).ServiceContainer.GetService<DevExpress.Mvvm.IDialogService>("ResultPropertiesDialogService")?.ShowDialog(new[]
                {
                    new UICommand { Caption = "OK", IsDefault = true, Command = properties.CommitResultCommand },
                    new UICommand { Caption = "Cancel", Command = properties.CancelResultCommand }
                }, result.ColumnConfig.GivenName, properties);
            }
        }

        /// <summary>
        /// Opens the note of the run on whose row the button is; OK saves it.
        /// </summary>
        private void OnEditNote(object sender, RoutedEventArgs e)
        {
            // Rows whose DataContext is not a run view model are ignored. The note dialog edits
            // the underlying TestRecord and is modal and owned by this window.
            if (((FrameworkElement)sender).DataContext is TestRecordViewModel run)
                new TestRecordNoteView { DataContext = run.TestRecord, Owner = this }.ShowDialog();
        }
    }

    
}
