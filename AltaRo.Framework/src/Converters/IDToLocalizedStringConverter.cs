using System;
using System.Windows.Data;
using AltaRo.Common;

namespace AltaRo.Framework.Converters
{
	/// <summary>
	/// The localized text of an ID under the prefix of its family, e.g. "LOCResult_" with "Load"
	/// looks up "LOCResult_Load". Kept apart from the converter, so the models and view models
	/// that call it do not load the WPF binding types.
	/// </summary>
	public class IDToLocalizedString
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
	}

	/// <summary>
	/// Shows an ID by its localized text; the converter parameter is the prefix of its family.
	/// </summary>
	public class IDToLocalizedStringConverter : IDToLocalizedString, IValueConverter
	{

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
