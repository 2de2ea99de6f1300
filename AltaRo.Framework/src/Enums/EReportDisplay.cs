/*
 * Three ways a report can be delivered: export, preview or print.
 */
namespace AltaRo.Framework.Enums
{
    public enum EReportDisplay
    {
        Export,
        Preview,
        Print
    }
}
