/*
 * Builds localized text from a multi-binding. The parameter plus the first value selects a format
 * string, and any further values are localized with the same prefix and used as its format
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using AltaRo.Common;

namespace AltaRo.Framework.Converters
{
	public class MultiLocalizedFormattedStringConverter : IMultiValueConverter
	{
        public static string GetLocalizedString(object[] values, object parameter)
        {
            // Spaces are stripped only from the first value: parameter "P_" with "Peak Load" gives
            // the key "P_PeakLoad".
            string localizedKey = $"{parameter}{values[0].ToString().Replace(" ", string.Empty)}";
            string previewText = LanguageManagerBase.GetLocalizedString(localizedKey);

			// If the lookup result equals the key, it counts as no translation, and the first
			// value's plain text is returned.
			if (localizedKey != previewText)
			{
				int additionalGroupsCount = values.Count();
				if (additionalGroupsCount > 1)
				{
					List<string> localizedAdditionalGroups = new List<string>();
					for (int i = 1; i < additionalGroupsCount; i++)
					{
						localizedAdditionalGroups.Add(LanguageManagerBase.GetLocalizedString($"{parameter}{values[i]}"));
					}
					previewText = string.Format(previewText, localizedAdditionalGroups.ToArray());
				}

				return previewText;
			}
			else
				return values[0].ToString();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values != null && values.Any())
			{
				return GetLocalizedString(values, parameter);
			}
			return DependencyProperty.UnsetValue;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new InvalidOperationException();
		}
	}
}
