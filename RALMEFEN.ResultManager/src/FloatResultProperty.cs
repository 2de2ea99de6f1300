/*
 * Holds a float result property and checks it against optional inclusive bounds after the base
 * validation succeeds.
 */
using System;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Result Property Using Float Value.
    /// </summary>
    [Serializable]
    public class FloatResultProperty : ResultProperty
    {
        public FloatResultProperty(string name, float defValue, float? min, float? max, bool mandatory)
            : base(name, EPropertyType.Float, defValue, min, max, mandatory)
        {
        }

        public override EResultError Validate()
        {
            EResultError result = base.Validate();
            if (result == EResultError.Success && Value != null)
            {
                // Max is tested before Min; with Min 0 and Max 10, a value of 12 gives
                // GreaterThanMax and 10 passes since the bounds are inclusive.
                if (Max != null && (float)Value > (float)Max)
                {
                    return EResultError.GreaterThanMax;
                }

                if (Min != null && (float)Value < (float)Min)
                {
                    return EResultError.LessThanMin;
                }
            }

            return result;
        }
    }
}
