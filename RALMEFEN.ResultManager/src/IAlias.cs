namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// A result that stands in for another result.
    /// </summary>
    public interface IAlias
    {
        /// <summary>
        /// The wrapped result that does the actual calculation.
        /// </summary>
        IResult AliasResult { get; }
    }
}
