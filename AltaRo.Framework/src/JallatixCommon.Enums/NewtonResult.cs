namespace JallatixCommon.Enums
{
    /// <summary>
    /// Result categories of the force tests; a member's name is the category name.
    /// </summary>
    public enum NewtonResult
    {
        Peel,
        Friction
    }
}
