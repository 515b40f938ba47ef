/*
 * Renders a report into an Excel workbook through EPPlus. OnBeginRender opens the template
 * workbook when one is configured, or a new one, fills whole-cell placeholders, and places the
 * report below the template's used range. OnRenderHeaderCell lays the header tree out level by
 * level and records which sheet column each report column got; OnRenderBodyCell needs that mapping
 * to place data. OnEndRender saves to FileName. Header cells must therefore be rendered before any
 * body cell, and the dictionaries are reset on each render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;

namespace ReportGenetrator
{
    /// <summary>
    /// Выводит отчет в книгу Excel по шаблону шаблона отчета (pat_file в папке TemplatePath):
    /// ячейки шаблона вида {имя} получают значения формул и сведения отчета, дерево заголовка и строки
    /// данных пишутся на первый лист под содержимым шаблона. Без шаблона - в новую книгу.
    /// </summary>
    public sealed class ExcelReportRenderer : FileReportRenderer
    {
        /// <summary>
        /// package and sheet live from OnBeginRender to OnEndRender; package is disposed and
        /// cleared at the end.
        /// </summary>
        private ExcelPackage package;
        private ExcelWorksheet sheet;
        private int startRow;
        private int headerRows;
        /// <summary>
        /// nextColumn is the next free sheet column under each parent id, groupColumn is the column
        /// where each group cell starts, and columnOfReportColumn is the sheet column of each leaf
        /// report column.
        /// </summary>
        private Dictionary<int, int> nextColumn;
        private Dictionary<int, int> groupColumn;
        private Dictionary<int, int> columnOfReportColumn;

        internal ExcelReportRenderer(CustomReport report, string filename)
            : base(report, filename)
        {
        }

        private string TemplateFile()
        {
            string name = report.GetTemplateFileName();
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(TemplatePath))
                return null;
            // TemplatePath is concatenated as is, so it has to end with a separator.
            return TemplatePath + name.Trim();
        }

        protected override void OnBeginRender(RenderEventArgs e)
        {
            string template = TemplateFile();
            if (template != null && !File.Exists(template))
                throw new InvalidOperationException(Properties.Resources.MsgFileNotFound + ": " + template);
            package = template == null ? new ExcelPackage() : new ExcelPackage(new FileInfo(template));
            // Worksheets[1] is the first sheet; a workbook with no sheets gets a new one named
            // "Отчет".
            sheet = package.Workbook.Worksheets.Count > 0 ? package.Workbook.Worksheets[1] : package.Workbook.Worksheets.Add("Отчет");
            // An empty sheet starts at row 1; otherwise one blank row is left after the template.
            // For example, a used range ending at row 5 gives startRow 7.
            startRow = sheet.Dimension == null ? 1 : sheet.Dimension.End.Row + 2;
            headerRows = e.LevelCount;
            nextColumn = new Dictionary<int, int>();
            groupColumn = new Dictionary<int, int>();
            columnOfReportColumn = new Dictionary<int, int>();
            FillTemplateFields();
        }

        /// <summary>
        /// Ячейки шаблона {Name_id} формул, {датаначалаотчета}, {датаконцаотчета}, {наименованиепостаотчета}.
        /// </summary>
        private void FillTemplateFields()
        {
            if (sheet.Dimension == null)
                return;
            var fields = new Dictionary<string, object>();
            foreach (var formula in report.Formulas)
                fields["{" + formula.Name_id + "}"] = formula.Result;
            fields["{датаначалаотчета}"] = report.StartDate.ToShortDateString();
            fields["{датаконцаотчета}"] = report.EndDate.ToShortDateString();
            fields["{наименованиепостаотчета}"] = report.PlaceName;
            foreach (var cell in sheet.Cells[sheet.Dimension.Address])
            {
                object value;
                // Only a cell whose whole trimmed text equals a key is replaced; a placeholder
                // inside longer text stays as it is. Formula keys are set first, so the three
                // fixed keys win on a clash.
                if (cell.Value is string && fields.TryGetValue(((string)cell.Value).Trim(), out value))
                    cell.Value = value;
            }
        }

        protected override void OnRenderHeaderCell(RenderHeaderCellEventArgs e)
        {
            // Ячейки уровня идут по порядку; первая ячейка группы встает под начало родителя.
            int column;
            // Example: a root group spanning 3 columns gets column 1 and moves nextColumn[root] to
            // 4. Its first child, whose ParentId is that group's GroupId, finds no nextColumn
            // entry, starts at groupColumn = 1, and moves nextColumn for the group to 2.
            if (!nextColumn.TryGetValue(e.ParentId, out column))
                column = groupColumn.TryGetValue(e.ParentId, out column) ? column : 1;
            nextColumn[e.ParentId] = column + Math.Max(e.ColumnSpan, 1);
            if (e.Column == null)
                groupColumn[e.GroupId] = column;
            else
                columnOfReportColumn[e.ReportColumnIndex] = column;

            int row = startRow + e.LevelIndex;
            sheet.Cells[row, column].Value = e.Text;
            sheet.Cells[row, column].Style.WrapText = true;
            // Spans below 1 count as 1, so a merged range is at least one cell in each direction.
            if (e.ColumnSpan > 1 || e.RowSpan > 1)
                sheet.Cells[row, column, row + Math.Max(e.RowSpan, 1) - 1, column + Math.Max(e.ColumnSpan, 1) - 1].Merge = true;
            if (e.Column != null && e.Column.Width > 0)
                sheet.Column(column).Width = e.Column.Width;
        }

        protected override void OnRenderBodyCell(RenderBodyCellEventArgs e)
        {
            // Throws KeyNotFoundException if no header cell was rendered for this report column.
            var cell = sheet.Cells[startRow + headerRows + e.RowIndex, columnOfReportColumn[e.ReportColumnIndex]];
            // Числа остаются числами; остальное - как его выводит отчет.
            if (e.CellData is double && !double.IsNaN((double)e.CellData) && !double.IsInfinity((double)e.CellData))
                cell.Value = e.CellData;
            else
                cell.Value = RenderValue(e.CellData, e.Column);
        }

        protected override void OnEndRender(RenderEventArgs e)
        {
            try
            {
                package.SaveAs(new FileInfo(FileName));
            }
            finally
            {
                package.Dispose();
                package = null;
            }
        }
    }
}
