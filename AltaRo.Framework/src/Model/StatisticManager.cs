/*
 * Computes statistics over the calculated results of a test's records. Calculate keeps the
 * selected records that are not ignored, counts passed, failed and no-run records, and makes one
 * array per statistic kind with a slot for each calculated-result column. For each such column it
 * drops missing and NaN values and sorts the rest. It then works out maximum, minimum, mean and
 * median, and after that the spread values that need the stored mean. A column without usable
 * values gets NaN in every slot.
 */
using System;
using AltaRo.Framework.Enums;
using ForceTestResults;
using AltaRo.Common;
using TypedUnits;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace AltaRo.Framework.Model
{
	public class StatisticManager
	{
        #region Static Fields

        /// <summary>
        /// Static Reference Logger 
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

		#region Public Methods

		/// <summary>
		/// Returns an empty StatisticsData, with no keys and zero counters, when no records are
		/// selected or none remain after filtering.
		/// </summary>
		public StatisticsData Calculate(ICalculatedResultManager calcResultManager,
			List<TestRecord>  selectedTestRecords = null)
		{
			// This count sets the length of every statistic array.
			int type7Count = calcResultManager.ResultCollection.Count(p => p.ResultType == EResultType.CalculatedResult);

			Logger.Debug($"Statistic calculation initiated for {type7Count} results");
            
            var returnData = new StatisticsData();

            // A null selection means all records of the test. An empty list yields no statistics.
            var selectedTestResults = (selectedTestRecords ?? calcResultManager.Test.TestRecords.ToList());
            
            if (selectedTestResults.Any())
			{
				var calcResultCollection = calcResultManager.TestRecordsResultCollections.Where(
					                                           p => (!p.TestRecord.IsIgnored) && selectedTestResults.Contains(p.TestRecord))
				                                           .ToArray();

				if (calcResultCollection.Any())
				{
					//calculate passed,failed & invalid counters
					var runResults = calcResultCollection.Select(p => p.TestRecord).ToArray();
					UpdatePassFailStatus(returnData, runResults);

					//Creating containers .. start -------------------------
					for (int i = 0; i < Enum.GetValues(typeof(EStatistic)).Length; i++)
					{
						returnData.Add((EStatistic)i, new StatisticsItem[type7Count]);
					}
					//Creating containers .. end-----------------------------

					int type7Index = 0;
					for (int i = 0; i < calcResultManager.ResultCollection.Count; i++)
					{
						var staResult = calcResultManager.ResultCollection[i];
						// For example, result types [other, calculated, other, calculated] put
						// columns 1 and 3 into slots 0 and 1.
						if (staResult.ResultType == EResultType.CalculatedResult)
						{
							// Column i is indexed over every result, while type7Index counts only
							// the live-calculation ones. Missing and NaN values are dropped, so each
							// column may use a different number of records.
							var extractedVales = calcResultCollection.Where(resultCollection =>
							                                                 !double.IsNaN(
								                                                 Convert.ToDouble(resultCollection.ElementAt(i)
									                                                 .ResultValue ?? double.NaN)))
							                                         .Select(resultCollection => resultCollection.ElementAt(i))
							                                         .ToArray();
							// Missing values count as NaN, so a column where every record is NaN
							// or null gets default statistics.
							if (extractedVales.Any())
							{
								// CalculateSimple must run first, because CalculateAdvanced reads
								// the mean it stores.
								CalculateSimple(extractedVales, returnData, type7Index, staResult.ColumnConfig as ResultValueConfig);
								CalculateAdvanced(extractedVales, returnData, type7Index, staResult.ColumnConfig as ResultValueConfig);
							}
							else
							{
								SetDefaultStatistics(returnData, type7Index, staResult.ColumnConfig as ResultValueConfig);
							}
							type7Index++;
						}
					}

				}
			}

			Logger.Debug("Statistic calculations are completed");

			return returnData;
		}

        /// <summary>
        /// Does nothing when the statistics object is null. No-run records are counted apart from
        /// the pass and fail counts, so a record can appear in both.
        /// </summary>
        public void UpdatePassFailStatus(StatisticsData statisticsData, TestRecord[] runTestResults)
        {
            if (statisticsData != null)
            {
                statisticsData.TotalRuns = runTestResults.Count();
                Logger.Debug($"Total Test Runs: {statisticsData.TotalRuns}");
                statisticsData.RowsPassed = runTestResults.Count(p => p.TestResult == true);
                Logger.Debug($"Passed Test Runs: {statisticsData.RowsPassed}");
                statisticsData.RowsFailed = runTestResults.Count(p => p.TestResult == false);
                Logger.Debug($"Failed Test Runs: {statisticsData.RowsFailed}");
                statisticsData.NoRunTests = runTestResults.Count(p => p.IsValidRun == false);
                Logger.Debug($"No Run Tests: {statisticsData.NoRunTests}");
            }
        }
        #endregion

		#region Private Methods

		/// <summary>
		/// Fills every statistic kind for this slot with NaN in the column's unit.
		/// </summary>
		private void SetDefaultStatistics(StatisticsData statData, int resultIndex, ResultValueConfig valueConfig)
		{
			Logger.Debug("Begin - Settings defaults stats on " + valueConfig.UniqueName);

			for (int i = 0; i < Enum.GetValues(typeof(EStatistic)).Length; i++)
			{
				statData[(EStatistic)i][resultIndex] = new StatisticsItem(double.NaN, valueConfig);
			}

			Logger.Debug("End - - Settings defaults stats ...");
		}

		/// <summary>
		/// Sorts the caller's array in place, so the elements must be comparable. The maximum is
		/// taken from the last element, the minimum from the first and the median from the middle
		/// of this order.
		/// </summary>
		private void CalculateSimple(IDisplayResult[] calcResults, StatisticsData statData, int resultIndex,
			ResultValueConfig valueConfig)
		{
			Logger.Debug($"Begin - Simple Statistics for {valueConfig.UniqueName} results on {calcResults?.Count()} test records");

			Array.Sort(calcResults);

			statData[EStatistic.Maximum][resultIndex] = new StatisticsItem(
				Convert.ToDouble(calcResults[calcResults.Count() - 1].ResultValue), valueConfig);
			statData[EStatistic.Minimum][resultIndex] = new StatisticsItem(
				Convert.ToDouble(calcResults[0].ResultValue), valueConfig);
			statData[EStatistic.Mean][resultIndex] =
				new StatisticsItem(calcResults.Average(p => Convert.ToDouble(p.ResultValue)), valueConfig);
            statData[EStatistic.Median][resultIndex] =
	            new StatisticsItem((Amount)GetMedian(calcResults), valueConfig);

			Logger.Debug("Statistics calculation for simple results completed...");
		}

		/// <summary>
		/// Uses the mean already stored for this slot and the sum of squared deviations. The
		/// population deviation divides by n and the sample one by n-1. For 2, 4 and 6 the mean is
		/// 4 and the sum is 8, so the population value is sqrt(8/3) ≈ 1.633 and the sample value is
		/// sqrt(8/2) = 2. A single value gives 0/0, so the sample deviation and every value built
		/// on it is NaN.
		/// </summary>
		private void CalculateAdvanced(IDisplayResult[] calcResults, StatisticsData statData, int resultIndex,
			ResultValueConfig valueConfig)
        {
            Logger.Debug($"Begin - Advanced Statistics for {valueConfig.UniqueName} results on {calcResults?.Count()} test records");

            Amount meanValue = new Amount(statData[EStatistic.Mean][resultIndex].Value.Value, Unit.None);

            Amount deviationSquaredSum = (Amount)calcResults
					    .Select(p => Math.Pow(Convert.ToDouble(p.ResultValue) - meanValue.Value, 2)).Sum();

			Amount popuIntrResult = (Amount) Math.Sqrt(deviationSquaredSum.Value / calcResults.Count());
            statData[EStatistic.PopulationStdDev][resultIndex] = new StatisticsItem(popuIntrResult, valueConfig);


            Amount stdDevResult = (Amount)Math.Sqrt(deviationSquaredSum.Value / (calcResults.Count() - 1));
			statData[EStatistic.StdDev][resultIndex] = new StatisticsItem(stdDevResult, valueConfig);

            // Coefficients of variation are percentages and are marked as such. With the example
            // above the sample COV is 2 / 4 * 100 = 50.
            statData[EStatistic.COV][resultIndex] = new StatisticsItem((stdDevResult / meanValue) * 100, valueConfig, true);
            statData[EStatistic.PopulationCOV][resultIndex] = new StatisticsItem((popuIntrResult / meanValue) * 100, valueConfig, true);

            // Bounds three deviations either side of the mean. With mean 4 and population
            // deviation 1.633 they are about 8.9 and -0.9.
            statData[EStatistic.MeanPlus3PopulationStdDev][resultIndex] = new StatisticsItem((meanValue + (3 * popuIntrResult)), valueConfig);
            statData[EStatistic.MeanMinus3PopulationStdDev][resultIndex] = new StatisticsItem((meanValue - (3 * popuIntrResult)), valueConfig);

            statData[EStatistic.MeanPlus3StdDev][resultIndex] =
				new StatisticsItem((meanValue + (3 * stdDevResult)), valueConfig);
			statData[EStatistic.MeanMinus3StdDev][resultIndex] =
				new StatisticsItem((meanValue - (3 * stdDevResult)), valueConfig);

            Logger.Debug("Statistics calculation for advanced results are completed");
        }

		/// <summary>
		/// Expects a sorted array with at least one element. Five values give index 2. Four values
		/// average indices 1 and 2.
		/// </summary>
		public static double GetMedian(IDisplayResult[] results)
		{
			int numberCount = results.Length;

			int halfIndex = results.Length / 2;
			if ((numberCount % 2) == 0)
			{
				return (Convert.ToDouble(results[halfIndex].ResultValue) + Convert.ToDouble(results[halfIndex - 1].ResultValue)) / 2;
			}
			else
			{
				return Convert.ToDouble(results[halfIndex].ResultValue);
			}
		}

		#endregion
    }
}
