/*
 * Maps integer ids to result properties; the protected constructor lets binary deserialization
 * restore the entries through the base dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class PropertiesCollection : Dictionary<int, IResultProperty>
    {
        public PropertiesCollection() : base()
        {
        }
        protected PropertiesCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
