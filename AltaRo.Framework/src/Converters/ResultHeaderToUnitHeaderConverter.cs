using System;
using System.Windows.Data;

namespace AltaRo.Framework.Converters
{
	/// <summary>
	/// Header of a calculated result's column from its given name, quantity and display unit:
	/// the localized name with the unit, e.g. "Peak Load (N)". The parameter is the name's prefix
	/// (see <see cref="IDToLocalizedStringConverter"/>); the quantity is bound only so the header
	/// follows its changes.
	/// </summary>
	public class ResultHeaderToUnitHeaderConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var name = IDToLocalizedStringConverter.GetLocalizedString(parameter?.ToString(), values?[0] as string);
			var unit = values?.Length > 2 ? values[2] as string : null;
			return string.IsNullOrEmpty(unit) ? name : $"{name} ({unit})";
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
