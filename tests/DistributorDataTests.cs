/*
 * Tests the distributor data layer: the editable DataTable view over a list of flats and their
 * distributors, Excel export from a poll, from archives or from the database, and import of an
 * exported workbook. Each test instance builds a small template workbook in its own temp folder in
 * the constructor, and Dispose removes that folder. Export tests write report.xlsx from the
 * template and then reopen it with EPPlus to check cell values. The database tests first reset the
 * shared fixture database with Seed, while Flats, Receivers and Pull build the in-memory inputs
 * that Export takes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DeviceWork.wmbus;
using DistributorData;
using ExcelExportDistrib.ExcelData;
using Npgsql;
using OfficeOpenXml;
using Xunit;

namespace Obbelix.Tests
{
    public class DistributorDataTests : IClassFixture<TeplDatabaseFixture>, IDisposable
    {
        private readonly TeplDatabaseFixture db;
        /// <summary>
        /// One folder per test instance: xUnit creates a new class instance for each test, so tests
        /// never share template or report files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "distrib_" + Guid.NewGuid().ToString("N"));
        private readonly string template;
        private readonly string report;

        public DistributorDataTests(TeplDatabaseFixture db)
        {
            this.db = db;
            Directory.CreateDirectory(dir);
            template = Path.Combine(dir, "template.xlsx");
            report = Path.Combine(dir, "report.xlsx");
            // The template is rebuilt for every test because Export_LivePoll_Statuses edits it in
            // place before exporting.
            MakeTemplate(template);
        }

        /// <summary>
        /// The recursive delete also removes report.xlsx written by Export.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Шаблон: квартира 1 (50 м²) с распределителями 00101 и 102 (коэффициент 1), квартира 2 (70 м²)
        /// с распределителем 201 (коэффициент 2); теплосчетчик: D4 = 120, D10 = 30, D11 = 25.
        /// </summary>
        private static void MakeTemplate(string file)
        {
            using (var p = new ExcelPackage())
            {
                var sp = p.Workbook.Worksheets.Add("Распределители");
                object[,] rows = { { 1, "00101", "A" }, { 1, "102", "A" }, { 2, "201", "B" } };
                for (int i = 0; i < 3; i++)
                {
                    sp.Cells[4 + i, 1].Value = rows[i, 0];
                    sp.Cells[4 + i, 2].Value = rows[i, 1];
                    sp.Cells[4 + i, 9].Value = rows[i, 2];
                }
                // Columns N:O map a type letter to its coefficient, so type B gives distributor
                // 201 coefficient 2.
                sp.Cells["N4"].Value = "A"; sp.Cells["O4"].Value = 1d;
                sp.Cells["N5"].Value = "B"; sp.Cells["O5"].Value = 2d;
                // Left empty here; Export fills it from the receiver table.
                p.Workbook.Worksheets.Add("Приемные модули");
                var fl = p.Workbook.Worksheets.Add("Квартиры");
                fl.Cells["A3"].Value = 1; fl.Cells["B3"].Value = 50d;
                fl.Cells["A4"].Value = 2; fl.Cells["B4"].Value = 70d;
                // Статус квартиры (G) заполнен: SUMIF в расчете EPPlus, в отличие от Excel, не считает пустую ячейку "<>Н/Д".
                fl.Cells["G3:G4"].Value = "";
                var hm = p.Workbook.Worksheets.Add("Теплосчетчик");
                hm.Cells["D4"].Value = 120d; hm.Cells["D10"].Value = 30d; hm.Cells["D11"].Value = 25d;
                p.Workbook.Worksheets.Add("Отчёт").Cells["D5"].Value = 1;
                p.SaveAs(new FileInfo(file));
            }
        }

        /// <summary>
        /// Flat 1 has distributors 101 and 102 on riser keys 1 and 2, and flat 2 has 201 on key 1,
        /// so the widest flat has two risers. The export tests expect "101" to land on the
        /// template's "00101" row.
        /// </summary>
        private static ListPlaceDat Flats()
        {
            var lp = new ListPlaceDat();
            var f1 = new PlaceData("1");
            f1.Risers.Add(1, new RiserInfo("101"));
            f1.Risers.Add(2, new RiserInfo("102"));
            var f2 = new PlaceData("2");
            f2.Risers.Add(1, new RiserInfo("201"));
            lp.PlaceDatas.Add(f1);
            lp.PlaceDatas.Add(f2);
            return lp;
        }

        /// <summary>
        /// Таблица приемных модулей в порядке колонок, который ждет Import
        /// </summary>
        private static DataTable Receivers()
        {
            var dt = new DataTable();
            foreach (var c in new[] { "ClNumbe", "ClStatus", "ClPorch", "ClFloor" }) dt.Columns.Add(c);
            return dt;
        }

        /// <summary>
        /// Builds a poll with one receiver, address "13", whose devices all report signal -70,
        /// current value 7 and an error text that names the address, so a test can tell which
        /// device filled a row. RefreshPull runs only after the device list is added.
        /// </summary>
        private static wmbus_Pull Pull(params string[] addresses)
        {
            var pull = new wmbus_Pull();
            var rec = new ReceiverDeviceInfo { Address = "13" };
            pull.pull.Add(rec, addresses.Select(a => new RemoutDeviceInfo { Addres = a, LevelSignal = -70, CurrentValue = 7, Errors = "ошибка " + a }).ToList());
            pull.RefreshPull(null);
            return pull;
        }

        [Fact]
        public void Grid_TableOfFlatsAndRisers_EditWritesBack()
        {
            var lp = Flats();
            // The data property is the grid table: a name column, a tag column and one "Стояк"
            // column per riser key up to the largest key in any flat, which is 2 here.
            var table = new ListPlaceDataSource(lp).data;
            Assert.Equal(new[] { "PlaceName", "PlaceDataTag", "Стояк1", "Стояк2" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // PlaceName is the place type and the name joined by a space; Flats sets no type, so
            // flat 1 shows as " 1".
            Assert.Equal(new object[] { " 1", "101", "102" }, new[] { table.Rows[0][0], table.Rows[0][2], table.Rows[0][3] });
            // Flat 2 has no riser 2, so that cell is DBNull rather than an empty string.
            Assert.Equal(DBNull.Value, table.Rows[1]["Стояк2"]);

            // Writing to the table updates the underlying PlaceData: the int 202 becomes the
            // string address "202", and "Кв 11" is split at the space into type and name.
            table.Rows[1]["Стояк2"] = 202;
            table.Rows[0]["PlaceName"] = "Кв 11";
            Assert.Equal("202", lp.PlaceDatas[1].Risers[2].Address);
            Assert.Equal(new[] { "Кв", "11" }, new[] { lp.PlaceDatas[0].TypePlace, lp.PlaceDatas[0].Name });
        }

        [Fact]
        public void Export_FromPoll()
        {
            var arh = new SpreaderArhivs { DateStart = new DateTime(2024, 2, 1), DateEnd = new DateTime(2024, 2, 29) };
            arh.arhivs.Add("101", 10);
            arh.arhivs.Add("102", 5);
            var rec = Receivers();
            rec.Rows.Add("13", "ok", "1", "5");
            // With an archive and true as the last argument, column C takes the archive values 10
            // and 5 rather than the poll's current value 7 seen in Export_LivePoll_Statuses.
            ExcelExportImport.Export(report, template, rec, Flats(), Pull("101", "102", "201"), arh, true);

            using (var p = new ExcelPackage(new FileInfo(report)))
            {
                // EPPlus does not compute formulas when it loads a file; Calculate evaluates them
                // so the flat and report cells hold numbers.
                p.Workbook.Calculate();
                var sp = p.Workbook.Worksheets["Распределители"];
                Assert.Equal("31.01.2024", sp.Cells["C2"].Value);
                // 201 has no archive entry, so its value is 0 and its status in column J is "Н/Д",
                // while found distributors get an empty status.
                Assert.Equal(new object[] { 10d, 5d, 0d }, new[] { sp.Cells["C4"].Value, sp.Cells["C5"].Value, sp.Cells["C6"].Value });
                Assert.Equal(new object[] { "", "", "Н/Д" }, new[] { sp.Cells["J4"].Value, sp.Cells["J5"].Value, sp.Cells["J6"].Value });
                // Signal and receiver address still come from the poll when the values come from
                // the archive.
                Assert.Equal(-70d, sp.Cells["D4"].Value);
                Assert.Equal("13", sp.Cells["E4"].Value);
                // The receiver sheet gets number, porch, floor and status in row 2, an order that
                // differs from the table's number, status, porch, floor.
                Assert.Equal(new object[] { "13", "1", "5", "ok" }, Enumerable.Range(1, 4).Select(c => p.Workbook.Worksheets["Приемные модули"].Cells[2, c].Value));

                // Квартира 2 без архива начисляется по площади: D4 * 70/120 = 70; квартира 1 - по распределителям
                // (30 Гкал на 15 единиц) и по площади D11 = 25.
                var fl = p.Workbook.Worksheets["Квартиры"];
                Assert.Equal("Н/Д", fl.Cells["G4"].Value);
                // E3 is 0, and F3 is the sum C3 + D3 = 30 + 25 = 55.
                Assert.Equal(new[] { 30d, 25d, 0d, 55d }, new[] { "C3", "D3", "E3", "F3" }.Select(a => Convert.ToDouble(fl.Cells[a].Value)));
                Assert.Equal(70d, Convert.ToDouble(fl.Cells["F4"].Value));
                // F6 totals the flats: 55 + 70 = 125.
                Assert.Equal(125d, Convert.ToDouble(fl.Cells["F6"].Value));
                // The report sheet, with D5 = 1 set in the template, shows 55, the same total as
                // flat 1 in F3.
                Assert.Equal(55d, Convert.ToDouble(p.Workbook.Worksheets["Отчёт"].Cells["G24"].Value));
            }
        }

        [Fact]
        public void Grid_NewRowNumberedAfterMax_DeletedRowLeavesList_RiserColumnsFollowMax()
        {
            var lp = Flats();
            var src = new ListPlaceDataSource(lp);
            // Adding a grid row creates a PlaceData named one past the largest existing name (2 +
            // 1 = 3) and appends it to the model list.
            src.data.Rows.Add(src.data.NewRow());
            Assert.Equal("3", lp.PlaceDatas[2].Name);
            Assert.Equal(" 3", src.data.Rows[2]["PlaceName"]);

            // Deleting a grid row removes the matching flat from the model list, leaving "2" and
            // "3".
            src.data.Rows[0].Delete();
            Assert.Equal(new[] { "2", "3" }, lp.PlaceDatas.Select(x => x.Name));

            // Raising RiserMax to 4 and then lowering it to 1 must drop the added columns and
            // Стояк2, leaving a single riser column.
            src.RiserMax = 4;
            src.RiserMax = 1;
            Assert.Equal(new[] { "PlaceName", "PlaceDataTag", "Стояк1" }, src.data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void Export_LivePoll_Statuses()
        {
            // 101 - в опросе, 201 - нет в опросе, 102 - ни у одной квартиры; у 201 в AZ отметка "прочитан".
            var lp = Flats();
            // Removing key 2 leaves 102 in the template but in no flat, so it has to be reported
            // as not found.
            lp.PlaceDatas[0].Risers.Remove(2);
            // The template in this test's folder is changed before Export reads it; row 6 is the
            // row of 201.
            using (var p = new ExcelPackage(new FileInfo(template)))
            {
                p.Workbook.Worksheets["Распределители"].Cells["AZ6"].Value = "+";
                p.Save();
            }
            // No archive and false: column C takes each polled device's current value.
            ExcelExportImport.Export(report, template, Receivers(), lp, Pull("101"), null, false);

            using (var p = new ExcelPackage(new FileInfo(report)))
            {
                var sp = p.Workbook.Worksheets["Распределители"];
                // With no archive given, C2 holds the current date in dd.MM.yyyy form.
                Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), sp.Cells["C2"].Value);
                // Row 4 (00101, polled): current value 7, empty status, signal -70, receiver "13"
                // and the poll's error text.
                Assert.Equal(new object[] { 7d, "", -70d, "13", "ошибка 101" }, new[] { "C4", "J4", "D4", "E4", "K4" }.Select(a => sp.Cells[a].Value));
                // Row 5 (102, in no flat): 0, "Н/Д" for status and signal, and "не найден" for the
                // receiver.
                Assert.Equal(new object[] { 0d, "Н/Д", "Н/Д", "не найден" }, new[] { "C5", "J5", "D5", "E5" }.Select(a => sp.Cells[a].Value));
                // Row 6 (201, in a flat, not polled, marked in AZ): 0 with an empty status, signal
                // -87 and receiver "13".
                Assert.Equal(new object[] { 0d, "", -87d, "13" }, new[] { "C6", "J6", "D6", "E6" }.Select(a => sp.Cells[a].Value));
                var fl = p.Workbook.Worksheets["Квартиры"];
                // Both flats get the "Н/Д" status in this run.
                Assert.Equal(new object[] { "Н/Д", "Н/Д" }, new[] { "G3", "G4" }.Select(a => fl.Cells[a].Value));
            }
        }

        [Fact]
        public void Export_FromDatabase_Failures()
        {
            DateTime d1 = new DateTime(2024, 2, 1), d2 = new DateTime(2024, 3, 1);
            // Seed resets the fixture database, which every test of this class shares.
            Seed(d1, d2);
            var cs = TeplDatabaseFixture.Server + "Database=" + db.Name;
            // xUnit's Throws requires exactly System.Exception, not a derived type. Starting one
            // day before d1 leaves no archive on the start date, since Seed stores archives only
            // on d1 and d2.
            var ex = Assert.Throws<Exception>(() => ExcelExportImport.Export(report, template, 1, d1.AddDays(-1), d2, new NpgsqlConnection(cs)));
            Assert.Equal("Нет архивов за начало интервала", ex.Message);
            // Moving both ends back a year leaves no archive anywhere in the interval, which gives
            // the second message.
            ex = Assert.Throws<Exception>(() => ExcelExportImport.Export(report, template, 1, d1.AddYears(-1), d2.AddYears(-1), new NpgsqlConnection(cs)));
            Assert.Equal("Нет архивов в указанном интервале", ex.Message);

            // Без базы выгрузка все равно пишется: ни один распределитель не найден.
            ExcelExportImport.Export(report, template, 1, d1, d2, new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=nodb_" + Guid.NewGuid().ToString("N")));
            using (var p = new ExcelPackage(new FileInfo(report)))
                Assert.Equal(new object[] { "не найден", "не найден", "не найден" }, new[] { "E4", "E5", "E6" }.Select(a => p.Workbook.Worksheets["Распределители"].Cells[a].Value));
        }

        [Fact]
        public void Export_FromDatabase()
        {
            DateTime d1 = new DateTime(2024, 2, 1), d2 = new DateTime(2024, 3, 1);
            Seed(d1, d2);
            // The 1 passed to Export matches the id of the seeded house row.
            using (var conn = new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=" + db.Name))
                ExcelExportImport.Export(report, template, 1, d1, d2, conn);

            using (var p = new ExcelPackage(new FileInfo(report)))
            {
                var sp = p.Workbook.Worksheets["Распределители"];
                // Values are end minus start readings: 110 - 100 = 10 for 101 and 25 - 20 = 5 for
                // 102; 201 gets 0.
                Assert.Equal(new object[] { 10d, 5d, 0d }, new[] { sp.Cells["C4"].Value, sp.Cells["C5"].Value, sp.Cells["C6"].Value });
                // 201 - не распределитель (тип 100): в квартиры не попал.
                Assert.Equal("не найден", sp.Cells["E6"].Value);
                // With 201 excluded, flat 2 has no distributor data and gets "Н/Д".
                Assert.Equal("Н/Д", p.Workbook.Worksheets["Квартиры"].Cells["G4"].Value);
            }

            // Пустое показание на конец периода - распределитель "Н/Д", а не NaN
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + db.Name, "UPDATE \"Tepl\".\"DataArchiveTable\" SET \"DataValue\" = NULL WHERE prp_id = 12 AND \"DateValue\" = '2024-03-01'");
            // The update above empties the end-of-period reading of prp_id 12, which the seed
            // links to device 102, so only row 5 changes.
            using (var conn = new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=" + db.Name))
                ExcelExportImport.Export(report, template, 1, d1, d2, conn);
            using (var p = new ExcelPackage(new FileInfo(report)))
                Assert.Equal(new object[] { 0d, "Н/Д" }, new[] { "C5", "J5" }.Select(a => p.Workbook.Worksheets["Распределители"].Cells[a].Value));
        }

        /// <summary>
        /// Дом 1 с квартирами "1" и "2" (тип 3); приборы 101 (тип 303) и 102 (тип 299) в квартире 1,
        /// 201 (тип 100) в квартире 2; месячные архивы на начало и конец периода.
        /// </summary>
        private void Seed(DateTime d1, DateTime d2)
        {
            // TRUNCATE runs first so every call starts from the same rows whatever earlier tests
            // left in the shared database. Values are positional, so they follow each table's
            // column order; {0} and {1} become d1 and d2 as yyyy-MM-dd literals. Readings go 100
            // to 110 for point 11, 20 to 25 for 12 and 1 to 2 for 13.
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + db.Name, string.Format(
                "TRUNCATE \"Tepl\".\"Places_cnt\", \"Tepl\".\"ParametrResourse\", \"Tepl\".\"ParamResPlc_cnt\", \"Tepl\".\"Device_cnt\", \"Tepl\".\"PointRead\", \"Tepl\".\"DataArchiveTable\";" +
                "INSERT INTO \"Tepl\".\"Places_cnt\" VALUES (1, 0, 2, 'Дом', NULL), (2, 1, 3, '1', NULL), (3, 1, 3, '2', NULL);" +
                "INSERT INTO \"Tepl\".\"ParametrResourse\" VALUES (1, 1, 'Показание');" +
                "INSERT INTO \"Tepl\".\"ParamResPlc_cnt\" VALUES (11, 2, 1), (12, 2, 1), (13, 3, 1);" +
                "INSERT INTO \"Tepl\".\"Device_cnt\" VALUES (1, 303, '101', 1), (2, 299, '102', 1), (3, 100, '201', 1);" +
                "INSERT INTO \"Tepl\".\"PointRead\" (prp_id, dev_id) VALUES (11, 1), (12, 2), (13, 3);" +
                "INSERT INTO \"Tepl\".\"DataArchiveTable\" (prp_id, typ_arh, \"DateValue\", \"DataValue\") VALUES " +
                "(11, 3, '{0}', 100), (11, 3, '{1}', 110), (12, 3, '{0}', 20), (12, 3, '{1}', 25), (13, 3, '{0}', 1), (13, 3, '{1}', 2)",
                d1.ToString("yyyy-MM-dd"), d2.ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void Import_ExportedWorkbook()
        {
            var rec = Receivers();
            rec.Rows.Add("13", "ok", "1", "5");
            // An empty archive is enough here, since only names, addresses and receivers are read
            // back.
            ExcelExportImport.Export(report, template, rec, Flats(), Pull("101"), new SpreaderArhivs(), false);

            rec = Receivers();
            var lp = new ListPlaceDat();
            // Import fills fresh, empty containers through its ref parameters.
            ExcelExportImport.Import(report, ref rec, ref lp);
            Assert.Equal(new[] { "1", "2" }, lp.PlaceDatas.Select(x => x.Name));
            // Addresses come from the sheet text, so the leading zeros of "00101" survive; OrderBy
            // fixes the riser order before comparing.
            Assert.Equal(new[] { "00101", "102" }, lp.PlaceDatas[0].Risers.OrderBy(r => r.Key).Select(r => r.Value.Address));
            // Number, porch and floor come back, but the status is empty although "ok" was
            // exported.
            Assert.Equal(new object[] { "13", "", "1", "5" }, rec.Rows[0].ItemArray);
        }

        [Fact]
        public void Import_FewerThanFourSheets_Refused()
        {
            // A workbook with only the distributor sheet has fewer than the four sheets Import
            // accepts.
            using (var p = new ExcelPackage())
            {
                p.Workbook.Worksheets.Add("Распределители");
                p.SaveAs(new FileInfo(report));
            }
            var rec = Receivers();
            var lp = new ListPlaceDat();
            Assert.Throws<ExcelExportImport.WmbusImportException>(() => ExcelExportImport.Import(report, ref rec, ref lp));
        }
    }
}
