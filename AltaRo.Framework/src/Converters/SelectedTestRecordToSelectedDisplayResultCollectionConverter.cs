/*
 * Maps a selected TestRecord to the results its CalculatedCalculatedResultManager returns for it,
 * and maps a DisplayResultCollection back to its TestRecord. A null value or any other type gives
 * null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using AltaRo.Framework.Model;

namespace AltaRo.Framework.Converters
{
    public class SelectedTestRecordToSelectedDisplayResultCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TestRecord selectedTestRecord = value as TestRecord;

            return selectedTestRecord?.CalculatedCalculatedResultManager.GetTestResults(selectedTestRecord);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value as DisplayResultCollection)?.TestRecord;
        }
    }
}
