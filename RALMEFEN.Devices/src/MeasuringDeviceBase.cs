/*
 * DeviceBase that also holds an IMeasurement fixed at construction. Subclasses set Id, data source
 * type and base unit. The protected communication channel is exposed through ICommunicationInfo,
 * and it is null once the device has been disposed.
 */
using RALMEFEN.Test.Common;
using TypedUnits;

namespace RALMEFEN.Devices
{
    public abstract class MeasuringDeviceBase : DeviceBase, IMeasuringDevice, ICommunicationInfo
    {
        protected MeasuringDeviceBase(RALMEFEN.Communication.ICommunication communication, IMeasurement measurement) : base(communication)
        {
            Measurement = measurement;
        }

        public string Id { get; protected set; }
        public EDataSource DataSourceType { get; protected set; }
        public Unit BaseUnit { get; protected set; }
        public IMeasurement Measurement { get; }
        public RALMEFEN.Communication.ICommunication Communication => _communication;
    }
}
