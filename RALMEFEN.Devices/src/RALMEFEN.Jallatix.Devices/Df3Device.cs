/*
 * Gives the DF3 gauge its device type. The base Connect rejects a device whose ID? reply does not
 * begin with this type, ignoring case.
 */
using RALMEFEN.Communication;
using RALMEFEN.Devices;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// DF3 digital force gauge.
    /// </summary>
    public class Df3Device : ExtendedMeasuringDeviceBase
    {
        public Df3Device(string name, ICommunication communication, IMeasurement measurement)
            : base(name, communication, measurement)
        {
        }

        public override string Type => "DF3";
    }
}
