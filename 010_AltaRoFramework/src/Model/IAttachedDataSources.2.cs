using RALMEFEN.Test.Common;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Exposes the data sources attached to an object.
    /// </summary>
    public interface IAttachedDataSources
    {
        DataSourceDescriptor[] DataSources { get; }
    }
}
