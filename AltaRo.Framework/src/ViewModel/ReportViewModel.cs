namespace AltaRo.Framework.ViewModel;

using DevExpress.Mvvm;
using DevExpress.XtraPrinting.Caching;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using ForceTestResults;
using NLog;
using RALMEFEN.DeviceAgent.Common;
using RALMEFEN.ResultManager;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AltaRo.Common;
using AltaRo.Framework.Converters;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using AltaRo.Framework.Views.Report;
using AltaRo.Framework.ViewModel;
using IDialogService = AltaRo.Common.IDialogService;

/// <summary>
/// The report view model for report UI
/// </summary>
public class ReportViewModel : TestExportViewModelBase
{
    /// <summary>
    /// This logger will used for internal logging only.
    /// </summary>
    private static Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// holds the allowed reports
    /// </summary>
    private static Lazy<List<IReport>> _storedReports = new Lazy<List<IReport>>(GetAllAppStoredReports);

    /// <summary>
    /// Holds the report params ie, report interface, selected report template, report filter option etc.
    /// </summary>
    private readonly ReportSetupParams _reportSetupParams;

    /// <summary>
    /// Holds the selected test records to show in the preview window.
    /// </summary>
    private TestRecord[] _selectedTestRecords;

    /// <summary>
    /// Holds the _test view model.
    /// </summary>
    private readonly TestViewModel _testViewModel;

    /// <summary>
    /// Waiting window
    /// </summary>
    private ProgressViewModel _progressViewModel;

    /// <summary>
    /// Report instance of the preview page.
    /// </summary>
    private IReport _previewReportInstance;

    /// <summary>
    /// Flag indicates whether the export is in progress.
    /// </summary>
    private bool _isExportingInProgress;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportViewModel" /> class.
    /// </summary>
    /// <param name="testViewModel">The test view model.</param>
    public ReportViewModel(TestViewModel testViewModel)
    {
        _testViewModel = testViewModel;
        _reportSetupParams = new ReportSetupParams(testViewModel.Test);
        SetupParams = _reportSetupParams;
        _reportSetupParams.PropertyChanged += SetupParams_PropertyChanged;

        LoadReports();
    }

