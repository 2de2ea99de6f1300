/*
 * Holds an Amount reference point together with a unique name; both can be set after construction.
 */
using TypedUnits;

namespace RALMEFEN.ResultManager;

public class ResultEvent
{
    public ResultEvent ( Amount referencePoint , string uniqueName )
    {
        ReferencePoint = referencePoint;
        UniqueName = uniqueName;
    }

    public Amount ReferencePoint { get; set; }

    public string UniqueName { get; set; }
}
