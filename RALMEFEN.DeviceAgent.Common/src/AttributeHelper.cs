/*
 * Reads a value from an attribute found by reflection, on either a public static field of a type
 * or the type itself, and passes it to a caller-supplied selector. When the member or the
 * attribute is absent, the default of the result type is returned.
 */
using System;
using System.Linq;
using System.Reflection;

namespace RALMEFEN.DeviceAgent.Common
{
    public static class AttributeHelper
    {
        public static TOut GetConstFieldAttributeValue<T, TOut, TAttribute>(string fieldName, Func<TAttribute, TOut> valueSelector)
            where TAttribute : Attribute
        {
            // Only public static fields are found, and const fields count as static. An instance
            // or non-public field yields default.
            var fi = typeof(T).GetField(fieldName, BindingFlags.Static | BindingFlags.Public);
            if (fi == null)
                return default;
            // When several attributes match, only the first is passed to the selector.
            if (fi.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() is not TAttribute attribute)
                return default;

            return valueSelector(attribute);
        }

        public static TOut GetClassAttributeValue<TAttribute, TOut>(Type type, Func<TAttribute, TOut> valueSelector)
            where TAttribute : Attribute
        {
            if (Attribute.GetCustomAttribute(type, typeof(TAttribute)) is not TAttribute attribute)
                return default;

            return valueSelector(attribute);
        }

    }
}
