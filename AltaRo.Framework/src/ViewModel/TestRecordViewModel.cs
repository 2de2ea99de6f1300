using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AltaRo.Common;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel.Annotation;
using ForceTestResults;
using NLog;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Devices;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using TypedUnits;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    /// This is the class that maps a testrecord points for graph
    /// </summary>
    public class TestRecordViewModel : LineRenderableSeriesViewModel
    {
        private readonly GraphParamsViewModel _graphParamsViewModel;
        private Logger _logger;
        private bool _enableMultiSeries;
        private ResultAnnotationViewModel _selectedPointAnnotation;
        //-----------------------------------------------------------------------------
        public event EventHandler<ResultStatusEventArgs> ResultCalculationStatusChanged;

        //-----------------------------------------------------------------------------
        #region Public Properties
        /// <summary>
        /// Gets the s no.
        /// </summary>
        /// <value>
        /// The s no.
        /// </value>
        public int SNo { get { return TestRecord.TestID; } }

        /// <summary>
        /// Gets the test record.
        /// </summary>
        /// <value>
        /// The test record.
        /// </value>
        public TestRecord TestRecord { get; private set; }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>
        /// The dispatcher.
        /// </value>
        public System.Windows.Threading.Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// collections of computed result annotations
        /// </summary>
        public ObservableCollection<IDataPointAnnotationProxyViewModel> CalculatedResultAnnotations { get; private set; }
        #endregion

        //-----------------------------------------------------------------------------
        #region Constructors
        public bool HasResults { get { return this.TestRecord.Results.Any(); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestRecordViewModel"/> class.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="graphParamsViewModel">The graph parameters view model.</param>
        public TestRecordViewModel(TestRecord record, GraphParamsViewModel graphParamsViewModel)
        {
            _logger = LogManager.GetCurrentClassLogger();

            this.TestRecord = record;
            this.Stroke = record.Color;
            this.StrokeThickness = Convert.ToInt32(record.Thickness);
            // Null keeps a solid line; otherwise the string must parse as a WPF double list, for
            // example "4 2" gives dashes of 4 and gaps of 2 stroke widths.
            this.StrokeDashArray = record.LineDashArray == null ? null : DoubleCollection.Parse(record.LineDashArray).ToArray();
            this.Dispatcher = Application.Current.Dispatcher;
            _graphParamsViewModel = graphParamsViewModel;
            this.CalculatedResultAnnotations = new ObservableCollection<IDataPointAnnotationProxyViewModel>();
            // The readings take their units from the primary axes so mapped x and y values match
            // the chart.
            this.Readings.XQuantityInfo = graphParamsViewModel.PrimaryXAxis.QuantityInfo;
            this.Readings.YQuantityInfo = graphParamsViewModel.PrimaryYAxis.QuantityInfo;
            this.TestRecord.ResultAdded += TestRecord_ResultAdded;
            this.TestRecord.ResultCalculationStatusChanged += OnResultCalculationChanged;
            this.Readings.CollectionCompleted += Readings_CollectionCompleted;
            this.Readings.SelectionChanged += (s, e) => { EnableActivePointAnnotation(e); };
            // Re-applies the current selection when the graph option changes, so the marker shows
            // or hides without a new selection.
            _graphParamsViewModel.EnableActiveReadingAnnotationChanged += (s, e) => { if (this.TestRecord != null) EnableActivePointAnnotation(this.Readings.SelectedReading); };
            // Records loaded with results already calculated get their markers now, since
            // ResultAdded will not fire for those.
            if (this.TestRecord.HasCalculatedResult)
            {
                this.UpdateAnnotation();
            }
        }

        #endregion

        //-----------------------------------------------------------------------------
        #region ViewModelBase Properties
        public IDataSeries PrimaryDataSeries { get { return this.TestRecord.Readings; } }

        /// <summary>
        /// Gets the data series.
        /// </summary>
        /// <value>
        /// The data series.
        /// </value>
        public IDataSeries SecondaryDataSeries { get; private set; }

        /// <summary>
        /// Gets the readings.
        /// </summary>
        /// <value>
        /// The readings.
        /// </value>
        public ForceGaugeReadingCollection Readings { get { return TestRecord.Readings; } }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return TestRecord.Name; } }

        /// <summary>
        /// Gets a value indicating whether this instance has stopped.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has stopped; otherwise, <c>false</c>.
        /// </value>
        public bool HasStopped { get { return TestRecord.HasStopped; } }

        /// <summary>
        /// Gets or sets the pre test results.
        /// </summary>
        /// <value>
        /// The pre test results.
        /// </value>
        public PreTestAnswerCollection PreTestAnswers { get { return TestRecord.Answers; } set { TestRecord.Answers = value; TestRecord.UpdatePreTestInfoResults(); } }

        /// <summary>
        /// Gets or sets the x schema.
        /// </summary>
        /// <value>
        /// The x schema.
        /// </value>
        internal QuantityInfo XQuantityInfo { get { return TestRecord.Readings.XQuantityInfo; } set { TestRecord.Readings.XQuantityInfo = value; } }

        /// <summary>
        /// Gets or sets the y schema.
        /// </summary>
        /// <value>
        /// The y schema.
        /// </value>
        internal QuantityInfo YQuantityInfo { get { return TestRecord.Readings.YQuantityInfo; } set { TestRecord.Readings.YQuantityInfo = value; } }

        /// <summary>
        /// Gets or sets the color of the series.
        /// </summary>
        /// <value>
        /// The color of the series.
        /// </value>
        public Color SeriesColor
        {
            // With no stroke set this returns the default color, transparent black.
            get { return (this).Stroke.GetValueOrDefault(); }
            set
            {
                TestRecord.Color = value;
                this.Stroke = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable multi series].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable multi series]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableMultiSeries { get { return _enableMultiSeries; } set { _enableMultiSeries = value; OnPropertyChanged("EnableMultiSeries"); } }

        /// <summary>
        /// Gets or sets the thickness.
        /// </summary>
        /// <value>
        /// The thickness.
        /// </value>
        public int Thickness
        {
            // Thickness is converted to an int, so a fractional record thickness is rounded by
            // Convert.ToInt32, and 1 is given when the record is gone.
            get { return this.TestRecord != null ? Convert.ToInt32(this.TestRecord.Thickness) : 1; }
            set
            {
                this.TestRecord.Thickness = value;
                this.StrokeThickness = value;
            }
        }

        /// <summary>
        /// Gets or sets the line dash array.
        /// </summary>
        /// <value>
        /// The line dash array. A value that doesn't parse throws before it is stored.
        /// </value>
        public string LineDashArray
        {
            get
            {
                return this.TestRecord?.LineDashArray;
            }
            set
            {
                this.StrokeDashArray = value == null ? null : DoubleCollection.Parse(value).ToArray();
                this.TestRecord.LineDashArray = value;
            }
        }
        #endregion

        //-----------------------------------------------------------------------------
        #region EventHandler
        private void Readings_CollectionCompleted(object sender, EventArgs e)
        {
        }

        void OnResultCalculationChanged(object sender, Communication.EventArgs<EResultStatus> e)
        {
            this.OnResultCalculationChanged(new ResultStatusEventArgs(e.Value, true));
        }

        /// <summary>
        /// On result calculation changed
        /// </summary>
        /// <param name="resultStatusEventArgs"></param>
        void OnResultCalculationChanged(ResultStatusEventArgs resultStatusEventArgs)
        {
            this.ResultCalculationStatusChanged?.Invoke(this, resultStatusEventArgs);
        }

        /// <summary>
        /// Handles the ResultAdded event of the TestRecord control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e"></param>
        void TestRecord_ResultAdded(object sender, Communication.EventArgs<CalculatedResult> e)
        {
            if (e.Value != null)
            {
                //remove the event handler first then add as a new so that the event handler will only be called onces
                e.Value.ColumnConfig.ColumnModified -= new ResultConfigBase.ColumnModifiedEventHandler(ColumnConfig_ColumnModified);
                e.Value.ColumnConfig.ColumnModified += new ResultConfigBase.ColumnModifiedEventHandler(ColumnConfig_ColumnModified);

                // Only value configs get a marker; other column configs are still subscribed above
                // so their edits report status, but draw nothing.
                if (e.Value.ColumnConfig is ResultValueConfig)
                {
                    // A marker made here starts visible only when the record is loaded.
                    UpdateAnnotation(e.Value.ColumnConfig as ResultValueConfig, this.TestRecord.IsLoaded);
                }
            }
        }

        /// <summary>
        /// Columns the configuration column modified.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResultPropertyEventArgs"/> instance containing the event data.</param>
        async void ColumnConfig_ColumnModified(object sender, ResultPropertyEventArgs args)
        {
            if (this.TestRecord != null && !this.TestRecord.IsIgnored)
            {
                // A time range change makes the record recalculate the result itself, so the
                // Updating and UpdateCompleted pair is raised only for other property changes.
                bool timeRangeUpdated = args.PropertyChange.Any(arg => arg.ResultProperty == ResultPropertyChanged.EResultProperty.TimeRange);
                //Only if the time range is NOT updated do we want to update status
                if (!timeRangeUpdated)
                {
                    // Status events raised from a column edit are not cancellable and carry the
                    // changed config, unlike those forwarded from the record, which are
                    // cancellable and carry none.
                    this.OnResultCalculationChanged(new ResultStatusEventArgs(EResultStatus.Updating, false, sender as ResultConfigBase));
                }

                if (sender is ResultValueConfig resultValueConfig)
                {
                    //update annotation label if needed
                    foreach (var property in from p in args.PropertyChange where p.ResultProperty == ResultPropertyChanged.EResultProperty.ShowOnGraph select p) //only when shown on the graph or hidden
                    {
                        // The loop body does not use the property, so it runs once per ShowOnGraph
                        // change entry in the same event and adds nothing after the first pass,
                        // because UpdateAnnotation never adds a second marker under the same name.
                        UpdateAnnotation(resultValueConfig, this.TestRecord.IsLoaded);
                    }

                    if (timeRangeUpdated)
                    {
                        // The result is recalculated only on a time range change; other edits only
                        // refresh the record's result status below.
                        this.TestRecord.UpdateResult(resultValueConfig);
                    }

                    // Handler is async void, so an exception thrown after this await reaches the
                    // dispatcher rather than the caller that raised ColumnModified.
                    await TestRecord.UpdateResultStatus(false);
                }

                //Only if the time range is NOT updated do we want to update status
                if (!timeRangeUpdated)
                {
                    // Raised after the awaited status update, so listeners see UpdateCompleted
                    // only once that update has finished.
                    this.OnResultCalculationChanged(new ResultStatusEventArgs(EResultStatus.UpdateCompleted, false, sender as ResultConfigBase));
                }
            }
        }
        #endregion

        //-----------------------------------------------------------------------------
        #region Functions
        /// <summary>
        /// Updates the annotation.
        /// </summary>
        void UpdateAnnotation()
        {
            foreach (IDisplayResult resultData in this.TestRecord.ResultCollection)
            {
                if (resultData is CalculatedResult calculatedResult)
                {
                    // This adds without removing first, so if TestRecord_ResultAdded later fires
                    // for the same config the handler is attached twice and each column edit is
                    // handled twice.
                    calculatedResult.ColumnConfig.ColumnModified += new ResultConfigBase.ColumnModifiedEventHandler(ColumnConfig_ColumnModified);
                    // Markers for results present when the view model is built always start
                    // hidden; the cast yields null for non-value configs and UpdateAnnotation's
                    // lookup then finds no result.
                    UpdateAnnotation(calculatedResult.ColumnConfig as ResultValueConfig, false);
                }
            }
        }

        void UpdateAnnotation( ResultValueConfig resultValueConfig, bool isVisible)
        {
            IDataPointAnnotationProxyViewModel existingAnnotation = null;
            // Direct cast: the first result sharing this config must be a CalculatedResult or this
            // throws InvalidCastException.
            CalculatedResult calculatedResult = (CalculatedResult)TestRecord.ResultCollection.FirstOrDefault(p => p.ColumnConfig == resultValueConfig);

            if (calculatedResult != null)
            {
                // Markers are keyed by the config's combined unique name for this test id, so the
                // same config on two records gives two distinct markers.
                existingAnnotation = CalculatedResultAnnotations.FirstOrDefault(p => p.Name == resultValueConfig.GetCombinedUniqueName(TestRecord.TestID));

                //create a new annotation if no annotation is found
                if (resultValueConfig.ShowOnGraph)
                {
                    // An existing marker is left as it is, so its visibility is not reset by a
                    // later call.
                    if (existingAnnotation == null)
                    {
                        AddAnnotation(calculatedResult, isVisible);
                    }
                }
                else
                {
                    if (existingAnnotation != null)
                    {
                        // Removal goes through the dispatcher because the collection is bound to
                        // the chart and this can run from a result event off the UI thread.
                        Dispatcher.Invoke(new Action(() => { CalculatedResultAnnotations.Remove(existingAnnotation); }));
                    }
                }
            }
        }

        void AddAnnotation(CalculatedResult calculatedResult, bool isVisible)
        {
            string labelName = string.Empty;
            ResultValueConfig resultValueConfig = calculatedResult.ColumnConfig as ResultValueConfig;

            // Configs whose annotation type is NoGraph never get a marker, even when ShowOnGraph
            // is true.
            if (resultValueConfig != null && resultValueConfig.AnnotationType != EAnnotation.None)
            {
                labelName = resultValueConfig.GetCombinedUniqueName(TestRecord.TestID);

                // Checked again here because AddAnnotation is reached from several paths; a
                // duplicate name would mean two markers for one result.
                if (CalculatedResultAnnotations != null && CalculatedResultAnnotations.FirstOrDefault(p => p.Name == labelName) == null)
                {
                    // Both the marker view model and the bound collection are touched on the UI
                    // thread; Invoke blocks the caller until the add is done.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IDataPointAnnotationProxyViewModel pointMarkerViewModel = new TestPointResultAnnotationViewModel(
                            new[] { this.TestRecord }, calculatedResult, labelName, calculatedResult.ColumnConfig.GivenName, 0, 0, 0, 0, false, false)
                        {
                            IsVisible = isVisible,
                            XQuantityInfo = _graphParamsViewModel.PrimaryXAxis.QuantityInfo,
                            YQuantityInfo = _graphParamsViewModel.PrimaryYAxis.QuantityInfo
                        };

                        CalculatedResultAnnotations.Add(pointMarkerViewModel);
                    });
                }
            }
        }

        internal void RemoveAnnotation(ResultValueConfig resultConfig)
        {
            if(resultConfig != null)
            {
                IDataPointAnnotationProxyViewModel entry = CalculatedResultAnnotations.FirstOrDefault(p => p.Name == resultConfig.GetCombinedUniqueName(TestRecord.TestID));
                if (entry != null)
                {
                    // Unlike UpdateAnnotation, this removes without the dispatcher, so callers
                    // must already be on the UI thread.
                    CalculatedResultAnnotations.Remove(entry);
                }
            }   
        }

        internal void Save()
        {
            TestRecord.Save();
        }

        /// <summary>
        /// Appends the reading.
        /// </summary>
        /// <param name="readings">The newest readings.</param>
        internal void AppendReadings(IReadingPacket[] readings)
        {
            // The record takes the packets first so the secondary series below can read the newest
            // raw reading.
            this.TestRecord.OnReadingReceived(readings);
            if (SecondaryDataSeries != null)
            {
                // Only the last raw reading is mirrored, so one call adds at most one point even
                // when several packets arrive at once.
                if (Readings.RawReadings.LastOrDefault() is CalculatedGaugeReading reading)
                {
                    // A reading with no extension is plotted at x = 0.
                    SecondaryDataSeries.XValues.Add(reading.Extension.GetValueOrDefault());
                    SecondaryDataSeries.YValues.Add(Readings.YValueMapper(reading));
                }
            }

            // A zoom failure is logged with the incoming time and primary load of each packet
            // rather than thrown, so reading intake goes on.
            try
            {
                _graphParamsViewModel.ZoomExtents();
            }
            catch (Exception ex)
            {
                var temp = "Error on ZoomExtents. ";
                if (readings != null && readings.Any())
                {
                    foreach (var reading in readings)
                    {
                        if (reading != null)
                        {
                            temp += $"{reading.Time.Value}, {reading.PrimaryLoad.Value}\r\n";
                        }
                    }
                }

                _logger.Error(temp, ex);
            }
        }

        internal String[] GetStringSeparatedReadings(string separator, CultureInfo cultureInfo)
        {
            return Readings.ToString(separator, cultureInfo);
        }

        internal void Remove()
        {
            TestRecord.Ignore();
        }

        internal void EnableActivePointAnnotation(CalculatedGaugeReading reading)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The marker (an empty label) for the selected reading is made once per view model and then
                // reused; it shares the results collection, so it is shown and hidden with them.
                if (_selectedPointAnnotation == null)
                {
                    _selectedPointAnnotation = new ResultAnnotationViewModel(new[] { TestRecord }, EAnnotation.Text, $"ActivePoint{TestRecord.TestID}", String.Empty, 0, 0, 0, 0, true, false)
                    {
                        LimitToMeasurement = true,
                        XQuantityInfo = _graphParamsViewModel.PrimaryXAxis.QuantityInfo,
                        YQuantityInfo = _graphParamsViewModel.PrimaryYAxis.QuantityInfo
                    };

                    CalculatedResultAnnotations.Add(_selectedPointAnnotation);
                }

                // Shown only when a reading is selected and the graph option is on; the position
                // stays at the last reading when it hides.
                _selectedPointAnnotation.IsVisible = reading != null && _graphParamsViewModel.EnableActiveReadingAnnotation;

                if (reading != null)
                {
                    _selectedPointAnnotation.X1 = Readings.XValueMapper(reading);
                    _selectedPointAnnotation.Y1 = Readings.YValueMapper(reading);
                }
            });
        }

        public void UpdatePeakRegisters(PeakReading[] peakReadings)
        {
            TestRecord.UpdatePeakRegisterResult(peakReadings);
        }

        public void EnableSecondaryReadings(bool enable)
        {
            if (enable)
            {
                IGaugeReading[] readings = Readings.RawReadings;

                // Capacity is the current reading count; unsorted data is allowed because
                // extension values need not rise over time.
                SecondaryDataSeries = new XyDataSeries<float, float>(readings.Length) { AcceptsUnsortedData = true };
                ((XyDataSeries<float, float>)SecondaryDataSeries).Append(readings.Select(p => p.Extension.GetValueOrDefault()), readings.Select(p => Readings.YValueMapper(p)));
            }
            else
            {
                SecondaryDataSeries = null;
            }

            // Raised in both branches so the chart drops or picks up the series.
            OnPropertyChanged("SecondaryDataSeries");
        }

        internal void UpdateStatus()
        {
            TestRecord.UpdateStatus();
        }

        internal void Ignore()
        {
            TestRecord.Ignore();
        }

        /// <summary>
        /// Unloads this instance.
        /// This will remove this test record view model from the graph
        /// </summary>
        internal void Unload()
        {
            // Only ResultAdded is detached here; the other record, readings and graph handlers set
            // in the constructor stay attached, and a later event on them will find TestRecord
            // null.
            this.TestRecord.ResultAdded -= TestRecord_ResultAdded;
            this.TestRecord = null;
            this.DataSeries = null;
            this.Stroke = null;
            this.Dispatcher = null;
            this.CalculatedResultAnnotations = null;
        }

        /// <summary>
        /// Enables the annotations.
        /// </summary>
        /// <param name="bEnable">if set to <c>true</c> [b enable].</param>
        public void EnableAnnotations(bool bEnable)
        {
            // The cast throws if any entry is not a ResultAnnotationViewModel; the selected
            // reading marker also lists this record, so it is toggled as well.
            this.CalculatedResultAnnotations.Where(p => ((ResultAnnotationViewModel) p).TestRecords.Contains(this.TestRecord)).ForEach(p => { p.IsVisible = bEnable; });
        }

        /// <summary>
        /// Updates the sample information.
        /// </summary>
        /// <param name="testParameter">The test parameter.</param>
        /// <param name="value">The value.</param>
        public void UpdateSampleInfo(ETestParameter testParameter, Amount value)
        {
            TestRecord?.UpdateSampleInfo(testParameter, value);
        }
        #endregion Functions

        public class ResultStatusEventArgs : EventArgs
        {
            public EResultStatus ResultStatus { get; private set; }
            public bool IsCancellable { get; private set; }
            public ResultConfigBase ResultConfig { get; private set; }

            public ResultStatusEventArgs(EResultStatus status, bool canCancel, ResultConfigBase resultConfig = null)
            {
                this.ResultStatus = status;
                this.IsCancellable = canCancel;
                this.ResultConfig = resultConfig;
            }
        }
    }
}
