/*
 * StatisticsItem holds one statistic value with its result column config. It also keeps a display
 * value converted to the column's display unit and recomputes it when the column's unit changes.
 * StatisticsData maps each statistic kind to an array with one item per calculated-result column
 * and adds the run counters. It serializes those counters together with the dictionary entries and
 * can render the table as separator-joined lines.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    [Serializable]
    public class StatisticsItem : ExtendedViewModelBase
    {
		public TypedUnits.Amount Value { get; private set; }

        public TypedUnits.Amount FormattedValue { get; private set; }

        public bool IsPercentage { get; private set; }

        /// <summary>
        /// Falls back to 2 decimals when the column config has no quantity info.
        /// </summary>
        public int DecimalPoints => ResultConfig.QuantityInfo?.NoOfDecimals ?? 2;

        public ResultValueConfig ResultConfig { get; private set; }

        private void ResultConfig_ColumnModified(object sender, ResultPropertyEventArgs e)
        {
            // Only a unit change recomputes the display value, but any column change raises
            // notifications for Value and DecimalPoints.
            if (e.PropertyChange?.FirstOrDefault(p => p.ResultProperty == ResultPropertyChanged.EResultProperty.Unit) != null)
            {
                UpdateFormattedValue();
			}
			RaisePropertiesChanged("Value");
            RaisePropertiesChanged("DecimalPoints");
        }

		/// <summary>
		/// resultConfig must be non-null, and the item subscribes to its changes. A NaN value is
		/// never flagged as a percentage, even when asked.
		/// </summary>
		public StatisticsItem(Amount value, ResultValueConfig resultConfig, bool isPercentage = false)
        {
            ResultConfig = resultConfig;
            Value = value;
            IsPercentage = !double.IsNaN(value.Value) & isPercentage;
            resultConfig.ColumnModified += ResultConfig_ColumnModified;
            UpdateFormattedValue();
        }

		private void UpdateFormattedValue()
		{
			// Percentages and columns without a display unit keep the raw value. Otherwise the
			// number is read in the column's unit and converted to the display unit.
			var _value = IsPercentage || string.IsNullOrEmpty(ResultConfig.DisplayUnit) ? Value : new Amount(Value.Value, ResultConfig.Unit).ConvertedTo(ResultConfig.DisplayUnit);
            // A unitless value stays unitless but keeps the converted number.
            FormattedValue = Value.Unit == TypedUnits.Unit.None ? new TypedUnits.Amount(_value.Value, TypedUnits.Unit.None) : _value;
            RaisePropertiesChanged("FormattedValue");
        }

        /// <summary>
        /// Tags a plain number with the column's unit.
        /// </summary>
        public StatisticsItem(double value, ResultValueConfig resultConfig, bool isPercentage = false) : this(new Amount(value, resultConfig.Unit), resultConfig, isPercentage)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var itemObj = obj as StatisticsItem;
            if (itemObj == null)
                return false;
            else
            {
                // Two items are equal when their columns match by calculation ID, unique name and
                // given name and their values compare equal.
                return ResultConfig.CalculationID == itemObj.ResultConfig.CalculationID &&
                    ResultConfig.UniqueName == itemObj.ResultConfig.UniqueName &&
                    ResultConfig.GivenName == itemObj.ResultConfig.GivenName &&
                    this.Value == itemObj.Value;
            }
        }

        public bool Equals(StatisticsItem p)
        {
            if ((object)p == null)
                return false;

            return (this.Equals((object)p));
        }

        public override int GetHashCode()
        {
            // Adds the calculation ID's hash, the unique name's length and the value truncated to
            // an integer. For example, 12.7 contributes 12.
            return ResultConfig.CalculationID.GetHashCode() +
                ResultConfig.UniqueName.Length +
                    (int)Value.Value;
        }

    }

    [Serializable]
    public class StatisticsData : Dictionary<EStatistic, StatisticsItem[]>, IStringSetConvertible
    {
        /// <summary>
        /// Reads the four counters under the same names that GetObjectData writes, so those names
        /// must stay in sync.
        /// </summary>
        protected StatisticsData(SerializationInfo info, StreamingContext context)
		: base(info, context)
        {
            TotalRuns = info.GetInt32("TotalRuns");
            RowsPassed = info.GetInt32("RowsPassed");
            RowsFailed = info.GetInt32("RowsFailed");
            NoRunTests = info.GetInt32("NoRunTests");
        }

        public StatisticsData()
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TotalRuns", TotalRuns);
            info.AddValue("RowsPassed", RowsPassed);
            info.AddValue("RowsFailed", RowsFailed);
            info.AddValue("NoRunTests", NoRunTests);
        }

        /// <summary>
        /// Setters are internal, and StatisticManager fills them from the filtered records.
        /// </summary>
        public int TotalRuns { get; internal set; }
        public int RowsPassed { get; internal set; }
        public int RowsFailed { get; internal set; }
        public int NoRunTests { get; internal set; }

        /// <summary>
        /// Needs at least one entry. The first line is a separator followed by the localized names
        /// of the keys. Each further line holds one column's given name and then the display value
        /// of every statistic in key order, for example ";Max;Min" followed by "Name;12.5;3.1".
        /// </summary>
        public string[] ToString(string separator, CultureInfo cultureInfo)
        {
            var outputString = new List<string>();

            outputString.Add(separator + string.Join(separator,
                this.Keys.Select(p => LanguageManagerBase.GetLocalizedString(string.Format("LOCMain_{0}", p))).ToArray()));

            for (int i = 0; i < this.Values.ElementAt<StatisticsItem[]>(0).Count(); i++)
            {
                outputString.Add(this.Values.ElementAt<StatisticsItem[]>(0)[i].ResultConfig.GivenName +
                                 separator +
                                 string.Join(separator, this.Values.Select(p => p[i].FormattedValue.Value.ToString(cultureInfo))));
            }

            return outputString.ToArray();
        }
    }
}
