using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Result Property Using Boolean Value.
    /// </summary>
    [Serializable]
    public class BooleanResultProperty : ResultProperty
    {
        /// <summary>
        /// Boolean properties never have limits and are never mandatory.
        /// </summary>
        public BooleanResultProperty(string name, bool defValue)
            : base(name, EPropertyType.Boolean, defValue, null, null, false)
        {
        }
    }
}
