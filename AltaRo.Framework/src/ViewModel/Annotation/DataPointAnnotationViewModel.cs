namespace AltaRo.Framework.ViewModel.Annotation;

/// <summary>
///     Define a viewmodel with SciChart data point annotation
/// </summary>
public abstract class DataPointAnnotationViewModel : ExtendedViewModelBase, IDataPointAnnotationProxyViewModel, IAnnotationModel, ICopyable<IAnnotationModel>
{
    #region Fields
    /// <summary>
    /// Shared by all derived annotation view models; a save or unit-conversion failure is logged
    /// here instead of being thrown.
    /// </summary>
    protected static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Chart-side annotations kept in step with the model. X1..Y2, IsEditable, IsVisible and
    /// IsSelected call into this list without a null check, and IsSelected reads element 0, so it
    /// must hold at least one entry before those are used.
    /// </summary>
    protected List<BaseAnnotationViewModel> _baseAnnotations;
    protected string _name;
    private QuantityInfo? _xQuantityInfo;
    private QuantityInfo? _yQuantityInfo;
    private bool _includeInAllTest;
    #endregion

    #region Abstract Methods

    /// <summary>
    /// Called with the axis whose unit changed. On a quantity-info swap, oldUnit is the previous
    /// info's BaseUnit, or null when there was none.
    /// </summary>
    protected abstract void OnUnitChanged(EAxis eAxis, Unit? oldUnit, Unit? newUnit);

    protected abstract void OnDecimalsChanged(EAxis eAxis);

    #endregion

    #region Methods

    /// <summary>
    ///     An action to apply to IAnnotationModel.ShowValues
    /// </summary>
    public bool ShowValues
    {
        get => Annotation.ShowValues;
        // The setter always stores true and ignores the assigned value, so ShowValues can never be
        // set to false through this property.
        set => Annotation.ShowValues = true;
    }

    /// <summary>
    ///     Gets or sets a value indicating whether graph is displaying annotation for all selected test, or only the current
    ///     test
    /// </summary>
    public bool LimitToMeasurement
    {
        get => Annotation.LimitToMeasurement;
        set
        {
            Annotation.LimitToMeasurement = value;
            RaisePropertiesChanged(nameof(LimitToMeasurement));
        }
    }

    /// <summary>
    ///     Gets value indicating that annotation is UserDefined annotation or system annotation
    /// </summary>
    public bool IsUserDefined => Annotation.IsUserDefined;

    /// <summary>
    ///     Gets or sets foreground color
    /// </summary>
    public Color Foreground
    {
        get => Annotation.Foreground;
        set
        {
            Annotation.Foreground = value;
            // Each chart annotation gets its own new brush. The null-conditional call means this
            // setter alone tolerates a missing list.
            _baseAnnotations?.ForEach(p => p.Foreground = new SolidColorBrush(value));
            RaisePropertiesChanged(nameof(Foreground));
            // Runs after the model and chart annotations are updated, so overrides see the new
            // colour already applied.
            OnForegroundChanged(value);
        }
    }

    /// <summary>
    ///     Gets or sets background color
    /// </summary>
    public Color Background
    {
        get => Annotation.Background;
        set
        {
            Annotation.Background = value;
            RaisePropertiesChanged(nameof(Background));
            OnBackgroundChanged(value);
        }
    }

    /// <summary>
    ///     Gets unique identity of annotation
    /// </summary>
    public int UniqueId => Annotation.UniqueId;

    /// <summary>
    ///     Gets name of the annotation
    /// </summary>
    public string Name => Annotation.Name;

    /// <summary>
    ///     Gets type of the annotation
    /// </summary>
    public EAnnotation Type => ((AnnotationModel)Annotation).Type;

    /// <summary>
    ///     Gets or sets text value of annotation other than the <see cref="ShowValues" />
    /// </summary>
    public virtual string Text
    {
        get => Annotation.Text;
        set
        {
            // Compare before assigning so the chart text is refreshed only on a real change. The
            // change notification is raised either way.
            var isChanged = Annotation.Text != value;
            Annotation.Text = value;
            RaisePropertiesChanged(nameof(Text));

            if (isChanged)
                OnUpdateAnnotationBaseText(value);
        }
    }