    private void SetupParams_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.RaisePropertiesChanged(nameof(CanExport));
        base.RaisePropertiesChanged(nameof(CanPreview));
    }

    /// <summary>
    /// Gets or sets the dialog service
    /// </summary>
    public IDialogService ReportPreviewDialogService { get; set; }

    /// <summary>
    /// Gets or sets the dialog service
    /// </summary>
    public IDialogService ReportDesignerDialogService { get; set; }

    /// <summary>
    /// Gets or sets the report source cache.
    /// </summary>
    public CachedReportSource PreviewReportSource { get; set; }

    /// <summary>
    /// Gets or sets the editable report 
    /// </summary>
    public IReport EditableReport { get; set; }

    /// <summary>
    /// Gets the custom report launch command.
    /// </summary>
    public ICommand DesignerLaunchCommand
    {
        get { return new DelegateCommand(this.OnDesignerLaunch, () => { return !this.IsExportingInProgress; }); }
    }

    /// <summary>
    /// Gets the report file browse command.
    /// </summary>
    public ICommand ReportBrowseCommand
    {
        get { return new RelayCommand(this.OnReportBrowse); }
    }

    /// <summary>
    /// the command invokes before the preview form load
    /// </summary>
    public ICommand PreviewLoadedCommand
    {
        get { return new RelayCommand(this.OnPreviewLoaded); }
    }

    /// <summary>
    /// the command that opens the help content
    /// </summary>
    public ICommand HelpCommand
    {
        get { return new RelayCommand(this.OnHelp); }
    }

    /// <summary>
    /// Gets the progress dialog service.
    /// </summary>
    /// <value>
    /// The progress dialog service.
    /// </value>
    public IDialogService ProgressDialogService { get; internal set; }

    /// <summary>
    /// Gets a value indicating whether export is in progress.
    /// </summary>
    /// <value>
    /// <c>true</c> if export is in progress; otherwise, <c>false</c>.
    /// </value>
    public bool IsExportingInProgress
    {
        get { return _isExportingInProgress; }
        private set
        {
            _isExportingInProgress = value;
            RaisePropertiesChanged(nameof(IsExportingInProgress));
        }
    }

    private void CreateDbViews()
    {
        try
        {
            _testViewModel.ForceTestDataSource.CreateViews();
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, "Error occured while create views");
        }
    }

    /// <summary>
    /// Shows the progress.
    /// </summary>
    /// <param name="displayText">The display text.</param>
    private void ShowProgress(string displayText)
    {
        if (_progressViewModel == null)
        {
            _progressViewModel = new ProgressViewModel(LanguageManager.GetLocalizedString("LOCMain_ReportHeader"), Application.Current.Dispatcher, this.ProgressDialogService,
                new RelayCommand(OnCancelExport))
            {
                IsIndeterminateProgress = true,
            };
        }

        _progressViewModel.UpdateProgressText(displayText);
        _progressViewModel.ShowDialog();
    }

    /// <summary>
    /// Command invokes when the operation is cancelled.
    /// </summary>
    /// <param name="obj">The cancel command object parameter</param>
    private void OnCancelExport(object obj)
    {
        try
        {
            // Page building is stopped on both the report and its cached source before the source
            // is disposed; disposing while pages are still being built is not attempted first.
            this._previewReportInstance?.StopPageBuilding();
            PreviewReportSource?.StopPageBuilding();
            // If no source was created this throws, which the catch logs; the finally still clears
            // the flag and closes the dialog.
            PreviewReportSource.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, "Error occured while Cancelling the report export");
        }
        finally
        {
            // Runs in finally so a failed cancel never leaves the commands disabled by
            // IsExportingInProgress.
            this.IsExportingInProgress = false;
            _progressViewModel?.CloseDialog();
        }
    }

    /// <summary>
    /// Clones the report.
    /// </summary>
    /// <param name="report">The report.</param>
    /// <returns>Clone of the report</returns>
    private XtraReport CloneReport(XtraReport report)
    {
        // Saving the layout and loading it back yields an independent report, so parameters set on
        // one preview or export never leak into the shared template instance held in the static
        // list.
        using (var layoutStream = new MemoryStream())
        {
            // Save the report's layout to the memory stream.
            report.SaveLayoutToXml(layoutStream);

            // Load the report from the memory stream.
            layoutStream.Position = 0;
            // The second argument is passed as true here, matching the FromFile call used for
            // custom templates.
            var cloned = XtraReport.FromStream(layoutStream, true);

            //Assign test params
            AssignTestParams(cloned);

            return cloned;
        }
    }

    /// <summary>
    /// Loads the reports.
    /// </summary>
    private void LoadReports()
    {
        // GetAllAppStoredReports returns null on failure, in which case .Any() throws here and the
        // constructor fails.
        if (_storedReports.Value.Any())
        {
            // Sub-reports are excluded from the selectable list; the first remaining report
            // becomes the default selection, so an empty list after filtering throws at the index.
            this._reportSetupParams.Reports = _storedReports.Value.Where(p => p is ITestReport testReport && !testReport.IsSubReport).ToList();
            AssignTestParams(_reportSetupParams.Reports.ToArray());
            this._reportSetupParams.SelectedReport = _reportSetupParams.Reports[0];
        }
    }

    /// <summary>
    /// Assigns the test parameters.
    /// </summary>
    /// <param name="reports">The report interfaces</param>
    private void AssignTestParams(params IReport[] reports)
    {
        reports.ForEach((report) =>
        {
            // Only top-level test reports receive the view model; sub-reports are skipped here as
            // well.
            if (report is ITestReport testReport && !testReport.IsSubReport)
                testReport.TestViewModel = _testViewModel;
        });
    }

    /// <summary>
    /// Gets the report instance (clone when using default template). It's internal object from the template/plugins.
    /// </summary>
    /// <returns>the clone report object.</returns>
    private XtraReport GetReportInstance()
    {
        XtraReport reportInstance = null;
        // The default template path clones the selected built-in report; a custom path must exist
        // and end with ".repx" exactly, otherwise null is returned and callers skip preview and
        // export.
        if (_reportSetupParams.UseDefaultTemplate)
        {
            reportInstance = CloneReport(_reportSetupParams.SelectedReport as XtraReport);
        }
        else if (!File.Exists(_reportSetupParams.CustomReportTemplate))
        {
            MessageBoxService.ShowMessage(
                string.Format(LanguageManager.GetLocalizedString("LOCReport_CustomTemplateNotExist"),
                    _reportSetupParams.CustomReportTemplate), LanguageManager.GetLocalizedString("LOCMain_ReportHeader"),
                MessageButton.OK, MessageIcon.Error);
        }
        else if (Path.GetExtension(_reportSetupParams.CustomReportTemplate) == ".repx")
        {
            reportInstance = CloneReport(XtraReport.FromFile(_reportSetupParams.CustomReportTemplate, true));
        }

        return reportInstance;
    }

    private CachedReportSource CreateCachedReport(TestRecord[] testRecords)
    {
        var report = GetReportInstance();
        if (report != null)
        {
            var memoryStorage = new MemoryDocumentStorage();
            // Kept in a field so OnCancelExport can stop page building on the same instance the
            // cached source wraps.
            _previewReportInstance = report;
            UpdateReportParameters(_previewReportInstance, testRecords);
            var cachedReport = new CachedReportSource(_previewReportInstance, memoryStorage);
            return cachedReport;
        }

        return null;
    }

    /// <summary>
    /// Creates the document.
    /// </summary>
    private async Task CreateDocument()
    {
        try
        {
            this.IsExportingInProgress = true;
            // Any failure while building is logged and closes the progress dialog; the flag is
            // cleared in finally so the commands become available again.
            await PreviewReportSource.CreateDocumentAsync();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error occured while updating the report params and creating the document");
            _progressViewModel?.CloseDialog();
        }
        finally
        {
            this.IsExportingInProgress = false;
        }
    }

    protected override bool OnCanExport(object obj)
    {
        // When a custom template is in use, an empty path disables export; a path that does not
        // exist is rejected later by GetReportInstance with a message.
        var canExport = SetupParams.SelectedTestRecords != null;
        if (canExport && !_reportSetupParams.UseDefaultTemplate)
        {
            canExport = !string.IsNullOrEmpty(_reportSetupParams.CustomReportTemplate);
        }

        // An enumerable command parameter enables the command regardless of the current selection.
        return obj is System.Collections.IEnumerable || canExport;
    }

    protected override bool OnCanPrintPreview(object obj)
    {
        return obj is System.Collections.IEnumerable || OnCanExport(obj);
    }

    private void OnPreviewLoaded(object obj)
    {
        this.CreateDbViews();
        // The document build is started without awaiting so the preview window can finish loading;
        // views are created first because the report reads from them.
        this.CreateDocument().ConfigureAwait(false);
    }

    private void OnHelp(object obj)
    {
        try
        {
            if (obj != null) Process.Start(new ProcessStartInfo(obj.ToString()) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, $"Couldn't start the process for {obj}");
        }
    }

    /// <summary>
    /// Called when design is clicked in the toolbar
    /// </summary>
    private void OnDesignerLaunch()
    {
        if (this.ReportDesignerDialogService != null)
        {
            this.CreateDbViews();
            // Page building for a running preview is stopped before a fresh instance is made for
            // the designer, so the designer never edits the report being previewed.
            PreviewReportSource?.StopPageBuilding();
            EditableReport = GetReportInstance();
            UpdateReportParameters(EditableReport, _selectedTestRecords);
            this.ReportDesignerDialogService.ShowDialog(this);
        }
    }

    protected override void OnExport(object obj)
    {
        this.CreateDbViews();
        EReportExport exportOption = (EReportExport)obj;
        var attributeOfType = EnumHelper.GetAttributeOfType<DescriptionAttribute>(exportOption);
        var attribDescription = attributeOfType?.Description;
        string exportedFile;

        if (!string.IsNullOrEmpty(attribDescription))
        {
            // A null file name from GetFileName skips the export entirely, as does an option whose
            // enum member carries no Description attribute.
            exportedFile = GetFileName(attribDescription);
            // The selected records are copied to an array here so the designer, launched later,
            // reuses the same set that was exported.
            _selectedTestRecords = SetupParams.SelectedTestRecords.ToArray();
            PreviewReportSource = CreateCachedReport(_selectedTestRecords);
            if (PreviewReportSource != null && exportedFile != null)
            {
                this.ShowProgress(LanguageManager.GetLocalizedString("LOCReport_ExportProgressMessage"));
                // The export runs inside AfterBuildPages, so the file is written only once the
                // cached source has finished building every page; the handler is attached before
                // CreateDocument is started, and a new source is created per export,
                // so each handler belongs to one export.
                PreviewReportSource.AfterBuildPages += (s, e) =>
                {
                    var ps = PreviewReportSource.PrintingSystem;
                    bool exportOption1 = false;
                    try
                    {
                        switch (exportOption)
                        {
                            case EReportExport.PDF:
                                ps?.ExportToPdf(exportedFile);
                                break;
                            case EReportExport.DOCX:
                                ps?.ExportToDocx(exportedFile);
                                break;
                            case EReportExport.RTF:
                                ps?.ExportToRtf(exportedFile);
                                break;
                            case EReportExport.Image:
                                ps?.ExportToImage(exportedFile);
                                break;
                            case EReportExport.CSV:
                                ps?.ExportToCsv(exportedFile);
                                break;
                            case EReportExport.Text:
                                ps?.ExportToText(exportedFile);
                                break;
                            case EReportExport.XLS:
                                ps?.ExportToXls(exportedFile);
                                break;
                            case EReportExport.XLSX:
                                ps?.ExportToXlsx(exportedFile);
                                break;
                            case EReportExport.HTML:
                                ps?.ExportToHtml(exportedFile);
                                break;
                            case EReportExport.MHT:
                                ps?.ExportToMht(exportedFile);
                                break;
                            default:
                                break;
                        }

                        // Set only after the switch returns without throwing, so the success
                        // message is shown only when the export call completed; an option with no
                        // case still counts as success.
                        exportOption1 = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Error occured while exporting the data to {exportOption}");
                    }
                    finally
                    {
                        // The progress dialog is closed and the flag cleared whether or not the
                        // export threw, so the window never stays open after a failed export.
                        _progressViewModel?.CloseDialog();
                        this.IsExportingInProgress = false;
                        if (exportOption1)
                        {
                            string successMessage = string.Format(LanguageManager.GetLocalizedString("LOCReport_ExportSuccess"),
                                LanguageManager.GetLocalizedString("LOCMain_ReportHeader"));
                            // The success message is marshalled through DispatcherInvoke because
                            // AfterBuildPages may be raised off the UI thread.
                            DispatcherInvoke(() =>
                            {
                                MessageBoxService.ShowMessage(successMessage, LanguageManager.GetLocalizedString("LOCReport_Export"),
                                    MessageButton.OK);
                            });
                        }
                    }
                };
                // The task is not awaited, so OnExport returns while pages are still being built;
                // the progress dialog stays up until AfterBuildPages or a cancel closes it.
                CreateDocument().ConfigureAwait(false);
            }
        }
    }

    protected override void OnPrintPreview(object obj)
    {
        if (obj != null)
        {
            // Any non-null parameter takes the records selected in the test view; a null parameter
            // uses the records chosen in the report setup.
            _selectedTestRecords = _testViewModel.SelectedTestRecords.Select(p => p.TestRecord).ToArray();
        }
        else
        {
            _selectedTestRecords = SetupParams.SelectedTestRecords.ToArray();
        }

        PreviewReportSource = CreateCachedReport(_selectedTestRecords);
        if (PreviewReportSource != null)
        {
            try
            {
                this.ReportPreviewDialogService.ShowDialog(this);
            }
            catch (Exception exception)
            {
                _logger.Debug(exception, "Error occured on report preview...");
            }
        }

        // Cleared after the modal preview closes so the designer command is enabled again even if
        // a build was left running.
        this.IsExportingInProgress = false;
    }

    /// <summary>
    /// Called when report browse is clicked
    /// </summary>
    /// <param name="obj">The click event args</param>
    private void OnReportBrowse(object obj)
    {
        var reportFileBrowseOption = base.OpenFileDialogService;
        reportFileBrowseOption.Filter = LanguageManager.GetLocalizedString("LOCReport_Filter");
        reportFileBrowseOption.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        reportFileBrowseOption.Title = LanguageManager.GetLocalizedString("LOCReport_Browse");
        var dialogResult = reportFileBrowseOption.ShowDialog();
        if (dialogResult)
        {
            _reportSetupParams.CustomReportTemplate = reportFileBrowseOption.File.GetFullName();
        }
    }

    /// <summary>
    /// Updates the report parameters.
    /// </summary>
    /// <param name="report">The report object</param>
    /// <param name="parameterName">the param name</param>
    /// <param name="value">the param value</param>
    private void UpdateReportParameters(XtraReport report, string parameterName, object value)
    {
        // Parameters the template does not declare are ignored, so a custom template may define
        // any subset of the names below.
        var param = report.Parameters[parameterName];
        if (param != null)
        {
            param.Value = value;
        }
    }

    /// <summary>
    /// Updates the report parameters.
    /// </summary>
    /// <param name="report">The report.</param>
    private void UpdateReportParameters(IReport report, TestRecord[] testRecords)
    {
        // Run numbers are passed as Int64 values; with a null record array the TestRunNumber
        // parameter receives null.
        var testRecordIds = testRecords?.Select(p => Convert.ToInt64(p.TestRowID)).ToArray();

        var xtraReport = report as XtraReport;
        // Reports with no parameters are left untouched.
        if (xtraReport != null && xtraReport.Parameters.Count > 0)
        {
            UpdateReportParameters(xtraReport, "TestName", _testViewModel.GeneralInfo.Name);
            UpdateReportParameters(xtraReport, "TestRunNumber", testRecordIds);
            UpdateReportParameters(xtraReport, "TotalTestRuns", _testViewModel.TestRecords.Count);
            UpdateReportParameters(xtraReport, "XSource", _testViewModel.GraphParamsViewModel.XAxisDataChannel.ToString());
            UpdateReportParameters(xtraReport, "YSource", _testViewModel.GraphParamsViewModel.YAxisDataChannel.ToString());
        }
    }

    /// <summary>
    /// Extracts the statistics items to format that can be fed into report.
    /// </summary>
    /// <param name="statisticsData">The statistics data.</param>
    /// <returns>StatisticsReportItem []</returns>
    private StatisticsReportItem[] ExtractStatItems(StatisticsData statisticsData)
    {
        var reportStatisticses = new List<StatisticsReportItem>();
        foreach (var pair in statisticsData)
        {
            for (int index = 0; index < pair.Value.Count(); index++)
            {
                var currItem = pair.Value[index];
                // NaN values are passed through as NaN; others are rounded via the fixed-point
                // string, e.g. 3.14159 with 2 decimal points becomes "3.14" and then 3.14f.
                var statVal = float.NaN;
                if (!Double.IsNaN(currItem.FormattedValue.Value))
                    statVal = Convert.ToSingle(Convert.ToDecimal(currItem.FormattedValue.Value.ToString($"F{currItem.DecimalPoints}")));
                // Percentage items show "%" in place of the unit symbol.
                reportStatisticses.Add(new StatisticsReportItem(LanguageManager.GetLocalizedString($"LOCMain_{pair.Key}"), statVal,
                    !currItem.IsPercentage ? currItem.FormattedValue.Unit.Symbol : "%",
                    IDToLocalizedStringConverter.GetLocalizedString("LOCResult_", currItem.ResultConfig.GivenName)));
            }
        }

        return reportStatisticses.ToArray();
    }

    /// <summary>
    /// Gets all the stored in application.
    /// </summary>
    /// <returns></returns>
    static List<IReport> GetAllAppStoredReports()
    {
        try
        {
            // Report types are found by scanning the executing assembly's file name; on any
            // failure the error is logged and null is returned.
            return AssemblyLoader.GetInstances<IReport>(
                Path.GetFileName(Assembly.GetExecutingAssembly().Location)).ToList();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error occured while retrieving all the stored reports");
        }

        return null;
    }

    /// <summary>
    /// Saves the current report configuration
    /// </summary>
    internal void Save()
    {
        SetupParams.Save(_testViewModel.ForceTestDataSource);
    }

    /// <summary>
    /// Loads the saved report configuration.
    /// </summary>
    internal void Load()
    {
        SetupParams.Load(_testViewModel.ForceTestDataSource);
    }

    /// <summary>
    /// Converts a runRowId to test record. It uses the test view model to fetch the test record.
    /// </summary>
    /// <param name="testIds">The run row ids.</param>
    /// <returns>Test records if available.</returns>
    TestRecord[] RunRowIdToTestRecord(IEnumerable<int> testIds)
    {
        // A null or empty id list returns null, and the two report item getters then also return
        // null.
        if ((testIds != null) && (testIds.Any()))
            return testIds.Select(id => _testViewModel.Test.TestRecords.FirstOrDefault(p => p.TestRowID == id)).ToArray();
        return null;
    }

    /// <summary>
    /// Gets the test result report items.
    /// </summary>
    /// <param name="testIds">The test ids.</param>
    /// <returns>Array of ResultReportItem</returns>
    public ResultReportItem[] GetResultReportItems(IEnumerable<int> testIds)
    {
        ResultReportItem[] rptResItems = null;
        var testRecords = this.RunRowIdToTestRecord(testIds);
        if (testRecords != null && testRecords.Any())
        {
            rptResItems = this._testViewModel.ResultViewModel.GetResultReportItems(testRecords.ToArray());
        }

        return rptResItems;
    }

    /// <summary>
    /// Gets the test statistics report items.
    /// </summary>
    /// <param name="testIds">The test ids.</param>
    /// <returns>Array of Statistics Report Item</returns>
    public StatisticsReportItem[] GetStatisticsReportItems(IEnumerable<int> testIds)
    {
        StatisticsReportItem[] rptStatItems = null;
        var testRecords = this.RunRowIdToTestRecord(testIds);
        if (testRecords != null && testRecords.Any())
        {
            rptStatItems = this.ExtractStatItems(this._testViewModel.ResultViewModel.StatisticsViewModel.GetStatisticsData(this._testViewModel, testRecords));
        }

        return rptStatItems;
    }
}

