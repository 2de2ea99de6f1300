namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Defines types of spring rates
    /// </summary>
    public enum SpringRateType
    {
        /// <summary>
        /// Quantities a spring rate can be expressed against.
        /// </summary>
        Load,
        Extension,
        Height,
        PercentDesignLoad,
        PercentDesignExtension
    };
}
