/*
 * Declares a configurable result: its calculations, properties, optional dependency, validation
 * and calculation over a limited range of test data.
 */
using RALMEFEN.Test.Common;
using System;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// A configurable result that can be calculated from test data.
    /// </summary>
    public interface IResult : IResultMetadata
    {
        CalculationCollection Calculations { get; }
        IResult Dependency { get; set; }
        PropertiesCollection Properties { get; }
        object Tag { get; set; }
        object[] CalculationNameParams { get; }
        bool CanShowOnGraph { get; }

        /// <summary>
        /// ResultSimpleAlias writes to the source when retValues is null and fills retValues
        /// otherwise.
        /// </summary>
        EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null);
        ResultErrorsCollection Validate();
        string GetUniqueName(Guid calculationId);
    }
}
