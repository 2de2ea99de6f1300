/*
 * Groups the header text, footer text and logo file of a report with the page-number and common
 * flags. Copy gives a new object with new wrappers, while CopyFrom fills the existing wrappers so
 * that references to Header, Footer or Logo stay valid. Load fills the values from a database row.
 */
using AltaRo.Common;
using System;
using System.Data;
using System.IO;

namespace AltaRo.Framework.Model
{
    public class ReportHeaderFooterSetupParams : ICloneable, ICopyable<ReportHeaderFooterSetupParams>
    {
        public ReportData<string> Header { get; private set; }

        public ReportData<string> Footer { get; private set; }

        public bool IsPageNumberEnabled { get; set; }

        public ReportData<FileInfo> Logo { get; private set; }

        public bool IsCommon { get; set; }


        public ReportHeaderFooterSetupParams()
        {
            // Only the header starts as the default part. Page numbers and the common setting
            // start enabled.
            Header = new ReportData<string>() { IsDefault = true };
            Footer = new ReportData<string>() { IsDefault = false };
            Logo = new ReportData<FileInfo>() { IsDefault = false };
            IsPageNumberEnabled = true;
            IsCommon = true;
        }


        public ReportHeaderFooterSetupParams Copy()
        {
            return new ReportHeaderFooterSetupParams()
            {
                Header = Header.Copy(),
                Footer = Footer.Copy(),
                Logo = Logo.Copy(),
                IsPageNumberEnabled = IsPageNumberEnabled,
                IsCommon = IsCommon
            };
        }

        public void CopyFrom(ReportHeaderFooterSetupParams obj)
        {
            Header.CopyFrom(obj.Header);
            Footer.CopyFrom(obj.Footer);
            Logo.CopyFrom(obj.Logo);
            IsPageNumberEnabled = obj.IsPageNumberEnabled;
            IsCommon = obj.IsCommon;
        }

        public object Clone()
        {
            return this.Copy();
        }

        /// <summary>
        /// The row must have the columns Header, Footer, LogoPath and IsAllTestRecord. An empty
        /// LogoPath gives a null logo instead of a FileInfo for an empty path.
        /// </summary>
        internal void Load(DataRow dRow)
        {
            Header.Data = dRow["Header"].ToString();
            Footer.Data = dRow["Footer"].ToString();
            Logo.Data = dRow["LogoPath"].ToString() == string.Empty ? null : new FileInfo(dRow["LogoPath"].ToString());
            // Both flags come from the IsAllTestRecord column and are true only when it reads "1".
            IsPageNumberEnabled = dRow["IsAllTestRecord"].ToString() == "1";
            IsCommon = dRow["IsAllTestRecord"].ToString() == "1";
        }
    }
}
