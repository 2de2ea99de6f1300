/*
 * Names the primary and secondary X and Y axes, valued 0 to 3.
 */
namespace AltaRo.Framework.Enums
{
    public enum EAxis
    {
        PrimaryX,
        PrimaryY,
        SecondaryX,
        SecondaryY
    }
}
