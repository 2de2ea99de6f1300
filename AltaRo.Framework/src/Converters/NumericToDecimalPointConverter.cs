/*
 * Formats a number or Amount as text. The format comes from the parameter (default "N") and the
 * precision from the second bound value (default 2). NaN, unparseable input and errors give an
 * empty string.
 */
using System;
using System.Linq;
using System.Windows.Data;
using NLog;
using TypedUnits;

namespace AltaRo.Framework.Converters
{
	public class NumericToDecimalPointConverter : IMultiValueConverter
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				if (values != null && values.Any())
				{
					string format = parameter?.ToString() ?? "N";
					if (values.Count() > 1)
					{
						// Parameter "F" with a second value of 3 gives "F3"; no parameter and a
						// single value give "N2".
						format = $"{format}{values[1]}";
					}
					else
					{
						format += "2";
					}

					if (values[0] is Amount amount)
					{
						// The unit text follows the number with no space, and ToString(format)
						// uses the current culture, not the culture argument.
						return double.IsNaN(amount.Value) ? string.Empty : $"{amount.Value.ToString(format)}{amount.Unit}";
					}
					else if (double.TryParse(values[0].ToString(), out double result))
					{
						return double.IsNaN(result) ? string.Empty : result.ToString(format);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Debug("Error while Formatting the value " + ex.Message, ex);
			}
			return string.Empty;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
