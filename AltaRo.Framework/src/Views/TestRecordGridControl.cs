/*
 * Shows test records as grid rows with one column per display result, grouped into bands that are
 * keyed by EResultType. Setting ResultItemsSource clears everything, builds the overlay, result
 * and note columns, and then subscribes to the result collection. Each row is indexable, and a
 * result column binds to "[i]", where i is that result's position in ResultCollection. Adding or
 * removing a result adds or removes one column on the dispatcher; after a removal, the remaining
 * bindings are re-indexed. Selection is pushed to the TestViewModel DataContext, and the layout is
 * saved and restored as bytes through ISupportSerialization.
 */
using AltaRo.Common;
using AltaRo.Framework.Converters;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel;
using DevExpress.Utils;
using DevExpress.Utils.Localization;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using ForceTestResults;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AltaRo.Framework.Views
{
    public partial class TestRecordGridControl : GridControl, ISupportSerialization<byte[]>
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region Dependency Properties

        /// <summary>
        /// Changing this value rebuilds every column through OnResultItemsSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ResultItemsSourceProperty =
            DependencyProperty.Register("ResultItemsSource", typeof(ICalculatedResultManager), typeof(TestRecordGridControl), new PropertyMetadata(null, OnResultItemsSourceChanged));
        public ICalculatedResultManager ResultItemsSource
        {
            get { return (ICalculatedResultManager)GetValue(ResultItemsSourceProperty); }
            set { SetValue(ResultItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedTestRecordsProperty =
        DependencyProperty.Register(
            nameof(SelectedTestRecords),
            typeof(IList<TestRecordViewModel>),
            typeof(TestRecordGridControl),
            new PropertyMetadata(null));

        public IList<TestRecordViewModel> SelectedTestRecords
        {
            get => (IList<TestRecordViewModel>)GetValue(SelectedTestRecordsProperty);
            set => SetValue(SelectedTestRecordsProperty, value);
        }

        #endregion Dependency Properties

        #region Fields

        /// <summary>
        /// Holds the DateTime column. Set uses it for a descending sort when a saved layout is
        /// rejected.
        /// </summary>
        GridColumn _initialOrderColumn;
        /// <summary>
        /// The current note column; ClearAll sets it back to null.
        /// </summary>
        GridColumn _noteColumn;
        #endregion Fields

        #region Event

        /// <summary>
        /// Columns are rebuilt before ItemsSource is assigned, so the grid receives the new rows
        /// only after the new column layout exists. A null new value leaves the grid with no
        /// columns and no rows.
        /// </summary>
        private static void OnResultItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            _logger.Info($"Result ItemSource changed...");

            var grid = (TestRecordGridControl)d;
            var resultManager = e.NewValue as ICalculatedResultManager;

            grid.ResultItemsSourceChanged(resultManager);
            grid.ItemsSource = resultManager?.TestRecordsResultCollections;
        }

        private void ResultItemsSourceChanged(ICalculatedResultManager resultManager)
        {
            // ClearAll runs even when the new manager is null, so switching to null leaves an
            // empty grid.
            ClearAll();

            if (resultManager != null)
            {
                // The grid registers itself with the test before the columns are generated, and
                // SetRunViewLayout is called only after the columns exist.
                resultManager.Test.RunViewLayout = this;

                if (resultManager.TestRecordsResultCollections != null)
                {
                    // Removing the handler before adding it means repeated assignments of the same
                    // collection never attach the handler twice.
                    resultManager.TestRecordsResultCollections.CollectionChanged -= CollectionChanged;
                    resultManager.TestRecordsResultCollections.CollectionChanged += CollectionChanged;
                }

                // With no results yet, column generation is deferred until CollectionChanged sees
                // the first record added.
                if (resultManager.ResultCollection.Count > 0)
                    GenerateColumns(resultManager.ResultCollection);

                UpdateNewItemRowVisibility(
         resultManager.ResultCollection != null &&
         resultManager.ResultCollection.Any());

                resultManager.Test.SetRunViewLayout();

            }
        }

        /// <summary>
        /// The new item row is shown at the top only while there are results. It is hidden when the
        /// view is not a TableView.
        /// </summary>
        private void UpdateNewItemRowVisibility(bool isVisible)
        {
            if (View is TableView view)
            {
                view.NewItemRowPosition = isVisible
                    ? NewItemRowPosition.Top
                    : NewItemRowPosition.None;
            }
        }

        #endregion Event

        #region Methods

        /// <summary>
        /// Hidden fixed-width column bound to the record's IsOverlaid flag; GenerateColumns places
        /// it in the Default band.
        /// </summary>
        private GridColumn GetOverlayEnableColumn()
        {
            var column = new GridColumn
            {
                Name = "Overlay",
                Visible = false,
                Header = Resources["OverlaidCheckBoxHeader"],
                Binding = new Binding("TestRecord.IsOverlaid"),
                FixedWidth = true
            };
            return column;
        }

        /// <summary>
        /// Builds a read-only column whose header comes from a resource key. For example, the name
        /// "Peak" gives the key "LOCResult_Peak".
        /// </summary>
        private GridColumn GetDefaultResultColumn(string name, string binding, BaseEditSettings editSetting, IValueConverter contentConverter = null,
                object converterParameter = null, DataTemplate cellTemplate = null)
        {
            var column = new GridColumn
            {
                Name = name,
                ReadOnly = true,
                Tag = name,
                Binding = new Binding(binding)
                {
                    Converter = contentConverter,
                    ConverterParameter = converterParameter
                },
                EditSettings = editSetting,
                FixedWidth = true,
                CellTemplate = cellTemplate
            };

            column.SetResourceReference(GridColumn.HeaderProperty, $"LOCResult_{name}");

            return column;
        }

        /// <summary>
        /// The note column binds the whole TestRecord through FieldName and draws it with
        /// NoteTemplate. Unlike the result columns it can stretch, down to a minimum width of 50.
        /// </summary>
        private GridColumn GetNoteColumn()
        {
            var column = new GridColumn()
            {
                Name = "Note",
                Tag = this.Name,
                FieldName = "TestRecord",
                CellTemplate = Resources["NoteTemplate"] as DataTemplate,
                FixedWidth = false,
                MinWidth = 50,
            };

            column.SetResourceReference(GridColumn.HeaderProperty, "LOCResult_Note");

            return column;
        }

        /// <summary>
        /// Tag is set to the result so that RemoveColumn and ResetResultBindings can find this
        /// column later. The pass/fail highlight is added only when the view is a TableView.
        /// </summary>
        private void AddColumn(IDisplayResult item, int index, bool resetRowIndex = true)
        {
            if (item != null)
            {
                _logger.Debug($"Creating and adding column @ {2 + index} position");

                FormatCondition formatCondition;
                var column = GetGridColumn(item, index, out formatCondition);
                column.Tag = item;

                AddBandedColumn(column, item.ResultType);

                if (formatCondition != null)
                {
                    if (this.View is TableView tableView)
                        tableView.FormatConditions.Add(formatCondition);
                }
            }
        }

        /// <summary>
        /// A removal shifts later results down in ResultCollection, so each column's "[r]" path is
        /// rebuilt from the result's current index. The converter, parameter and format are copied
        /// from the old binding. Example: for results A, B, C, removing B moves C's binding from
        /// "[2]" to "[1]". Columns whose Tag is not in the collection, such as the overlay and note
        /// columns, keep their binding.
        /// </summary>
        private void ResetResultBindings(params GridControlBand[] bands)
        {
            foreach (var band in bands)
            {
                foreach (GridColumn column in band.Columns)
                {
                    var r = ResultItemsSource.ResultCollection.IndexOf(column.Tag as IDisplayResult);
                    if (r >= 0)
                    {
                        var oldBinding = column.Binding as Binding;
                        var newBinding = GetValueBinding(column.Tag as IDisplayResult, r);
                        if (oldBinding != null)
                        {
                            newBinding.Converter = oldBinding.Converter;
                            newBinding.ConverterParameter = oldBinding.ConverterParameter;
                            newBinding.StringFormat = oldBinding.StringFormat;
                        }
                        column.Binding = newBinding;
                    }
                }
            }
        }

        /// <summary>
        /// Hides every band that has no columns left.
        /// </summary>
        private void ResetBands()
        {
            foreach (var band in Bands)
            {
                if (!band.Columns.Any())
                    band.Visible = false;
            }
        }

        /// <summary>
        /// The structural change is wrapped in BeginDataUpdate, and ItemsSource is detached until
        /// the finally block restores both. Only the Force, Timing and PassFail bands are
        /// re-indexed.
        /// </summary>
        private void RemoveColumn(IDisplayResult result)
        {
            this.BeginDataUpdate();
            var source = this.ItemsSource;
            try
            {
                this.ItemsSource = null;
                // Matches on the Tag reference that AddColumn assigned.
                var column = Columns.FirstOrDefault(p => p.Tag == result);
                var bands = Bands.Where(p =>
                        (EResultType)p.Tag == EResultType.Force ||
                        (EResultType)p.Tag == EResultType.Timing ||
                        (EResultType)p.Tag == EResultType.PassFail).ToArray();

                if (column != null)
                {
                    var band = column.ParentBand as GridControlBand;
                    if (band != null)
                    {
                        band.Columns.Remove(column);
                        ResetResultBindings(bands);
                        ResetBands();
                    }
                }
            }
            finally
            {
                this.ItemsSource = source;
                this.EndDataUpdate();
            }
        }

        /// <summary>
        /// The path indexes into the row collection. For index 3, string results bind
        /// "[3].FormattedResultValue" and every other type binds "[3]".
        /// </summary>
        private Binding GetValueBinding(IDisplayResult displayResult, int index)
        {
            if (displayResult.ResultValueType == TypeCode.String)
                return new Binding($"[{index}].FormattedResultValue");
            else
                return new Binding($"[{index}]");
        }

        /// <summary>
        /// Removes every character outside A–Z, a–z and 0–9. For example, "Peak Force (N)" becomes
        /// "PeakForceN".
        /// </summary>
        private string TrimToAlphaNumeric(string text)
        {
            return Regex.Replace(text, "[^a-zA-Z0-9]", string.Empty);
        }

        /// <summary>
        /// The branch is chosen by ResultValueType. DateTime results get a fixed date format.
        /// Object results holding a Color get a swatch template with filtering off. Strings are
        /// localized with the "LOCMain_" prefix. All other types become numeric columns with a
        /// pass/fail highlight. An Object result that is not a Color leaves columnName null, so its
        /// FieldName is null.
        /// </summary>
        private GridColumn GetGridColumn(IDisplayResult displayResult, int index, out FormatCondition formatCondition)
        {
            _logger.Debug("Begin - Creating column");
            formatCondition = null;
            var binding = GetValueBinding(displayResult, index);

            GridColumn column = new GridColumn()
            {
                Binding = binding,
                ReadOnly = true,
                FixedWidth = true
            };

            string columnName = null;
            if (displayResult.ResultValueType == TypeCode.DateTime)
            {
                columnName = column.Name = "DateTime";
                columnName = "DateTime";
                binding.StringFormat = "dd-MM-yyyy H:mm:ss tt";
                _initialOrderColumn = column; //just saving it to refresh the grid for correct sorting
            }
            else if (displayResult.ResultValueType == TypeCode.Object)
            {
                if (displayResult.ResultValue is Color)
                {
                    columnName = column.Name = "Color";
                    column.CellTemplate = Resources["GraphColorTemplate"] as DataTemplate;
                    column.AllowColumnFiltering = DefaultBoolean.False;
                }
            }

            else if (displayResult.ResultValueType == TypeCode.String)
            {
                column.Name = TrimToAlphaNumeric($"{displayResult.ColumnConfig.GivenName}{displayResult.ResultType}");
                columnName = column.Name;

                column.EditSettings = new TextEditSettings()
                {
                    HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right
                };
                binding.Converter = new IDToLocalizedStringConverter();
                binding.ConverterParameter = "LOCMain_";
            }

            else
            {
                // FieldName keeps the unique name without spaces. Name is also made alphanumeric
                // and, for a ResultValueConfig, has the config ID appended. For example, "Peak
                // Force" with ID 7 gives the FieldName "PeakForce" and the Name "PeakForce7".
                columnName = displayResult.ColumnConfig.UniqueName.Replace(" ", string.Empty);
                string actualColumnName = TrimToAlphaNumeric(columnName);

                var resultConfig = displayResult.ColumnConfig as ResultValueConfig;
                if (resultConfig != null)
                {
                    actualColumnName += resultConfig.ResultColumnConfigID.ToString();
                }
                column.Name = actualColumnName;

                column.EditSettings = this.Resources["NumericEditSettings"] as TextEditSettings;

                // Cells whose value reports IsPassed as false get a light red fill with dark red
                // text.
                formatCondition = new FormatCondition()
                {
                    FieldName = columnName,
                    Expression = "![" + columnName + ".IsPassed]",
                    PredefinedFormatName = "LightRedFillWithDarkRedText"
                };
                column.CellTemplate = Resources["FailableResultTemplate"] as DataTemplate;
            }

            column.FieldName = columnName;
            column.AllowSorting = DefaultBoolean.True;
            column.ReadOnly = true;
            column.DataContext = displayResult;

            var headerBindingByLanguage = new Binding("ColumnConfig.GivenName")
            {
                Converter = new IDToLocalizedStringConverter(),
                ConverterParameter = "LOCResult_",
                Source = displayResult
            };

            // Calculated results take their header from the name, quantity type and display unit
            // together, and they get the result properties template in the header area. All other
            // results show only the localized name.
            if (displayResult is CalculatedResult)
            {
                var multiBinding = new MultiBinding
                {
                    ConverterParameter = "LOCResult_"
                };

                multiBinding.Bindings.Add(new Binding("ColumnConfig.GivenName") { Source = displayResult });
                multiBinding.Bindings.Add(new Binding("ColumnConfig.QuantityType") { Source = displayResult });
                multiBinding.Bindings.Add(new Binding("ColumnConfig.DisplayUnit") { Source = displayResult });

                multiBinding.Converter = new ResultHeaderToUnitHeaderConverter();

                BindingOperations.SetBinding(column, BaseColumn.HeaderProperty, multiBinding);
                column.HeaderCustomizationAreaTemplate = Resources["ResultPropertiesTemplate"] as DataTemplate;
            }
            else
            {
                BindingOperations.SetBinding(column, BaseColumn.HeaderProperty, headerBindingByLanguage);
            }

            // One-way, so showing or hiding the column follows ColumnConfig.IsVisible.
            var visibleBinding = new Binding("ColumnConfig.IsVisible")
            {
                Source = displayResult,
                Mode = BindingMode.OneWay
            };

            //Binding Visibility
            BindingOperations.SetBinding(column, BaseColumn.VisibleProperty, visibleBinding);
            _logger.Debug("End - Creating column");
            return column;
        }

        /// <summary>
        /// Only the first item of an Add or Remove is handled, and both are queued on the
        /// dispatcher rather than run inline. Replace and Move are ignored. Reset clears the grid
        /// and stops listening to the current manager's ResultCollection.
        /// </summary>
        private void CalculatedResultCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _logger.Debug($"Calculated result collection changed - {e.Action}");

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // NewStartingIndex becomes the binding index, which matches the result's position
                // in ResultCollection.
                this.Dispatcher.BeginInvoke(new Action(() => AddColumn(e.NewItems[0] as IDisplayResult, e.NewStartingIndex, false)));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if ((e.OldItems != null) && (e.OldItems.Count > 0))
                    this.Dispatcher.BeginInvoke(new Action(() => RemoveColumn(e.OldItems[0] as IDisplayResult)));
            }

            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ClearAll();

                if (ResultItemsSource != null)
                    ResultItemsSource.ResultCollection.CollectionChanged -= CalculatedResultCollectionChanged;
            }
        }

        /// <summary>
        /// Builds the columns: the hidden overlay check box, one column per result at its index in
        /// the collection, and the note; then follows the results added to or removed from it.
        /// </summary>
        private void GenerateColumns(DisplayResultCollection results)
        {
            AddBandedColumn(GetOverlayEnableColumn(), EResultType.Default);
            for (int i = 0; i < results.Count; i++)
                AddColumn(results[i], i);

            _noteColumn = GetNoteColumn();
            AddBandedColumn(_noteColumn, EResultType.Note);

            results.CollectionChanged -= CalculatedResultCollectionChanged;
            results.CollectionChanged += CalculatedResultCollectionChanged;
        }

        /// <summary>
        /// Builds the columns lazily. This happens on the first record Add, and only while the grid
        /// has no columns and a manager is set.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _logger.Debug($"Test result collection changed - {e.Action}");

            if (e.Action == NotifyCollectionChangedAction.Add && this.Columns.Count == 0 && ResultItemsSource != null)
            {
                GenerateColumns(ResultItemsSource.ResultCollection);
            }
        }

        /// <summary>
        /// Empties every band and hides every band, clears the selection and re-evaluates the new
        /// item row, with ItemsSource detached until the finally block restores it.
        /// </summary>
        private void ClearAll()
        {
            this.BeginDataUpdate();
            var source = this.ItemsSource;
            try
            {
                this.ItemsSource = null;

                _logger.Info("Clear all the columns");

                foreach (var band in Bands)
                {
                    band.Columns.Clear();
                }

                Bands.ForEach(p => p.Visible = false);
                _noteColumn = null;

                SelectedItems?.Clear();

                if (ResultItemsSource != null)
                    UpdateNewItemRowVisibility(
                ResultItemsSource.ResultCollection != null && ResultItemsSource.ResultCollection.Any());

            }
            finally
            {
                this.ItemsSource = source;
                this.EndDataUpdate();
            }
        }

        /// <summary>
        /// Each selected row is a DisplayResultCollection. Its TestRecord is mapped to view models
        /// that replace TestViewModel.SelectedTestRecords.
        /// </summary>
        void TestRecordGridControl_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            _logger.Info("Selection changed");

            var selectedRecords = SelectedItems?.Cast<DisplayResultCollection>().Select(p => p.TestRecord);

            if (DataContext is TestViewModel testViewModel)
            {
                var viewModels = testViewModel.MapToTestRecordViewModel(selectedRecords?.ToArray());

                testViewModel.SelectedTestRecords = viewModels.ToList();
            }
        }

        private void OnLanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
        }

        /// <summary>
        /// Makes the target band visible and appends the column, so the order of columns within a
        /// band follows the order of the calls.
        /// </summary>
        private void AddBandedColumn(GridColumn column, EResultType resultType)
        {
            var band = GetGridControlBand(resultType);

            band.Visible = true;
            band.Columns.Add(column);
        }

        private GridControlBand GetGridControlBand(EResultType resultType)
        {
            return Bands.FirstOrDefault(p => (EResultType)p.Tag == resultType);
        }

        /// <summary>
        /// Makes one hidden band per integer from 1 up to the enum count minus 1, each cast to
        /// EResultType and tagged with it, so 0 gets no band. Header keys follow the pattern
        /// "LOCTest_{type}ResultHeader". The last band lets its children overlay its header.
        /// </summary>
        private void InitControlBands()
        {
            var enumValues = Enum.GetValues(typeof(EResultType));
            for (int i = 1; i < enumValues.Length; i++)
            {
                var resultType = (EResultType)i;
                var band = new GridControlBand()
                {
                    Name = resultType.ToString(),
                    Tag = resultType,
                    Visible = false
                };

                band.SetResourceReference(GridColumn.HeaderProperty, $"LOCTest_{resultType}ResultHeader");
                Bands.Add(band);
            }
            Bands[Bands.Count - 1].OverlayHeaderByChildren = true;

        }

        public TestRecordGridControl()
        {
            // The bands must exist before any column is added, because AddBandedColumn looks them
            // up by Tag.
            InitControlBands();

            // Active is static, so this localizer applies to every grid control, not just this
            // instance.
            XtraLocalizer<GridControlStringId>.Active = new CustomGridControlLocalizer(); // To localize the grid control to french, etc

            this.SelectionChanged += TestRecordGridControl_SelectionChanged;

            LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChangedEvent;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The focus guard is attached only when the view is a TestRecordTableView.
            if (View is TestRecordTableView view)
            {
                view.FocusedRowHandleChanging += OnFocusedRowHandleChanging;
            }
        }

        /// <summary>
        /// Keeps keyboard focus on data rows by rejecting any focus change whose target is a group
        /// row.
        /// </summary>
        private void OnFocusedRowHandleChanging(object sender, CanceledEventArgs e)
        {
            // Cancel if moving INTO a group row
            if (IsGroupRowHandle(e.NewRowHandle))
            {
                e.Cancel = true;
            }
        }
        #endregion Methods

        #region ISupportSerialization<byte[]>

        /// <summary>
        /// Null data is ignored. A layout that passes IsLayoutCompatible is restored. A rejected
        /// layout falls back to a descending sort on the DateTime column, when one exists. Any
        /// exception clears the sort and the format conditions, including the pass/fail highlights
        /// that AddColumn added.
        /// </summary>
        public void Set(byte[] data)
        {
            if (data != null)
            {
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream(data))
                    {
                        // ✅ Check if the restored layout has matching columns
                        if (IsLayoutCompatible(memoryStream))
                        {
                            // Rewinds the stream so that RestoreLayoutFromStream reads from the
                            // first byte.
                            memoryStream.Position = 0;
                            this.RestoreLayoutFromStream(memoryStream);
                        }
                        else
                        {
                            _logger.Warn("Saved layout is incompatible with current column structure. Ignoring.");
                            if (_initialOrderColumn != null)
                            {
                                this.SortInfo.Clear();
                                this.SortInfo.Add(new GridSortInfo(_initialOrderColumn.FieldName, ListSortDirection.Descending));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error occurred while restoring the layout. Layout will be reset.");
                    this.SortInfo.Clear(); // Clear layout
                    if (this.View is TableView tableView)
                    {
                        tableView.FormatConditions.Clear(); // Clear conditional formats
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the whole buffer as UTF-8 and rejects the layout if the text contains
        /// "RowData.Row.[". Any decoding exception also counts as incompatible.
        /// </summary>
        private bool IsLayoutCompatible(MemoryStream stream)
        {
            try
            {
                var xml = Encoding.UTF8.GetString(stream.ToArray());

                return !xml.Contains("RowData.Row.[");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Serializes the current layout into a new stream and returns its bytes, which is the
        /// format that Set expects.
        /// </summary>
        public byte[] Get()
        {
            MemoryStream stream = new MemoryStream();
            this.SaveLayoutToStream(stream);

            return stream.ToArray();
        }

        #endregion ISupportSerialization<byte[]>
    }
}
