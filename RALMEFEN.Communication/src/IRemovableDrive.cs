/*
 * Exposes file-system information for a connection that is also a removable drive.
 */
using System.IO;

namespace RALMEFEN.Communication
{
    public interface IRemovableDrive
    {
        FileSystemInfo FileSystem { get; }
    }
}