/// <summary>
/// Result dependency view model
/// </summary>
public class ResultDependencyViewModel : DialogHelperObservableObject
{
    private ResultSelectionViewModel _resultSelectionVm;
    private SelectableResult _currentResult;
    private IResultMetadata[] _dependentResults;
    private IResultMetadata _calculateFrom;
    private ObservableCollection<SelectableResult> _availableDependencyResults = new ObservableCollection<SelectableResult>();
    private SelectableResult _selectedDependencyResult;

    private ResultDependencyViewModel()
    {
    }

    /// <summary>
    /// The command that is executed when adding a result.
    /// </summary>
    public ICommand AddDependentResultCommand
    {
        get { return new DelegateCommand<IForceResult>(this.OnAddResult); }
    }

    /// <summary>
    /// Gets the dependent results collection.
    /// </summary>
    /// <value></value>
    public IResultMetadata[] DependentResults
    {
        get { return _dependentResults; }
        private set
        {
            _dependentResults = value;
            RaisePropertiesChanged(nameof(DependentResults));
        }
    }

    /// <summary>
    /// Gets the current result.
    /// </summary>
    public SelectableResult CurrentResult
    {
        get
        {
            return _currentResult;
        }

        internal set
        {
            // Dependent metadata is rebuilt only when the result actually changes, but the change
            // notification is raised on every set.
            if (_currentResult != value)
            {
                _currentResult = value; // Update the current result...
                UpdateDependentMetadata();
            }

            RaisePropertiesChanged(nameof(CurrentResult));
        }
    }

