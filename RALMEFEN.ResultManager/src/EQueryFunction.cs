namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Functions that can be applied by a result query.
    /// </summary>
    public enum EQueryFunction
    {
        Count = 0,
        Min = 1,
        Max = 2,
        Avg = 3,
        Sum = 4,
        Detector = 5,
        First = 6,
        Last = 7,
        FirstCycle = 8,
        LastCycle = 9,
        CompleteFirstCycle = 10,
        CompleteLastCycle = 11,
        AbsMax = 12,
        LastMinimum = 13,
        NormalizedArea = 14,
        // Names the results use for the same functions.
        Average = Avg,
        AVG = Avg,
        Maximum = Max,
        Minimum = Min,
        AbsoluteMaximum = AbsMax,
        FirstMaximum = FirstCycle,
        LastMaximum = LastCycle,
        MaximumByThreshold = Detector,
        AtStart = First,
        AtEnd = Last,
        ValueAtEnd = Last,
    }
}
