/*
 * Chart annotation contract: text placed by two coordinate points, with visibility, editing and
 * color options and the quantity info of each axis. Each annotation is tied to a test ID and its
 * records, can be copied, and is persisted through Save to a data source and Load from a data row.
 * Coordinates also round-trip through text via CoordinatesToString and StringToCoordinates.
 */
using System.Data;
using System.Windows.Media;
using AltaRo.Common;
using AltaRo.Framework.Enums;

namespace AltaRo.Framework.Model;

public interface IAnnotationModel : ICopyable<IAnnotationModel>
{
    int UniqueId { get; }

    string Name { get; }

    string Text { get; set; }

    double X1 { get; set; }

    double Y1 { get; set; }

    double X2 { get; set; }
    
    double Y2 { get; set; }

    bool IsEditable { get; set; }

    bool IsVisible { get; set; }

    bool ShowValues { get; set; }

    bool LimitToMeasurement { get; set; }

    bool IsUserDefined { get; }

    Color Foreground { get; set; }

    Color Background { get; set; }

    QuantityInfo XQuantityInfo { get; set; }

    QuantityInfo YQuantityInfo { get; set; }

    TestRecord[] TestRecords { get; set; }

    int TestID { get; set; }

    long CreatedAt { get; }

    EPointCoordinate AllowedCoordinates { get; }

    object Tag { get; set; }

    /// <summary>
    /// Dragged receives both corner points together, in the order x1, y1, x2, y2.
    /// </summary>
    void Dragged(double x1, double y1, double x2, double y2);

    void Save(ForceTestDataSource datasource);

    void Load(DataRow dataRow);

    string CoordinatesToString();

    void StringToCoordinates(string coordinatesString);

    bool CanDisplayOnGraph();
}
