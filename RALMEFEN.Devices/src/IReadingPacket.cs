/*
 * One set of readings keyed by data source identifier, with shortcuts for time and the primary
 * load, extension and torque.
 */
using System.Collections.Generic;
using TypedUnits;

namespace RALMEFEN.Devices
{
    public interface IReadingPacket
    {
        Amount Time { get; }
        Amount PrimaryLoad { get; }
        Amount PrimaryExtension { get; }
        Amount PrimaryTorque { get; }
        Dictionary<string, Amount> Readings { get; }
    }
}
