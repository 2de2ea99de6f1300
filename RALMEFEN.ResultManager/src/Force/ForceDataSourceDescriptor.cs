/*
 * Fixes the calculated data source descriptor to the force test parameter set; both constructors
 * forward their arguments unchanged to the base.
 */
#region /// Using
using System.Linq.Expressions;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;
#endregion

namespace RALMEFEN.ResultManager.Force
{
    public class ForceDataSourceDescriptor : CalculatedDataSourceDescriptor<ETestParameter>
    {
        #region Constructor
        public ForceDataSourceDescriptor(EDataSource type, EQuantity quantity, string expression, 
            params DataSourceDescriptor[] dependsOn)
            : base(type, quantity, expression, dependsOn)
        {
        }

        /// <summary>
        /// Because isOrdered precedes the params array, callers must pass it before any derived
        /// sources can be listed positionally.
        /// </summary>
        public ForceDataSourceDescriptor(string name, EDataSource type, EQuantity quantity, string expression, bool isOrdered = false, 
            params DataSourceDescriptor[] derivedDataSources)
            : base(name, type, quantity, expression, isOrdered, derivedDataSources)
        {
        }
        #endregion
    }
}
