/*
 * Lists the outcomes a result validation or calculation can return, each with a fixed numeric
 * value. Several names share one value, so those names compare equal; for example None, Ok and
 * Success all hold 4.
 */
namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Outcome of validating or calculating a result.
    /// </summary>
    public enum EResultError
    {
        InvalidProperty = 0,
        MissingDependency = 1,
        UnexpectedDependency = 2,
        RequiresTestConstraint = 3,
        Success = 4,
        Cancelled = 5,
        MultipleDependantCalculations = 6,
        LessThanMin = 7,
        GreaterThanMax = 8,
        PropertyIsMandatory = 9,
        UnexpectedDataType = 10,
        DataNotPresent = 11,
        FailedToWriteResult = 12,
        ResultInProgress = 13,
        InternalCalculationError = 14,
        InvalidDBConnection = 15,
        FailedToOpenDB = 16,
        Failed = 17,
        QueryMaximumDataSetExceeded = 18,
        UnexpectedUnitType = 19,
        CannotGetUniqueCalculationForSpecifiedLimits = 20,
        ExpectedPointResult = 21,
        DataSetTooLarge = 22,
        DataPointValidation = 23,
        InvalidConfiguration = 24,
        InvalidCalculation = 25,
        NotSupported = 26,
        MissingEvents = 27,
        FunctionFailed = 28,
        /// <summary>
        /// These names share the value of MissingDependency. A switch statement therefore cannot
        /// have a separate case for each of them, because their case labels would repeat.
        /// </summary>
        BadOrMissingResults = MissingDependency,
        DependencyNotFound = MissingDependency,
        /// <summary>
        /// This refers to NoValue, which is declared further down; C# allows that, so ValueNotFound
        /// holds 33.
        /// </summary>
        ValueNotFound = NoValue,
        DependencyAliasError = 32,
        NoValue = 33,
        NotApplicable = 34,
        NoDependentResult = MissingDependency,
        // Other names the results give to success.
        None = Success,
        NoError = Success,
        OK = Success,
        Ok = Success,
    }
}
