/*
 * Checks a data source against the test's constraints and derives calculated data sources from the
 * primary ones.
 */
using RALMEFEN.Test.Common;

namespace RALMEFEN.ResultManager
{
    public interface ITestConstraintData
    {
        void VerifyDataSource(DataSourceDescriptor dataSource);

        DataSourceDescriptor[] GetCalculatedDataSources(DataSourceDescriptor[] primaryDataSources);
    }
}
