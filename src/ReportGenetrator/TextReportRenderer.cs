/*
 * Writes a report as a dBase III file, a delimited text file or a semicolon-separated ASQ text
 * file, and each render hook branches on Format. The hooks rely on the base renderer's call order.
 * OnBeginRender creates the dbf builder, and header cells then fill the DBF field list or the
 * per-column CSV format strings. Body start opens the output, each cell is buffered (DBF) or
 * written straight out, and row end flushes a DBF record or a line break. column_index,
 * string_params, cr, sznam and the writers are state shared between these hooks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

using ELW.Library.Math;
using Logging;
using Fensavo;


namespace ReportGenetrator {
    public sealed class TextReportRenderer : FileReportRenderer {
        public enum DataFormat {
            DBF,
            CSV,
			ASQ
        }
		
        public readonly DataFormat Format;
        dbfCreator cr;
        FileStream fs;
        /// <summary>
        /// Values of the current DBF row, indexed by column; rebuilt at each row start and encoded
        /// at row end.
        /// </summary>
        object[] all_data;
        StreamWriter tr;
        /// <summary>
        /// Per-column .NET format strings for CSV, filled while header cells are read and looked up
        /// by column index for each body cell.
        /// </summary>
        string[] string_params;
        /// <summary>
        /// Starts at -1 and is raised before use, so the first non-null header column gets index 0;
        /// it is reset only in the constructor.
        /// </summary>
        int column_index = -1;
        /// <summary>
        /// CSV field separator, set from the report's export type in the constructor.
        /// </summary>
        string separator;
        StreamWriter sw;
        /// <summary>
        /// Place property read for ASQ output; it must parse as an integer, since it is written as
        /// the first field of every row.
        /// </summary>
        string sznam;
        string field_separator = ";";

        internal TextReportRenderer(CustomReport report, string filename, DataFormat format)
            : base(report, filename) {
            // DBF output gets a rewritten name; other formats write to the given path as is.
            if (format == DataFormat.DBF) {
                FileName = ConvertOutFilename(filename);
            } else {
                FileName = filename;
            }
			if(!(report.SupportTextExport))	throw new ArgumentException("Этот шаблон не поддерживает экспорт в текстовые форматы");
			Format = format;
			column_index = -1;
            // Only CSV needs a separator: both comma variants use a semicolon, the double-tab
            // variant uses two tabs, and any other export type uses a single tab.
            if (Format == DataFormat.CSV) {
                switch (report.ExportType) {
                    case "CSV (разделитель - табуляция)":
                        separator = "\t";
                        break;
                    case "CSV (разделитель - запятая) Windows 1251":
                    case "CSV (разделитель - запятая)":
                        separator = ";";
                        break;
                    case "CSV (разделитель - двойная табуляция)":
                        separator = "\t\t";
                        break;
                    default:
                        separator = "\t";
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the DBF path from the requested one. A trailing "_export.csv" is dropped. If the
        /// last dot sits past position 7, the name keeps only the 7 characters before that dot plus
        /// the extension, and "7000" is prefixed. For example, C:\out\abcdefghij.dbf becomes
        /// C:\out\7000defghij.dbf, while abc.dbf becomes 7000abc.dbf.
        /// </summary>
        private static string ConvertOutFilename(string path) {
            string folder = Path.GetDirectoryName(path);
            string filename = Path.GetFileName(path).Replace("_export.csv", string.Empty);
            int i_point = filename.LastIndexOf('.');
            if (i_point > 7) {
                filename = filename.Substring(i_point - 7);
            }
            return folder + @"\7000" + filename;
        }

        /// <summary>
        /// Name for ASQ output: the place property parsed as an integer, then "_asq_", a
        /// yyyy-MM-dd_HHmmss stamp of the current time and ".prn". A non-numeric property throws
        /// FormatException.
        /// </summary>
        string GetPlaceVodoznakToFileName(CustomReport report) {
            int COL_VODOZNAK = report.Place;
            sznam = report.Db.GetPlaceProperty(COL_VODOZNAK, 20);
            return string.Format(@"{0}_asq_{1:0000-00-00_000000}.prn", int.Parse(sznam), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
        }

        /// <summary>
        /// Name for the Windows 1251 CSV variant, under a csv/ folder and stamped with the report
        /// end date as dd.MM.yyyy, because the date is already text when the outer format is
        /// applied.
        /// </summary>
        string GetDatabaseVodoznakToFileName(CustomReport report) {
            int COL_VODOZNAK = report.Place;
			return string.Format(@"{0}data_{1:yy_MM_dd}.csv", @"csv/", report.EndDate.ToString("dd.MM.yyyy"));
        }

        /// <summary>
        /// ASQ always gets its own name, but CSV only for the Windows 1251 variant. Every other CSV
        /// variant breaks out to the base name, as DBF does.
        /// </summary>
        public override string OverrideFriendlyFileName(CustomReport report) {
            switch (Format) {
                case DataFormat.ASQ:
                    return GetPlaceVodoznakToFileName(report);
                    
                case DataFormat.CSV:
                    if (report.ExportType == "CSV (разделитель - запятая) Windows 1251")
                        return GetDatabaseVodoznakToFileName(report);                   
                break;
            }

            return base.OverrideFriendlyFileName(report);
        }

        /// <summary>
        /// Only DBF needs the field builder; it must exist before header cells add fields to it.
        /// </summary>
        protected override void OnBeginRender(RenderEventArgs e) {
            if (Format != DataFormat.DBF) return;
            cr = new dbfCreator(DateTime.Now);
        }

        protected override void OnEndRender(RenderEventArgs e) {
            // Drops the CSV format table once rendering is done.
            string_params = null;
        }

        protected override void OnBeginRenderHeader(RenderEventArgs e) {
            // CSV allocates one format slot per column here. ASQ opens its output now, overwriting
            // any existing file, and writes three lines: row count, current time and the fixed
            // "1=1".
            if (Format == DataFormat.CSV)
                string_params = new string[e.ColumnCount];
            else if (Format == DataFormat.ASQ) {

                sw = new StreamWriter(FileName, false, System.Text.Encoding.GetEncoding(1251));
                int COL_VODOZNAK = report.Place;
	            // Cached for the first field of each ASQ body row.
	            sznam = report.Db.GetPlaceProperty(COL_VODOZNAK, 20);
				
                sw.Write("{0}\r\n{1}\r\n1=1\r\n", e.RowCount, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), int.Parse(sznam));
            }
        }

        protected override void OnRenderHeaderCell(RenderHeaderCellEventArgs e) {
            // Null columns are skipped without advancing column_index.
            if (e.Column == null) return;
            column_index++;
            string caption, field_type;
			caption = e.Column.GetStyleProperty("dbf_caption");
            field_type = e.Column.GetStyleProperty("dbf_type");
            switch (Format) {
                case DataFormat.DBF:
                    // A missing dbf_caption gives FIELD plus the index, e.g. FIELD3 for the fourth
                    // column, and a missing dbf_type gives X(0). A '|' in the type becomes ',', so
                    // N(10|2) is passed as N(10,2).
                    if (string.IsNullOrEmpty(caption)) caption = "FIELD" + column_index.ToString();
                    if (string.IsNullOrEmpty(field_type)) field_type = "X(0)";
                    field_type = field_type.Replace('|', ',');
                    cr.AddField(caption, field_type);
                    break;
                case DataFormat.CSV:
                    // A column without dbf_type gets an empty format, as an unknown type does.
                    // Splitting "numeric(10,2)" gives "numeric","10","2","", so the format is
                    // "#.##". For "numeric(10)" the third part is empty, so the format is "#". A
                    // bare "numeric" has no third part and fails.
                    string[] spl_type = (field_type ?? string.Empty).ToLower().Split(new char[] { ' ', '(', ',', '|', ')' });
                    switch (spl_type[0]) {
                        case "numeric":
                            string_params[column_index] = '#' + (spl_type[2] == string.Empty ? string.Empty : '.' + new string('#', int.Parse(spl_type[2])));
                            break;
                        case "datetime":
                            string_params[column_index] = "dd.MM.yyyy";
                            break;
                        case "text":
                        case "char":
                        case "varchar":
                        case "hidden":
                        case "int":
                            string_params[column_index] = string.Empty;
                            break;
                        default:
                            // Other type names are compared against three lookup strings; a match
                            // gets the date format, anything else gets none.
                            string type_name = spl_type[0];
                            if (type_name == StringLookup.cq(1163792402)
                                || type_name == StringLookup.cq(1163847099)
                                || type_name == StringLookup.cq(1163793345)) {
                                string_params[column_index] = "dd.MM.yyyy";
                            } else {
                                string_params[column_index] = string.Empty;
                            }
                            break;
                    }
                    break;
            }
        }

        protected override void OnBeginRenderBody(RenderEventArgs e, List<int> sorted_roots, Dictionary<int, HeaderCellRecord> columns) {
            switch (Format) {
                case DataFormat.DBF:
                    // The header is written first so records can follow it; it is rewritten at
                    // body end.
                    fs = File.Create(FileName);
                    byte[] header = cr.HaderContent;
                    fs.Write(header, 0, header.Length);
                    break;
                case DataFormat.CSV:
                    // Writer setup depends on the variant: the Windows 1251 code page, UTF-8
                    // without a byte-order mark, or UTF-16 via Encoding.Unicode.
                    if(report.ExportType == "CSV (разделитель - запятая) Windows 1251") {
                        System.Text.Encoding NewEncoding = System.Text.Encoding.GetEncoding(1251); //Windows Cyrillic
                        tr = new StreamWriter(FileName, false, NewEncoding);
                    } else if (report.ExportType == "CSV (разделитель - запятая)") {
                        tr = new StreamWriter(FileName, false, new UTF8Encoding(false));
                        // Only the plain comma variant gets a caption row. It holds the second
                        // item of each root column record in sorted_roots order, with separators
                        // between captions but not after the last one.
                        int i2 = 0;
                        foreach (int i in sorted_roots) {
                            HeaderCellRecord r = columns[i];
                            tr.Write(r.Data.ItemArray[1]);
                            if (i2 < sorted_roots.Count - 1) tr.Write(separator);
                            i2++;
                        }
                        tr.Write("\r\n");                    
                    }
                    else {
                        tr = new StreamWriter(FileName, false, Encoding.Unicode);
                    }
                    break;
                case DataFormat.ASQ:
                    break;
            }
        }

        protected override void OnEndRenderBody(RenderEventArgs e) {
            switch (Format) {
                case DataFormat.DBF:
                    // data_block is appended after the records written row by row.
                    if (fs.CanWrite) fs.Write(cr.data_block, 0, cr.data_block.Length);
                    // The header went out before the records: it is written again with their count.
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Write(cr.HaderContent, 0, cr.HaderContent.Length);
                    fs.Close();
                    break;
                case DataFormat.CSV:
                    tr.Close();
                    break;
                case DataFormat.ASQ:
                    sw.Close();
                    break;
            }
        }

        protected override void OnBeginRenderBodyRow(RenderBodyRowEventArgs e) {
            // A fresh array per row, sized to the DBF field count, so cells missing from a row
            // stay null.
            if (Format == DataFormat.DBF) all_data = new object[cr.FieldCount];
        }

        protected override void OnEndRenderBodyRow(RenderBodyRowEventArgs e) {
            switch (Format) {
                case DataFormat.DBF:
                    try {
                        // An encoding failure is logged with the row's fourth value and that row
                        // is dropped; the export goes on with the next row.
                        byte[] b = cr.BinaryRecord(all_data);
                        fs.Write(b, 0, b.Length);
                    } catch (Exception ex) {
                        Logger.Error(string.Format("Ошибка экспорта dBase III ({0}): {1}", ex.Message, e.RowData[3]));
                    }
                    break;
                case DataFormat.CSV:
                    // The comma variant always ends lines with CRLF; the others use the platform
                    // newline.
                    if(report.ExportType == "CSV (разделитель - запятая)") {
                        tr.Write("\r\n");
                    }else{
                        tr.Write(Environment.NewLine);
                    }
                    break;
                case DataFormat.ASQ:
                    sw.Write(Environment.NewLine);
                    break;
            }
        }

        protected override void OnRenderBodyCell(RenderBodyCellEventArgs e) {
            object obj = e.CellData;
            switch (Format) {
                case DataFormat.DBF:
                    // NaN and infinite doubles are stored as DBNull, like database nulls.
                    if (Convert.IsDBNull(obj) || (obj is double && (double.IsNaN((double)obj) || double.IsInfinity((double)obj)))) obj = DBNull.Value;
                    all_data[e.ColumnIndex] = obj;
                    break;
                case DataFormat.CSV:
                    // The separator goes before every cell but the first, so no line ends with
                    // one.
                    if (e.ColumnIndex > 0) {
                        tr.Write(separator);
                    }
                    string format = string_params[e.ColumnIndex];
                    if(report.ExportType == "CSV (разделитель - запятая)") {
                        while(format.Contains(StringLookup.cq(1163793189))) format = format.Replace('#', '0');
                    }
                    // Empty and non-finite values write nothing, except in the double-tab variant,
                    // which writes "ON".
                    if (Convert.IsDBNull(obj) || (obj is double && (double.IsNaN((double)obj) || double.IsInfinity((double)obj)))) {
                        if(report.ExportType == "CSV (разделитель - двойная табуляция)") {
                            tr.Write("ON");
                        }else{
                            tr.Write(string.Empty);
                        }
                    } else if (obj is DateTime) {
                        // Dates with no column format fall back to dd.MM.yyyy.
                        tr.Write(((DateTime)obj).ToString(string.IsNullOrEmpty(format) ? "dd.MM.yyyy" : format));
                    } else if (obj is double) {
                        // Floating values use the invariant culture, so the decimal mark is a dot.
                        // With format "#.##", 3.14159 gives 3.14 and 0.5 gives .5.
                        tr.Write(((double)obj).ToString(format, System.Globalization.CultureInfo.InvariantCulture));
                    } else if (obj is float) {
                        tr.Write(((float)obj).ToString(format, System.Globalization.CultureInfo.InvariantCulture));
                    } else if (obj is string) {
                        tr.Write(obj.ToString());
                    } else if (obj is int) {
                        // Integers use the current culture; an empty format gives the general
                        // form.
                        tr.Write(((int)obj).ToString(format));
                    } else if (obj is long) {
                        tr.Write(((long)obj).ToString(format));
                    } else {
                        tr.Write(obj.ToString());
                    }
                    break;
                case DataFormat.ASQ:
                    // Column 0 first writes the cached place number and then its own value. Column
                    // 2 is replaced by "1=1" and its value is not written.
                    switch (e.ColumnIndex) {
                        case 0:
                            sw.Write("{0}", int.Parse(sznam));
                            sw.Write(field_separator);
                            break;
                        case 2:
                            sw.Write("1=1");
                            sw.Write(field_separator);
                            return;
                    }
                    if (Convert.IsDBNull(obj) || (obj is double && (double.IsNaN((double)obj) || double.IsInfinity((double)obj)))) {
                        sw.Write(string.Empty);
                    } else if (obj is DateTime) {
                        sw.Write(((DateTime)obj).ToString("dd.MM.yyyy HH:mm:ss"));
                    } else if (obj is double) {
                        // Doubles and floats are scaled by 1000 and truncated toward zero: 0.0127
                        // becomes 12 and -1.5 becomes -1500.
                        sw.Write(((int)((double)obj * 1000)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    } else if (obj is float) {
                        sw.Write(((int)((float)obj * 1000)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    } else if (obj is string) {
                        sw.Write(obj.ToString());
                    } else if (obj is int) {
                        sw.Write(((int)obj).ToString(System.Globalization.CultureInfo.InstalledUICulture));
                    } else if (obj is long) {
                        sw.Write(((long)obj).ToString(System.Globalization.CultureInfo.InstalledUICulture));
                    } else {
                        sw.Write(obj.ToString());
                    }
                    // Every ASQ field, including the last, is followed by a semicolon.
                    sw.Write(field_separator);
                    break;
            }
        }
    }
}
