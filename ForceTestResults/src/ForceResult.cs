/*
 * Adapts a result's metadata for force tests. Names, ids, categories and dependencies are
 * forwarded to the wrapped metadata, while the unit, quantity constraints, range constraints and
 * annotation are fixed at construction. When the metadata is also an IResult, calculation and
 * property handling go through it. For a result whose unit is Unit.None, the unit follows its
 * data-point properties, is copied into a ResultValueConfig Configuration and is announced through
 * ResultPropertyChanged. Data points are bound to properties from a stored table, from a list of
 * data points or from data source descriptors. Configuration must be assigned before
 * LoadConfiguration, which fills it from a table and then stamps it with the annotation and
 * rangeability.
 */
#nullable disable
using AltaRo.Common;
using AltaRo.Communication;
using NLog;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using TypedUnits;
using UnitsNValues.Localization.Translations;
using IResult = RALMEFEN.ResultManager.IResult;
using IResultMetadata = RALMEFEN.ResultManager.IResultMetadata;

namespace ForceTestResults
{
    /// <summary>
    /// Wraps a result's metadata with its base unit, constraints and annotation. Metadata that is
    /// also an IResult becomes Result, so members using Result throw otherwise.
    /// </summary>
    public class ForceResult : IForceResult, IResultMetadata
    {
        #region property
        protected static Logger _logger = LogManager.GetCurrentClassLogger();
        protected CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Raised for every data-point-valued property that changes, with that property as the
        /// argument, after any unit update it causes.
        /// </summary>
        public event EventHandler<EventArgs<ResultProperty>> ResultPropertyChanged;
        /// <summary>
        /// Raised only when Dependency is set to a different reference.
        /// </summary>
        public event EventHandler<EventArgs> DependencyChanged;

        public int DbReferenceId { get; set; }
        public bool CanShowOnGraph { get { return Result.CanShowOnGraph; } }
        /// <summary>
        /// True only when RangeConstraints is non-null and non-empty. LoadConfiguration copies it
        /// into Configuration.RangeCalculable.
        /// </summary>
        public bool Rangeable { get { return RangeConstraints != null && RangeConstraints.Any(); } }

        public IResult Result
        {
            get;
            private set;
        }

        public IResultMetadata Metadata
        {
            get;
            private set;
        }
        
        public CategoryList Categories { get { return Metadata.Categories; } }
        public ResultIdCollection Dependencies { get { return Metadata.Dependencies; } }
        public string Description { get { return Metadata.Description; } }

        public Guid Id { get { return Metadata.Id; } }

        public string Name { get { return Metadata.Name; } }
        public string ShortName { get { return Metadata.ShortName; } }
        public string[] EventNames { get { return Metadata.EventNames; } }

        public ITestParameterConstraints TestConstraints { get { return Metadata.TestConstraints; } }
        public bool IsPointResult { get { return Metadata.IsPointResult; } }
        /// <summary>
        /// Uses a null-conditional, so it returns null instead of throwing when the metadata is not
        /// an IResult, unlike CanShowOnGraph.
        /// </summary>
        public PropertiesCollection Properties { get { return Result?.Properties; } }
        /// <summary>
        /// Assigned from outside. When it is a ResultValueConfig, unit changes write the unit
        /// symbol into it, and LoadConfiguration requires that type.
        /// </summary>
        public ResultConfigBase Configuration
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the metadata's dependency ids, not the Dependency property, so it can be true
        /// while Dependency is still null.
        /// </summary>
        public bool HasDependency { get { return Metadata.Dependencies != null && Metadata.Dependencies.Any(); } }

