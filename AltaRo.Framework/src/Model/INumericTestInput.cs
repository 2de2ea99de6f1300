/*
 * Two switches for numeric entry: allowing negative values and allowing fractional values.
 */
namespace AltaRo.Framework.Model;

public interface INumericTestInput
{
    bool AllowNegativeEntry { get; set; }

    bool AllowFloatEntry { get; set; }
}
