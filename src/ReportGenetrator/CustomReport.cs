/*
 * An abstract base for one report run: it checks the run parameters once in the constructor, then
 * fetches the header, body, type, columns, formulas and export type through the abstract Request
 * methods, each only on first read, and keeps the result in a private field. A null field means
 * "not loaded yet", so a failed or null request is tried again on the next read. Reading BodyData
 * also reads Columns and may append a totals row built from the columns' "forall" styles, which is
 * also what sets the flag behind HasSummayRow. UpdateCache loads every cached property at once by
 * reflection, and ExportFormats builds the list of offered formats from the template files and the
 * column styles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Fensavo;

namespace ReportGenetrator
{
    public abstract partial class CustomReport
    {
        protected const string COLUMN_DATE_TEXT = "Дата";
        protected const string COLUMN_DEFAULT_NAME = "F";
        /// <summary>
        /// Префикс имени колонки значения параметра (за ним следует prp_id).
        /// </summary>
        public const string ColumnPattern = "prp";

        /// <summary>
        /// The cached values below stay null until their property is first read. After that, each
        /// property returns the same object without asking the subclass again.
        /// </summary>
        private DataTable _header;
        private DataTable _body;
        private ReportType? _type = null;
        private ReportColumn[] _columns = null;
        private ReportFormula[] _formulas = null;
        private string _placeName = null;
        private string _placeNameParent = null;
        private string _exportType = null;
        /// <summary>
        /// Stays null until the body is loaded. It then becomes true only when some column has a
        /// "forall" style whose value is not "vhod".
        /// </summary>
        private bool? _isFooter = null;

        public readonly ReportPostGR1 Db;

        public readonly int Id;
        public readonly int Place;
        public readonly int Archive;
        public readonly DateTime StartDate;
        public readonly DateTime EndDate;

        public abstract DataTable AnalyticData { get; }


        protected abstract DataTable RequestHeader();
        protected abstract DataTable RequestData();
        protected abstract ReportType? RequestType();
        protected abstract ReportColumn[] RequestColumns();
        protected abstract ReportFormula[] RequestFormulas();
        protected abstract string RequestExportType();


        /// <summary>
        /// Checks run in order, and the first failure throws: db must be non-null, place at least
        /// 0, archive from 0 to 5, and startDate no later than endDate. Equal dates are allowed,
        /// and id is not checked at all.
        /// </summary>
        internal CustomReport(ReportPostGR1 db, Int32 id, Int32 place, Int32 archive, DateTime startDate, DateTime endDate)
        {
            if (db == null)
            {
                throw new ArgumentNullException("CustomReport.db");
            }
            Db = db;

            if (place < 0)
            {
                throw new ArgumentOutOfRangeException("CustomReport.place");
            }
            Place = place;

            if (archive < 0 || archive > 5)
            {
                throw new ArgumentOutOfRangeException("CustomReport.archive");
            }
            Archive = archive;


            if (startDate > endDate)
            {
                throw new ArgumentOutOfRangeException("CustomReport.startDate || CustomReport.endDate");
            }
            StartDate = startDate;
            EndDate = endDate;

            Id = id;
        }



        /// <summary>
        /// The header table must already have the columns GroupID, FieldText, FieldParent,
        /// FieldStyle, PropertyID and Sort. A null text or style is stored as an empty string, and
        /// the row is appended after the existing ones.
        /// </summary>
        protected static void InsertRowToHeader(DataTable header, Int32 groupId, string text, Int32 parentId, string style, Int32 paramId, Int32 sort)
        {
            DataRow row = header.NewRow();
            row["GroupID"] = groupId;
            row["FieldText"] = text ?? string.Empty;
            row["FieldParent"] = parentId;
            row["FieldStyle"] = style ?? string.Empty;
            row["PropertyID"] = paramId;
            row["Sort"] = sort;

            header.Rows.Add(row);
        }

        /// <summary>
        /// Builds one extra row for the loaded body from each column's styles written as
        /// "key=value". Only the key "forall" counts. The row is added to the body only if at least
        /// one such style has a value other than "vhod".
        /// </summary>
        private void InsertRowWheterGroup()
        {
            string field;
            DataRow newRow = _body.NewRow();

            _isFooter = false;

            // Holds the last column of Time type. That cell is labelled after the row is added,
            // replacing any aggregate placed there.
            int timeColumn = -1;
            for (int col = 0; col < Columns.Length; col++)
            {
                field = Columns[col].FieldNameDB;
                if (Columns[col].type_data == (int)TypeForAnalitic.Time)
                {
                    timeColumn = col;
                }
                foreach (string s in Columns[col].Styles)
                {
                    // A style with no '=' or with more than one, such as "a=b=c", does not give
                    // exactly two parts and is ignored.
                    string[] styleArgs = s.Split('=');
                    if (styleArgs.Length != 2)
                    {
                        continue; // invalid argument
                    }
                    string key = styleArgs[0];
                    string value = styleArgs[1];
                    // Only the value is lower-cased, so "Sum" and "sum" match the same case, while
                    // the key must be exactly "forall".
                    if (value != null)
                    {
                        value = value.ToLower();
                    }
                    if (key != "forall")
                    {
                        continue; // not forall
                    }
                    // "vhod" puts negative infinity into double columns and continues before the
                    // footer flag is set, so on its own it never produces a totals row.
                    if (value == "vhod")
                    {
                        if (_body.Columns[field].DataType == typeof(double))
                        {
                            newRow[field] = double.NegativeInfinity;
                        }
                        continue;
                    }
                    // Any other forall value turns the footer on, even one that matches none of
                    // the cases below.
                    _isFooter = true;
                    if (value == "sum")
                    {
                        // Null, DBNull and NaN cells are skipped. The cast needs every other cell
                        // to hold a boxed double. An empty body gives 0.
                        double sum = 0;
                        foreach (DataRow row in _body.Rows)
                        {
                            if (row[field] != null && row[field] != DBNull.Value && !double.IsNaN((double)row[field]))
                                sum += Convert.ToDouble(row[field]);
                        }
                        newRow[field] = sum;
                        continue;
                    }
                    if (value == "min" || value == "max")
                    {
                        // The search starts from the opposite extreme and counts usable cells; if
                        // none are found, it writes 0. For example, cells 3, NaN and 7 give 3 for
                        // min and 7 for max. There is no continue here, but the weigth check below
                        // does not match these values.
                        int count = 0;
                        double t = value == "min" ? double.MaxValue : double.MinValue;
                        foreach (DataRow row in _body.Rows)
                        {
                            if (row[field] != null && row[field] != DBNull.Value && !double.IsNaN((double)row[field]))
                            {
                                t = value == "min" ? Math.Min(t, Convert.ToDouble(row[field])) : Math.Max(t, Convert.ToDouble(row[field]));
                                count += 1;
                            }
                        }
                        if (count > 0)
                        {
                            newRow[field] = t;
                        }
                        else
                        {
                            newRow[field] = 0d;
                        }
                    }
                    // The text after '|' names the weight column, lower-cased along with the
                    // value. A value with no '|' makes the index throw. For example, values 10 and
                    // 20 with weights 1 and 3 give (10 + 60) / 4 = 17.5.
                    if (value.StartsWith("weigth"))
                    {
                        string p = value.Split('|')[1];
                        int count = 0;
                        double sum =0;
                        double weigth = 0;
                        foreach (DataRow row in _body.Rows)
                        {
                            if (row[field] != null && row[field] != DBNull.Value && row[p] != null && row[p] != DBNull.Value)
                            {
                                if (!double.IsNaN((double)row[field]) && !double.IsNaN((double)row[p]))
                                {
                                    sum += Convert.ToDouble(row[field]) * Convert.ToDouble(row[p]);
                                    weigth += Convert.ToDouble(row[p]);
                                    count += 1;
                                }
                            }
                        }
                        // A total weight of zero or less writes 0 instead of dividing.
                        if (count > 0 && weigth > 0)
                        {
                            newRow[field] = sum/weigth;
                        }
                        else
                        {
                            newRow[field] = 0d;
                        }
                    }
                }
            }
            if (!_isFooter.Value)
            {
                return;
            }
            // The row is set after it is added. It is the same DataRow object, so the label still
            // lands in the table.
            _body.Rows.Add(newRow);
            if (timeColumn != -1)
            {
                newRow[timeColumn] = "Итого";
            }
        }


        /// <summary>
        /// Collects the declared public properties, instance and static, of the type and then of
        /// each base type in turn. The recursion stops at the null base of object, and Union drops
        /// duplicates.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            if (type == null)
            {
                return Enumerable.Empty<PropertyInfo>();
            }
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).Union(GetProperties(type.BaseType));
        }

        /// <summary>
        /// Reads every property marked with UpdateCacheAttribute and throws the values away, so
        /// each lazy getter loads and caches its data. An exception from any getter stops the loop
        /// and reaches the caller.
        /// </summary>
        public void UpdateCache()
        {
            IEnumerable<PropertyInfo> props = GetProperties(this.GetType());
            foreach (PropertyInfo p in props)
            {
                object[] attrs = p.GetCustomAttributes(typeof(UpdateCacheAttribute), true);
                if (attrs.Length > 0)
                {
                    p.GetValue(this, null);
                }
            }
        }

        /// <summary>
        /// Two reports match when Id, place, archive and both dates are equal. Db is not compared,
        /// and null gives false.
        /// </summary>
        public virtual bool CompareParams(CustomReport report)
        {
            return
                (report != null) &&
                (Id == report.Id) &&
                (Place == report.Place) &&
                (Archive == report.Archive) &&
                (StartDate == report.StartDate) &&
                (EndDate == report.EndDate);
        }



        #region Info - 
        /// <summary>
        /// The template path comes from the database for this report's Id.
        /// </summary>
        public virtual string GetTemplateFileName()
        {
            return Db.GetReportTemplateFile(Id);
        }

        public virtual string GetHtmlTemplateFileName()
        {
            return Db.GetReportHtmlTemplateFile(Id);
        }
        #endregion


        #region Properties

        [UpdateCache]
        public string PlaceName
        {
            get
            {
                // Uses the first row of the place info as "address, кв. number". A place with no
                // rows makes Rows[0] throw.
                if (_placeName == null)
                {
                    DSPlacePostGr dsPlace = Db.GetPlaceInfo(Place);
                    _placeName = (dsPlace.PlaceInfo.Rows[0]["BuildingAddress"]?.ToString() + ", кв. " +
                                    dsPlace.PlaceInfo.Rows[0]["AppartmentNumber"]?.ToString());
                }
                return _placeName;
            }
        }

        [UpdateCache]
        public string PlaceNameParent
        {
            get
            {
                if (_placeNameParent == null)
                {
                    DSPlacePostGr dsPlace = Db.GetPlaceInfo(Place);
                    // The parent is looked up through place_id of the place's first row. When the
                    // parent has no rows, an empty string is cached, so the lookup is not
                    // repeated.
                    DSPlacePostGr dsPlaceParent = Db.GetPlaceInfo(dsPlace.PlaceInfo[0].place_id);
                    if (dsPlaceParent.PlaceInfo.Count > 0)
                    {
                        _placeNameParent = (dsPlaceParent.PlaceInfo.Rows[0]["BuildingAddress"]?.ToString() + ", кв. " +
                          dsPlaceParent.PlaceInfo.Rows[0]["AppartmentNumber"]?.ToString());
                    }
                    else
                    {
                        _placeNameParent = string.Empty;
                    }
                }
                return _placeNameParent;
            }
        }

        [UpdateCache]
        public DataTable HeaderData
        {
            get
            {
                // If the subclass returns null, the exception leaves _header null, so the next
                // read calls RequestHeader again.
                if (_header == null)
                {
                    _header = RequestHeader();
                    if (_header == null)
                    {
                        throw new NullReferenceException("CustomReport.HeaderData");
                    }
                }
                return _header;
            }
        }

        /// <summary>
        /// Дерево заголовка: узлы с колонками ConstantsNameField.CustomReportTreeAttr.
        /// </summary>
        public DataTable LabelTree
        {
            // Returns the same table instance as HeaderData.
            get { return HeaderData; }
        }

        [UpdateCache]
        public DataTable BodyData
        {
            get
            {
                // The totals row is added once, right after loading. This reads Columns, so the
                // columns are loaded with the body.
                if (_body == null)
                {
                    _body = RequestData();
                    if (_body == null)
                    {
                        throw new NullReferenceException("CustomReport.BodyData");
                    }
                    InsertRowWheterGroup();
                }
                return _body;
            }
        }

        [UpdateCache]
        public ReportType Type
        {
            get
            {
                // A null from RequestType leaves _type empty. Then .Value throws
                // InvalidOperationException, and the next read asks again.
                if (!_type.HasValue)
                {
                    _type = RequestType();
                }
                return _type.Value; // if _type == Null => throw
            }
        }

        [UpdateCache]
        public ReportColumn[] Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = RequestColumns();
                    if (_columns == null)
                    {
                        throw new NullReferenceException("CustomReport.Columns");
                    }
                }
                return _columns;
            }
        }

        [UpdateCache]
        public ReportFormula[] Formulas
        {
            get
            {
                if (_formulas == null)
                {
                    _formulas = RequestFormulas();
                    if (_formulas == null)
                    {
                        throw new NullReferenceException("CustomReport.Formulas");
                    }
                }
                return _formulas;
            }
        }

        [UpdateCache]
        public string ExportType
        {
            get
            {
                if (_exportType == null)
                {
                    _exportType = RequestExportType();
                    if (_exportType == null)
                    {
                        throw new NullReferenceException("CustomReport.ExportType");
                    }
                }
                return _exportType;
            }
        }

        public bool NumberingColumns
        {
            get
            {
                // This is a case-sensitive substring search, so the marker may sit anywhere inside
                // the export type text.
                return (ExportType.IndexOf("NumberingColumns") >= 0);
            }
        }

        public string FriendlyFileName
        {
            get
            {
                string parent = PlaceNameParent;
                // The result has the form "report_parent_place_date_", with a trailing underscore.
                // The date is today's short date in the current culture's format.
                return string.Format("{0}_{1}_{2}_{3}_", Db.GetReportName(Place, Id), parent, PlaceName, DateTime.Now.ToShortDateString());
            }
        }

        public ExportFormatType[] ExportFormats
        {
            get
            {
                // Excel is always listed first. It becomes xlsm only when the trimmed template
                // path ends in exactly ".xlsm", which is a case-sensitive check. Web is added when
                // an HTML template exists. The text formats are added only when SupportTextExport
                // is true, and ASQ only for one exact export type.
                List<ExportFormatType> formats = new List<ExportFormatType>();
                string excelKey = ExportFormatType.KEY_XLSX;
                string excelName = "Excel";
                string templateName = GetTemplateFileName();
                if (!string.IsNullOrWhiteSpace(templateName))
                {
                    templateName = templateName.Trim();
                    if (Path.GetExtension(templateName) == ".xlsm")
                    {
                        excelKey = ExportFormatType.KEY_XLSM;
                    }
                }

                formats.Add(new ExportFormatType(excelName, excelKey));
                if (!string.IsNullOrWhiteSpace(GetHtmlTemplateFileName()))
                {
                    formats.Add(new ExportFormatType("Web", ExportFormatType.KEY_HTML));
                }

                if (!SupportTextExport)
                {
                    return formats.ToArray();
                }
                formats.Add(new ExportFormatType("dBASE IV", ExportFormatType.KEY_DBF));
                formats.Add(new ExportFormatType("CSV", ExportFormatType.KEY_CSV));
                formats.Add(new ExportFormatType("Растров", "rstv"));
                if (ExportType == "__MUSORPRINEMRCCR")
                {
                    formats.Add(new ExportFormatType("Счетчики РКЦ (ACS)", ExportFormatType.KEY_ASQ));
                }
                return formats.ToArray();
            }
        }

        public bool SupportTextExport
        {
            get
            {
                // Returns true only if every column has both a forall and a textclassifier style
                // property, so an empty column list gives true. In a simple report whose first
                // column is a Date, that column's style text is overwritten first. The change
                // stays on the cached column object.
                for (int i = 0; i < Columns.Length; i++)
                {
                    var column = Columns[i];
                    if (column.type_data == (int)TypeForAnalitic.Date && Type == ReportType.SimpleReport && i == 0)
                    {
                        column.styleAttributes = "forall = vhod";
                    }

                    if (column.GetStyleProperty("forall") == null || column.GetStyleProperty("textclassifier") == null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool HasSummayRow
        {
            get
            {
                // The flag is set only while the body loads, so it reads BodyData first when the
                // flag is still unset.
                if (!_isFooter.HasValue)
                    _ = BodyData;
                
                return _isFooter.Value;
            }
        }
        #endregion
    }
}