    /// <summary>
    ///     Gets or sets X1 coordinate for annotation
    /// </summary>
    public virtual double X1
    {
        get => Annotation.X1;
        set
        {
            Annotation.X1 = value;
            _baseAnnotations.ForEach(p => p.X1 = value);
            RaisePropertiesChanged(nameof(X1));
        }
    }

    /// <summary>
    ///     Gets or sets Y1 coordinate for annotation
    /// </summary>
    public virtual double Y1
    {
        get => Annotation.Y1;
        set
        {
            Annotation.Y1 = value;
            _baseAnnotations.ForEach(p => p.Y1 = value);
            RaisePropertiesChanged(nameof(Y1));
        }
    }

    /// <summary>
    ///     Gets or sets X2 coordinate for annotation
    /// </summary>
    public virtual double X2
    {
        get => Annotation.X2;
        set
        {
            Annotation.X2 = value;
            _baseAnnotations.ForEach(p => p.X2 = value);
            RaisePropertiesChanged(nameof(X2));
        }
    }

    /// <summary>
    ///     Gets or sets Y2 coordinate for annotation
    /// </summary>
    public virtual double Y2
    {
        get => Annotation.Y2;
        set
        {
            Annotation.Y2 = value;
            _baseAnnotations.ForEach(p => p.Y2 = value);
            RaisePropertiesChanged(nameof(Y2));
        }
    }

    /// <summary>
    ///     Gets or sets whether annotation can be edit
    /// </summary>
    public virtual bool IsEditable
    {
        get => Annotation.IsEditable;
        set
        {
            Annotation.IsEditable = value;
            // Editing is tied to dragging: editable annotations can be dragged in both directions,
            // read-only ones are fixed.
            _baseAnnotations.ForEach(p => p.DragDirections = value ? XyDirection.XYDirection : XyDirection.None);
        }
    }

    public virtual bool IsVisible
    {
        get => Annotation.IsVisible;
        set
        {
            // The chart annotations are hidden before the model flag changes.
            _baseAnnotations.ForEach(p => p.IsHidden = !value);
            Annotation.IsVisible = value;
        }
    }

    /// <summary>
    ///     Gets or sets list of test on which annotation should be applied
    /// </summary>
    public TestRecord[] TestRecords
    {
        get => Annotation.TestRecords;
        set
        {
            Annotation.TestRecords = value;
            // Limiting is kept only while exactly one test record remains. This setter raises its
            // own notification, and CanLimitToMeasurement is raised again below.
            LimitToMeasurement = LimitToMeasurement && CanLimitToMeasurement;
            RaisePropertiesChanged(nameof(TestRecords), nameof(CanLimitToMeasurement));
        }
    }

    /// <summary>
    ///     Gets or sets the primary key of test
    /// </summary>
    public int TestID
    {
        get => Annotation.TestID;
        set => Annotation.TestID = value;
    }

    public long CreatedAt => Annotation.CreatedAt;

    /// <summary>
    ///     Gets or sets value indicating whether annnotation is selected on plot or not
    /// </summary>
    public bool IsSelected
    {
        // Selection is read from the first chart annotation only; the setter keeps all of them
        // equal.
        get => _baseAnnotations[0].IsSelected;
        set { _baseAnnotations.ForEach(p => p.IsSelected = value); }
    }

    /// <summary>
    ///     Gets value indicating whether annotation applies to all tests or only to the selected ones.
    /// </summary>
    public bool IncludeInAllTest
    {
        get => _includeInAllTest;
        set
        {
            _includeInAllTest = value;
            // Applying to all tests clears the record list, which goes through the TestRecords
            // setter. The constructor treats a null list as "include all tests" in the same way.
            if (value) TestRecords = null;

            RaisePropertiesChanged(nameof(IncludeInAllTest));
        }
    }

    /// <summary>
    ///     Gets SciChart annotation
    /// </summary>
    public BaseAnnotationViewModel[] BaseAnnotationViewModels => _baseAnnotations.ToArray();

    /// <summary>
    ///     Gets model of annotation
    /// </summary>
    public IAnnotationModel Annotation { get; protected set; }

    /// <summary>
    ///     Gets string format for X Coordinate
    /// </summary>
    public string XCoordinateStringFormat => $"{{0:N2}} {XQuantityInfo?.UnitSymbol}";

