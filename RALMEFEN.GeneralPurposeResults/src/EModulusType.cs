/*
 * Names three modulus kinds: chord, secant and greatest slope.
 */
namespace RALMEFEN.GeneralPurposeResults
{
    public enum EModulusType
    {
        Chord,
        Secant,
        GreatestSlope
    }
}
