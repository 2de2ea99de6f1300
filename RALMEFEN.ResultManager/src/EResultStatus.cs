namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Status of a result calculation.
    /// </summary>
    public enum EResultStatus
    {
        Completed = 0,
        Error = 1,
        InProgress = 2,
        Cancelled = 3,
        // Names the callers use for the same states.
        Ready = Completed,
        None = Completed,
        UpdateCompleted = Completed,
        Calculating = InProgress,
        Updating = InProgress,
    }
}
