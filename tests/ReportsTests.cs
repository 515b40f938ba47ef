/*
 * Runs report generation end to end against a throwaway PostgreSQL database. The fixture creates a
 * uniquely named database and runs three SQL scripts into it in order. It also creates a temp
 * folder, and one fixture instance is shared by every test in ReportsTests. Tests build reports
 * through Report, ReportList or ReportSpecial, then read result columns through Column. Render
 * writes output files into that shared folder, which also serves as the template folder, so
 * template files a test writes there stay visible to later renders. Dispose releases pooled
 * connections, drops the database and deletes the folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Fensavo;
using OfficeOpenXml;
using ReportGenetrator;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Own database from the "Tepl" schema, the report tables (reports.sql) and reports_test.sql (copied to ReportsData/):
    /// flat 2 in house 1 with parameters Q and V, archives, templates 1 (generated query, formula column,
    /// totals formula) and 2 (query written in the template).
    /// </summary>
    public sealed class ReportsDatabaseFixture : IDisposable
    {
        /// <summary>
        /// A fresh GUID in "N" format (32 hex digits, no hyphens) gives each run its own database,
        /// so repeated or parallel runs never meet an existing one.
        /// </summary>
        public readonly string Name = "reports_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Uses a second GUID, so the folder name is independent of the database name.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "reports_test_" + Guid.NewGuid().ToString("N"));

        public ReportsDatabaseFixture()
        {
            // CREATE DATABASE is sent over a connection to the postgres database, because the new
            // database cannot be connected to before it exists.
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=postgres", $"CREATE DATABASE \"{Name}\"");
            // Order matters: the schema script runs first, then the report tables, then the test
            // data that fills them, all read from ReportsData next to the test binaries.
            foreach (var script in new[] { "tepl.sql", "reports.sql", "reports_test.sql" })
                TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + Name,
                    File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportsData", script)));
            Directory.CreateDirectory(Dir);
        }

        /// <summary>
        /// Builds a new connection description on each access, pointed at this fixture's database.
        /// </summary>
        public InfoConnectPostGr Info => new InfoConnectPostGr { UserName = "webtep", Password = "123", HostName = "localhost", Port = 5432, BDName = Name };

        /// <summary>As AutoReportScheduler: ReportPostGR1(null, null), Connect, ReportGenerator.</summary>
        public ReportGenerator Report(int id, int archive, DateTime start, DateTime end)
        {
            // Connect must answer OK before the generator is built; the third generator argument,
            // 2, is the flat that reports_test.sql fills.
            var db = new ReportPostGR1(null, null);
            Assert.Equal(StorageResponce.OK, db.Connect(Info));
            return new ReportGenerator(db, id, 2, archive, start, end);
        }

        public void Dispose()
        {
            // Npgsql pools are cleared first so pooled connections to the test database are closed
            // before the forced drop.
            Npgsql.NpgsqlConnection.ClearAllPools();
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)");
            // Recursive delete also removes every rendered file and template written by the tests.
            Directory.Delete(Dir, true);
        }
    }

    public class ReportsTests : IClassFixture<ReportsDatabaseFixture>
    {
        /// <summary>
        /// The first and third day of a month: daily reports over this range give three data rows,
        /// because both ends are included.
        /// </summary>
        private static readonly DateTime March1 = new DateTime(2024, 3, 1), March3 = new DateTime(2024, 3, 3);
        private readonly ReportsDatabaseFixture db;

        public ReportsTests(ReportsDatabaseFixture db) { this.db = db; }

        /// <summary>
        /// Finds the column by display name (Single throws on zero or several matches), then reads
        /// its FieldNameDB from every body row in order, including the totals row and keeping
        /// DBNull as it is.
        /// </summary>
        private static object[] Column(CustomReport report, string name)
        {
            string field = report.Columns.Single(c => c.name == name).FieldNameDB;
            return report.BodyData.Rows.Cast<DataRow>().Select(r => r[field]).ToArray();
        }

        private string Render(string format, CustomReport report, string file)
        {
            // TemplatePath is static, so this setting applies to every renderer created
            // afterwards; the trailing separator lets the renderer build template paths by joining
            // names onto it.
            FileReportRenderer.TemplatePath = db.Dir + Path.DirectorySeparatorChar;
            string path = Path.Combine(db.Dir, file);
            FileReportRenderer.NewByFormat(format, report, path).Render(0, -1);
            return path;
        }

        [Fact]
        public void Generate_DailyReport_RowsFormulaTotalsAndHeader()
        {
            // Template 1, daily archive, three days: three data rows plus one totals row.
            var report = db.Report(1, (int)ArchiveType.Daily, March1, March3);
            // The totals row is last and has no date.
            Assert.Equal(new object[] { March1, March1.AddDays(1), March3, DBNull.Value }, Column(report, "Дата"));
            // The last value is the total: 1.5 + 2.5 + 3.0 = 7.0.
            Assert.Equal(new object[] { 1.5, 2.5, 3.0, 7.0 }, Column(report, "Q"));
            // Day two has no V reading and stays DBNull; the test fixes the totals-row value of V
            // at negative infinity.
            Assert.Equal(new object[] { 10.0, DBNull.Value, 30.0, double.NegativeInfinity }, Column(report, "V"));
            // Колонка-формула A*2 по Q и строка итогов с подписью в колонке места.
            Assert.Equal(new object[] { 3.0, 5.0, 6.0, 14.0 }, Column(report, "Q2"));
            Assert.Equal(new object[] { "Квартира 12", "Квартира 12", "Квартира 12", "Итого" }, Column(report, "Место"));
            Assert.True(report.HasSummayRow);
            // Формула шаблона: сумма Q по месту за период.
            Assert.Equal(7.0, report.Formulas.Single(f => f.Name_id == "ИтогоQ").Result);

            // Дерево заголовка: "Место" в корне, группа "Показания" с пятью колонками.
            var tree = report.LabelTree.Rows.Cast<DataRow>();
            // Root nodes have FieldParent 0 and are compared in Sort order, not in table order.
            Assert.Equal(new[] { "Место", "Показания" }, tree.Where(r => r.Field<int?>("FieldParent") == 0).OrderBy(r => r.Field<int>("Sort")).Select(r => r.Field<string>("FieldText")));
            // The five children of node 1 are the columns Дата, Q, V, Q2 and Итог, which the Excel
            // test later checks under the merged header.
            Assert.Equal(5, tree.Count(r => r.Field<int?>("FieldParent") == 1));
        }

        [Fact]
        public void Generate_HourlyMonthlyTemplateSqlAndEmptyPeriod()
        {
            // The range from midnight to two hours later includes both ends, giving three hourly
            // rows and the total 0.25 + 0.5 + 0.75 = 1.5.
            Assert.Equal(new object[] { 0.25, 0.5, 0.75, 1.5 },
                Column(db.Report(1, (int)ArchiveType.Hourly, March1, March1.AddHours(2)), "Q"));
            // The period reaches into two months: rows 40 and 50 and the total 90.
            Assert.Equal(new object[] { 40.0, 50.0, 90.0 },
                Column(db.Report(1, (int)ArchiveType.Monthly, new DateTime(2024, 1, 15), new DateTime(2024, 2, 10)), "Q"));

            // Запрос из шаблона заменяет построенный: даты, место и тип архива подставлены.
            var custom = db.Report(2, (int)ArchiveType.Daily, March1, March3);
            // Template 2 returns one row per parameter and has no totals row.
            Assert.Equal(new object[] { "Q", "V" }, Column(custom, "К3"));
            // К5 holds the period sum per parameter: Q gives 1.5 + 2.5 + 3 = 7, and V gives 10 +
            // 30 = 40.
            Assert.Equal(new object[] { 7.0, 40.0 }, Column(custom, "К5"));

            // Период без данных: только строка итогов с нулями.
            var empty = db.Report(1, (int)ArchiveType.Daily, new DateTime(2025, 1, 1), new DateTime(2025, 1, 2));
            Assert.Equal(new object[] { 0.0 }, Column(empty, "Q"));
            Assert.Equal(new object[] { "Итого" }, Column(empty, "Место"));
        }

        [Fact]
        public void Rules_SkipNullTotalsAndExportFlags()
        {
            // Template 4 carries the rules checked below: skipping rows with nulls, weighted and
            // max totals, numbering, and a date format.
            var report = db.Report(4, (int)ArchiveType.Daily, March1, March3);
            // skipNull=all: строка 2 марта без V отброшена; итог Q взвешен по V, итог V "max" - наибольшее.
            Assert.Equal(new object[] { March1, March3, DBNull.Value }, Column(report, "Дата"));
            // Weighted total: (1.5·10 + 3·30) / (10 + 30) = 105 / 40 = 2.625.
            Assert.Equal(new object[] { 1.5, 3.0, (1.5 * 10 + 3 * 30) / 40 }, Column(report, "Q"));
            Assert.Equal(new object[] { 10.0, 30.0, 30.0 }, Column(report, "V"));
            Assert.True(report.NumberingColumns);
            // Без textclassifier у колонок - только Excel; текстовые визуализаторы отказывают.
            Assert.Equal(new[] { "xlsx" }, report.ExportFormats.Select(f => f.Extension));
            // CSV is not among this report's export formats, so the factory refuses it with
            // ArgumentException before any file is written.
            Assert.Throws<ArgumentException>(() => FileReportRenderer.NewByFormat("csv", report, Path.Combine(db.Dir, "no.csv")));
            // Формат значения из стиля колонки "FormatValue=..."
            using (var book = new ExcelPackage(new FileInfo(Render("xlsx", report, "rules.xlsx"))))
                Assert.Equal("2024-03-01", book.Workbook.Worksheets[1].Cells["B3"].Value);

            var full = db.Report(1, (int)ArchiveType.Daily, March1, March3);
            Assert.False(full.NumberingColumns);
            // Template 1 lists all five formats in this order.
            Assert.Equal(new[] { "xlsx", "html", "dbf", "csv", "rstv" }, full.ExportFormats.Select(f => f.Extension));
            // rstv is listed as an export format, yet the factory throws NotSupportedException for
            // it.
            Assert.Throws<NotSupportedException>(() => FileReportRenderer.NewByFormat("rstv", full, Path.Combine(db.Dir, "no.rstv")));

            // Переменная формулы колонки без значения формулы - отчет не строится.
            var error = Assert.ThrowsAny<Exception>(() => db.Report(5, (int)ArchiveType.Daily, March1, March3).BodyData);
            Assert.Equal("Не найден параметр B формулы B+1", error.Message);
        }

        [Fact]
        public void Render_Xml_Dbf_Csv_Asq_Html_Excel()
        {
            // XML каналов по шаблону с запросом.
            var xml = new XmlDocument();
            // Template 2's query output rendered as XML with one channel element per result row.
            xml.Load(Render("xml", db.Report(2, (int)ArchiveType.Daily, March1, March3), "channels.xml"));
            Assert.Equal(new[] { "1", "2" }, xml.SelectNodes("/channels/channel/metering_type/channel").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("30", xml.SelectSingleNode("/channels/channel[2]//head_connections").InnerText);

            // dBase: число записей в заголовке, поля и значения (строка итогов тоже запись).
            Render("dbf", db.Report(1, (int)ArchiveType.Daily, March1, March3), "rep.dbf");
            // The dBase renderer chooses its own file name, starting with 7000, and ignores
            // rep.dbf; Single requires exactly one such file in the shared folder.
            byte[] dbf = File.ReadAllBytes(Directory.GetFiles(db.Dir, "7000*.dbf").Single());
            // In the dBase header, bytes 4–7 hold the record count (three days plus totals = 4),
            // bytes 8–9 the header length and bytes 10–11 the record length; field descriptors
            // start at offset 32 with the name.
            Assert.Equal(4, BitConverter.ToInt32(dbf, 4));
            int headerSize = BitConverter.ToUInt16(dbf, 8), recordSize = BitConverter.ToUInt16(dbf, 10);
            Assert.Equal("PLACE", Encoding.ASCII.GetString(dbf, 32, 5));
            // Records are in code page 866. Each record begins with a one-byte deletion flag (a
            // space), hence the leading space in the 31-character place field.
            string first = Encoding.GetEncoding(866).GetString(dbf, headerSize, recordSize);
            Assert.Equal(" Квартира 12".PadRight(31) + "20240301" + "     1.500" + "    10.000" + "     3.000+ ", first);
            // After 4 records the file ends with the dBase end-of-file byte 0x1A.
            Assert.Equal(0x1A, dbf[headerSize + 4 * recordSize]);
            // Текст во всю длину поля сохраняется
            var creator = new dbfCreator(DateTime.Now);
            creator.AddField("F", "character(2)");
            // The output is the deletion flag followed by the two characters, so a text that fills
            // the field exactly is not cut.
            Assert.Equal(" AB", Encoding.ASCII.GetString(creator.BinaryRecord(new object[] { "AB" })));

            // The CSV uses ';' and CRLF, dates as dd.MM.yyyy and a point as the decimal separator;
            // totals cells for Дата, V and Итог are empty.
            string csv = File.ReadAllText(Render("csv", db.Report(1, (int)ArchiveType.Daily, March1, March3), "rep.csv"));
            Assert.StartsWith("Место;Дата;Q;V;Q2;Итог\r\nКвартира 12;01.03.2024;1.5;10;3;+\r\n", csv);
            Assert.EndsWith("\r\nИтого;;7;;14;\r\n", csv);
            // Колонки без dbf_type (шаблон 2) - без формата
            Assert.StartsWith("ГВС\t12\t1\tQ\t3\t7\t3\n", File.ReadAllText(Render("csv", db.Report(2, (int)ArchiveType.Daily, March1, March3), "channels.csv")));

            // The asq output is read back in Windows-1251.
            var asq = File.ReadAllLines(Render("asq", db.Report(1, (int)ArchiveType.Daily, March1, March3), "rep.prn"), Encoding.GetEncoding(1251));
            // The first line is the record count, the same 4 as in the dBase header.
            Assert.Equal("4", asq[0]);
            Assert.Equal("7001;Квартира 12;01.03.2024 00:00:00;1=1;10000;3000;+;", asq[3]);

            // HTML по шаблону Mustachio ({{#each}}), Windows-1251.
            File.WriteAllText(Path.Combine(db.Dir, "rep.html"),
                "{{#each счетчики}}<tr><td>{{Дата}}</td><td>{{Q}}</td></tr>{{/each}}<b>{{Итог.Q}}</b><i>{{ИтогоQ}}</i>", Encoding.GetEncoding(1251));
            // The renderer takes rep.html from TemplatePath; 3.0 prints as "3", and both the
            // totals row (Итог.Q) and the template formula (ИтогоQ) give 7.
            string html = File.ReadAllText(Render("html", db.Report(1, (int)ArchiveType.Daily, March1, March3), "out.html"), Encoding.GetEncoding(1251));
            Assert.Equal("<tr><td>01.03.2024</td><td>1.5</td></tr><tr><td>02.03.2024</td><td>2.5</td></tr><tr><td>03.03.2024</td><td>3</td></tr><b>7</b><i>7</i>", html);

            // Excel из шаблона .xlsx: поле {ИтогоQ} шаблона, заголовок и строки под ним ("xls", как у AutoReportScheduler).
            using (var template = new ExcelPackage())
            {
                var sheet = template.Workbook.Worksheets.Add("Лист1");
                sheet.Cells["A1"].Value = "Ведомость";
                sheet.Cells["B1"].Value = "{ИтогоQ}";
                // Saved into the shared folder, which Render makes the template folder.
                template.SaveAs(new FileInfo(Path.Combine(db.Dir, "rep.xlsx")));
            }
            using (var book = new ExcelPackage(new FileInfo(Render("xls", db.Report(1, (int)ArchiveType.Daily, March1, March3), "rep.out.xlsx"))))
            {
                var sheet = book.Workbook.Worksheets[1];
                // The placeholder cell is replaced by the formula result as a number, not as text.
                Assert.Equal(7.0, sheet.Cells["B1"].Value);
                // The header starts at row 3: Место spans two rows because it has no children, and
                // Показания spans its five children B to F.
                Assert.Equal(new object[] { "Место", "Показания", null }, new[] { sheet.Cells["A3"].Value, sheet.Cells["B3"].Value, sheet.Cells["C3"].Value });
                Assert.Equal(new object[] { "Дата", "Q", "V", "Q2", "Итог" }, Enumerable.Range(2, 5).Select(c => sheet.Cells[4, c].Value));
                Assert.True(sheet.Cells["A3:A4"].Merge && sheet.Cells["B3:F3"].Merge);
                // Data starts at row 5 under the two header rows; numbers stay numeric and the
                // date becomes text.
                Assert.Equal(new object[] { "Квартира 12", "01.03.2024", 1.5, 10.0, 3.0, "+" }, Enumerable.Range(1, 6).Select(c => sheet.Cells[5, c].Value));
                // Totals are on row 8, after three data rows (5 + 3).
                Assert.Equal(new object[] { "Итого", 7.0, "--", 14.0 }, new[] { sheet.Cells["A8"].Value, sheet.Cells["C8"].Value, sheet.Cells["D8"].Value, sheet.Cells["E8"].Value });
            }
        }

        [Fact]
        public void ReportList_And_SpecialReports()
        {
            // A separate connection, used for the list and the special reports that are built
            // without ReportGenerator.
            var db1 = new ReportPostGR1(null, null);
            db1.Connect(db.Info);
            // Lists the reports available for place 2.
            var list = new ReportList(db1, 2, -1, -1, false);
            Assert.Equal(new[] { -1, 1, 2 }, list.ViewReports.Select(r => r.Id).OrderBy(i => i));
            Assert.Equal(new[] { -4, 3 }, list.CurrentReports.Select(r => r.Id));
            Assert.Equal(new[] { 0, 1, 2, 3 }, list.SupportArchives);

            // Архивы места: колонка даты и колонки параметров по группам ресурсов.
            var view = new ReportSpecial(db1, SpecialReportType.ViewData, 2, (int)ArchiveType.Daily, March1, March3);
            Assert.Equal(new[] { "Time", "Q", "V" }, view.Columns.Select(c => c.name));
            // Skip(1) drops the Time cell and leaves the Q and V readings of the first day.
            Assert.Equal(new object[] { 1.5, 10.0 }, view.BodyData.Rows[0].ItemArray.Skip(1));
            string csvPath = Path.Combine(db.Dir, "view.xlsx");
            // A special report with no template still renders to Excel; the place's address
            // becomes the header of the reading columns.
            FileReportRenderer.NewByFormat("xlsx", view, csvPath).Render();
            using (var book = new ExcelPackage(new FileInfo(csvPath)))
                Assert.Equal(new object[] { "Time", "ул. Ленина, 5, кв. 12" }, new[] { book.Workbook.Worksheets[1].Cells["A1"].Value, book.Workbook.Worksheets[1].Cells["B1"].Value });

            // Archive 0 and a start equal to the end ask for current values of place 2.
            var current = new ReportSpecial(db1, SpecialReportType.CurrentsViewData, 2, 0, March1, March1);
            // Rows are flattened into name/value pairs: Q has a value, and V holds the text shown
            // for a parameter not yet read.
            Assert.Equal(new object[] { "Q", "1", "V", "[перечень запрашиваемых]" }, current.BodyData.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }
    }
}
