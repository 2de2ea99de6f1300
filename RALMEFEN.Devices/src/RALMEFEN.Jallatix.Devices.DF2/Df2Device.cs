using RALMEFEN.Communication;
using RALMEFEN.Devices;

namespace RALMEFEN.Jallatix.Devices.DF2
{
    /// <summary>
    /// DF2 digital force gauge, the DF3's predecessor.
    /// </summary>
    public class Df2Device : ExtendedMeasuringDeviceBase
    {
        public Df2Device(string name, ICommunication communication, IMeasurement measurement)
            : base(name, communication, measurement)
        {
        }

        public override string Type => "DF2";
    }
}
