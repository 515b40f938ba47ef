/*
 * Runs the report generator's database reads and writes over the connection inherited from
 * PostGR1. It loads report templates and sub-templates, template columns, formulas with their
 * values, analytics ranges and archive-type masks, and it also executes SQL text passed in as a
 * whole. Every query is built by Command, which binds arguments by position as p0, p1 and so on.
 * Queries that return a table go through Fill into a new plain or typed DataTable. Texts run by
 * ExecuteNonQuery and ExecuteDataTable are appended to a shared log, and ExecutionLog returns that
 * log and then empties it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Fensavo;
using Npgsql;
using ReportGenetrator.Ds;

namespace ReportGenetrator
{
    /// <summary>
    /// Доступ отчетов к базе "Tepl": шаблоны, колонки, формулы и выполнение запросов отчета.
    /// </summary>
    public partial class ReportPostGR1 : PostGR1
    {
        /// <summary>
        /// Receives one line for each SQL text passed to ExecuteNonQuery or ExecuteDataTable; the
        /// template and column loaders below do not write here.
        /// </summary>
        private readonly StringBuilder _executionLog = new StringBuilder();

        /// <param name="connection">Подключение или null (тогда Connect).</param>
        /// <param name="owner">Не используется.</param>
        public ReportPostGR1(IDbConnection connection, object owner)
            : base(connection)
        {
        }

        /// <summary>
        /// Запросы, выполненные с последнего чтения.
        /// </summary>
        public string ExecutionLog
        {
            get
            {
                // Reading clears the log, so two reads in a row return the accumulated text and
                // then an empty string.
                string log = _executionLog.ToString();
                _executionLog.Clear();
                return log;
            }
        }

        private NpgsqlCommand Command(string sql, params object[] parameters)
        {
            var cmd = new NpgsqlCommand(sql, Connection);
            for (int i = 0; i < parameters.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, parameters[i]);
            }
            return cmd;
        }

        /// <summary>
        /// Fills the given table, typed or plain, with the query's rows and returns the same
        /// instance, so callers can create and fill a table in one expression.
        /// </summary>
        private T Fill<T>(T table, string sql, params object[] parameters) where T : DataTable
        {
            new NpgsqlDataAdapter(Command(sql, parameters)).Fill(table);
            return table;
        }

        public void ExecuteNonQuery(string sql)
        {
            // The text is logged before it runs, so a statement that fails still appears in
            // ExecutionLog.
            _executionLog.AppendLine(sql);
            Command(sql).ExecuteNonQuery();
        }

        /// <summary>
        /// Результат последней выборки текста из нескольких команд.
        /// </summary>
        public DataTable ExecuteDataTable(string sql)
        {
            _executionLog.AppendLine(sql);
            var ds = new DataSet();
            new NpgsqlDataAdapter(Command(sql)).Fill(ds);
            // A text with several statements yields one table per result set, and only the last
            // one is returned: for "SELECT 1; SELECT 2" that is the table holding 2. A text that
            // produces no result set gives an empty DataTable rather than null.
            return ds.Tables.Count > 0 ? ds.Tables[ds.Tables.Count - 1] : new DataTable();
        }

        /// <summary>
        /// Column list shared by every template loader, so each loader fills the same columns of
        /// PaternRep_cntDataTable; the trailing space allows a WHERE clause to be appended
        /// directly.
        /// </summary>
        private const string PatternColumns = @"SELECT pat_id, ""Name"", parent_pat_id, ""Comment"", pat_type, pat_file, htmlpat_file,
            ""PlcPropFilter"", ""endOfDayHour"", typ_arh, txt_export FROM ""Tepl"".""PaternRep_cnt"" ";

        /// <summary>
        /// Appends the caller's WHERE/ORDER BY text to PatternColumns and copies the typed rows
        /// into an array; no matches give an empty array.
        /// </summary>
        private PaternRep_cntRow[] Patterns(string where, params object[] parameters)
        {
            var table = Fill(new PaternRep_cntDataTable(), PatternColumns + where, parameters);
            var rows = new PaternRep_cntRow[table.Count];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = table[i];
            return rows;
        }

        public PaternRep_cntRow LoadReport(int reportId)
        {
            var rows = Patterns("WHERE pat_id = @p0", reportId);
            // A missing template raises ArgumentException instead of returning null; when several
            // rows match, the first one returned is used.
            if (rows.Length == 0)
                throw new ArgumentException("Шаблон отчета не найден: " + reportId);
            return rows[0];
        }

        public PaternRep_cntRow[] LoadSubReportList(int reportId)
        {
            // Returns direct children only, ordered by pat_id; the parent template itself is not
            // part of the result.
            return Patterns(@"WHERE parent_pat_id = @p0 ORDER BY pat_id", reportId);
        }

        /// <summary>
        /// Шаблоны типа места (кроме подотчетов) без шаблонов текущих значений.
        /// </summary>
        public PaternRep_cntRow[] LoadReportWithoutCurrentList(int placeType)
        {
            // coalesce turns a NULL pat_type into 0, so untyped templates land in this list; a
            // plain NOT IN would drop them, because NULL NOT IN (6, 7) is not true. Only top-level
            // templates linked to the place type through PaternToPlc are returned.
            return Patterns(@"WHERE parent_pat_id IS NULL AND coalesce(pat_type, 0) NOT IN (6, 7)
                AND pat_id IN (SELECT t.pat_id FROM ""Tepl"".""PaternToPlc"" t WHERE t.typ_id = @p0) ORDER BY ""Name"", pat_id", placeType);
        }

        /// <summary>
        /// Шаблоны текущих значений типа места.
        /// </summary>
        public PaternRep_cntRow[] LoadReportForCurrentList(int placeType)
        {
            // A NULL pat_type never matches IN (6, 7), so untyped templates appear only in
            // LoadReportWithoutCurrentList; between them, the two lists cover every top-level
            // template of the place type.
            return Patterns(@"WHERE parent_pat_id IS NULL AND pat_type IN (6, 7)
                AND pat_id IN (SELECT t.pat_id FROM ""Tepl"".""PaternToPlc"" t WHERE t.typ_id = @p0) ORDER BY ""Name"", pat_id", placeType);
        }

        public string GetReportHtmlTemplateFile(int reportId)
        {
            object file = Command(@"SELECT htmlpat_file FROM ""Tepl"".""PaternRep_cnt"" WHERE pat_id = @p0", reportId).ExecuteScalar();
            // ExecuteScalar returns null when the template row is missing and DBNull when the
            // column is empty; both cases become null.
            return file == null || file == DBNull.Value ? null : (string)file;
        }

        /// <summary>
        /// Имя шаблона; специальным отчетам (id &lt; 0) - имя места.
        /// </summary>
        public string GetReportName(int placeId, int reportId)
        {
            // A negative reportId switches the lookup to Places_cnt by placeId: (5, -1) returns
            // the name of place 5, and any other negative id behaves the same.
            object name = reportId < 0
                ? Command(@"SELECT ""Name"" FROM ""Tepl"".""Places_cnt"" WHERE plc_id = @p0", placeId).ExecuteScalar()
                : Command(@"SELECT ""Name"" FROM ""Tepl"".""PaternRep_cnt"" WHERE pat_id = @p0", reportId).ExecuteScalar();
            // A missing row or a NULL name gives an empty string, whereas
            // GetReportHtmlTemplateFile returns null in the same situation.
            return name == null || name == DBNull.Value ? string.Empty : (string)name;
        }

        /// <summary>
        /// Колонки шаблона по порядку: вид значения из "InfoViewParametrrep", параметр ресурса из "ElToPR_Rep",
        /// стиль из "VisiblAtr".
        /// </summary>
        public ReportColumn[] GetReportColumns(PaternRep_cntRow report)
        {
            // The LEFT JOINs keep columns that have no view settings or resource binding, and
            // coalesce turns the gaps into 0 or '' so the Field<int> reads below do not meet NULL.
            // A column with several matching rows in InfoViewParametrrep or ElToPR_Rep appears
            // once per match. Columns with equal fSort are ordered by prrep_id.
            var table = Fill(new DataTable(), @"SELECT r.prrep_id, r.""Name"", r.""Formula"", r.""VisiblAtr"",
                    coalesce(i.type_data, 0) AS type_data, coalesce(i.""AdditionProp"", 0) AS ""AdditionProp"",
                    coalesce(i.""AdditionProp2"", 0) AS ""AdditionProp2"", coalesce(i.""skipNull"", '') AS ""skipNull"",
                    coalesce(e.""ParamRes_id"", 0) AS ""ParamRes_id""
                FROM ""Tepl"".""ParametrRep_cnt"" r
                LEFT JOIN ""Tepl"".""InfoViewParametrrep"" i ON i.prrep_id = r.prrep_id
                LEFT JOIN ""Tepl"".""ElToPR_Rep"" e ON e.prrep_id = r.prrep_id AND e.pat_id = r.pat_id
                WHERE r.pat_id = @p0 ORDER BY r.""fSort"", r.prrep_id", report.pat_id);
            var columns = new List<ReportColumn>();
            foreach (DataRow row in table.Rows)
            {
                // Name, Formula and VisiblAtr can be NULL in the table and are turned into empty
                // strings here; skipNull has already been coalesced in SQL.
                columns.Add(new ReportColumn(row.Field<string>("Name") ?? string.Empty, row.Field<int>("type_data"))
                {
                    id = row.Field<int>("prrep_id"),
                    Formula = row.Field<string>("Formula") ?? string.Empty,
                    styleAttributes = row.Field<string>("VisiblAtr") ?? string.Empty,
                    AdditionProp = row.Field<int>("AdditionProp"),
                    AdditionProp2 = row.Field<int>("AdditionProp2"),
                    skipNull = row.Field<string>("skipNull"),
                    ParamRes_id = row.Field<int>("ParamRes_id"),
                });
            }
            return columns.ToArray();
        }

        /// <summary>
        /// Формулы шаблона ("PatternFormula") с их значениями ("PatternFormulaValue").
        /// </summary>
        public ReportFormula[] GetReportFormulas(int reportId)
        {
            var formulas = new List<ReportFormula>();
            // A NULL Order sorts as 0, ahead of positive orders: formulas with Order NULL, 2 and 1
            // load as NULL, 1, 2.
            foreach (DataRow row in Fill(new DataTable(), @"SELECT id_form, pat_id, ""Name_id"", ""Formula"", coalesce(""Order"", 0) AS ""Order""
                FROM ""Tepl"".""PatternFormula"" WHERE pat_id = @p0 ORDER BY ""Order"", id_form", reportId).Rows)
            {
                var formula = new ReportFormula
                {
                    id_form = row.Field<int>("id_form"),
                    pat_id = row.Field<int>("pat_id"),
                    Name_id = row.Field<string>("Name_id"),
                    Formula = row.Field<string>("Formula"),
                    Order = row.Field<int>("Order"),
                };
                var values = new List<ReportFormulaValue>();
                // Values are read with one extra query per formula, keyed by its id_form, in
                // value_id order; a formula without values gets an empty array.
                foreach (DataRow v in Fill(new DataTable(), @"SELECT value_id, formula_id, ""Name"", coalesce(type, 0) AS type,
                        coalesce(type_data, 0) AS type_data, coalesce(data_id, 0) AS data_id, coalesce(""LevelData"", 0) AS ""LevelData"",
                        coalesce(""AdditionProp"", 0) AS ""AdditionProp"", coalesce(""AdditionProp2"", 0) AS ""AdditionProp2""
                    FROM ""Tepl"".""PatternFormulaValue"" WHERE formula_id = @p0 ORDER BY value_id", formula.id_form).Rows)
                {
                    values.Add(new ReportFormulaValue
                    {
                        value_id = v.Field<int>("value_id"),
                        formula_id = v.Field<int>("formula_id"),
                        Name = v.Field<string>("Name"),
                        type = v.Field<int>("type"),
                        type_data = v.Field<int>("type_data"),
                        data_id = v.Field<int>("data_id"),
                        LevelData = v.Field<int>("LevelData"),
                        AdditionProp = v.Field<int>("AdditionProp"),
                        AdditionProp2 = v.Field<int>("AdditionProp2"),
                    });
                }
                formula.ReportFormulaValues = values.ToArray();
                formulas.Add(formula);
            }
            return formulas.ToArray();
        }

        /// <summary>
        /// Значения формулы колонки columnId ("Tepl"."GetFormulValue").
        /// </summary>
        public FormulValueNodeRow[] GetFormulValueNodeList(int patternId, int columnId)
        {
            // fv_id is aliased as prrep_id so the function's rows fit the prrep_id column of
            // FormulValueNodeDataTable.
            var table = Fill(new FormulValueNodeDataTable(), @"SELECT f.fv_id AS prrep_id, f.pr_id, f.""Name"", f.type_data
                FROM ""Tepl"".""GetFormulValue""(@p0, @p1) f", patternId, columnId);
            var rows = new FormulValueNodeRow[table.Count];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = table[i];
            return rows;
        }

        /// <summary>
        /// Привязки элементов шаблона к параметрам ресурсов ("ElToPR_Rep"): prp_id - id элемента.
        /// </summary>
        public ParamResPlcRep_cntRow[] GetReportParamResPlc(int patternId)
        {
            // prrep_id is exposed as prp_id so the rows fit ParamResPlcRep_cntDataTable.
            var table = Fill(new ParamResPlcRep_cntDataTable(), @"SELECT e.prrep_id AS prp_id, e.""ParamRes_id""
                FROM ""Tepl"".""ElToPR_Rep"" e WHERE e.pat_id = @p0 ORDER BY e.prrep_id", patternId);
            var rows = new ParamResPlcRep_cntRow[table.Count];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = table[i];
            return rows;
        }

        /// <summary>
        /// Диапазоны аналитики колонок шаблона: ParamID - колонка, _DL_Range - диапазон.
        /// </summary>
        public DataTable GetAnaliticPaternRep(int patternId)
        {
            // The join with ParametrRep_cnt only limits the analytics rows to columns of this
            // pattern. prrep_id and range_id are returned a second time as ParamID and _DL_Range,
            // which are the same key names that GetRangesToParam uses.
            return Fill(new DataTable(), @"SELECT a.prrep_id, a.type, a.range_id, a.prrep_id AS ""ParamID"", a.range_id AS ""_DL_Range""
                FROM ""Tepl"".""AnaliticParametrRep"" a JOIN ""Tepl"".""ParametrRep_cnt"" r ON r.prrep_id = a.prrep_id
                WHERE r.pat_id = @p0 ORDER BY a.prrep_id, a.type", patternId);
        }

        /// <summary>
        /// Диапазоны аналитики параметров мест: ParamID - prp_id, _DL_Range - диапазон.
        /// </summary>
        public DataTable GetRangesToParam(int[] paramIds)
        {
            // An empty paramIds array matches nothing and yields an empty table.
            return Fill(new DataTable(), @"SELECT a.prp_id AS ""ParamID"", a.range_id AS ""_DL_Range""
                FROM ""Tepl"".""AnaliticParamRange"" a WHERE a.prp_id = ANY(@p0) ORDER BY a.prp_id", paramIds);
        }

        /// <summary>
        /// Прибор параметров и маска их данных (бит N - есть записи архива N, DeviceStructure.MaskSupportData).
        /// </summary>
        public DataTable GetDeviceParametrInfo(int[] paramIds)
        {
            // SupportData ORs one bit per archive type: rows with typ_arh 0 and 2 give 1 | 4 = 5,
            // and a parameter with no archive rows gets NULL rather than 0. The LEFT JOIN keeps
            // parameters without a PointRead row, with dev_id NULL, and repeats a parameter once
            // for each PointRead row it has.
            return Fill(new DataTable(), @"SELECT prp.prp_id, pr.dev_id,
                    (SELECT bit_or(1 << a.typ_arh) FROM ""Tepl"".""DataArchiveTable"" a WHERE a.prp_id = prp.prp_id) AS ""SupportData""
                FROM ""Tepl"".""ParamResPlc_cnt"" prp LEFT JOIN ""Tepl"".""PointRead"" pr ON pr.prp_id = prp.prp_id
                WHERE prp.prp_id = ANY(@p0) ORDER BY prp.prp_id", paramIds);
        }

        /// <summary>
        /// Шаблоны, выбранные для места (id_option_place); пусто - все шаблоны типа места.
        /// </summary>
        public DataTable GetPlaceUserPatterns(int placeId)
        {
            return Fill(new DataTable(), @"SELECT id_option_place FROM ""Tepl"".""PlacePatterns"" WHERE plc_id = @p0 ORDER BY id_option_place", placeId);
        }

        /// <summary>
        /// Маска типов архивов, записанных для параметров места (ресурс groupId и параметр paramId, если не отрицательны).
        /// </summary>
        public int GetSupportedArchiveTypes(int placeId, int groupId, int paramId)
        {
            // A negative groupId or paramId switches that filter off. (5, -1, 12) gives the mask
            // of parameter 12 of place 5 across all resources, and (5, -1, -1) gives the mask of
            // the whole place. @p1 and @p2 each appear twice in the text but are bound once.
            object mask = Command(@"SELECT bit_or(1 << a.typ_arh) FROM ""Tepl"".""DataArchiveTable"" a
                JOIN ""Tepl"".""ResPlc"" r ON r.prp_id = a.prp_id
                WHERE r.plc_id = @p0 AND (@p1 < 0 OR r.res_id = @p1) AND (@p2 < 0 OR r.prp_id = @p2)", placeId, groupId, paramId).ExecuteScalar();
            // bit_or over no rows is NULL, so a place with no matching archive data returns 0.
            return mask == null || mask == DBNull.Value ? 0 : Convert.ToInt32(mask);
        }
    }
}
