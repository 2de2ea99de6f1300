/*
 * Statistic kinds over results: extremes, mean, median, spread measures, and the mean plus or
 * minus three deviations.
 */
namespace AltaRo.Framework.Enums
{
    public enum EStatistic
    {
        Maximum,
        Minimum,
        Mean,
        Median,
        PopulationCOV,
        COV,
        PopulationStdDev,
        StdDev,
        MeanPlus3PopulationStdDev,
        MeanMinus3PopulationStdDev,
        MeanPlus3StdDev,
        MeanMinus3StdDev
    }
}
