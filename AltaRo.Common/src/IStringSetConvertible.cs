using System.Globalization;
using System.Xml.Schema;

namespace AltaRo.Common
{
    /// <summary>
    /// Provides the ability to convert a specialized class to String
    /// </summary>
    public interface IStringSetConvertible
    {
        /// <summary>
        /// Retruns a string representation of the instance
        /// </summary>
        /// <param name="separator">Indicates how header labels are separated:usually with a comma</param>
        /// <returns>String</returns>
        string[] ToString(string separator, CultureInfo cultureInfo);
    }
}
