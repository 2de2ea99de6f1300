/*
 * Reading display format: unit, decimals, significant digits and format string.
 */
using TypedUnits;

namespace AltaRo.Framework.Model;

public interface IReadingFormat
{
    Unit Unit { get; }
    
    int NumberOfDecimals { get; }

    int SignificantDigits { get; }

    string Format { get; }
}
