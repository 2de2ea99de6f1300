/*
 * Fixed-message exceptions raised by the gauge communicator: a device lost during pause or resume,
 * a failed connect that wraps its cause, and a start or periodic read with no device connected.
 */
using System;

namespace AltaRo.Communication
{
    [Serializable]
    public class DeviceDisconnectedException : Exception
    {
        public DeviceDisconnectedException() : base("Device is disconnected")
        {
        }
    }

    [Serializable]
    public class CouldNotConnectDeviceException : Exception
    {
        public CouldNotConnectDeviceException(Exception innerException) : base("Couldn't connect the device", innerException)
        {
        }
    }

    [System.Serializable]
    public class NoDeviceConnectedException : Exception {
        public NoDeviceConnectedException() : base("No device Connected") { }
    }
}
