/*
 * Asynchronously finds communication channels or devices, skipping the given addresses.
 */
using RALMEFEN.Communication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALMEFEN.Devices
{
    public interface IScanner
    {
        Task<IEnumerable<ICommunication>> ScanAsync(string[] excludeAddresses);
        Task<IEnumerable<IDevice>> ScanDevicesAsync(string[] excludeAddresses);
    }
}
