/*
 * Shared base for the friction results, providing the gram-force conversion factor and helpers
 * that search arrays of gauge readings. The results use MaxReadingIndex and SubArray to locate the
 * peak and take the readings after it. GetMinMaxIndeces splits the readings from a start index
 * into blocks of 1000 and runs PartitionTask on each block in its own task. The tasks add
 * alternating local maximum and minimum indexes to a shared ConcurrentBag, which is deduplicated
 * after all tasks finish. PartitionTask walks its block with GetMaxValueIndex and
 * GetMinValueIndex.
 */
using AltaRo.Common;
using RALMEFEN.ResultManager;
using System.Collections.Concurrent;
using System.Linq;

namespace ForceTestResults.FrictionResults
{
    public abstract class FrictionResultBase : ResultBase
    {
        /// <summary>
        /// Readings per partition; peaks are searched only inside one partition, so a rise that
        /// spans a boundary is split there.
        /// </summary>
        private const int _partitionLength = 1000;
        protected const double NewtonToGramFactor = 101.971620999988; // 1 N = 101.971620999988 gf


        protected FrictionResultBase(Guid id, String name, String shortName, String desc, CategoryList catg,
            ResultIdCollection dependencies, CalculationCollection calc, ITestParameterConstraints constraint, bool isPointResult, bool canShow = false, string[] eventNames = null)
            : base(id, name, shortName, desc, catg, dependencies,
                calc, constraint, isPointResult, canShow, eventNames)
        { }

      
        /// <summary>
        /// Gets the indexes of the alternating max and min peaks in the readings, starting at the given index.
        /// The readings are processed in partitions in parallel; the returned indexes are distinct but not ordered.
        /// Indexes are zero-based
        /// </summary>
        /// <param name="readings"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        protected int[] GetMinMaxIndeces(IGaugeReading[] readings, int startIndex)
        {
            ConcurrentBag<int> indexArray = new ConcurrentBag<int>();

            // Counts full partitions only; 2500 readings from index 0 give 2 blocks, [0,1000) and
            // [1000,2000), and the remaining 500 become [2000,2500) below.
            int peaksPartitionCount = Convert.ToInt32(Math.Floor((readings.Count() - startIndex)/(double)_partitionLength));

            List<System.Threading.Tasks.Task> parallelProceses = new List<System.Threading.Tasks.Task>();
            for (int i = 0; i < peaksPartitionCount; i++)
            {
                Tuple<int,int> range = new Tuple<int, int>(((_partitionLength*i) + startIndex),((i + 1)*_partitionLength) + startIndex);
                parallelProceses.Add(System.Threading.Tasks.Task.Factory.StartNew(() => PartitionTask(readings, indexArray, range)));
            }

            if( (readings.Count() - startIndex) % _partitionLength > 0)
            {
                Tuple<int, int> range = new Tuple<int, int>((peaksPartitionCount* _partitionLength) + startIndex, readings.Count());
                parallelProceses.Add(System.Threading.Tasks.Task.Factory.StartNew(() => PartitionTask(readings, indexArray, range)));
            }

            //Wait for the partition tasks to complete
            System.Threading.Tasks.Task.WaitAll(parallelProceses.ToArray());

            // Duplicates can occur; for instance, when the reading after a maximum is higher,
            // GetMinValueIndex returns the maximum's own index.
            return indexArray.Distinct().ToArray();
        }

        protected void PartitionTask(IGaugeReading[] readings, ConcurrentBag<int> indexArray, Tuple<int,int> range)
        {
            try
            {
                // The loop has no increment clause; each pass restarts one past the minimum just
                // found, or one past the maximum when that maximum reached the block end.
                for (int index = range.Item1; index < range.Item2;)
                {
                    int peakMaxIndex = GetMaxValueIndex(readings, index, range.Item2- 1);
                    indexArray.Add(peakMaxIndex);

                    if (peakMaxIndex < (range.Item2 - 1))
                    {
                        int peakMinIndex = GetMinValueIndex(readings, peakMaxIndex, range.Item2 - 1);
                        indexArray.Add(peakMinIndex);
                        index = peakMinIndex;
                        index++;
                        continue;
                    }

                    index = peakMaxIndex;
                    index++;
                }
            }
            catch (Exception ee)
            {
                // Exceptions are logged and not rethrown, so indexes added before a failure stay
                // in the bag and WaitAll sees no error.
                _logger.Error("Error while Calculating Min and Max Peaks {0}",ee.Message);
            }
        }

        protected int MaxReadingIndex(IGaugeReading[] readings)
        {
            // LINQ Max on reference types skips nulls and returns null for an empty array, which
            // leads to -1. IndexOf returns the first element equal to that maximum.
            IGaugeReading max = readings.Max();
            if (max != null)
            {
                return Array.IndexOf(readings, max);
            }
            return -1;
        }

        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            try
            {
                // Returns null when index is past the end or length is not positive. It also
                // returns null when Array.Copy throws because index plus length runs past the
                // array.
                if (index < data.Count() && length > 0)
                {
                    T[] result = new T[length];
                    Array.Copy(data, index, result, 0, length);
                    return result;
                } 
            }
            catch (Exception ee)
            {
                _logger.Debug("Error while getting SubArray for data with index:{0} and length:{1}--{2}", index, length, ee);
            }
            return null;
        }


        public static int GetMaxValueIndex(IGaugeReading[] readings, int initialIndex, int cutOffIndex)
        {
            if (initialIndex >= cutOffIndex)
            {
                return initialIndex;
            }
            // Climbs while loads do not decrease; a null Load makes the lifted comparison false
            // and ends the climb. For loads [1,3,5,4] from index 0 with cutoff 3, the climb stops
            // when 5 is compared with 4, and 2 is returned.
            while (readings[initialIndex].Load <= readings[++initialIndex].Load)
            {
                if (cutOffIndex == initialIndex)
                {
                    return initialIndex;
                }
            }
            return initialIndex - 1;
        }

        public static int GetMinValueIndex(IGaugeReading[] readings, int initialIndex, int cutOffIndex)
        {
            if (initialIndex >= cutOffIndex)
            {
                return initialIndex;
            }
            // Mirrors the maximum search: it descends while loads do not increase and returns the
            // last index of the descent, or cutoffIndex when the descent reaches it.
            while (readings[initialIndex].Load >= readings[++initialIndex].Load)
            {
                if (cutOffIndex == initialIndex)
                {
                    return initialIndex;
                }
            }

            return initialIndex - 1;
        }

    }

}
