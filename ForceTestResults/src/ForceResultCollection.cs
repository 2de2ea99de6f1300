/*
 * A list of force results that can be filled from an existing array.
 */
using System.Collections.Generic;

namespace ForceTestResults
{
    public class ForceResultCollection : List<IForceResult>
    {
        public ForceResultCollection()
        {
        }

        public ForceResultCollection(IForceResult[] resultMetadata)
            : base(resultMetadata)
        { }
    }
}
