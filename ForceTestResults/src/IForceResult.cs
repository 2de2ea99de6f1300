using AltaRo.Communication;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Data;
using TypedUnits;

namespace ForceTestResults;

/// <summary>
/// Interface to define result with legacy support
/// </summary>
public interface IForceResult : IResultMetadata
{
    /// <summary>
    /// Unique identifier in result database 
    /// </summary>
    int DbReferenceId { get; set; }

    /// <summary>
    /// Indicates if the result is allowed to show on the graph (some result must not be showed
    /// ex : the point of sac)
    /// </summary>
    bool CanShowOnGraph { get; }

    /// <summary>
    /// Indicates if result is a range result
    /// </summary>
    bool Rangeable { get; }

    /// <summary>
    /// Indicates the origine of result (calculated, not used for calculation, ect...)
    /// </summary>
    EAnnotation Annotation { get; }

    /// <summary>
    /// Result value
    /// </summary>
    IResult Result { get; }

    /// <summary>
    /// Result metatdata
    /// </summary>
    IResultMetadata Metadata { get; }

    /// <summary>
    /// Result unit
    /// </summary>
    Unit Unit { get; }

    /// <summary>
    /// Properties to configure calulcation
    /// </summary>
    PropertiesCollection Properties { get; }

    /// <summary>
    /// Method to configure result calulcation
    /// </summary>
    ResultConfigBase Configuration { get; set; }

    /// <summary>
    /// Indicate if current result depend on another with its configuration
    /// </summary>
    bool HasDependency { get; }

    /// <summary>
    /// Other result calulcation of dependency
    /// </summary>
    IForceResult Dependency { get; set; }

    /// <summary>
    /// Required constraints about properties of the dependency
    /// otherwise current result properties will be ignored
    /// </summary>
    StandardUnits.EQuantity[] Constraints { get; }

    /// <summary>
    /// Required result constraints to determine if result is in request range
    /// </summary>
    StandardUnits.EQuantity[] RangeConstraints { get; }

    /// <summary>
    /// Helper method to centrilaize localization logic for the name
    /// </summary>
    string GetLocalizedName();

    /// <summary>
    /// Helper method to centrilaize localization logic for the name
    /// </summary>
    string GetLocalizedDescription();

    /// <summary>
    /// Generic calulcation
    /// </summary>
    /// <param name="source">Source data</param>
    /// <param name="start">Starting calculation point</param>
    /// <param name="end">Ending calculation point</param>
    RALMEFEN.ResultManager.EResultError Calculate(IResultData source, Amount start, Amount end, CalculationValues values = null);

    /// <summary>
    /// Legacy method to customize result configuration
    /// </summary>
    /// <param name="dataTable">Containaing the set of properties</param>
    void LoadProperties(DataTable dataTable, DataSourceDescriptor[] dataSources);

    /// <summary>
    /// Legacy method to customize result configuration
    /// </summary>
    void LoadConfiguration(DataTable dataTable);

    /// <summary>
    /// Legacy method to update data with new declared data sources
    /// Data sources have new value
    /// </summary>
    /// <param name="dataSourceDescriptors">Descriptor of data sources and mapping</param>
    void UpdateDataSource(DataSourceDescriptor[] dataSourceDescriptors);

    /// <summary>
    /// Legacy method when there is dependency
    /// Properties of dependencies have been changed
    /// </summary>
    /// <param name="dataSourcesDataPoints">data points of the new calculated dependency</param>
    void UpdateProperties(DataSourceDataPoint[] dataSourcesDataPoints);

    /// <summary>
    /// Raised when a calculation property of this result changes, carrying the changed property so
    /// listeners can react without re-reading the whole collection.
    /// </summary>
    event EventHandler<AltaRo.Communication.EventArgs<ResultProperty>> ResultPropertyChanged;
    /// <summary>
    /// Raised when the result this one depends on is replaced or recalculated. Listeners can then
    /// reapply UpdateProperties with the new dependency data points before calculating again.
    /// </summary>
    event EventHandler<System.EventArgs> DependencyChanged;
}
