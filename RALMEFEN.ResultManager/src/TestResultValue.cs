/*
 * Adds the id of the test a result value belongs to, otherwise storing the same data as
 * ResultValue.
 */
using RALMEFEN.Test.Common;
using System;
using System.Xml.Serialization;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    public class TestResultValue : ResultValue
    {
        public int TestId { get; set; }

        public TestResultValue(Guid id, string resultName, int testId, DataSourceCalculationItem value)
            : base(id, resultName, value)
        {
            TestId = testId;
        }
    }
}
