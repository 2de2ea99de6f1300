/*
 * Manages calculated results for one test. It holds a main result collection and one observable
 * collection per test record. Results can be added, updated, removed, cleared by type, and queried
 * for per-index extremes. Rows can be exported to CSV, and managers are comparable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    public interface ICalculatedResultManager : IComparable
    {
        Test Test { get; }

        DisplayResultCollection ResultCollection { get; }

        ObservableCollection<DisplayResultCollection> TestRecordsResultCollections { get; }

        int IndexOf(IDisplayResult result);


        void AddTestRecordEntry(TestRecord record, List<IDisplayResult> results);

        /// <summary>
        /// When the caller gives no position, the index is -1.
        /// </summary>
        void AddResult(IDisplayResult result, int index = -1);

        void UpdateResults(TestRecord record, params IDisplayResult[] results);

        /// <summary>
        /// With only a result given, removal applies to All and no particular record.
        /// </summary>
        void RemoveResult(IDisplayResult result, EResultApply applyTo = EResultApply.All, TestRecord record = null);

        DisplayResultCollection GetTestResults(TestRecord record);


        double GetMinimumValue(int resultIndex);

        double GetMaximumValue(int resultIndex);


        void Clear(EResultType resultType);

        void ClearAll();

        void RemoveTestRecordEntry(TestRecord record);


        bool ExportToCSV(string fileName, params DisplayResultCollection[] rows);
    }
}
