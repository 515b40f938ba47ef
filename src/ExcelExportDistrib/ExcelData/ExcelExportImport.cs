/*
 * Fills a copy of an EPPlus workbook template and saves it as a new file. The template has sheets
 * for distributors, receiving modules, flats, a heat meter and a report. Import reads the
 * distributor and receiver sheets back into a place list and an address table. The database
 * overload of Export gathers the distributor devices of a place and takes each one's consumption
 * as the difference between its first and last archived values in the interval. It then passes the
 * result to the workbook overload with arhiv set. The workbook overload matches template rows to
 * risers by address, writes readings or "Н/Д" marks, and installs the formulas that spread the
 * heat-meter total over flats.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using BDConfigTepl;
using DeviceWork;
using DeviceWork.wmbus;
using DistributorData;
using Logging;
using Fensavo;

namespace ExcelExportDistrib.ExcelData
{
    /// <summary>
    /// All members are static, and every sheet is looked up by its Russian name, so a template
    /// whose sheet names differ gives null worksheets and the first cell access fails.
    /// </summary>
    public class ExcelExportImport
    {
        /// <summary>
        /// First data row on the distributor sheet; the rows above hold headers and the period
        /// dates in C2 and E2.
        /// </summary>
        const int spreadersStartRow = 4;
        /// <summary>
        /// First data rows of the receiver and flat sheets; every scan, formula range and totals
        /// row is built from these constants.
        /// </summary>
        const int recieversStartRow = 2;
        const int flatsStartRow = 3;

        const string spreadersWorksheetName = "Распределители";
        const string recieversWorksheetName = "Приемные модули";
        const string flatsWorksheetName = "Квартиры";
        const string heatMeterWorksheetName = "Теплосчетчик";
        const string reportWorksheetName = "Отчёт";

        /// <summary>
        /// Last distributor row with both column A and column B filled, never below
        /// spreadersStartRow. Because it is static, all calls share it; the spreader scan writes it
        /// before the flat formulas read it.
        /// </summary>
        private static int spreadersEndRow;

        /// <summary>
        /// Writes into a copy of template_filename and saves it as filename. With arhiv true,
        /// column C gets the consumption from arh.arhivs for each address. Otherwise column C gets
        /// the live CurrentValue from pull, and column K gets that device's error text.
        /// </summary>
        public static void Export(string filename, string template_filename, DataTable dtwmbus_address, ListPlaceDat lpData,
            wmbus_Pull pull, SpreaderArhivs arh, bool arhiv)
        {
            var reportFileInfo = new FileInfo(filename);
            var templateFileInfo = new FileInfo(template_filename);

            // An existing report is deleted first so SaveAs writes a new file; the FileInfo is
            // recreated so its cached state no longer shows the deleted file.
            if (reportFileInfo.Exists)
            {
                reportFileInfo.Delete();
                reportFileInfo = new FileInfo(filename);
            }
            
            // The package is loaded from the template, and only the SaveAs target is written, so
            // the template itself stays unchanged.
            using (var package = new ExcelPackage(templateFileInfo))
            {
                var house = new List<string>();
                var row = spreadersStartRow;

                var worksheetHeatMeter = package.Workbook.Worksheets[heatMeterWorksheetName];
                var worksheetFlats = package.Workbook.Worksheets[flatsWorksheetName];

                row = spreadersStartRow;
                var worksheetSpreaders = package.Workbook.Worksheets[spreadersWorksheetName];
                if (arhiv)
                {
                    // In archive mode the period shown starts one day before DateStart and ends at
                    // DateEnd; otherwise both cells show today's date.
                    worksheetSpreaders.Cells["C2"].Value = arh.DateStart.AddDays(-1).ToString("dd.MM.yyyy");
                    worksheetSpreaders.Cells["E2"].Value = arh.DateEnd.ToString("dd.MM.yyyy");
                }
                else
                {
                    worksheetSpreaders.Cells["C2"].Value = DateTime.Now.ToString("dd.MM.yyyy");
                    worksheetSpreaders.Cells["E2"].Value = DateTime.Now.ToString("dd.MM.yyyy");
                }

                // Maps each template address, with leading zeros removed, to its row, so "000123"
                // and "123" meet. Rows 4 to 9999 are scanned, and only rows with both column A and
                // column B filled count. A repeated address keeps its first row.
                var dict_adr = new Dictionary<string, int>();
                for (int j = spreadersStartRow; j < 10000; j++)
                {
                    if (worksheetSpreaders.Cells[j, 1].Value != null && worksheetSpreaders.Cells[j, 2].Value != null)
                    {
                        var adress = worksheetSpreaders.Cells[j, 2].Value.ToString().TrimStart('0');
                        if (dict_adr.ContainsKey(adress) == false)
                        {
                            dict_adr.Add(adress, j);
                        }
                    }
                }

                foreach (PlaceData placeData in lpData.PlaceDatas)
                {
                    foreach (RiserInfo riserInfo in placeData.Risers.Values)
                    {
                        // The sheet lookup uses the trimmed address, but pull and arh are keyed by
                        // the untrimmed riserInfo.Address, so their keys must be spelled exactly
                        // as the riser's address.
                        if (dict_adr.ContainsKey(riserInfo.Address.TrimStart('0')))
                        {
                            row = dict_adr[riserInfo.Address.TrimStart('0')];
                            // For a device present in the poll, status column J is cleared before
                            // the archive or live branch fills column C. The signal level and
                            // parent address then go to columns D and E.
                            if (pull.AdrRemout_RemDevice.ContainsKey(riserInfo.Address))
                            {
                                //ok status
                                worksheetSpreaders.Cells[row, 10].Value = "";
                                if (arhiv)
                                {
                                    // An address missing from arhivs gets zero consumption and
                                    // "Н/Д". The matching flat is the one whose column A, without
                                    // leading zeros, equals the place name; it is marked "Н/Д" in
                                    // column G so the flat formulas treat it as a flat without
                                    // data.
                                    if (arh.arhivs.ContainsKey(riserInfo.Address))
                                    {
                                        worksheetSpreaders.Cells[row, 3].Value = arh.arhivs[riserInfo.Address];
                                    }
                                    else
                                    {
                                        worksheetSpreaders.Cells[row, 10].Value = "Н/Д";
                                        worksheetSpreaders.Cells[row, 3].Value = 0d;
                                        //find and set zero flat
                                        for (int j = flatsStartRow; j < 10000; j++)
                                        {
                                            if (worksheetFlats.Cells[j, 1].Value != null)
                                            {
                                                var req = worksheetFlats.Cells[j, 1].Value.ToString().TrimStart('0');
                                                if (req == placeData.Name)
                                                {
                                                    worksheetFlats.Cells[j, 7].Value = "Н/Д";
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Live mode ignores archives and takes the reading held in the
                                    // poll entry.
                                    worksheetSpreaders.Cells[row, 3].Value = pull.AdrRemout_RemDevice[riserInfo.Address].CurrentValue;
                                    //error status
                                    worksheetSpreaders.Cells[row, 11].Style.WrapText = true;
                                    worksheetSpreaders.Cells[row, 11].Value = pull.AdrRemout_RemDevice[riserInfo.Address].Errors;
                                }
                                worksheetSpreaders.Cells[row, 4].Value = pull.AdrRemout_RemDevice[riserInfo.Address].LevelSignal;
                                worksheetSpreaders.Cells[row, 5].Value = pull.AdrRemout_RemDevice[riserInfo.Address].ParentDeviceAdress;
                            }
                            else
                            {
                                // A device absent from the poll gets the same "Н/Д" marking as a
                                // missing archive, plus "Н/Д" in its signal and parent columns.
                                worksheetSpreaders.Cells[row, 4].Value = "Н/Д";
                                worksheetSpreaders.Cells[row, 5].Value = "Н/Д";
                                worksheetSpreaders.Cells[row, 10].Value = "Н/Д";
                                worksheetSpreaders.Cells[row, 3].Value = 0d;
                                for (int j = flatsStartRow; j < 10000; j++)
                                {
                                    if (worksheetFlats.Cells[j, 1].Value != null)
                                    {
                                        var req = worksheetFlats.Cells[j, 1].Value.ToString().TrimStart('0');
                                        if (req == placeData.Name)
                                        {
                                            worksheetFlats.Cells[j, 7].Value = "Н/Д";
                                            break;
                                        }
                                    }
                                }
                            }
                            // A non-empty column AZ (52) on the row overrides the status written
                            // above. Column J is cleared and D is set to -87. E gets the first
                            // column of the first row of dtwmbus_address, or "13" when that table
                            // has no rows.
                            if ((worksheetSpreaders.Cells[row, 52].Value != null) && (worksheetSpreaders.Cells[row, 52].Value.ToString().Length > 0))
                            {
                                worksheetSpreaders.Cells[row, 10].Value = "";
                                worksheetSpreaders.Cells[row, 4].Value = -87;
                                if (dtwmbus_address.Rows.Count > 0 && dtwmbus_address.Rows[0][0] != null)
                                    worksheetSpreaders.Cells[row, 5].Value = dtwmbus_address.Rows[0][0].ToString();
                                else 
                                    worksheetSpreaders.Cells[row, 5].Value = "13";
                            }
                        }
                    }
                    if (!house.Contains(placeData.Name))
                    {
                        house.Add(placeData.Name);
                    }
                }

                // A second pass runs over the same filled rows. Any row whose column C is still
                // empty matched no riser, so it is marked "не найден" and its flat gets "Н/Д".
                // When the pass ends, row holds the last filled row, which becomes
                // spreadersEndRow.
                for (int j = spreadersStartRow; j < 10000; j++)
                {
                    if (worksheetSpreaders.Cells[j, 1].Value != null && worksheetSpreaders.Cells[j, 2].Value != null)
                    {
                        var zad = worksheetSpreaders.Cells[j, 1].Value.ToString().TrimStart('0');
                        if (worksheetSpreaders.Cells[j, 3].Value == null)
                        {
                            worksheetSpreaders.Cells[j, 4].Value = "Н/Д";
                            worksheetSpreaders.Cells[j, 5].Value = "не найден";
                            worksheetSpreaders.Cells[j, 10].Value = "Н/Д";
                            worksheetSpreaders.Cells[j, 3].Value = 0d;
                            // The flat row is found by searching column A of the flats sheet for
                            // the flat name, compared without leading zeros.
                            for (int k = flatsStartRow; k < 10000; k++)
                            {
                                if (worksheetFlats.Cells[k, 1].Value != null && worksheetFlats.Cells[k, 1].Value.ToString().TrimStart('0') == zad)
                                {
                                    worksheetFlats.Cells[k, 7].Value = "Н/Д";
                                    break;
                                }
                            }
                        }
                        row = j;
                    }
                }
                spreadersEndRow = row;
                // With no filled rows, row stays at spreadersStartRow, and this floor keeps every
                // formula range at least one row long.
                if (spreadersEndRow < spreadersStartRow) spreadersEndRow = spreadersStartRow;

                // Assigning one formula to a range makes EPPlus shift its relative references row
                // by row, so F5 looks up I5 and F6 looks up I6. The lookup table is the fixed
                // block N4:O53 of the same sheet, and an exact match returns column O.
                worksheetSpreaders.Cells[spreadersStartRow, 6, spreadersEndRow, 6].Formula = 
                    string.Format("VLOOKUP(I{0},{1}!$N$4:$O$53,2,0)", spreadersStartRow, spreadersWorksheetName);

                // Per row, column G is C times F, and column H is G times the heat-meter rate
                // Теплосчетчик!D14.
                var addrSpreadersG = string.Format("G{0}:G{1}", spreadersStartRow, row < spreadersStartRow ? spreadersStartRow : row);
                var addrSpreadersGText = string.Format("C{0}*F{1}", spreadersStartRow, spreadersStartRow);
                
                worksheetSpreaders.Cells[addrSpreadersG].Formula = addrSpreadersGText;

                // D13 and D14 are written again after the flat loop, using the flat sheet's end
                // row; those later formulas are the ones saved.
                worksheetHeatMeter.Cells["D13"].Formula = string.Format("SUMIF({0}!G{1}:G{2},\"<>Н/Д\",{0}!H{1}:H{2})",
                    flatsWorksheetName, flatsStartRow, row);
                // The 0.0000001 fallback keeps D14 defined when D13 is zero or negative, so the H
                // cells never divide by zero.
                worksheetHeatMeter.Cells["D14"].Formula = "IF($D$13 > 0,$D$10/$D$13,0.0000001)";

                var addrSpreadersH = string.Format("H{0}:H{1}", spreadersStartRow, row < spreadersStartRow ? spreadersStartRow : row);
                var addrSpreadersHText = string.Format("G{0}*{1}!$D$14", spreadersStartRow, heatMeterWorksheetName);

                worksheetSpreaders.Cells[addrSpreadersH].Formula = addrSpreadersHText;

                row = recieversStartRow;

                var worksheetReceivers = package.Workbook.Worksheets[recieversWorksheetName];
                // Writes one receiver row per DataRow, from row 2 in columns A to D. The table
                // needs columns named ClNumbe, ClFloor, ClPorch and ClStatus whenever it has rows.
                // The database overload passes an empty table, so nothing is written then.
                foreach (DataRow adRow in dtwmbus_address.Rows)
                {
                    var clNumbe = adRow["ClNumbe"].ToString();
                    var clFloor = adRow["ClFloor"].ToString();
                    var clPorch = adRow["ClPorch"].ToString();
                    var clStatus = adRow["ClStatus"].ToString();
                    worksheetReceivers.Cells[row, 1].Value = clNumbe;
                    worksheetReceivers.Cells[row, 2].Value = clPorch;
                    worksheetReceivers.Cells[row, 3].Value = clFloor;
                    worksheetReceivers.Cells[row, 4].Value = clStatus;
                    row++;
                }

                // Walks the flat sheet from row 3 to the first empty column A. Each row gets
                // formulas keyed on its column A name, and column G ("Н/Д" or not) decides which
                // of them yield values.
                row = flatsStartRow;
                while (true)
                {
                    // Each row and its column A value are logged, and the try keeps a logging
                    // failure from stopping the export.
                    Logger.AddMessage("row = " + row);
                    try { Logger.AddMessage("worksheetFlats.Cells[row, 1].Value = " + worksheetFlats.Cells[row, 1].Value); }
                    catch (Exception) { }
                    if (worksheetFlats.Cells[row, 1].Value == null || worksheetFlats.Cells[row, 1].Value.ToString().Length == 0)
                        break;
                    // Column C sums column H of every distributor row whose column A equals this
                    // flat's name, over rows 4 to spreadersEndRow. A flat marked "Н/Д" gets 0. For
                    // example, two distributors with H values of 1.2 and 0.8 give C = 2.0.
                    var addrF = string.Format(
                        "IF(G{3}=\"Н/Д\",0,SUMIF({0}!A{1}:A{2},{4}!A{3},{0}!H{1}:H{2}))",
                        spreadersWorksheetName, spreadersStartRow, spreadersEndRow, row, flatsWorksheetName);
                    worksheetFlats.Cells[row, 3].Formula = addrF;

                    // Column D charges flats with data by column B at rate D15. Column E charges
                    // "Н/Д" flats by column B at rate D25. So at most one of D and E is non-zero
                    // for a flat.
                    var addrACox = string.Format("IF(G{0}=\"Н/Д\",0,{1}!$D$15*B{0})", row, heatMeterWorksheetName);
                    worksheetFlats.Cells[row, 4].Formula = addrACox;

                    var addrAChv = string.Format("IF(G{0}=\"Н/Д\",{1}!$D$25*B{0},0)", row, heatMeterWorksheetName);
                    worksheetFlats.Cells[row, 5].Formula = addrAChv;

                    // Column H sums distributor column G for the flat, and it feeds the SUMIF in
                    // Теплосчетчик!D13.
                    var addrRealConsumpValue = string.Format("IF(G{3}=\"Н/Д\",0,SUMIF({0}!A{1}:A{2},{4}!A{3},{0}!G{1}:G{2}))",
                        spreadersWorksheetName, spreadersStartRow, spreadersEndRow, row, flatsWorksheetName);
                    worksheetFlats.Cells[row, 8].Formula = addrRealConsumpValue;

                    row++;
                }
                // The loop leaves row on the first empty row, so stepping back gives the last flat
                // row. For example, with flats in rows 3 to 7, the loop stops at 8 and row becomes
                // 7.
                row--;
                var addrTotal = string.Format("F{0}:F{1}", flatsStartRow, row);
                // Column F is C+D+E, set as one shared formula over all flat rows.
                var addrTotalValue = string.Format("C{0}+D{0}+E{0}", flatsStartRow);
                worksheetFlats.Cells[addrTotal].Formula = addrTotalValue;
                
                // D13 sums column H over flats with data. D21 sums column B over "Н/Д" flats, and
                // D16 sums it over all flats. D20 = D16 - D21 is therefore the B total of flats
                // with data, which D15 divides into D11.
                worksheetHeatMeter.Cells["D13"].Formula = string.Format("SUMIF({0}!G{1}:G{2},\"<>Н/Д\",{0}!H{1}:H{2})", flatsWorksheetName, flatsStartRow, row);
                worksheetHeatMeter.Cells["D14"].Formula = "IF($D$13 > 0,$D$10/$D$13,0.0000001)";
                worksheetHeatMeter.Cells["D15"].Formula = "$D$11/$D$20";

                var HeatMeterDCells16addr = string.Format("B{0}:B{1}", flatsStartRow, row);
                worksheetHeatMeter.Cells["D16"].Formula = "SUM(Квартиры!" + HeatMeterDCells16addr + ")";
                worksheetHeatMeter.Cells["D20"].Formula = "$D$16-$D$21";

                // With D16 = 1000 and D21 = 200, D23 is 0.2 and D20 is 800. D24 then takes 20
                // percent of D4, D27 keeps the other 80 percent, and D25 charges D24/200 per unit
                // of B to each "Н/Д" flat.
                var HeatMeterD21addr = string.Format("SUMIF({0}!G{1}:G{2},\"Н/Д\",{0}!B{1}:B{2})", flatsWorksheetName, flatsStartRow, row);
                worksheetHeatMeter.Cells["D21"].Formula = HeatMeterD21addr;
                worksheetHeatMeter.Cells["D23"].Formula = "$D$21/$D$16";
                worksheetHeatMeter.Cells["D24"].Formula = "$D$23*$D$4";
                // The IF returns 0 when no flat is "Н/Д", which avoids dividing by a zero D21.
                worksheetHeatMeter.Cells["D25"].Formula = "IF($D$21 > 0,($D$24)/$D$21,0)";
                worksheetHeatMeter.Cells["D27"].Formula = "$D$4-$D$24";

                // A totals row goes one blank row below the last flat. Columns C to E sum the flat
                // columns, and F adds those three sums.
                worksheetFlats.Cells[row + 2, 1].Value = "Итого, Гкал";
                worksheetFlats.Cells[row + 2, 3].Formula = string.Format("SUM(C{0}:C{1})", flatsStartRow, row);
                worksheetFlats.Cells[row + 2, 4].Formula = string.Format("SUM(D{0}:D{1})", flatsStartRow, row);
                worksheetFlats.Cells[row + 2, 5].Formula = string.Format("SUM(E{0}:E{1})", flatsStartRow, row);
                worksheetFlats.Cells[row + 2, 6].Formula = string.Format("C{0}+D{0}+E{0}", row + 2);

                // Report cells G18 to G24 fetch columns E, H, D, C and F of the flat whose column
                // A equals Отчёт!D5. MATCH with 0 needs an exact name; otherwise the cells show
                // #N/A.
                var worksheetReport = package.Workbook.Worksheets[reportWorksheetName];
                var report18addrF = string.Format("INDEX({0}!E{1}:E{2}, MATCH($D$5,{0}!A{1}:A{2},0),1)", flatsWorksheetName, flatsStartRow, row);
                worksheetReport.Cells[18, 7].Formula = report18addrF;

                var report19addrH = string.Format("INDEX({0}!H{1}:H{2}, MATCH($D$5,{0}!A{1}:A{2},0),1)", flatsWorksheetName, flatsStartRow, row);
                worksheetReport.Cells[19, 7].Formula = report19addrH;

                var report20addrD = string.Format("INDEX({0}!D{1}:D{2}, MATCH($D$5,{0}!A{1}:A{2},0),1)", flatsWorksheetName, flatsStartRow, row);
                worksheetReport.Cells[20, 7].Formula = report20addrD;

                var report21addrC = string.Format("INDEX({0}!C{1}:C{2}, MATCH($D$5,{0}!A{1}:A{2},0),1)", flatsWorksheetName, flatsStartRow, row);
                worksheetReport.Cells[21, 7].Formula = report21addrC;

                var report24addrF = string.Format("INDEX({0}!F{1}:F{2}, MATCH($D$5,{0}!A{1}:A{2},0),1)", flatsWorksheetName, flatsStartRow, row);
                worksheetReport.Cells[24, 7].Formula = report24addrF;

                package.Workbook.Properties.Title = "Таблица распределителей WMBUS";
                package.Workbook.Properties.Author = "Иван Иванов";
                package.Workbook.Properties.Company = "Компания Пример";
                package.Workbook.Properties.Comments = "Файл выгружен " + DateTime.Now.ToLongDateString();
                package.Workbook.Protection.LockWindows = false;

                package.SaveAs(reportFileInfo);
            }
        }

        /// <summary>
        /// Builds the Export inputs from the database for place plc_id and archive type type_arh,
        /// then writes the workbook in archive mode with an empty receiver table. If Connect does
        /// not return ALLRIGHT, the database steps are skipped and Export still runs with no
        /// places.
        /// </summary>
        public static void Export(string filename, string template_filename, int plc_id, DateTime dateStart, DateTime dateEnd,
            IDbConnection dbconnect, int type_arh = 3)
        {
            var lpData = new ListPlaceDat();
            var arh = new SpreaderArhivs() { DateStart = dateStart, DateEnd = dateEnd };

            var dtwmbus_address = new DataTable();

            var polldev = new wmbus_Pull();

            var connec = new BDConnectPostGre1();

            if (connec.Connect(dbconnect.ConnectionString) == StorageResponce.ALLRIGHT)
            {
                connec.IsCachTable = false;
                try
                {
                    var relList = new List<RiserRelation>();

                    var ResIDs = new List<int>();

                    //выбор нужных параметров
                    var pr = connec.GetPointReadAll();
                    // prp_dv maps a parameter id to its device id. devints maps a device id to its
                    // type id, and devnumbs maps a device id to its number. A repeated prp_id
                    // makes Add throw.
                    if (pr != null)
                    {
                        var prp_dv = new Dictionary<int, int>();

                        var devints = new Dictionary<int, int>();

                        var devnumbs = new Dictionary<int, string>();

                        //взять детекторы и их типы
                        foreach (DataRow rowpr in pr.Rows)
                        {
                            var dev_id = (int) rowpr["dev_id"];
                            var prp_id = (int) rowpr["prp_id"];

                            prp_dv.Add(prp_id, dev_id);
                        }

                        // When plc_id has no connections, the first place returned by
                        // GetAssessmentPlace is tried instead. Devices are still requested with
                        // the original plc_id.
                        var brplc = connec.GetConnect(plc_id);
                        if (brplc != null)
                        {
                            if (brplc.Rows.Count == 0)
                            { 
                                var br = connec.GetAssessmentPlace(plc_id);
                                if (br.Count > 0)
                                {
                                    var plc_idd = br[0].place_id;
                                    brplc = connec.GetConnect(plc_idd);
                                }
                            }
                            foreach (DataRow brRow in brplc.Rows)
                            {
                                var id = (int) brRow["id"];
                                var config_plc = connec.GetConfigConnect(id);
                                if (config_plc == null || config_plc.Count == 0)
                                    continue;

                                foreach (Fensavo.DSResPlc.ResPlcRow configRow in config_plc)
                                {
                                    var res_id = configRow.res_id;
                                    var connects = connec.GetDevice(plc_id, res_id);
                                    // A null device list stops the remaining configuration rows of
                                    // this connection, not just the current one.
                                    if (connects == null)
                                        break;
                                    foreach (Fensavo.DSDevice.DeviceRow connRow in connects)
                                    {
                                        // A null device number becomes "", and the first type and
                                        // number seen for a device id are the ones kept.
                                        if (connRow.IsNumbeNull())
                                            connRow.Numbe = "";
                                        var dev_id = (int) connRow.dev_id;
                                        var dev_type_id = (int) connRow.dev_typ_id;
                                        if (devints.ContainsKey(dev_id) == false)
                                        {
                                            devints.Add(dev_id, dev_type_id);
                                            if (devnumbs.ContainsKey(dev_id) == false)
                                            {
                                                devnumbs.Add(dev_id, connRow.Numbe);
                                            }
                                        }
                                    }
                                }
                            }

                            var po = connec.GetAssessmentChildPlace(plc_id);
                            foreach (Fensavo.DSPlacePostGr.PlaceInfoRow bpRow in po)
                            {
                                if (bpRow.IsCommentObjectNull())
                                    bpRow.CommentObject = string.Empty;
                                if (bpRow.IsNameObjectNull())
                                    bpRow.NameObject = string.Empty;

                                // Only child places with typ_id 3 become PlaceData. A name already
                                // in the list is skipped, so of two places with one name, only the
                                // first contributes devices.
                                if (bpRow.typ_id != 3)
                                {
                                    continue;
                                }

                                var pd = lpData.PlaceDatas.Find(placeData => placeData.Name == bpRow.NameObject);
                                if (pd == null)
                                {
                                    var placeData = new PlaceData(bpRow.NameObject);
                                    lpData.PlaceDatas.Add(placeData);

                                    var rss = connec.GetAssessmentParameters(bpRow.plc_id);
                                    if (rss != null)
                                    {
                                        // A parameter becomes a riser only if it maps to a device
                                        // whose type is in distributors; risers are keyed 1, 2, 3
                                        // in parameter order. The parameter id goes into ResIDs
                                        // and into the relation as res_id, so its archive column
                                        // can be found later.
                                        var prp_idss = rss.Select(r => r.prp_id).ToList();
                                        if (prp_idss.Count > 0)
                                        {
                                            var num = 1;
                                            foreach (var pidd in prp_idss)
                                            {
                                                if (prp_dv.ContainsKey(pidd))
                                                {
                                                    var dev_id = prp_dv[pidd];
                                                    if (devints.ContainsKey(dev_id))
                                                    {
                                                        var dev_typ_id = devints[dev_id];
                                                        if (distributors.Contains(dev_typ_id))
                                                        {
                                                            var riserInfo = new RiserInfo(devnumbs[dev_id]);
                                                            placeData.Risers.Add(num++, riserInfo);
                                                            var relation =
                                                                new RiserRelation
                                                                {
                                                                    place = placeData,
                                                                    riserInfo = riserInfo,
                                                                    dev_id = dev_id,
                                                                    dev_typ_id = dev_typ_id,
                                                                    res_id = pidd
                                                                };
                                                            relList.Add(relation);
                                                            // The poll gets an entry for every distributor
                                                            // number, so the workbook overload always takes its
                                                            // archive branch for these risers. A device number
                                                            // met twice makes Add throw.
                                                            polldev.AdrRemout_RemDevice.Add(devnumbs[dev_id], new RemoutDeviceInfo() { Addres = devnumbs[dev_id] });
                                                            ResIDs.Add(pidd);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Rows come back one per archive date. The first must fall exactly on
                    // dateStart and the last exactly on dateEnd, or an exception stops the export;
                    // an empty result also throws.
                    var dtDistributors = GetDataTable(ResIDs.ToArray(), type_arh, dateStart, dateEnd, connec);
                    if (dtDistributors.Rows.Count > 0)
                    {
                        var dw = (DateTime) dtDistributors.Rows[0]["date"];
                        var dlc = (DateTime) dtDistributors.Rows[dtDistributors.Rows.Count - 1]["date"];
                        if (dw != dateStart)
                            throw new Exception("Нет архивов за начало интервала");
                        else if (dlc != dateEnd)
                            throw new Exception("Нет архивов за конец интервала");

                        // Consumption is the last value minus the first for each parameter column.
                        // For example, 1520.5 at the start and 1610.0 at the end give the riser
                        // 89.5. A DBNull at either end leaves no entry, and a repeated address
                        // makes Add throw.
                        foreach (var relation in relList)
                        {
                            var res_id = relation.res_id;
                            var v1 = dtDistributors.Rows[0][res_id.ToString(CultureInfo.InvariantCulture)];
                            var v2 = dtDistributors.Rows[dtDistributors.Rows.Count - 1][res_id.ToString(CultureInfo.InvariantCulture)];
                            if (!(v1 is DBNull) && !(v2 is DBNull))
                            {
                                var arch = (double) v2 - (double) v1;
                                arh.arhivs.Add(relation.riserInfo.Address, arch);
                            }
                        }
                    }
                    else 
                        throw new Exception("Нет архивов в указанном интервале");
                }
                finally { try { connec.Close(); } catch(Exception) { } }
            }
            // This call is reached only when the database block did not throw; an exception there
            // passes through after the finally closes the connection, and Close errors are
            // ignored.
            Export(filename, template_filename, dtwmbus_address, lpData, polldev, arh, true);
        }
       
        /// <summary>
        /// Ties a riser to its place, device id and device type, and to the parameter id whose
        /// archive column gives its consumption.
        /// </summary>
        class RiserRelation
        {
            public PlaceData place;
            public RiserInfo riserInfo;
            public int res_id;
            public int dev_id;
            public int dev_typ_id;
        }

        /// <summary>
        /// Reads a filled workbook back. Each distributor row, from row 4 to the first empty column
        /// A, adds a riser to the place named in A, creating that place if it is new. Each receiver
        /// row from row 2 adds a row to dtwmbus_address. Both inputs are appended to, not cleared.
        /// </summary>
        public static void Import(string filename, ref DataTable dtwmbus_address, ref ListPlaceDat lpData)
        {
            using (var package = new ExcelPackage(new FileInfo(filename)))
            {
                // Only the worksheet count is checked here, so a workbook with four or more sheets
                // but other names fails later at a null sheet.
                if (package.Workbook.Worksheets.Count < 4)
                {
                    throw new WmbusImportException("Листов в документе меньше 4");
                }

                var worksheetSpreaders = package.Workbook.Worksheets[spreadersWorksheetName];
                for (var row = spreadersStartRow; worksheetSpreaders.Cells[row, 1].Value != null; row++)
                {
                    var Name = worksheetSpreaders.Cells[row, 1].Value.ToString();
                    // Column B must be filled wherever column A is, because it is read without a
                    // null check. Riser keys continue from the place's current count, so a place
                    // read in two rows gets keys 1 and 2.
                    var Address = worksheetSpreaders.Cells[row, 2].Value.ToString();

                    var p = lpData.PlaceDatas.FirstOrDefault(x => x.Name == Name);
                    if (p == null)
                    {
                        p = new PlaceData(Name);
                        lpData.PlaceDatas.Add(p);
                    }
                    p.Risers.Add(p.Risers.Count + 1, new RiserInfo(Address));
                }

                var worksheetReceivers = package.Workbook.Worksheets[recieversWorksheetName];
                for (var row = recieversStartRow; worksheetReceivers.Cells[row, 1].Value != null; row++)
                {
                    var clNumbe = worksheetReceivers.Cells[row, 1].Value.ToString();
                    var clPorch = string.Empty;
                    // An empty porch or floor cell throws on ToString, and the value is then left
                    // as an empty string.
                    try { clPorch = worksheetReceivers.Cells[row, 2].Value.ToString(); }
                    catch (Exception) { }
                    var clFloor = string.Empty;
                    try { clFloor = worksheetReceivers.Cells[row, 3].Value.ToString(); }
                    catch (Exception) { }
                    // Values are added by position as number, "", porch, floor, so dtwmbus_address
                    // needs at least four columns in that order.
                    dtwmbus_address.Rows.Add(clNumbe, "", clPorch, clFloor);
                }
            }
        }


        /// <summary>
        /// Pivots archive values into one row per date and one double column per parameter id,
        /// named by its invariant string. Rows appear in the order their dates first occur in the
        /// GetArhivMany result, and the caller treats the first and last rows as the interval ends.
        /// </summary>
        private static DataTable GetDataTable(int[] parameterIds, int archiveType, DateTime startDate, DateTime endDate, ConnectBDConfig connectBdConfig)
        {
            var ret = new DataTable();
            ret.Columns.Add("date", typeof(DateTime));
            foreach (var parameterId in parameterIds)
            {
                ret.Columns.Add(parameterId.ToString(CultureInfo.InvariantCulture), typeof(double));
            }

            var valMany = connectBdConfig.GetArhivMany(parameterIds, archiveType,
                startDate, endDate);

            foreach (DataRow valRow in valMany.Tabb)
            {
                // The row for a date is found with a DataTable filter built from the value's
                // string form; a date not seen before opens a new row.
                var finds = ret.Select("date = '" + valRow["DateValue"] + "'");

                DataRow addRow;
                if (finds.Length == 0)
                {
                    addRow = ret.NewRow();
                    addRow[0] = valRow["DateValue"];
                    ret.Rows.Add(addRow);
                }
                else
                {
                    addRow = finds[0];
                }

                // The target column is found by the pr_id string, which matches only when pr_id
                // formats the same way as the invariant integer column names.
                var index = ret.Columns.IndexOf(valRow["pr_id"].ToString());
                if (Convert.IsDBNull(valRow["DataValue"]))
                {
                    // A null reading is stored as DBNull, so the DBNull check in Export skips
                    // the distributor and it is later reported as "Н/Д".
                    addRow[index] = DBNull.Value;
                }
                else
                {
                    addRow[index] = valRow["DataValue"];
                }
            }

            return ret;
        }

        /// <summary>
        /// Raised by Import when the workbook has fewer than four sheets; the format overloads pass
        /// their arguments to string.Format.
        /// </summary>
        public class WmbusImportException : Exception
        {
            public WmbusImportException()
            {
            }

            public WmbusImportException(string message)
                : base(message)
            {
            }

            public WmbusImportException(string format, params object[] args)
                : base(string.Format(format, args))
            {
            }

            public WmbusImportException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            public WmbusImportException(string format, Exception innerException, params object[] args)
                : base(string.Format(format, args), innerException)
            {
            }
        }


        /// <summary>
        /// Device type ids that the database overload of Export treats as distributors; devices of
        /// any other type are not turned into risers.
        /// </summary>
        static List<int> distributors = new List<int>() { 299, 303, 323, 327 };
    }
}
