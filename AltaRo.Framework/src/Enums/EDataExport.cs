/*
 * Two enums: export formats, and the Readings, Results or Statistics data kinds.
 */
namespace AltaRo.Framework.Enums
{
    public enum EDataExport
    {
        StringSeparated,
        Csv,
        Excel
    }

    public enum EDataType
    {
        Readings,
        Results,
        Statistics
    }
}
