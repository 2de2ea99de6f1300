/*
 * Lets a model expose the data source descriptors it uses and have them replaced.
 */
using RALMEFEN.Test.Common;

namespace AltaRo.Framework.Model;

public interface IAttachedDataSources
{
    DataSourceDescriptor[] DataSources { get; set; }
}
