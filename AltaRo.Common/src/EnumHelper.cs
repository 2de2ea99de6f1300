using System;
using System.Linq;

namespace AltaRo.Common
{
    public static class EnumHelper
    {
        /// <summary>
        /// Reads an enum value from its stored text, a member name or its number; text that names
        /// no member throws.
        /// </summary>
        public static T Parse<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// The attribute of type T on the enum member, or null when the member has none.
        /// </summary>
        public static T GetAttributeOfType<T>(Enum enumValue) where T : Attribute
        {
            var member = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            return member?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
