// Stand-in for the DevExpress report wizard and data source wizard customization contracts
// (DevExpress reporting and data access): the service interfaces an application implements, and
// the settings it edits, resolved from an IntegrityContainer. The stand-in has no designer that
// runs the wizards.
using System.Collections.Generic;
using DevExpress.DataAccess.Wizard.Model;
using DevExpress.Utils.IoC;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Wizards;

namespace DevExpress.DataAccess.Wizard.Model
{
    public interface IDataSourceModel
    {
    }

    public enum DataSourceType
    {
        Excel,
        Object,
        Entity,
        Federation,
        Json,
        XPObject
    }
}

namespace DevExpress.DataAccess.Wizard.Services
{
    /// <summary>The data source types a wizard offers; all of them to begin with.</summary>
    public class DataSourceTypes : HashSet<DataSourceType>
    {
        public DataSourceTypes() : base((DataSourceType[])Enum.GetValues(typeof(DataSourceType)))
        {
        }
    }
}

namespace DevExpress.XtraReports.Wizards
{
    public enum ReportType
    {
        Template
    }

    public class XtraReportModel
    {
    }

    /// <summary>The report types the wizard offers; all of them to begin with.</summary>
    public class ReportWizardSettings
    {
        public IEnumerable<ReportType> ReportTypes { get; } = new List<ReportType>((ReportType[])Enum.GetValues(typeof(ReportType)));
    }
}

namespace DevExpress.Xpf.DataAccess.DataSourceWizard
{
    public class DataSourceWizardCustomizationModel
    {
    }

    public interface IDataSourceWizardCustomizationService
    {
        void CustomizeDataSourceWizard(DataSourceWizardCustomizationModel customization, ViewModelSourceIntegrityContainer container);
        bool TryCreateDataSource(IDataSourceModel model, out object dataSource, out string dataMember);
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner.ReportWizard
{
    using DevExpress.Xpf.DataAccess.DataSourceWizard;

    public class ReportWizardCustomizationModel
    {
    }

    public interface IWizardCustomizationService : IDataSourceWizardCustomizationService
    {
        void CustomizeReportWizard(ReportWizardCustomizationModel customization, ViewModelSourceIntegrityContainer container);
        bool TryCreateReport(XtraReportModel model, out XtraReport report);
    }
}
