/*
 * Holds the report export settings of one test: the available reports, the selected report and
 * whether a custom template replaces the default one. Export starts as PDF with the default
 * template. Save and Load move the template settings through the force test data source, keyed by
 * the test's ID.
 */
using AltaRo.Framework.Enums;
using DevExpress.XtraReports;
using System.Collections.Generic;
using System.Data;

namespace AltaRo.Framework.Model
{
    [System.Serializable]
	public class ReportSetupParams : ExportSetupParams
	{
        private bool _useDefaultTemplate;
        private string _customReportTemplate;
        private IReport _selectedReport;

        /// <summary>
        /// The setter is internal, so the list is filled within this assembly.
        /// </summary>
        public List<IReport> Reports { get; internal set; }

        public IReport SelectedReport
        {
            get { return _selectedReport; }
            set
            {
                _selectedReport = value;
                RaisePropertiesChanged("SelectedReport");
            }
        }
        
        public string CustomReportTemplate
        {
            get { return _customReportTemplate; }
            set
            {
                _customReportTemplate = value;
                RaisePropertiesChanged("CustomReportTemplate");
            }
        }

        public bool UseDefaultTemplate
        {
            get { return _useDefaultTemplate; }
            set
            {
                _useDefaultTemplate = value;
                RaisePropertiesChanged("UseDefaultTemplate");
            }
        }


		/// <summary>
		/// Sets the field directly, so no change notification is raised while the object is built.
		/// </summary>
		public ReportSetupParams(Test test)
			: base(test)
		{
			ExportType = EReportExport.PDF;
			_useDefaultTemplate = true;
		}

        internal override void Save(ForceTestDataSource forceTestDataSource)
        {
            // Clears the stored report setup of this test before writing the current one.
            forceTestDataSource.DeleteReportSetup(Test.TestID);
            forceTestDataSource.SaveReportSetup(this, Test.TestID);
        }

        /// <summary>
        /// Without stored rows the current values stay as they are. Otherwise only the first row is
        /// read, and "1" means the default template is used.
        /// </summary>
        internal override void Load(ForceTestDataSource forceTestDataSource)
        {
            DataTable tReportSetup = forceTestDataSource.GetReportSetup(Test.TestID);
            if (tReportSetup.Rows.Count > 0)
            {
                UseDefaultTemplate = tReportSetup.Rows[0]["UseDefaultTemplate"].ToString() == "1";
                CustomReportTemplate = tReportSetup.Rows[0]["CustomReportTemplate"].ToString();
            }
        }
	}
}
