/*
 * Looks up a localized format string by key and fills it with arguments. The binding converter
 * takes the key from the parameter and passes the bound value as the only argument.
 */
using System;
using System.Windows.Data;
using AltaRo.Common;
using NLog;

namespace AltaRo.Framework.Converters
{
	public class FormattedLocalizedStringConverter : IValueConverter
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Builds a localized string with the value passed through args
		/// </summary>
		public static string GetLocalizedString(string languageStringID, params Object[] args)
		{
			// Starts as the key itself, so if lookup or formatting throws, the raw key is returned
			// after logging.
			string retVal = languageStringID;
			try
			{
				retVal = string.Format(LanguageManagerBase.GetLocalizedString(languageStringID), args);
			}
			catch (Exception ex)
			{
				_logger.Error("Error while formatting localized string for " + languageStringID, ex);
			}
			return retVal;
		}

        /// <summary>
        /// Converts the value to localized string
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null bound value yields null. A null parameter would throw on ToString.
			if (value == null) return null;
            return GetLocalizedString(parameter.ToString(), value.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return parameter;
		}
	}
}
