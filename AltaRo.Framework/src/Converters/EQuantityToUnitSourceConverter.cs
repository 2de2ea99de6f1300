using StandardUnits;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using TypedUnits;

namespace AltaRo.Framework.Converters
{
	/// <summary>
	/// Supplies the unit list for a quantity; the value may be an EQuantity or its name as text,
	/// since both parse the same way.
	/// </summary>
	public class EQuantityToUnitSourceConverter : IValueConverter
	{
		/// <summary>
		/// Converss EQuantity to a uinit source, in this case, with some unit clean up
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				// Throws if the text is not an EQuantity name.
				EQuantity eQuantity = (EQuantity)Enum.Parse(typeof(EQuantity), value.ToString());
				List<Unit> retVal = UnitProvider.GetUnits(eQuantity);
				if (eQuantity == EQuantity.Length)
				{
					// Symbols are matched exactly and case-sensitively, so "dm" and "Dm" are
					// listed separately.
					string[] unitsToRemove = { "ly", "mi", "nmi", "yd", "km", "Hm", "Dm", "dm", "µm" }; // clean up any very large or very small units
					foreach (string unit in unitsToRemove)
					{
						retVal.RemoveAll(p => p.Symbol == unit);
					}
				}
				else if (eQuantity == EQuantity.Power)
				{
					// Removal only touches the list returned by GetUnits; symbols not present are
					// ignored.
					string[] unitsToRemove = { "W", "kW", "MW", "Wsec", "Wh", "kWh", "cal", "kcal", "hp", "kCal" }; // clean up any very large or very small units
					foreach (string unit in unitsToRemove)
					{
						retVal.RemoveAll(p => p.Symbol == unit);
					}
				}
				return retVal;
			}
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}
	}
}
