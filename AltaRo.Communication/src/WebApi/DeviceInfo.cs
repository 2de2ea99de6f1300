/*
 * Describes a device as reported by the agent service, with free-form extra properties in a
 * dictionary that the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaRo.Communication.WebApi
{
    public class DeviceInfo
    {
        public DeviceInfo()
        {
            OtherProperties = new Dictionary<string, string>();
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Model { get; set; }

        public string SerialNo { get; set; }

        public string FirmwareVersion { get; set; }

        public bool IsActive { get; set; }

        public string CurrentStatus { get; set; }

        public Dictionary<string, string> OtherProperties { get; set; }

        public override string ToString()
        {
            // With a serial number the text is "Model - SerialNo", for example "X1 - 42";
            // otherwise it falls back to Name.
            return $"{(string.IsNullOrEmpty(SerialNo) ? Name : $"{Model} - {SerialNo}")}";
        }
    }
}
