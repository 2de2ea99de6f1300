using System.Collections.Generic;
using RALMEFEN.Devices;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// A reading with the test stage it was taken in. IsDriveReading marks readings of a running
    /// test past its start condition; DriveOffset is the reading the test started from. Tag is
    /// true for simulated readings.
    /// </summary>
    public class StagedReadingPacket : ReadingPacket
    {
        public StagedReadingPacket(IEnumerable<KeyValuePair<string, Amount>> readings) : base(readings)
        {
        }

        public bool IsDriveReading { get; set; }
        public IReadingPacket DriveOffset { get; set; }
        public object Tag { get; set; }
    }
}