    public ResultDependencyViewModel(ResultSelectionViewModel rmVM)
    {
        _resultSelectionVm = rmVM;
    }

    /// <summary>
    /// Gets the current selected results metadata
    /// </summary>
    public IResultMetadata CalculateFrom
    {
        get { return _calculateFrom; }
        set
        {
            _calculateFrom = value;
            UpdateAvailableDependencyResults();
            RaisePropertiesChanged(nameof(CalculateFrom));
        }
    }

    public ObservableCollection<SelectableResult> AvailableDependencyResults
    {
        get { return _availableDependencyResults; }
    }

    public SelectableResult SelectedDependencyResult
    {
        get { return _selectedDependencyResult; }
        set
        {
            _selectedDependencyResult = value;
            UpdateDependency();
            RaisePropertiesChanged(nameof(SelectedDependencyResult));
        }
    }

    /// <summary>
    /// Adds the selected result to the dependent results list.
    /// </summary>
    /// <param name="result">The result.</param>
    private void OnAddResult(IForceResult result)
    {
        // The new dependent result is created at the current result's position in the selection
        // and is selected at once, which also writes it as the dependency.
        var selectableResult = _resultSelectionVm.CreateDependentResult(result, _resultSelectionVm.SelectedResults.IndexOf(_currentResult));
        if (!_availableDependencyResults.Contains(selectableResult)) _availableDependencyResults.Add(selectableResult);

        SelectedDependencyResult = selectableResult;
    }

