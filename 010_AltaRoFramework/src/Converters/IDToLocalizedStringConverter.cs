using System;
using System.Windows.Data;
using AltaRo.Common;

namespace AltaRo.Framework.Converters
{
	/// <summary>
	/// Shows an ID by its localized text; the converter parameter is the prefix of its family,
	/// e.g. "LOCResult_" with "Load" looks up "LOCResult_Load".
	/// </summary>
	public class IDToLocalizedStringConverter : IValueConverter
	{
		/// <summary>
		/// An ID with no text in the language dictionary (e.g. a name the user gave) shows as it is.
		/// </summary>
		public static string GetLocalizedString(string prefix, string id)
		{
			var key = prefix + id;
			var text = LanguageManagerBase.GetLocalizedString(key);
			return text == key ? id : text;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) return null;
			return GetLocalizedString(parameter?.ToString(), value.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}
	}
}
