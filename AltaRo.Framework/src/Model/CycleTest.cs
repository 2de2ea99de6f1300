/*
 * Cycle test that runs in the positive direction; each new setup pairs a fresh Df3Test over the
 * given data sources with cycle setup parameters.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;

namespace AltaRo.Framework.Model;

public class CycleTest : Test
{
    protected override ITestSetup NewTestSetup(DataSourceDescriptor[] dataSources)
    {
        var setupParams = new CycleTestSetupParams(new Df3Test(dataSources), dataSources);
        return new TestSetup(TestInfo, setupParams);
    }

    public CycleTest(ITestInfo testInfo)
        : base(testInfo, EDirection.Positive)
    {
    }
}
