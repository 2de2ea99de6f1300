/*
 * Maps field names to data points, comparing keys ordinally and ignoring case, so "Force" and
 * "force" address the same entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class DataPointFieldMapper : Dictionary<string, DataSourceDataPoint>
    {
        #region Methods

        public DataPointFieldMapper()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected DataPointFieldMapper(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }


}
