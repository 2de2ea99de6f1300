using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALMEFEN.Communication;

namespace RALMEFEN.Jallatix.Devices.DF2
{
    /// <summary>
    /// DF2 gauges may be set to any of several baud rates: a deep scan tries each of Baudrates,
    /// otherwise only the first is tried.
    /// </summary>
    public class Df2Scanner : SerialPortScanner
    {
        public bool DeepScanOnly { get; set; }

        public int[] Baudrates { get; set; }

        protected override IEnumerable<int> ScanBaudrates
            => Baudrates == null || Baudrates.Length == 0 ? base.ScanBaudrates : DeepScanOnly ? Baudrates : Baudrates.Take(1);

        protected override ExtendedMeasuringDeviceBase CreateDevice(ComPortConnection connection)
            => new Df2Device(null, new ComCommunication(connection, Encoding.UTF8), null);
    }
}
