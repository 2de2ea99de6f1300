/*
 * A stored result value, keyed by result ID and unique name, whose value and reference point can
 * be updated together.
 */
using System;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    public interface IResultValue : IEntity
    {
        Guid ResultId { get; }

        string UniqueName { get; }

        DataSourceCalculationItem CalculatedValue { get; }

        void UpdateValue(Amount value, Amount referencePoint);
    }
}
