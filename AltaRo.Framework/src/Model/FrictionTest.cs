/*
 * Friction test that runs in the negative direction. New setups get a Df3Test with FilterStage set
 * to 10. Results are fetched through ResultManager by test name and data sources.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using System.Data;

namespace AltaRo.Framework.Model;

public class FrictionTest : Test
{
    protected override ITestSetup NewTestSetup(DataSourceDescriptor[] dataSources)
    {
        var dt = new Df3Test(dataSources) { FilterStage = { Value = 10 } };
        var setupParams = new FrictionTestSetupParams(dt, dataSources);
        return new TestSetup(TestInfo, setupParams);
    }

    public override IForceResult[] GetResults()
    {
        return ResultManager.GetResults(TestInfo.Name, DataSources, "Peel");
    }

    public FrictionTest(ITestInfo testInfo)
        : base(testInfo, EDirection.Negative)
    {
    }

    /// <summary>
    /// Builds one friction setup for each stored row of TestID, each with its own Df3Test, and
    /// appends it to the existing collection.
    /// </summary>
    public override void LoadTestSetupParams(ForceTestDataSource forceTestDataSource, ITestInfo tInfo)
    {
        var tsps = forceTestDataSource.LoadTestSetupParams(TestID);
        foreach (DataRow p in tsps.Rows)
        {
            var df = new Df3Test(DataSources);
            TestSetupParams tsp = new FrictionTestSetupParams(df, DataSources);

            tsp.Load(p, forceTestDataSource);
            TestSetupParamsCollection.Add(tsp);
        }
    }
}
