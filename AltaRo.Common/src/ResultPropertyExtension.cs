/*
 * Extension methods that copy result properties. Clone checks the property against known concrete
 * types in turn and builds a new one of the first type that matches from its name, value, limits
 * and mandatory flag. Null or an unrecognized type gives null. CopyFrom copies only the value from
 * one property into another.
 */
using RALMEFEN.ResultManager;
using TypedUnits;

namespace AltaRo.Common
{
    public static class ResultPropertyExtension
    {
        public static IResultProperty Clone(this IResultProperty resultProperty)
        {
            if (resultProperty != null)
            {
                AmountResultProperty amountResultProperty = resultProperty as AmountResultProperty;
                if (amountResultProperty != null)
                    return new AmountResultProperty(amountResultProperty.Name, amountResultProperty.Value as Amount, amountResultProperty.Min as Amount, amountResultProperty.Max as Amount, amountResultProperty.IsMandatory);
                FloatResultProperty floatResultProperty = resultProperty as FloatResultProperty;
                // Value must be non-null here and in the integer and boolean branches, since it is
                // unboxed with a direct cast.
                if (floatResultProperty != null)
                    return new FloatResultProperty(floatResultProperty.Name, (float)floatResultProperty.Value, (float?)floatResultProperty.Min, (float?)floatResultProperty.Max, floatResultProperty.IsMandatory);
                IntegerResultProperty integerResultProperty = resultProperty as IntegerResultProperty;
                if (integerResultProperty != null)
                    return new IntegerResultProperty(integerResultProperty.Name, (int)integerResultProperty.Value, (int?)integerResultProperty.Min, (int?)integerResultProperty.Max, integerResultProperty.IsMandatory);
                BooleanResultProperty booleanResultProperty = resultProperty as BooleanResultProperty;
                // Only name and value are carried; a boolean property is built without limits or a
                // mandatory flag.
                if (booleanResultProperty != null)
                    return new BooleanResultProperty(booleanResultProperty.Name, (bool)booleanResultProperty.Value);
                DataPointResultProperty dataPointResultProperty = resultProperty as DataPointResultProperty;
                if (dataPointResultProperty != null)
                    return new DataPointResultProperty(dataPointResultProperty.Name, dataPointResultProperty.Value as DataSourceDataPoint, dataPointResultProperty.RestrictTo, dataPointResultProperty.IsMandatory, dataPointResultProperty.KeepDataPointType);
                ResultSelectorProperty resultSelectorProperty = resultProperty as ResultSelectorProperty;
                if (resultSelectorProperty != null)
                    return new ResultSelectorProperty(resultSelectorProperty.Name, resultSelectorProperty.Value as IResult, resultSelectorProperty.IsMandatory);
            }
            // Reached for null input or a property type not listed above.
            return null;
        }
        public static void CopyFrom(this IResultProperty resultProperty, IResultProperty fromResultProperty)
        {
            // An amount source gets a new Amount built from its magnitude and unit, so the target
            // does not hold the source's instance. Any other source value is assigned as is, and a
            // null source throws on that path.
            if(resultProperty != null && fromResultProperty is AmountResultProperty resultProperty1)
                resultProperty.Value = new Amount(resultProperty1.ValueMagnitude, resultProperty1.ValueUnit);
            else if (resultProperty != null)
                resultProperty.Value = fromResultProperty.Value;
        }
    }
}
