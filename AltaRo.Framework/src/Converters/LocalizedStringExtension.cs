using AltaRo.Common;

namespace AltaRo.Framework.Converters
{
	public static class LocalizedStringExtension
	{
		/// <summary>
		/// The text of a language string ID, e.g. "LOCTest_Start".GetLocalizedString().
		/// </summary>
		public static string GetLocalizedString(this string languageStringID)
		{
			return LanguageManagerBase.GetLocalizedString(languageStringID);
		}
	}
}
