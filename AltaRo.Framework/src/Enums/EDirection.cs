/*
 * Unknown is -1, so Positive takes 0 and Negative takes 1.
 */
namespace AltaRo.Framework.Enums
{
    public enum EDirection
    {
        Unknown = -1,
        Positive,
        Negative
    }
}
