namespace AltaRo.Framework.Enums
{
    /// <summary>
    /// Pass/fail outcome of a result; None sits first so a default value means no verdict.
    /// </summary>
    public enum EResult
    {
        None, // this is used for results with an unspecified pass/fail state
        Pass,
        Fail
    }
}
