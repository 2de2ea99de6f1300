/*
 * Looks up a public static field of T by name and passes the first TAttribute on it (inherited
 * ones included) through the selector. When either the field or the attribute is absent it returns
 * default(TOut), so callers cannot tell a missing value from a real default.
 */
using System;
using System.Linq;
using System.Reflection;

namespace AltaRo.Communication
{
    public static class AttributeHelper
    {     
        public static TOut GetConstFieldAttributeValue<T, TOut, TAttribute>(string fieldName, Func<TAttribute, TOut> valueSelector) where TAttribute : Attribute
        {
            var field = typeof(T).GetField(fieldName, BindingFlags.Public | BindingFlags.Static);

            if (field == null)
            {
                return default(TOut);
            }

            var attribute = field.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;

            if (attribute == null)
            {
                return default(TOut);
            }

            return valueSelector(attribute);
        }
    }
}