    /// <summary>
    ///     Gets string format for Y Coordinate
    /// </summary>
    public string YCoordinateStringFormat => $"{{0:N2}} {YQuantityInfo?.UnitSymbol}";

    /// <summary>
    ///     Gets value indicating whether annotation can be limit to measurement
    /// </summary>
    public bool CanLimitToMeasurement => !IncludeInAllTest && TestRecords?.Count() == 1;

    /// <summary>
    ///     Gets axis coordinates of annotation which stores annotation type
    /// </summary>
    public EPointCoordinate AllowedCoordinates => Annotation.AllowedCoordinates;

    /// <summary>
    ///     Gets or sets an annotation tag
    /// </summary>
    public object Tag { get; set; }

    /// <summary>
    ///     Gets or sets x axis scale information
    /// </summary>
    public QuantityInfo? XQuantityInfo
    {
        get => _xQuantityInfo;
        set
        {
            // Keep the previous info so its events can be unhooked and units converted from old to
            // new.
            var temp = _xQuantityInfo;
            _xQuantityInfo = value;
            // The model may not exist yet while a constructor chain runs, so the forward is
            // guarded.
            if (Annotation is not null)
            {
                Annotation.XQuantityInfo = value;
            }

            OnQuantityInfoChanged(EAxis.PrimaryX, temp, value);
        }
    }

    /// <summary>
    ///     Gets or sets y axis scale information
    /// </summary>
    public QuantityInfo? YQuantityInfo
    {
        get => _yQuantityInfo;
        set
        {
            var temp = _yQuantityInfo;
            _yQuantityInfo = value;
            if (Annotation is not null)
            {
                Annotation.YQuantityInfo = value;
            }

            OnQuantityInfoChanged(EAxis.PrimaryY, temp, value);
        }
    }

    /// <inheritdoc />
    ///  <summary>
    ///  Occurs when BaseAnnotations will replaced.
    /// </summary>
    public event EventHandler<NotifyCollectionChangedEventArgs>? BaseAnnotationsReplaced;

    /// <summary>
    ///     Save Annotation
    /// </summary>
    protected void Save()
    {
        // System annotations are never persisted, whatever path calls this.
        if (!IsUserDefined)
            return;

        try
        {
            using ForceTestDataSource datasource = new();
            // The meaning of the false flag is not shown here.
            datasource.SetConnection(false);
            Save(datasource);
        }
        catch (Exception ex)
        {
            // A failed save is logged only; the caller continues with the in-memory state.
            Logger.Error(ex, $"Error occured while saving the annotation - {GetType()}");
        }
    }

    /// <inheritdoc />
    /// <summary>
    ///     Set annotation coordinates and record results in repository.
    /// </summary>
    public virtual void Dragged(double x1, double y1, double x2, double y2)
    {
        // The model takes the new coordinates first, so the save stores the dragged position.
        Annotation.Dragged(x1, y1, x2, y2);
        Save();
    }

    /// <summary>
    ///     Save Annotation
    /// </summary>
    public void Save(ForceTestDataSource datasource)
    {
        if (IsUserDefined)
            Annotation.Save(datasource);
    }

    /// <summary>
    ///     Load Annotation
    /// </summary>
    public void Load(DataRow dataRow)
    {
        Annotation.Load(dataRow);
    }

    /// <summary>
    ///     Convert Coordinates to string
    /// </summary>
    /// <returns>Coordinate String</returns>
    public string CoordinatesToString()
    {
        return Annotation.CoordinatesToString();
    }

    /// <summary>
    ///     Convert String to coordinates
    /// </summary>
    /// <param name="coordinatesString">String containing coordinates separated by ;</param>
    public void StringToCoordinates(string coordinatesString)
    {
        Annotation.StringToCoordinates(coordinatesString);
    }

    #endregion

    #region Constructors

    /// <summary>
    /// A null TestRecords on the model means the annotation applies to all tests.
    /// </summary>
    protected DataPointAnnotationViewModel(IAnnotationModel annotation):this(annotation.Name, annotation.IsUserDefined, annotation.TestRecords is null)
    {
        Annotation = annotation;
    }

    protected DataPointAnnotationViewModel(string name, bool userDefined, bool includeAllTest = false)
    {
        _name = name;
        _baseAnnotations = new List<BaseAnnotationViewModel>();
        _includeInAllTest = includeAllTest;
    }

