/*
 * Holds an integer result property and adds optional bound checks that run only when base
 * validation succeeds and a value is set.
 */
using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Result Property Using Integer Value.
    /// </summary>
    [Serializable]
    public class IntegerResultProperty : ResultProperty
    {
        public IntegerResultProperty(string name, int defValue, int? min, int? max, bool mandatory)
            : base(name, EPropertyType.Integer, defValue, min, max, mandatory)
        {
        }

        public override EResultError Validate()
        {
            EResultError result = base.Validate();
            if (result == EResultError.Success && Value != null)
            {
                // A bound left null is skipped; with Min 1 and Max 5, 0 yields LessThanMin while 1
                // and 5 pass.
                if (Max != null && (int)Value > (int)Max)
                {
                    return EResultError.GreaterThanMax;
                }

                if (Min != null && (int)Value < (int)Min)
                {
                    return EResultError.LessThanMin;
                }
            }

            return result;
        }
    }
}
