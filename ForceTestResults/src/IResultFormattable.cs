/*
 * Lets a result switch its unit, precision or limit, with each call passing the old value first
 * and then the new one.
 */
namespace ForceTestResults;
public interface IResultFormattable
{
    void ChangeUnit(string fromUnit, string toUnit);
    void ChangePrecision(ResultValuePrecision fromPrecision, ResultValuePrecision toPrecision);
    void ChangeLimit(IResultLimit fromLimit, IResultLimit toLimit);
}
