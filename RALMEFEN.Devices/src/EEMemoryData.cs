/*
 * Mutable record of a list of bytes together with a page, an address and a description.
 */
using System.Collections.Generic;

namespace RALMEFEN.Devices
{
    public class EEMemoryData
    {
        public int Page { get; set; }
        public int Address { get; set; }
        public string Description { get; set; }
        public List<byte> Data { get; set; }
    }
}
