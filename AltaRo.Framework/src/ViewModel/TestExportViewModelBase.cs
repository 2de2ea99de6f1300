/*
 * Base for export dialogs. The constructor wires the print-preview, print and export commands to
 * virtual can/do methods, which default to allowed and no-op and are meant to be overridden.
 * Helpers build the output path, either through the save-file dialog or from the test name and the
 * default directory, and show a warning when no test record is chosen. Subclasses set SetupParams;
 * OnCanExport and GetAutoFileName read it, so it must be set before they run.
 */
using System;
using System.IO;
using System.Windows.Input;
using AltaRo.Common;
using AltaRo.Framework.Model;
using DevExpress.Mvvm;
using RALMEFEN.WPF.Common;

namespace AltaRo.Framework.ViewModel
{
    public abstract class TestExportViewModelBase : DialogHelperObservableObject
    {
        public ExportSetupParams SetupParams { get; protected set; }

        /// <summary>
        /// Gets the print preview command.
        /// </summary>
        public ICommand PrintPreviewCommand { get;  private set; }
        /// <summary>
        /// Gets the print command.
        /// </summary>
        public ICommand PrintCommand { get; private set; }
        /// <summary>
        /// Gets the export command.
        /// </summary>
        public ICommand ExportCommand { get; private set; }

        public virtual string Title { get { return LanguageManager.GetLocalizedString("LOCReport_Export"); } }

        /// <summary>
        /// Exposes the same predicates the commands use, called with a null argument, for direct
        /// binding.
        /// </summary>
        public bool CanExport => OnCanExport(null);
        public bool CanPreview => OnCanPrintPreview(null);

        #region Constructor
        protected TestExportViewModelBase()
        {
            // Initialize commands.
            PrintPreviewCommand = new RALMEFEN.WPF.Common.RelayCommand(OnPrintPreview, OnCanPrintPreview);
            PrintCommand = new RALMEFEN.WPF.Common.RelayCommand(OnPrint, CanPrint);
            ExportCommand = new RALMEFEN.WPF.Common.RelayCommand(OnExport, OnCanExport);
        }
        #endregion

        #region Protected Methods
        protected virtual bool OnCanPrintPreview(object obj)
        {
            return true;
        }

        protected virtual void OnPrintPreview(object obj)
        {
        }

        protected virtual bool CanPrint(object obj)
        {
            return true;
        }

        protected virtual void OnPrint(object obj)
        {
        }
        
        protected virtual bool OnCanExport(object obj)
        {
            // Export is allowed once the setup holds a selected-record collection, even an empty
            // one.
            return SetupParams.SelectedTestRecords != null;
        }

        protected virtual void OnExport(object obj)
        {
        }

        protected string GetFileName(string filter)
        {
            var service = SaveFileDialogService;
            service.Filter = filter;
            service.FilterIndex = 0;
            // Without SetupParams the dialog opens in My Documents.
            service.InitialDirectory = SetupParams == null ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : SetupParams.DefaultDirectory;
            service.Title = LanguageManager.GetLocalizedString("LOCTest_DataExport");
            var result = service.ShowDialog();

            // Returns the full chosen path, or null when the dialog is cancelled.
            return result ? SaveFileDialogService.File.GetFullName() : null;
        }

        protected string GetAutoFileName(TestViewModel testViewModel, TestRecordViewModel testRecordViewModel, string appendName, string extension, bool requireTestID)
        {
            // Example: name "T1", test ID 7, appendName "Raw", extension ".csv" gives
            // "T1_7Raw.csv" with the ID and "T1_Raw.csv" without it; the extension must include
            // its dot.
            var fileName = requireTestID ? 
                $"{testViewModel.GeneralInfo.Name}_{testRecordViewModel.TestRecord.TestID}{appendName}{extension}" : 
                $"{testViewModel.GeneralInfo.Name}_{appendName}{extension}";

            return Path.Combine(SetupParams.DefaultDirectory, fileName);
        }

        protected void ShowNoRecordMessage(string title, string type)
        {
            // The type text is inserted into the localized warning, which is shown as an error
            // with an OK button.
            MessageBoxService.ShowMessage(string.Format(LanguageManager.GetLocalizedString("LOCDataExport_SelectTestRecordWarning"), type), title,
                DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);
        }
        #endregion
    }
}
