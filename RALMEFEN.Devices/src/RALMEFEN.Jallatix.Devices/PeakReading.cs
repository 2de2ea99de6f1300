using System.Collections.Generic;
using RALMEFEN.Devices;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// A peak register: the peak value, and the extension at the peak (null without a stand).
    /// </summary>
    public class PeakReading : ReadingPacket
    {
        public PeakReading(string dataSourceIdentifier, Amount peak, Amount extension)
            : base(dataSourceIdentifier, peak)
        {
            Readings[_extensionIdentifier] = dataSourceIdentifier == _extensionIdentifier ? peak : extension;
            Reading = (float)peak.Value;
        }

        public float Reading { get; }
    }
}
