/*
 * Identity, data source type, base unit and measurement access of a measuring device.
 */
using System;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace RALMEFEN.Devices
{
    public interface IMeasuringDevice
    {
        String Id { get; }
        EDataSource DataSourceType { get; }
        Unit BaseUnit { get; }
        IMeasurement Measurement { get; }
    }
}
