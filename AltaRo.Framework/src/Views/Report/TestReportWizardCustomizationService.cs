/*
 * Narrows the choices the DevExpress report wizard and data source wizard offer, through their
 * customization hooks. Both wizard hooks call CustomizeDataSourceTypes, which removes data source
 * kinds from the set resolved from the container. The report wizard hook also removes the template
 * report type first. The two TryCreate methods set their outputs to null and return false.
 */
using System.Collections.Generic;
using DevExpress.DataAccess.Wizard.Model;
using DevExpress.DataAccess.Wizard.Services;
using DevExpress.Utils.IoC;
using DevExpress.Xpf.DataAccess.DataSourceWizard;
using DevExpress.Xpf.Reports.UserDesigner.ReportWizard;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Wizards;

namespace AltaRo.Framework.Views.Report
{
    public class TestReportWizardCustomizationService : IWizardCustomizationService, IDataSourceWizardCustomizationService
    {
        void IDataSourceWizardCustomizationService.CustomizeDataSourceWizard(DataSourceWizardCustomizationModel customization, ViewModelSourceIntegrityContainer container) => CustomizeDataSourceTypes(container);

        void IWizardCustomizationService.CustomizeReportWizard(ReportWizardCustomizationModel customization, ViewModelSourceIntegrityContainer container)
        {
            CustomizeReportTemplate(container);
            CustomizeDataSourceTypes(container);
        }

        bool IDataSourceWizardCustomizationService.TryCreateDataSource(IDataSourceModel model, out object dataSource, out string dataMember)
        {
            dataSource = null;
            dataMember = null;
            return false;
        }

        bool IWizardCustomizationService.TryCreateReport(XtraReportModel model, out XtraReport report)
        {
            report = null;
            return false;
        }

        private static void CustomizeReportTemplate(IntegrityContainer container)
        {
            ReportWizardSettings resolve = container.Resolve<ReportWizardSettings>();
            ((List<ReportType>)resolve.ReportTypes).Remove(ReportType.Template);
        }

        private static void CustomizeDataSourceTypes(IntegrityContainer container)
        {
            HashSet<DataSourceType> resolve = container.Resolve<DataSourceTypes>();
            // HashSet.Remove returns false without error when a kind is already absent, so a
            // repeated call leaves the set unchanged.
            resolve.Remove(DataSourceType.Excel);
            resolve.Remove(DataSourceType.Object);
            resolve.Remove(DataSourceType.Entity);
            resolve.Remove(DataSourceType.Federation);
            resolve.Remove(DataSourceType.Json);
            resolve.Remove(DataSourceType.XPObject);
        }
    }
}
