/*
 * Property names mapped to values, tagged with the user and the change time.
 */
using System.Collections.Generic;

namespace RALMEFEN.DeviceAgent.Common
{
    public class PropertyValues:Dictionary<string,string>
    {
        public string UserId { get; set; }
        public long ChangedOn { get; set; }
    }
}
