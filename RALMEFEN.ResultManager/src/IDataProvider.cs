using System.Linq;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Provides queryable access to stored entities.
    /// </summary>
    public interface IDataProvider<out T> where T : class, IEntity
    {
        /// <summary>
        /// Returns a query to be filtered further before it runs.
        /// </summary>
        IQueryable<T> All();
    }
}
