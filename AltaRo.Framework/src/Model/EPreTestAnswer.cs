/*
 * The kind of value a pre-test answer takes: string, boolean or numeric.
 */
namespace AltaRo.Framework.Model
{
    public enum EPreTestAnswer
    {
        String,
        Boolean,
        Numeric
    }
}
