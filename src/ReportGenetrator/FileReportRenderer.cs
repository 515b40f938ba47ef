/*
 * Base for renderers that write a report to a file. It keeps the output file name and, through
 * NewByFormat, maps an export format key to the renderer that writes it. TemplatePath is static,
 * so one template folder is shared by every renderer.
 */
using System;

namespace ReportGenetrator
{
    /// <summary>
    /// Визуализатор отчета в файл.
    /// </summary>
    public abstract class FileReportRenderer : ReportRenderer
    {
        /// <summary>
        /// Папка файлов шаблонов (Excel, HTML), с разделителем в конце.
        /// </summary>
        public static string TemplatePath = null;

        /// <summary>
        /// Файл, в который выводится отчет.
        /// </summary>
        protected string FileName { get; set; }

        protected FileReportRenderer(CustomReport report, string fileName)
            : base(report)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Имя файла, которое формат предлагает для отчета.
        /// </summary>
        public virtual string OverrideFriendlyFileName(CustomReport report)
        {
            // Derived formats may override this; the base returns the report's own friendly name.
            return report.FriendlyFileName;
        }

        /// <summary>
        /// Визуализатор для формата экспорта (ключи CustomReport.ExportFormatType и "xls").
        /// </summary>
        public static ReportRenderer NewByFormat(string format, CustomReport report, string fileName)
        {
            // The key is lowercased before matching, so only lowercase case labels can match. A
            // null format becomes empty and falls through to the NotSupportedException.
            switch ((format ?? string.Empty).ToLowerInvariant())
            {
                // "xls" shares the Excel renderer with XLSX and XLSM.
                case "xls":
                case CustomReport.ExportFormatType.KEY_XLSX:
                case CustomReport.ExportFormatType.KEY_XLSM:
                    return new ExcelReportRenderer(report, fileName);
                case CustomReport.ExportFormatType.KEY_DBF:
                    return new TextReportRenderer(report, fileName, TextReportRenderer.DataFormat.DBF);
                case CustomReport.ExportFormatType.KEY_CSV:
                    return new TextReportRenderer(report, fileName, TextReportRenderer.DataFormat.CSV);
                case CustomReport.ExportFormatType.KEY_ASQ:
                    return new TextReportRenderer(report, fileName, TextReportRenderer.DataFormat.ASQ);
                case CustomReport.ExportFormatType.KEY_KVARTIRA_PRO:
                    return new XmlReportRenderer(report, fileName, XmlReportRenderer.DataFormat.XML);
                case CustomReport.ExportFormatType.KEY_HTML:
                    return new HtmlFileReportRenderer(report, fileName);
                default:
                    // The message shows the unmatched format as passed, before lowercasing.
                    throw new NotSupportedException(Properties.Resources.MsgExportIsNotSupported + ": " + format);
            }
        }
    }
}
