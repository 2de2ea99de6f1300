/*
 * Single is 0 and Continuous is 1, so the default value is Single.
 */
namespace AltaRo.Framework.Enums
{
    public enum EReadingFetchMode
	{
		Single,
		Continuous
	}
}
