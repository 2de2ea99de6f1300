using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Identifiers an alias property that can be used to select rather than configure a result.
    /// </summary>
    [Serializable]
    public class ResultSelectorProperty : ResultProperty
    {
        /// <summary>
        /// The value is another result, which is selected rather than configured.
        /// </summary>
        public ResultSelectorProperty(string name, IResult defValue, bool mandatory)
            : base(name, EPropertyType.PointResult, defValue, null, null, mandatory)
        {
        }
    }
}
