/*
 * A HID connection that also carries a removable drive's file-system information.
 */
using System.IO;

namespace RALMEFEN.Communication
{
    public class RemovableDriveHidConnection : HidConnection, IRemovableDrive
    {
        public FileSystemInfo FileSystem { get; set; }
    }
}
