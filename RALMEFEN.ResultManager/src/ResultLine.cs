/*
 * Holds the start and end Amounts of a line plus a flag saying whether it is finite; all three can
 * be set.
 */
using TypedUnits;

namespace RALMEFEN.ResultManager;

public class ResultLine
{
    public ResultLine ( Amount start , Amount end , bool isFinite )
    {
        Start = start;
        End = end;
        IsFinite = isFinite;
    }

    public Amount Start { get; set; }

    public Amount End { get; set; }

    public bool IsFinite { get; set; }
}
