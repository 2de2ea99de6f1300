/*
 * Byte-sized report data point kinds, where each nonzero value occupies its own bit.
 */
namespace AltaRo.Framework.Enums
{
    public enum EReportDataPoint : byte
    {
        None = 0,
        Time = 1,
        Force = 2,
        Result = 4
    }
}
