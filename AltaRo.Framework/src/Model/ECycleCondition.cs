/*
 * Cycle condition choice, by count or by time; Count is the default.
 */
namespace AltaRo.Framework.Model
{
    public enum ECycleCondition
    {
        Count,
        Time
    }
}
