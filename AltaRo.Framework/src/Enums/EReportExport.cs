/*
 * Report export formats, each with a Description text in file-dialog filter form: a label, a pipe,
 * then a wildcard pattern.
 */
using System.ComponentModel;

namespace AltaRo.Framework.Enums
{
    public enum EReportExport
    {
        /// <summary>
        /// The text splits at the pipe into the label "Pdf (*.pdf)" and the pattern "*.pdf"; the
        /// other members follow the same shape.
        /// </summary>
        [Description(@"Pdf (*.pdf)|*.pdf")]
        PDF,

        [Description(@"Microsoft Word 2007 Document (*.docx)|*.docx")]
        DOCX,

        [Description(@"RTF format (*.rtf)|*.rtf")]
        RTF,

        [Description(@"Image format (*.png)|*.png")]
        Image,

        [Description(@"CSV format (*.csv)|*.csv")]
        CSV,

        [Description(@"Text format (*.txt)|*.txt")]
        Text,

        [Description(@"Microsoft Excel 2003 (*.xls)|*.xls")]
        XLS,

        [Description(@"Microsoft Excel 2007 (*.xlsx)|*.xlsx")]
        XLSX,

        [Description(@"HTML foramt (*.html)|*.html")]
        HTML,

        [Description(@"MHT foramt (*.mht)|*.mht")]
        MHT
    }
}
