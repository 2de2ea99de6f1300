/*
 * Holds the display results of one TestRecord as an observable list and orders it against other
 * collections by the record's CreatedOn. ToString joins the items into one line of text, replacing
 * string ID results with a localized text looked up under the LOCMain_ prefix. AddResult marshals
 * each addition onto the WPF application's dispatcher so bound views see the change on their own
 * thread.
 */
using AltaRo.Framework.Converters;
using AltaRo.Common;
using ForceTestResults;

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace AltaRo.Framework.Model
{
    public class DisplayResultCollection : ObservableCollection<IDisplayResult>, IComparable, IStringConvertible
    {
        #region Variables
        private TestRecord _testRecord;
        #endregion
        #region Properties
        public TestRecord TestRecord
        {
            get { return _testRecord; }
        }
        #endregion
        #region Constructors
        public DisplayResultCollection(TestRecord record)
        {
            _testRecord = record;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Any argument that is not a DisplayResultCollection, including null, compares as smaller,
        /// because the method returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            DisplayResultCollection input = obj as DisplayResultCollection;

            if (input != null)
                return this.TestRecord.CreatedOn.CompareTo(input.TestRecord.CreatedOn);
            else
                return 1;
        }


        /// <summary>
        /// An empty collection gives an empty string.
        /// </summary>
        public string ToString(string separator, CultureInfo cultureInfo)
        {
            var resultString = string.Empty;

            if (Items.Count > 0)
            {
                // Null items leave their slot null, which String.Join writes as empty, so
                // separators stay aligned: items A, null and B with "," give "A,,B".
                string[] strings = new string[Items.Count];
                for (int i = 0; i < Items.Count; i++)
                {
                    var res = Items[i];
                    if (res != null)
                    {
                        var stringvalue = res.ToString();
                        if (!String.IsNullOrWhiteSpace(stringvalue)
                            && res.ResultType == EResultType.ID
                            && res.ResultValueType == TypeCode.String)
                        {
                            strings[i] = IDToLocalizedStringConverter.GetLocalizedString("LOCMain_", stringvalue);
                        }
                        else
                        {
                            strings[i] = stringvalue;
                        }
                    }
                }

                resultString = String.Join(separator, strings);
            }

            return resultString;
        }

        public void AddResult(IDisplayResult result)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Add(result);
            });
        }

        #endregion
    }
}
