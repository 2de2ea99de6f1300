/*
 * Multi-binding converter that returns true when each adjacent pair of bound values passes
 * IsEqual, and UnsetValue when the array is null or holds a null or unset value; subclasses change
 * the test by overriding IsEqual.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AltaRo.Framework.Converters
{
	public class EqualityComparerConverter : IMultiValueConverter
	{
		protected virtual bool IsEqual(object lhs, object rhs)
		{
			// With object operands, == compares references, so two separately boxed 5s are
			// unequal.
			return lhs == rhs;
		}

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values != null)
			{
				if (!values.Any(p => p == null || p == DependencyProperty.UnsetValue))
				{
					bool result = true;
					for (int index = 1; index < values.Count(); index++)
					{
						result = result && IsEqual(values[index - 1], values[index]);
					}
					return result;
				}

			}
			return DependencyProperty.UnsetValue;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class StringEqualityComparerConverter : EqualityComparerConverter
	{
		protected override bool IsEqual(object lhs, object rhs)
		{
			// Compares text forms instead, so the boxed int 5 and the string "5" count as equal.
			return lhs.ToString() == rhs.ToString();
		}
	}
}
