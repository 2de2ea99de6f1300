/*
 * Exposes a TestRecord array as a List<object> for binding and turns such a list back into an
 * array. Any other input yields null.
 */
using AltaRo.Framework.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace AltaRo.Framework.Converters
{
    public class ObjectArrayToTestRecordsArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TestRecord[] array)
            {
                return array.Cast<object>().ToList();
            }

            return null;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is List<object> list)
            {
                // Cast throws InvalidCastException if the list holds a non-null item that is not a
                // TestRecord.
                return list.Cast<TestRecord>().ToArray();
            }

            return null;
        }
    }
}