        private IForceResult _dependency;
        public IForceResult Dependency
        {
            get { return _dependency; }
            set
            {
                // Compares references, so assigning the same instance again raises no event.
                if (_dependency != value)
                {
                    _dependency = value;
                    DependencyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Fixed at construction for most results. When the constructor received Unit.None, it is
        /// later replaced by the unit of the last data-point property and keeps changing with it.
        /// </summary>
        public Unit Unit
        {
            get;
            private set;
        }

        public EAnnotation Annotation { get; private set; }

        public EQuantity[] Constraints { get; private set; }
        
        public EQuantity[] RangeConstraints { get; private set; }
        #endregion


        #region constructor
        /// <summary>
        /// The base unit comes from the constraint's quantity type through BaseUnits; the
        /// constraints, range constraints and annotation are copied as they are.
        /// </summary>
        public ForceResult(IResultMetadata resultMetadata, ResultConstraint resultConstraint)
            : this(resultMetadata, BaseUnits.GetBaseUnit(resultConstraint.Type), resultConstraint.Constraints, resultConstraint.RangeConstraints, resultConstraint.Annotation)
        { }

        public ForceResult(IResultMetadata resultMetadata, Unit unit, EQuantity[] constraints, EQuantity[] rangeConstraints, EAnnotation annotation)
        {
            Metadata = resultMetadata;
            Unit = unit;
            RangeConstraints = rangeConstraints;
            Constraints = constraints;
            Annotation = annotation;
            _cancellationTokenSource = new CancellationTokenSource();

            if (resultMetadata is IResult result)
            {
                Result = result;
                // Results without a fixed unit take it from their data-point property, so those
                // properties are watched.
                if (Unit == Unit.None)
                {
                    // The Unit.None test runs only here, so properties are watched only if the
                    // result starts without a unit.
                    RegisterPropertyChange(result);
                }
            }
        }
        #endregion


        #region method
        public string GetLocalizedName()
        {
            return Metadata?.GetLocalizedName();
        }

        public string GetLocalizedDescription()
        {
            return Metadata?.GetLocalizedDescription();
        }

        public EResultError Calculate(IResultData source, Amount start, Amount end, CalculationValues values = null)
        {
            return Result.Calculate(source, start, end, values);
        }

        /// <summary>
        /// The event arguments are ignored, which lets RegisterPropertyChange call this with null.
        /// Any property-change notification from a ResultProperty is handled, whichever member
        /// changed, but only while its value is a DataSourceDataPoint.
        /// </summary>
        private void OnResultBasePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ResultProperty property)
            {
                if (property.Value is DataSourceDataPoint value)
                {
                    // Only the last property decides the unit; earlier ones only raise
                    // ResultPropertyChanged.
                    if ((Result.Properties?.LastOrDefault().Value) == property)
                    {
                        // The config receives only the unit symbol. A Configuration that is null
                        // or of another type leaves Unit updated and the config untouched.
                        Unit = value.Unit;
                        if (Configuration is ResultValueConfig config)
                        {
                            config.Unit = Unit.Symbol;
                        }
                    }
                    ResultPropertyChanged?.Invoke(this, new EventArgs<ResultProperty>(property));
                }
            }
        }

        /// <summary>
        /// Every ResultProperty is subscribed, including those not yet holding a data point. The
        /// handler ignores those until their value becomes a DataSourceDataPoint.
        /// </summary>
        private void RegisterPropertyChange(IResult result)
        {
            foreach (var resultProperty in result.Properties)
            {
                if (resultProperty.Value is ResultProperty property)
                {
                    // Called once before subscribing so the unit and config are set from current
                    // values.
                    OnResultBasePropertyChanged(property, null);
                    property.PropertyChanged += OnResultBasePropertyChanged;
                }
            }
        }

        /// <summary>
        /// The data-point array must be non-null. Properties holding anything other than a data
        /// point or a sub-result are left as they are.
        /// </summary>
        private void UpdateProperties(PropertiesCollection properties, DataSourceDataPoint[] dataSourcesDataPoints)
        {
            foreach (var property in properties.Values)
            {
                if (property.Value is DataSourceDataPoint dp)
                {
                    // Prefers a data point of the same quantity, else the first with a real
                    // quantity; if none, the property becomes null.
                    var dataPoint = dataSourcesDataPoints.FirstOrDefault(p => p.QuantityType == dp.QuantityType);
                    if (dataPoint != null)
                    {
                        property.Value = dataPoint;
                    }
                    else
                    {
                        property.Value = dataSourcesDataPoints.FirstOrDefault(p => p.QuantityType != EQuantity.NULL_VALUE);
                    }
                }
                else if (property.Value is IResult subResult)
                {
                    // Sub-results are updated recursively so nested data points follow the same
                    // sources.
                    UpdateProperties(subResult.Properties, dataSourcesDataPoints);
                }
            }
        }

        /// <summary>
        /// Updates the result's own properties first and then, for an alias, the aliased result's
        /// properties, so both follow the same data points.
        /// </summary>
        public void UpdateProperties(DataSourceDataPoint[] dataSourcesDataPoints)
        {
            UpdateProperties(Result.Properties, dataSourcesDataPoints);
            if (Result is IAlias alias)
            {
                UpdateProperties(alias.AliasResult.Properties, dataSourcesDataPoints);
            }
        }

        /// <summary>
        /// Rows whose PropertyId does not parse are skipped. A row naming an unknown data source
        /// leaves its property unchanged. If the source is known but no data point has its
        /// quantity, the property becomes null, and the later UpdateProperties leaves it null
        /// because it only handles DataSourceDataPoint values.
        /// </summary>
        public void LoadProperties(DataTable dataTable, DataSourceDescriptor[] dataSources)
        {
            var dataSourceDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(dataSources);
            foreach (DataRow dRow in dataTable.Rows)
            {
                if (int.TryParse(dRow["PropertyId"].ToString(), out var propertyId))
                {
                    // The row's id must exist in Properties; the indexer decides what an unknown
                    // id does.
                    var property = Result.Properties[propertyId];
                    if (property is DataPointResultProperty)
                    {
                        var ds = dataSources.FirstOrDefault(p => p.Name == dRow["Property"].ToString());
                        if (ds != null)
                        {
                            property.Value = dataSourceDataPoints.FirstOrDefault(p => p.QuantityType == ds.QuantityType);
                        }
                    }
                }
            }
            // Runs after the rows so properties not named in the table still get a matching data
            // point.
            UpdateProperties(dataSourceDataPoints);
        }

        /// <summary>
        /// Reads only the first row, so an empty table throws, as does a Configuration that is not
        /// a ResultValueConfig. Annotation and RangeCalculable are written after Load, so they
        /// reflect this result whatever the row holds.
        /// </summary>
        public void LoadConfiguration(DataTable dataTable)
        {
            ((ResultValueConfig)Configuration).Load(dataTable.Rows[0]);
            Configuration.AnnotationType = Annotation;
            Configuration.RangeCalculable = Rangeable;
        }

        /// <summary>
        /// Does nothing when the metadata is not an IResult. Properties other than data-point
        /// properties are skipped.
        /// </summary>
        public void UpdateDataSource(DataSourceDescriptor[] dataSourceDescriptors)
        {
            if (Result != null)
            {
                foreach (var propertyValue in Result.Properties)
                {
                    var property = propertyValue.Value;
                    if (property is DataPointResultProperty dpResultProperty)
                    {
                        // Assumes each data-point property already holds a DataSourceDataPoint;
                        // otherwise the cast throws.
                        var newDataSource = dataSourceDescriptors.FirstOrDefault(p => p.QuantityType == ((DataSourceDataPoint)((ResultProperty)dpResultProperty).Value).QuantityType);
                        if (newDataSource == null)
                        {
                            // Falls back to a no-value or test-parameter source; with none, the
                            // property keeps its old value.
                            newDataSource = dataSourceDescriptors.FirstOrDefault(q => q.QuantityType == EQuantity.NoValue || q.QuantityType == EQuantity.TestParameterValue);
                        }
                        if (newDataSource != null)
                        {
                            ((ResultProperty)dpResultProperty).Value = DataSourceDataPoint.GetDefaultDataPoint(newDataSource, newDataSource.QuantityType, true);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
