/*
 * Renders a report into one HTML file by filling a Mustache-style template parsed with Mustachio.
 * OnBeginRender reads and parses the template and seeds a dictionary with formula results, report
 * dates, the place name and month/year values. The row callbacks then gather each row's cells into
 * a fresh dictionary: ordinary rows go into the list stored under "счетчики", and the row with an
 * empty "Итог" cell is stored under "Итог". OnEndRender runs the parsed template on the dictionary
 * and writes the text in Windows-1251. OnBeginRender has to run first, because the row and end
 * callbacks use the dictionary and list it creates.
 */
using ReportGenetrator.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace ReportGenetrator
{
    public sealed class HtmlFileReportRenderer : FileReportRenderer
    {
        public enum DataFormat : int
        {
            HTML
        }
        private Func<IDictionary<string, Object>, string> generator;
        public string templateText;

        private Dictionary<string, Object> compiled;

        private List<Dictionary<string, Object>> data;
        private Dictionary<string, Object> total;
        private Dictionary<string, Object> bodyData;

        public static readonly string[] EmptyStyle = new string[0];

        private string TemplateFileName;

        private FileInfo checkFile;
        private DateTime dt1;
        private DateTime dt2;
        public readonly DataFormat Format;

        /// <summary>
        /// Fails at once if the report cannot be exported as text, so no render starts for an
        /// unsupported report.
        /// </summary>
        internal HtmlFileReportRenderer(CustomReport report, string filename)
            : base(report, filename)
        {
            FileName = filename;

            if (!report.SupportTextExport)
                throw new ArgumentException(Properties.Resources.MsgExportIsNotSupported);
            dt1 = report.StartDate;
            dt2 = report.EndDate;
        }
        /// <summary>
        /// Uses checkFile, which is only assigned in OnBeginRender, so this works only after a
        /// render has begun. The template name loses its extension, so "march.html" becomes
        /// "march", and it is formatted with the current time.
        /// </summary>
        private string OverrideHtmlFileName(CustomReport report)
        {
            return string.Format(Properties.Resources.DisplayTextOfReport,
                DateTime.Now,
                checkFile.Name.Substring(0, checkFile.Name.Length - checkFile.Extension.Length)
            );
        }

        public override string OverrideFriendlyFileName(CustomReport report)
        {
            return OverrideHtmlFileName(report);
        }

        protected override void OnBeginRender(RenderEventArgs e)
        {
            TemplateFileName = report.GetHtmlTemplateFileName();
            if (TemplateFileName == null)
                throw new InvalidOperationException(Properties.Resources.MsgFileNotSpecified);
            // ExcelReportRenderer.TemplatePath is the TemplatePath of FileReportRenderer used below.
            if (string.IsNullOrWhiteSpace(ExcelReportRenderer.TemplatePath))
                throw new InvalidOperationException(Properties.Resources.MsgFileNotSpecified);
            // The path is built by plain string joining, so TemplatePath must already end with a
            // directory separator.
            checkFile = new FileInfo(TemplatePath + TemplateFileName);
            if (!checkFile.Exists)
                throw new InvalidOperationException(Properties.Resources.MsgFileNotFound);
            (templateText) = File.ReadAllText(checkFile.FullName, Encoding.GetEncoding("Windows-1251"));
            // The template is parsed once per render into a function that turns a dictionary into
            // the output text.
            generator = Mustachio.Parser.Parse(templateText);

            compiled = new Dictionary<string, Object>();
            data = new List<Dictionary<string, Object>>();

            // The list is stored by reference, so rows appended later in OnEndRenderBodyRow appear
            // in the template.
            compiled.Add("счетчики", data);

            foreach (var formul in report.Formulas)
            {
                var result = formul.Result.ToString();
                // Floating values are written with six decimals and then passed through
                // ApplyAccuracy; other results use plain ToString. Add throws if two formulas
                // share a Name_id or a name matches a fixed key below.
                if (formul.Result is double || formul.Result is float)
                {
                    result = CommonMethod.ApplyAccuracy(Convert.ToDouble(formul.Result).ToString("F6"));
                }
                compiled.Add(formul.Name_id, result);
            }

            compiled.Add("датаначалаотчета", report.StartDate.ToShortDateString());
            compiled.Add("времяначала", report.StartDate.ToShortTimeString());
            compiled.Add("датаконцаотчета", report.EndDate.ToShortDateString());
            compiled.Add("датаформирования", DateTime.Now.ToShortDateString());
            compiled.Add("времяформирования", DateTime.Now.ToString());
            compiled.Add("наименованиепостаотчета", report.PlaceName);
            {
                // Month names are taken from en-US so the chart file name does not depend on the
                // current culture. For example, Month 3 gives MonthNames[2] "March" and a value of
                // "chart-march-" followed by the year.
                var cultureInfo = new CultureInfo("en-US");
                var timeSpan = report.EndDate - report.StartDate;
                compiled.Add("Месяц", cultureInfo.DateTimeFormat.MonthNames[report.StartDate.Month - 1]);
                compiled.Add("Год", report.StartDate.Year);
                compiled.Add("ФайлImg", string.Format("chart-{0}-{1}", cultureInfo.DateTimeFormat.MonthNames[report.StartDate.Month - 1].ToLower(), report.StartDate.Year));
            }
        }

        protected override void OnEndRender(RenderEventArgs e)
        {
            try
            {
                 // The template output is written with the same Windows-1251 encoding used to read
                 // the template.
                 var output = generator(compiled);
                 File.WriteAllText(FileName, output, Encoding.GetEncoding("Windows-1251"));
            }
            finally
            {
                // The dictionary is dropped whether or not writing succeeded, and the next
                // OnBeginRender builds a new one.
                compiled = null;
            }
        }

        protected override void OnBeginRenderHeader(RenderEventArgs e)
        {
        }

        protected override void OnEndRenderHeader(RenderEventArgs e)
        {
        }

        protected override void OnRenderHeaderCell(RenderHeaderCellEventArgs e)
        {
        }

        protected override void OnBeginRenderBody(RenderEventArgs e, List<int> sorted_roots, Dictionary<int, HeaderCellRecord> columns)
        {
        }

        protected override void OnEndRenderBody(RenderEventArgs e)
        {
        }

        protected override void OnBeginRenderBodyRow(RenderBodyRowEventArgs e)
        {
            // A new dictionary for each row keeps one row's cells from leaking into the next.
            bodyData = new Dictionary<string, Object>();
        }

        protected override void OnEndRenderBodyRow(RenderBodyRowEventArgs e)
        {
            // A row whose "Итог" cell is empty or absent is taken as the total row.
            object itog;
            // The cast requires the "Итог" value to be a string, which OnRenderBodyCell always
            // stores. A second row with an empty total makes Add throw because the key already
            // exists.
            if (!bodyData.TryGetValue("Итог", out itog) || string.IsNullOrEmpty((string)itog))
            {
                total = bodyData;
                compiled.Add("Итог",total);
            }
            else
                data.Add(bodyData);
        }

        protected override void OnRenderBodyCell(RenderBodyCellEventArgs e)
        {
            // Null cells add no key, so the template sees that field as missing for this row.
            if (e.CellData != null)
            {
                var style = e.Column.Styles.FirstOrDefault(x => x.Contains("format"));
                // Only text after the first '=' is used. For example, "format=0.00" gives "0.00",
                // which turns the double 3.14159 into "3.14".
                var printFormat = !string.IsNullOrWhiteSpace(style) && style.IndexOf("=") > 0 ? style.Split('=')[1] : String.Empty;
                // Without a format, the rendered text has its commas replaced by dots, so "3,5"
                // becomes "3.5".
                if (e.CellData is float)
                    bodyData[e.Column.name] = string.IsNullOrEmpty(printFormat) ? RenderValue(e.CellData, e.Column).ToString().Replace(',', '.') : ((float)e.CellData).ToString(printFormat);
                else if (e.CellData is double)
                    bodyData[e.Column.name] = string.IsNullOrEmpty(printFormat) ? RenderValue(e.CellData, e.Column).ToString().Replace(',', '.') : ((double)e.CellData).ToString(printFormat);
                else if (e.CellData is System.DateTime)
                    bodyData[e.Column.name] = string.IsNullOrEmpty(printFormat) ? RenderValue(e.CellData, e.Column).ToString().Replace(',', '.') : ((DateTime)e.CellData).ToString(printFormat);
                else
                    bodyData[e.Column.name] = (string)RenderValue(e.CellData, e.Column).ToString();
            }
        }
    }
}