    #endregion

    #region Virtual Method
    protected virtual void OnQuantityInfoChanged(EAxis axis, QuantityInfo? oldAxisQuantityInfo, QuantityInfo? axisQuantityInfo)
    {

        if (oldAxisQuantityInfo is not null)
        {
            // Detach from the old info first; otherwise a replaced axis would keep driving this
            // annotation.
            oldAxisQuantityInfo.UnitChanged -= OnUnitChanged;
            oldAxisQuantityInfo.DecimalPointChanged -= OnDecimalsChanged;
        }
        if (axisQuantityInfo is not null)
        {
            axisQuantityInfo.UnitChanged += OnUnitChanged;
            axisQuantityInfo.DecimalPointChanged += OnDecimalsChanged;
            
            // Convert from the old base unit to the new one and reapply decimals right away,
            // because no UnitChanged event fires for the swap itself. When there was no previous
            // info, oldUnit is null; LineResultAnnotationViewModel skips conversion in that case.
            if(axis == EAxis.PrimaryX && _xQuantityInfo is not null )
            {
                OnUnitChanged(EAxis.PrimaryX, oldAxisQuantityInfo?.BaseUnit, axisQuantityInfo?.BaseUnit);
                OnDecimalsChanged(EAxis.PrimaryX);
            }
            
            if (axis == EAxis.PrimaryY && _yQuantityInfo is not null )
            {
                OnUnitChanged(EAxis.PrimaryY, oldAxisQuantityInfo?.BaseUnit, axisQuantityInfo?.BaseUnit);
                OnDecimalsChanged(EAxis.PrimaryY);
            }
        }
    }
    private void OnDecimalsChanged(object? sender, DecimalPointChangedEventArgs e)
    {
        // The sender is matched against the model's X info by reference; any other sender is
        // treated as the Y axis.
        OnDecimalsChanged(((QuantityInfo?)sender == Annotation.XQuantityInfo) ? EAxis.PrimaryX : EAxis.PrimaryY);
    }
    private void OnUnitChanged(object? sender, UnitChangedEventArgs e)
    {
        OnUnitChanged(((QuantityInfo?)sender == Annotation.XQuantityInfo) ? EAxis.PrimaryX : EAxis.PrimaryY, e.OldUnit, e.Unit);

        // A unit change rewrites coordinates, so user-defined annotations are saved straight away.
        Save();
    }

    /// <summary>
    ///     Changes IsSelected when annotation on the plot changes
    /// </summary>
    private void OnSelected(object? sender, EventArgs e)
    {
        // Selection follows the chart annotation that raised the event, and the setter pushes that
        // state to all of its siblings.
        if (sender is BaseAnnotationViewModel annotation)
            IsSelected = annotation.IsSelected;

        RaisePropertiesChanged(nameof(IsSelected));
    }

    #endregion

    #region Method

    /// <summary>
    ///     Assign a Test to Annotation
    /// </summary>
    public void AttachTestInfo(TestViewModel testViewModel)
    {
        TestID = testViewModel.Test.TestID;
        if (IncludeInAllTest)
            TestRecords = null;
    }

    /// <summary>
    ///     Validate
    /// </summary>
    public bool IsValid()
    {
        // Throws rather than returning false when specific tests are expected but none are
        // attached. Otherwise it always returns true.
        if (!IncludeInAllTest && TestRecords is null)
            throw new ArgumentNullException(LanguageManagerBase.GetLocalizedString("LOCMain_AnnotationTestRecordNullException"));
        return true;
    }

    /// <summary>
    ///     Validate whether annotation point should be display on plot
    /// </summary>
    /// <returns>True, if user has selected the test to show on plot</returns>
    public bool CanDisplayOnGraph()
    {
        return Annotation.CanDisplayOnGraph();
    }

    /// <summary>
    ///     Register Selection change event to all SciChart Annotations
    /// </summary>
    protected void RegisterSelection()
    {
        // Only editable annotations track selection. This must be called after _baseAnnotations is
        // filled, because handlers are attached only to the entries present at that moment.
        if (IsEditable)
            _baseAnnotations.ForEach(p => p.Selected += OnSelected);
    }

    #endregion

    #region Copy/Paste

