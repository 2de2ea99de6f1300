using AltaRo.Framework.Enums;
using StandardUnits;
using System;
using System.Linq;

namespace AltaRo.Framework.Model;

/// <summary>
/// Torque test: it runs on a torque data source, where the other tests need a force one.
/// </summary>
public class TorqueTest : Test
{
    public TorqueTest(ITestInfo testInfo)
        : base(testInfo, EDirection.Positive)
    {
    }

    protected override void OnDataSourceValidation()
    {
        if (DataSources.FirstOrDefault(p => p.QuantityType == EQuantity.Torque) == null)
        {
            throw new MissingFieldException("Torque data source missing from the set of attached data sources");
        }
    }
}
