/*
 * Describes one device for status reporting: its identity, firmware, activity, the live device
 * object and a free-form property map. Devices attached as data sources nest as further DeviceInfo
 * instances.
 */
using System;
using System.Collections.Generic;
using RALMEFEN.Devices;

namespace RALMEFEN.DeviceAgent.Common
{
    public class DeviceInfo: IDeviceInfo<DeviceInfo>
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Model { get; set; }
        public string SerialNo { get; set; }
        public string FirmwareVersion { get; set; }
        public bool IsActive { get; set; }
        public DeviceInfo[] AttachedDataSources { get; set; }
        public IDevice Device { get; set; }
        public string CurrentStatus { get; set; }
        public Dictionary<string, string> OtherProperties { get; set; }

        public DeviceInfo()
        {
            // The property map always starts empty rather than null.
            OtherProperties = new Dictionary<string, string>();
        }

        public override string ToString()
        {
            // Model "X" with serial "123" shows as "X - 123". Without a serial number, only Name
            // is shown.
            var name = string.IsNullOrEmpty(SerialNo) ? Name : $"{Model} - {SerialNo}";
            return $"{name}";
        }
    }

}
