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
		public static string GetLocalizedString(string prefix, string id)
		{
			return LanguageManagerBase.GetLocalizedString(prefix + id);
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
