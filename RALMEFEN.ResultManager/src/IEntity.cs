namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// An entity identified by an integer key.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Integer key that identifies a stored entity.
        /// </summary>
        int ID { get; }
    }
}