    public virtual IAnnotationModel Copy()
    {
        var model = Annotation.Copy();
        // The derived type needs a public constructor that takes an IAnnotationModel. Quantity
        // infos go straight into the fields, which skips event wiring and unit conversion.
        var newInstance = (DataPointAnnotationViewModel)Activator.CreateInstance(GetType(), model);
        newInstance._xQuantityInfo = _xQuantityInfo;
        newInstance._yQuantityInfo = _yQuantityInfo;
        return newInstance;
    }

    public virtual void CopyFrom(IAnnotationModel obj)
    { 
        if (obj is IDataPointAnnotationProxyViewModel model)
        {
            // IncludeInAllTest is copied before TestRecords, so a copied record list replaces the
            // null set when including all tests. TestRecords in turn re-checks LimitToMeasurement
            // after it is copied.
            Text = model.Text;
            X1 = model.X1;
            Y1 = model.Y1;
            X2 = model.X2;
            Y2 = model.Y2;
            IsVisible = model.IsVisible;
            IsEditable = model.IsEditable;
            Foreground = model.Foreground;
            Background = model.Background;
            IncludeInAllTest = model.IncludeInAllTest;
            LimitToMeasurement = model.LimitToMeasurement;
            TestRecords = model.TestRecords;
            // Assigned last, so unit conversion runs on coordinates that have already been copied.
            XQuantityInfo = model.XQuantityInfo;
            YQuantityInfo = model.YQuantityInfo;
        }
        else
        {
            throw new InvalidOperationException("obj is not a IDataPointAnnotationProxyViewModel type");
        }
        
    }

    #endregion

    #region Property Changed

    protected virtual void OnForegroundChanged(Color value) { }

    protected virtual void OnBackgroundChanged(Color value) { }

    #endregion

    #region Protected Methods

    protected virtual void OnUpdateAnnotationBaseText(string text)
    {
        // Runs later on the UI thread, so the label text updates after the calling setter has
        // returned.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
        {
            _baseAnnotations.ForEach(p =>
            {
                if (p is LineAnnotationWithLabelsBaseViewModel lineVm)
                {
                    // The label to change is the first one whose Tag converts to true.
                    var anno = lineVm.AnnotationLabels.FirstOrDefault(q =>
                        q.Tag != null && Convert.ToBoolean(q.Tag));
                    if (anno != null)
                    {
                        anno.Text = text;
                    }
                }
                else if (p is TextAnnotationViewModel textVm)
                {
                    // Text annotations show their coordinates, each with the axis decimal count
                    // and base unit, e.g. X1=12.345 with 2 decimals and unit mm gives "12.35 mm".
                    // NoOfDecimals is read without a null check, so both quantity infos must be
                    // set.
                    var displayY = $"{Convert.ToDouble(textVm.Y1).ToString($"F{YQuantityInfo.NoOfDecimals}")} {YQuantityInfo?.BaseUnit}";
                    var displayText = $"{Convert.ToDouble(textVm.X1).ToString($"F{XQuantityInfo.NoOfDecimals}")} {XQuantityInfo?.BaseUnit}{Environment.NewLine}{displayY}";

                    // User text goes on the first line, then the coordinates; with empty text only
                    // the coordinates are shown.
                    textVm.Text = (!string.IsNullOrEmpty(text) ? text + " " +  Environment.NewLine + displayText : displayText);
                }
            });
        });
    }

    /// <summary>
    ///     Invoke BaseAnnotationsReplaced event.
    /// </summary>
    /// <param name="oldAnnotations">The removed BaseAnnotations.</param>
    /// <param name="newAnnotations">The added BaseAnnotations.</param>
    protected void OnBaseAnnotationsReplaced(IAnnotationViewModel[] oldAnnotations, IAnnotationViewModel[] newAnnotations)
    {
        BaseAnnotationsReplaced?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newAnnotations, oldAnnotations));
    }

    #endregion

    #region Helper Method

    /// <summary>
    ///     Check if annotion is Axised
    /// </summary>
    /// <param name="quantity">Quantity of the two axies. </param>
    public static bool IsAxised(EQuantity quantity, IDataPointAnnotationProxyViewModel viewModel)
    {
        // True if the quantity is on either axis. An unset axis never matches.
        return quantity == viewModel.XQuantityInfo?.QuantityType ||
               quantity == viewModel.YQuantityInfo?.QuantityType;
    }

    #endregion
}
