using AltaRo.Framework.Enums;
using System;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Model class for holding export parameters for results
    /// </summary>
    public class DataExportSetupParams : ExportSetupParams
    {
        /// <summary>
        /// GET | SET: For Csv or Excel, sets the separator (Defaults : COMMA)
        /// </summary>
        public string Separator { get; set; }

        /// <summary>
        /// GET | SET: Flag indicating if auto export is enabled
        /// </summary>
		public bool IsAutoExport { get; set; }

        /// <summary>
        /// GET | SET: Flag indicating if results will be auto exported
        /// </summary>
        public bool IsAutoExportResults { get; set; }

        /// <summary>
        /// GET | SET: Flag indicating if statistics will be auto exported
        /// </summary>
        public bool IsAutoExportStatistics { get; set; }

        public DataExportSetupParams(Test test) : base(test)
        {
            // New tests default to CSV with a comma separator and all auto-export options off.
            Separator = ",";
            ExportType = EDataExport.Csv;
            IsAutoExport = false;
            IsAutoExportResults = false;
            IsAutoExportStatistics = false;
        }

        /// <inheritdoc cref="ExportSetupParams"/>
        protected override void OnExportTypeChanged(object newType)
        {
            // Switching to CSV always sets the separator back to a comma; other export types keep
            // the current separator.
            Separator = (EDataExport)newType == EDataExport.Csv ? "," : Separator;
            RaisePropertiesChanged(new [] { nameof(Separator) });
        }

        /// <inheritdoc cref="ExportSetupParams"/>
        internal override void Save(ForceTestDataSource forceTestDataSource)
        {
            forceTestDataSource.SaveDataExportSetup(this, Test.TestID);
        }

        /// <inheritdoc cref="ExportSetupParams"/>
        internal override void Load(ForceTestDataSource forceTestDataSource)
        {
            System.Data.DataTable dataTable  = forceTestDataSource.GetDataExportSetup(Test.TestID);
            // When no saved row exists, the defaults from the constructor stay in place.
            if (dataTable.Rows.Count > 0)
            {
                // If the stored type does not parse, TryParse gives the enum's default value, and
                // that value is still assigned.
                Enum.TryParse(dataTable.Rows[0]["ExportType"].ToString(), out EDataExport exportType);
                ExportType = exportType;
                // Flags are stored as text, and only the value "1" counts as true.
                IsAutoExport = dataTable.Rows[0]["AutoExport"].ToString() == "1";
                IsAutoExportResults = dataTable.Rows[0]["AutoExportResults"].ToString() == "1";
                IsAutoExportStatistics = dataTable.Rows[0]["AutoExportStatistics"].ToString() == "1";
                Separator = dataTable.Rows[0]["Separator"].ToString();
            }
        }
    }
}
