using System.ComponentModel;

namespace ForceTestResults
{
    /// <summary>
    /// The various type (classification) of results
    /// </summary>
    public enum EResultType
    {
        /// <summary>
        /// None and Default are distinct. Code that checks for None will not match Default.
        /// </summary>
        None,

        Default,

        Gauge,
        PreTestQuestion,
        Sample,
        Fixture,
        AppResult,
        CalculatedResult,
        Note,
        ID,
        Force,
        Timing,
        PassFail
    }

    /// <summary>
    /// How the limits of a result are shown to the user
    /// </summary>
    public enum EResultLimit
    {
        /// <summary> Result Showing no limit to the user </summary>
        None,
        /// <summary> Result Showing only nominal limit to the user</summary>
        Nominal,
        /// <summary> Result Showing only Range limit to the user</summary>
        Range
    }

    public enum EAnnotation
    {
        /// <summary>
        /// The explicit numbers may be stored or exchanged, so existing values must not be
        /// renumbered.
        /// </summary>
        None = 0,
        [Description("Line")]
        Line = 1,
        [Description("Horizontal Line")]
        HLine = 2,
        [Description("Vertical Line")]
        VLine = 3,
        /// <summary>
        /// The doubled backslash puts a single backslash into the displayed text.
        /// </summary>
        [Description("Vertical Tolerance\\Range Line")]
        VerticalRangeLine = 4,
        [Description("Horizontal Tolerance\\Range Line")]
        HorizontalRangeLine = 5,
        [Description("Text")]
        Text = 6,
        [Description("Marker")]
        Marker = 7
    }

    public enum EPrecisionFormat
    {
        /// <summary>
        /// Chooses whether the display precision counts decimal places or significant figures.
        /// </summary>
        NoOfDecimals,
        SignificantFigures
    }


}
