using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RALMEFEN.Communication;
using RALMEFEN.Devices;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// Finds devices of one family on the serial ports: each port not excluded is opened at the
    /// baud rates to try, and a device that identifies itself there is kept (closed again).
    /// </summary>
    public abstract class SerialPortScanner : IScanner
    {
        /// <summary>
        /// Baud rates to try on each port, in order; the first that answers wins.
        /// </summary>
        protected virtual IEnumerable<int> ScanBaudrates => new[] { 9600 };

        protected abstract ExtendedMeasuringDeviceBase CreateDevice(ComPortConnection connection);

        public async Task<IEnumerable<ICommunication>> ScanAsync(string[] excludeAddresses = null)
            => (await ScanDevicesAsync(excludeAddresses)).Cast<ICommunicationInfo>().Select(p => p.Communication).ToArray();

        public Task<IEnumerable<IDevice>> ScanDevicesAsync(string[] excludeAddresses = null)
            => Task.Run(() => (IEnumerable<IDevice>)SerialPort.GetPortNames().Except(excludeAddresses ?? new string[0])
                                                            .Select(Probe).Where(p => p != null).ToArray());

        private IDevice Probe(string port)
        {
            foreach (var baudrate in ScanBaudrates)
            {
                var device = CreateDevice(new ComPortConnection(port, baudrate));
                try
                {
                    device.Connect();
                    device.Disconnect();
                    return device;
                }
                catch (System.Exception)
                {
                    device.Dispose();
                }
            }

            return null;
        }
    }

    public class Df3Scanner : SerialPortScanner
    {
        protected override ExtendedMeasuringDeviceBase CreateDevice(ComPortConnection connection)
            => new Df3Device(null, new ComCommunication(connection, Encoding.UTF8), null);
    }

    public class TCMScanner : SerialPortScanner
    {
        protected override ExtendedMeasuringDeviceBase CreateDevice(ComPortConnection connection)
            => new TCMDevice(null, new TCMComCommunication(connection, Encoding.UTF8));
    }
}
