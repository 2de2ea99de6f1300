/*
 * Event payloads: one carries the communication type and the devices found by a scan, the other a
 * single gauge device, as used by the communicator's Disconnected event.
 */
using System;

namespace AltaRo.Communication
{
    public class DeviceScanEventArgs : EventArgs
    {
        public DeviceScanEventArgs(ECommunication type, GaugeDevice[] devices)
        {
            Type = type;
            Devices = devices;
        }

        public ECommunication Type { get; private set; }

        public GaugeDevice[] Devices { get; private set; }
    }

    public class GaugeDeviceEventArgs : EventArgs
    {
        public GaugeDeviceEventArgs(GaugeDevice device)
        {
            Device = device;
        }

        public GaugeDevice Device { get; private set; }
    }
}
