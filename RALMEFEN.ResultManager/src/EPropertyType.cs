namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Type of value held by a result property.
    /// </summary>
    public enum EPropertyType
    {
        Amount = 0,
        Float = 1,
        Integer = 2,
        Boolean = 3,
        DataPoint = 4,
        PointResult = 5,
        Custom = 6,
        RangeCustom = 7,
        ResultReference = 8,
        // The modulus settings are a custom property.
        ModulusConfiguration = Custom,
    }
}