    private void UpdateDependency()
    {
        // The dependency is cleared first so a null selection leaves the result with no
        // dependency; a null current result throws here.
        _currentResult.Object.Result.Dependency = null;
        if (_selectedDependencyResult != null)
        {
            _currentResult.Object.Result.Dependency = _selectedDependencyResult.Object.Result;
        }
    }

    private void UpdateDependentMetadata()
    {
        // A result with no dependencies leaves DependentResults, CalculateFrom and the available
        // list as they were.
        if (_currentResult != null && _currentResult.Object.Result.Dependencies != null && _currentResult.Object.Result.Dependencies.Count > 0)
        {
            var dependents = _resultSelectionVm.ResultMetadataList
                .Where(p => _currentResult.Object.Result.Dependencies.Contains(p.Result.Id))
                .Select(q => q.Result)
                .ToArray();
            this.DependentResults = dependents;
            if (this.DependentResults.Any())
            {
                if (_currentResult.Result.Dependency == null)
                {
                    this.CalculateFrom = DependentResults[0];
                }
                else
                {
                    // The backing fields are set directly here to avoid the setters, which would
                    // rebuild the list and reselect its first entry, overwriting the stored
                    // dependency; the notifications are raised by hand below.
                    _calculateFrom = DependentResults.FirstOrDefault(p => p.Id == _currentResult.Result.Dependency.Id);
                    var dependency = _resultSelectionVm.SelectedResults.FirstOrDefault(p => p.Result == _currentResult.Result.Dependency);
                    if (dependency != null)
                    {
                        // The list is rebuilt before the stored dependency is restored, because
                        // rebuilding selects the first candidate and writes that as the
                        // dependency.
                        UpdateAvailableDependencyResults();
                        _selectedDependencyResult = dependency;
                        UpdateDependency();
                    }
                    else _selectedDependencyResult = null;

                    this.RaisePropertiesChanged(nameof(this.CalculateFrom));
                    this.RaisePropertiesChanged(nameof(this.SelectedDependencyResult));
                }
            }
            else this.CalculateFrom = null;
        }
    }

    private void UpdateAvailableDependencyResults()
    {
        if (_currentResult.Result.Dependencies != null && _currentResult.Result.Dependencies.Count > 0)
        {
            _availableDependencyResults.Clear();
            var index = _resultSelectionVm.SelectedResults.IndexOf(_currentResult);

            if (index != -1)
            {
                // Only results that come before the current one in the selection and match the
                // CalculateFrom result are offered, so a result can depend only on an earlier one;
                // a null CalculateFrom throws here.
                var items = _resultSelectionVm.SelectedResults.Take(index).Where(p => p.Result.Id == this._calculateFrom.Id);

                foreach (var item in items) _availableDependencyResults.Add(item);
                if (_availableDependencyResults.Count > 0) SelectedDependencyResult = _availableDependencyResults[0];
            }
            else
            {
                // The current result must be in the selected results; otherwise this throws.
                throw new Exception(_currentResult.Result.Name + " is not available");
            }
        }
        else
        {
            _dependentResults = null;
            _availableDependencyResults.Clear();
        }
    }
}
