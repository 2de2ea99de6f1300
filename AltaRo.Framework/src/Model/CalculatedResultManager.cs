/*
 * Keeps a table of calculated results for one test. _resultCollection holds one entry per column,
 * and the ColumnConfig of that entry defines the column. _testRecordsResultCollections holds one
 * row per test record, and each row's entries line up with those columns by index. Whenever a
 * column is added, every existing row gets a NullResult at that position, so index lookups stay
 * valid across rows. Row adds and removals, cell replacements in UpdateResults and RemoveResult,
 * and ClearAll run through the WPF application dispatcher. Column config changes reach each row's
 * cell through ColumnConfigColumnModified, and the table can be written out as separator-delimited
 * text.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace AltaRo.Framework.Model
{
    public class CalculatedResultManager : ExtendedViewModelBase, ICalculatedResultManager, IComparable
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Column list. Its order gives the index used in every row, and its entries' ColumnConfig
        /// values identify the columns.
        /// </summary>
        private DisplayResultCollection _resultCollection;
        /// <summary>
        /// One row per test record. Entry i of each row belongs to column i of _resultCollection,
        /// with a NullResult where that record has no value.
        /// </summary>
        private ObservableCollection<DisplayResultCollection> _testRecordsResultCollections;
        /// <summary>
        /// Taken only by UpdateResults; the other methods run without it.
        /// </summary>
        private object _syncObject = new object();
        /// <inheritdoc />
        public DisplayResultCollection ResultCollection => _resultCollection;

        /// <inheritdoc />
        public ObservableCollection<DisplayResultCollection> TestRecordsResultCollections => _testRecordsResultCollections;
        /// <inheritdoc />
        public Test Test { get; private set; }

        /// <inheritdoc />
        public int IndexOf(IDisplayResult result)
        {
            // Only DefaultResult instances are searched, so any other result type gives -1.
            // AddResult and UpdateResults read -1 as "no such column" and add one.
            int index = -1;
            // A match needs the same ResultType, the same ResultValueType and an equal
            // ColumnConfig. A miss passes null to the list's IndexOf.
            if (result is DefaultResult)
                index = _resultCollection.IndexOf(_resultCollection.FirstOrDefault(p => p.ResultType == result.ResultType && p.ResultValueType == result.ResultValueType &&
                              p.ColumnConfig.Equals(result.ColumnConfig)));
            return index;
        }
        /// <summary>
        /// Determines the index of the specified column
        /// </summary>
        /// <param name="column">Column to find the index for</param>
        /// <returns>Index for supplied column</returns>
        private int IndexOf(ResultValueConfig column)
        {
            int index = -1;
            if (column != null)
            {
                // A column matches when its config equals the given one and has the same
                // CalculationID. Every column checked before a match must hold a
                // ResultValueConfig, or the cast throws.
                IDisplayResult fResult = _resultCollection.FirstOrDefault(p => p.ColumnConfig.Equals(column) && ((ResultValueConfig)p.ColumnConfig).CalculationID == column.CalculationID);
                index = _resultCollection.IndexOf(fResult);
            }
            return index;
        }

        /// <summary>
        /// Column configuration column modified event handler
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="args">Events data</param>
        private void ColumnConfigColumnModified(object sender, ResultPropertyEventArgs args)
        {
            if (args != null)
            {
                var limitNotified = false;
                // sender is the column config that changed. A sender that is not a
                // ResultValueConfig becomes null, IndexOf returns -1, and the event is ignored.
                ResultValueConfig rvConfig = sender as ResultValueConfig;
                int foundIndex = IndexOf(rvConfig);
                if (foundIndex != -1)
                {
                    // Gathers the cell in that column from every row, in row order, so each change
                    // below is applied to one column across all test records.
                    IDisplayResult[] rColl = _testRecordsResultCollections.Select(p => p[foundIndex]).ToArray();
                    foreach (var property in args.PropertyChange)
                    {
                        switch (property.ResultProperty)
                        {
                            // A name change is not passed on to the cells.
                            case ResultPropertyChanged.EResultProperty.Name:
                                break;
                            case ResultPropertyChanged.EResultProperty.Unit:
                                // NullResult placeholders are skipped; every other cell gets the
                                // old and new unit as strings.
                                rColl?.ForEach(p =>
                                {
                                    if (!(p is NullResult))
                                        ((CalculatedResult)p).ChangeUnit(property.OldValue.ToString(), property.NewValue.ToString());
                                });
                                break;
                            case ResultPropertyChanged.EResultProperty.Limit:
                                // Only cells that are CalculatedResult receive the old and new
                                // limit.
                                for (int i = 0; i < rColl.Count(); i++)
                                {
                                    if (rColl.ElementAt(i) is CalculatedResult cr)
                                    {
                                        cr.ChangeLimit(property.OldValue as IResultLimit, property.NewValue as IResultLimit);
                                        limitNotified = true;
                                    }
                                }

                                break;
                            case ResultPropertyChanged.EResultProperty.Precision:
                                // As in the unit and limit cases, placeholders are passed over.
                                rColl.ForEach(p =>
                                {
                                    (p as CalculatedResult)?.ChangePrecision(property.OldValue as ResultValuePrecision,
                                        property.NewValue as ResultValuePrecision);
                                });
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts with no columns and no rows. The column list is built with a null record because
        /// it belongs to no test record.
        /// </summary>
        public CalculatedResultManager(Test test)
        {
            _resultCollection = new DisplayResultCollection(null);
            _testRecordsResultCollections = new ObservableCollection<DisplayResultCollection>();
            Test = test;
        }
        /// <inheritdoc />
        public void AddTestRecordEntry(TestRecord record, List<IDisplayResult> results)
        {
            // A record instance that already has a row is ignored, and so is a null results list,
            // so this method adds at most one row per record.
            if (!this._testRecordsResultCollections.Any(p => p.TestRecord == record))
            {
                DisplayResultCollection coll = null;
                if (results != null)
                {
                    coll = new DisplayResultCollection(record);
                    if (this._resultCollection.Count > 0)
                    {
                        NullResult nr = new NullResult();
                        // Builds the new row in column order. For each column, the first result
                        // with an equal ColumnConfig is taken and removed from the caller's list,
                        // and columns with no match get the shared NullResult. For example,
                        // columns [A,B] with results [B,C] give the row [Null,B] and leave C over.
                        for (int i = 0; i < this._resultCollection.Count; i++)
                        {
                            int foundIndex = results.FindIndex(p => p.ColumnConfig.Equals(this._resultCollection[i].ColumnConfig));
                            if (foundIndex != -1)
                            {
                                coll.AddResult(results[foundIndex]);
                                results.RemoveAt(foundIndex);
                            }
                            else
                                coll.AddResult(nr);
                        }

                        // Results whose columns were not found become new columns, added to the
                        // column list and to the new row at the same position; the existing rows
                        // get a NullResult there.
                        if (results.Count > 0)
                        {
                            // Continuing the example, C becomes column 2, the new row becomes
                            // [Null,B,C], and each older row gets a NullResult at index 2. The new
                            // row is not yet in _testRecordsResultCollections, so it is not padded
                            // here.
                            foreach (var calcResult in results)
                            {
                                coll.AddResult(calcResult);
                                _resultCollection.AddResult(calcResult);
                                _testRecordsResultCollections.ForEach(p => { p.AddResult(nr); });
                            }
                        }
                    }
                    else
                    {
                        // With no columns yet, the results define the columns in their given
                        // order. Any existing rows get a fresh NullResult per column.
                        foreach (var calcResult in results)
                        {
                            this._resultCollection.AddResult(calcResult);
                            coll.AddResult(calcResult);
                            _testRecordsResultCollections.ForEach(p => { p.AddResult(new NullResult()); });
                        }
                    }

                    // The row is added on the dispatcher at Render priority, after the columns and
                    // older rows were updated on the calling thread, so the row is complete when
                    // observers see it.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this._testRecordsResultCollections.Add(coll);
                    }));
                }
            }
        }

        /// <inheritdoc />
        public void AddResult(IDisplayResult result, int index = -1)
        {
            // A column is added only when IndexOf finds none, so results that are not
            // DefaultResult are always added. An index of -1 appends; any other index inserts at
            // that position in the column list and in every row, keeping them aligned. Columns
            // added here are not subscribed to ColumnModified.
            if(IndexOf(result) == -1)
            {
                NullResult nr = new NullResult();
                if (index == -1)
                {
                    _resultCollection.AddResult(result);
                    _testRecordsResultCollections.ForEach(p => { p.AddResult(nr); });
                }
                else
                {
                    _resultCollection.Insert(index, result);
                    _testRecordsResultCollections.ForEach(p => { p.Insert(index, nr); });
                }
            }
        }

        /// <inheritdoc />
        public void UpdateResults(TestRecord record, params IDisplayResult[] results)
        {
            // Serializes UpdateResults callers, so two of them cannot both miss the same column
            // and each add it.
            lock (_syncObject)
            {
                // Rows are matched by TestID, not by record instance. Results for a record with no
                // row are dropped.
                if (_testRecordsResultCollections.FirstOrDefault(p => p.TestRecord.TestID == record.TestID) != null)
                {
                    foreach (var calcResult in results)
                    {
                        var foundIndex = this.IndexOf(calcResult);

                        if (foundIndex == -1)
                        {
                            NullResult nr = new NullResult();
                            this._resultCollection.AddResult(calcResult);
                            // Removing the handler first leaves exactly one subscription even if
                            // this config was subscribed before.
                            calcResult.ColumnConfig.ColumnModified -= ColumnConfigColumnModified;
                            calcResult.ColumnConfig.ColumnModified += ColumnConfigColumnModified;
                            _testRecordsResultCollections.ForEach(p => { p.AddResult(nr); });
                            // The new column was appended, so its index is Count - 1.
                            foundIndex = _resultCollection.Count - 1;
                        }
                        var coll = _testRecordsResultCollections.FirstOrDefault(p => p.TestRecord.TestID == record.TestID);
                        if (coll != null)
                        {
                            // The cell write runs synchronously on the dispatcher while the lock
                            // is still held.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                coll[foundIndex] = calcResult;
                            });
                        }

                        if (calcResult is CalculatedResult cResult)
                        {

                            // A CalculatedResult then takes the existing column's display unit,
                            // precision and limit, with null as the old value. The config of that
                            // column must be a ResultValueConfig here.
                            var column = _resultCollection[foundIndex].ColumnConfig as ResultValueConfig;
                            cResult.ChangeUnit(null, column.DisplayUnit);
                            cResult.ChangePrecision(null, column.Precision);
                            cResult.ChangeLimit(null, column.Limit);
                        }


                    }
                }
            }
        }

        /// <inheritdoc />
        public void RemoveResult(IDisplayResult result, EResultApply applyTo = EResultApply.All, TestRecord record = null)
        {
            // Finds the column with the list's own IndexOf on the given result, not by
            // ColumnConfig. Current, Previous and Following replace cells with NullResult and keep
            // the column; All removes the column from every row and from the column list.
            int foundIndex = _resultCollection.IndexOf(result);
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (foundIndex != -1)
                {
                    switch (applyTo)
                    {
                        case EResultApply.Current:
                            // Row position is taken as TestID - 1, so these cases need a non-null
                            // record and rows stored in TestID order starting at 1. For TestID 3,
                            // Current clears row 2, Previous clears rows 0 and 1, and Following
                            // clears rows 3 onward.
                            this._testRecordsResultCollections[record.TestID - 1][foundIndex] = new NullResult();
                            break;
                        case EResultApply.Previous:
                            for (int i = 1; i < record.TestID; i++)
                            {
                                this._testRecordsResultCollections[i - 1][foundIndex] = new NullResult();
                            }
                            break;
                        case EResultApply.Following:
                            for (int i = record.TestID; i < this._testRecordsResultCollections.Count; i++)
                            {
                                this._testRecordsResultCollections[i][foundIndex] = new NullResult();
                            }
                            break;
                        case EResultApply.All:
                            this._testRecordsResultCollections.ForEach(p => p.RemoveAt(foundIndex));
                            this._resultCollection.RemoveAt(foundIndex);
                            break;
                    }
                }
            });
        }

        /// <inheritdoc />
        public DisplayResultCollection GetTestResults(TestRecord record)
        {
            // Matches by record instance, unlike UpdateResults, which matches by TestID.
            if (record != null)
                return _testRecordsResultCollections.FirstOrDefault(p => p.TestRecord == record);
            return null;
        }

        /// <inheritdoc />
        public void Clear(EResultType resultType)
        {
        }

        /// <inheritdoc />
        public void ClearAll()
        {
            // Each row is emptied before the row list is cleared, so code still holding a row
            // reference sees it empty.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _resultCollection.Clear();
                foreach (var coll in _testRecordsResultCollections)
                {
                    coll.Clear();
                }
                _testRecordsResultCollections.Clear();
            });
        }

        /// <summary>
        /// Removes all results from the specified test record
        /// </summary>
        /// <param name="record">Test record to remove results from</param>
        public void RemoveTestRecordEntry(TestRecord record)
        {
            var coll = _testRecordsResultCollections.FirstOrDefault(p => p.TestRecord == record);
            if(coll != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                        coll.Clear();
                        _testRecordsResultCollections.Remove(coll);
                });
            }
        }

        /// <inheritdoc />
        public double GetMinimumValue(int resultIndex)
        {
            // Takes the cell at resultIndex from every row. Cells whose ResultValueType is not
            // Double count as 0, so the minimum is never above 0 when such a cell exists. With no
            // rows, Min throws.
            return this._testRecordsResultCollections.Select(p => p[resultIndex]).Min(p => p.ResultValueType == System.TypeCode.Double ? Convert.ToDouble(p.ResultValue) : 0);
        }

        /// <inheritdoc />
        public double GetMaximumValue(int resultIndex)
        {
            // As in GetMinimumValue, non-Double cells count as 0, so the maximum is never below 0
            // when such a cell exists, and no rows throws.
            return this._testRecordsResultCollections.Select(p => p[resultIndex]).Max(p => p.ResultValueType == System.TypeCode.Double ? Convert.ToDouble(p.ResultValue) : 0);
        }

        /// <summary>
        /// With no rows given, writes the whole table through ToString; otherwise writes the header
        /// followed by only the given rows. Any exception is logged and reported as false.
        /// </summary>
        public bool ExportToCSV(string fileName, params DisplayResultCollection[] rows)
        {
            bool result = true;
            try
            {
                if (rows == null || rows.Length == 0)
                    File.WriteAllText(fileName, this.ToString());
                else
                {
                    // The separator is the current culture's list separator, which is ',' in en-US
                    // but ';' in many European cultures.
                    string separator = new CultureInfo(CultureInfo.CurrentCulture.ToString()).TextInfo.ListSeparator;
                    string header = string.Join(separator, this._resultCollection.Select(p =>
                    {
                        string tmp = p.ColumnConfig.GivenName;
                        if (p.ColumnConfig is ResultValueConfig)
                            tmp = string.Format("{0} {{{1}}}", tmp, ((ResultValueConfig)p.ColumnConfig).Unit);
                        return tmp;
                    })) + Environment.NewLine;
                    string data = string.Empty;
                    for (int i = 0; i < rows.Count(); i++)
                    {
                        data += string.Join(separator, rows[i].Select(p => p.ToString()));
                        data += Environment.NewLine;
                    }

                    File.WriteAllText(fileName, header + data);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "ExportToCSV");
                result = false;
            }
            return result;
        }

        public override string ToString()
        {
            // Same header and separator as ExportToCSV, followed by one line per row, for every
            // row.
            string separator = new CultureInfo(CultureInfo.CurrentCulture.ToString()).TextInfo.ListSeparator;
            string header = string.Join(separator, this._resultCollection.Select(p =>
             {
                 string tmp = p.ColumnConfig.GivenName;
                 if (p.ColumnConfig is ResultValueConfig)
                     tmp = string.Format("{0} {{{1}}}", tmp, ((ResultValueConfig)p.ColumnConfig).Unit);
                 return tmp;
             })) + Environment.NewLine;
            string data = string.Empty;
            for (int i = 0; i < this._testRecordsResultCollections.Count; i++)
            {
                data += string.Join(separator, this._testRecordsResultCollections[i].Select(p => p.ToString()));
                data += Environment.NewLine;
            }
            return header + data;
        }

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            // A null argument sorts this instance after it. A non-null object of another type
            // leaves other null, and the column list is compared against null.
            var other = obj as CalculatedResultManager;
            if (obj == null)
                return 1;

            return _resultCollection.CompareTo(other?.ResultCollection);
        }
    }
}
