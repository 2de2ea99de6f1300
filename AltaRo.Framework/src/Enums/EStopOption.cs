/*
 * Reasons a test may stop, such as manual, break, limit, abort or overload.
 */
namespace AltaRo.Framework.Enums
{
    public enum EStopOption
    {
        None,
        Manual,
        Break,
        GaugeBreak,
        Limit,
        GaugeLimit,
        GaugeStop,
        TcmStop,
        Abort,
        SafetyLimit,
        Overload
    }
}
