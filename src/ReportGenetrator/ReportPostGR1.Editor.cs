/*
 * Reads and writes report templates and their parts in PostgreSQL tables of the "Tepl" schema:
 * columns, groups, column value views, formulas with their values, place type links, and bindings
 * of columns and formula values to resource parameters. Most reads go through Select, which fills
 * a typed table and returns its rows. Every write goes through Scalar, which runs one command,
 * often a batch of statements, with nulls sent as DBNull. Most AddOrUpdate methods use Upsert and
 * write the resulting id back into the row. ElToPR_Rep holds both unbound resource entries, with
 * negative ids from IdSequence, and bindings created by Bind, which replaces the unbound entry for
 * the same resource.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ReportGenetrator.Ds;

namespace ReportGenetrator
{
    /// <summary>
    /// Чтение и запись шаблонов отчетов для редактора шаблонов (ConfigRep, fmEditorRep).
    /// AddOrUpdate* обновляют строку по ее id (и владельцу), иначе вставляют новую и пишут новый id в строку.
    /// Ресурс дерева ресурсов шаблона без привязки к колонке - строка "ElToPR_Rep" с отрицательным prrep_id.
    /// </summary>
    public partial class ReportPostGR1
    {
        /// <summary>
        /// SQL fragment that takes the next value of the sequence behind ParametrRep_cnt.prrep_id.
        /// Formula value ids and negated placeholder ids come from it, so they never repeat a
        /// column id drawn from that sequence.
        /// </summary>
        private const string IdSequence = @"nextval(pg_get_serial_sequence('""Tepl"".""ParametrRep_cnt""', 'prrep_id'))";

        /// <summary>
        /// Fills the given typed table with the query result and returns its rows as an array.
        /// Every caller here passes a new table, so each result starts empty.
        /// </summary>
        private T[] Select<T, TTable>(TTable table, string sql, params object[] parameters) where TTable : Fensavo.FensavoTable<T> where T : DataRow
        {
            Fill(table, sql, parameters);
            return table.ToArray();
        }

        private object Scalar(string sql, params object[] parameters)
        {
            // Queries refer to the arguments as @p0, @p1 and so on, in the order passed, and a C#
            // null is sent as DBNull.Value so SQL receives NULL. ExecuteScalar returns the first
            // column of the first row, or null when the command returns no rows.
            return Command(sql, parameters.Select(p => p ?? DBNull.Value).ToArray()).ExecuteScalar();
        }

        /// <summary>
        /// UPDATE ... RETURNING id, иначе INSERT ... RETURNING id.
        /// </summary>
        private int Upsert(string update, string insert, params object[] parameters)
        {
            // Example: for a new row with id 0, the UPDATE matches nothing and Scalar gives null.
            // The INSERT then runs with the same parameters, and its RETURNING value becomes the
            // id. For an existing id, the UPDATE returns it and the INSERT is skipped.
            object id = Scalar(update, parameters);
            return Convert.ToInt32(id ?? Scalar(insert, parameters));
        }

        public PaternRep_cntRow[] LoadReportList()
        {
            return Patterns("ORDER BY pat_id");
        }

        public PaternRep_cntRow[] LoadReportList(int placeType)
        {
            // Templates linked in PaternToPlc to the place type placeType, ordered by id.
            return Patterns(@"WHERE pat_id IN (SELECT t.pat_id FROM ""Tepl"".""PaternToPlc"" t WHERE t.typ_id = @p0) ORDER BY pat_id", placeType);
        }

        /// <summary>
        /// Аналитические диапазоны: analytic_range_id, name, at_type (AnaliticPattern.ArnalitycTypes), at_name, res_main_id.
        /// </summary>
        public DataTable GetAnaliticRanges()
        {
            // at_name and res_main_id repeat name and analytic_range_id under two more column
            // names.
            return Fill(new DataTable(), @"SELECT analytic_range_id, name, at_type, name AS at_name, analytic_range_id AS res_main_id
                FROM ""Tepl"".""AnaliticRange"" ORDER BY analytic_range_id");
        }

        public PlaceTyp_cntRow[] GetPlaceTypes()
        {
            return Select<PlaceTyp_cntRow, PlaceTyp_cntDataTable>(new PlaceTyp_cntDataTable(), @"SELECT typ_id, ""Name"" FROM ""Tepl"".""PlaceTyp_cnt"" ORDER BY typ_id");
        }

        /// <param name="resourceIds">null - все ресурсы</param>
        public Resourse_cntRow[] GetResources(int[] resourceIds)
        {
            // A null array is sent as NULL, and the IS NULL test then returns every resource; an
            // empty array returns none.
            return Select<Resourse_cntRow, Resourse_cntDataTable>(new Resourse_cntDataTable(), @"SELECT res_id, ""Name"" FROM ""Tepl"".""Resourse_cnt""
                WHERE @p0::int[] IS NULL OR res_id = ANY(@p0::int[]) ORDER BY res_id", (object)resourceIds ?? DBNull.Value);
        }

        /// <param name="prrepIds">null - все параметры ресурсов, иначе привязанные к элементам шаблонов prrepIds</param>
        public ParametrResourseRow[] GetParameterResources(int[] prrepIds = null)
        {
            // coalesce keeps Mes_id and NameGroup non-null, as 0 and an empty string. With
            // prrepIds, only resources bound in ElToPR_Rep to those ids are returned.
            return Select<ParametrResourseRow, ParametrResourseDataTable>(new ParametrResourseDataTable(), @"SELECT ""ParamRes_id"", res_id,
                    coalesce(""Mes_id"", 0) AS ""Mes_id"", ""Name"", coalesce(""NameGroup"", '') AS ""NameGroup"" FROM ""Tepl"".""ParametrResourse""
                WHERE @p0::int[] IS NULL OR ""ParamRes_id"" IN (SELECT e.""ParamRes_id"" FROM ""Tepl"".""ElToPR_Rep"" e WHERE e.prrep_id = ANY(@p0::int[]))
                ORDER BY ""ParamRes_id""", (object)prrepIds ?? DBNull.Value);
        }

        public PaternToPlcRow[] GetPaternToPlc(int patternId)
        {
            return Select<PaternToPlcRow, PaternToPlcDataTable>(new PaternToPlcDataTable(), @"SELECT pat_id, typ_id FROM ""Tepl"".""PaternToPlc""
                WHERE pat_id = @p0 ORDER BY typ_id", patternId);
        }

        public PropTypPlcRow[] GetPropTypPlc()
        {
            return Select<PropTypPlcRow, PropTypPlcDataTable>(new PropTypPlcDataTable(), @"SELECT prop_id, typ_id, ""Name"" FROM ""Tepl"".""PropTypPlc"" ORDER BY prop_id");
        }

        /// <summary>
        /// Свойства конфигурации соединений: PlaceType - тип соединения, TreeNodeName - свойство, prop_id.
        /// </summary>
        public DataRow[] GetPropConfig()
        {
            // The LEFT JOIN keeps properties without a connection type; their PlaceType is empty.
            return Fill(new DataTable(), @"SELECT coalesce(c.""Name"", '') AS ""PlaceType"", coalesce(t.""Name"", '') AS ""TreeNodeName"", t.typ_id AS prop_id
                FROM ""Tepl"".""TypePropertyConnect"" t LEFT JOIN ""Tepl"".""ConnectType"" c ON c.typ_con_id = t.typ_con_id ORDER BY t.typ_id").Select();
        }

        public ElToPR_RepRow[] GetElToPR(int patternId)
        {
            return Select<ElToPR_RepRow, ElToPR_RepDataTable>(new ElToPR_RepDataTable(), @"SELECT prrep_id, pat_id, ""ParamRes_id"" FROM ""Tepl"".""ElToPR_Rep""
                WHERE pat_id = @p0 ORDER BY prrep_id", patternId);
        }

        public GroupParRepRow[] GetPatternGroups(int patternId)
        {
            // Ordered by fSort, with gr_id breaking ties.
            return Select<GroupParRepRow, GroupParRepDataTable>(new GroupParRepDataTable(), @"SELECT gr_id, pat_id, parent_gr, ""Name"", ""Comment"", ""VisiblAtr"", ""fSort""
                FROM ""Tepl"".""GroupParRep"" WHERE pat_id = @p0 ORDER BY ""fSort"", gr_id", patternId);
        }

        public ParametrRep_cntRow[] GetPatternParameters(int patternId)
        {
            // FCalc is stored as an integer and read as a boolean, where non-zero is true;
            // AddOrUpdateParameter casts it back with ::int.
            return Select<ParametrRep_cntRow, ParametrRep_cntDataTable>(new ParametrRep_cntDataTable(), @"SELECT prrep_id, pat_id, gr_id, ""Name"", ""Comment"",
                    ""FCalc"" <> 0 AS ""FCalc"", ""Formula"", prp_id, ""VisiblAtr"", ""fSort""
                FROM ""Tepl"".""ParametrRep_cnt"" WHERE pat_id = @p0 ORDER BY ""fSort"", prrep_id", patternId);
        }

        public InfoViewParametrrepRow[] GetPatternParametersInfo(int patternId)
        {
            // One row per column view, ordered by column id; AddOrUpdateInfoViewParameter finds
            // these rows by prrep_id.
            return Select<InfoViewParametrrepRow, InfoViewParametrrepDataTable>(new InfoViewParametrrepDataTable(), @"SELECT infv_id, pat_id, prrep_id, type_data,
                    ""AdditionProp"", ""AdditionProp2"", ""skipNull"" FROM ""Tepl"".""InfoViewParametrrep"" WHERE pat_id = @p0 ORDER BY prrep_id", patternId);
        }

        /// <summary>
        /// Значения формул колонок шаблона: prrep_id - id значения в "ElToPR_Rep" (pr_id), src_prrep_type и src_prrep_gr - колонка и ее группа.
        /// </summary>
        public FormulValueNodeRow[] GetFormulValueNodeList(int patternId)
        {
            // pr_id is returned twice, once as prrep_id, because that is the id the value has in
            // ElToPR_Rep. The inner join drops formula values whose column no longer exists in
            // ParametrRep_cnt, and src_prrep_gr is 0 for a column without a group.
            return Select<FormulValueNodeRow, FormulValueNodeDataTable>(new FormulValueNodeDataTable(), @"SELECT f.pr_id AS prrep_id, f.pr_id, f.""Name"", f.type_data,
                    f.""AdditionProp"", f.""AdditionProp2"", f.prrep_id AS src_prrep_type, coalesce(r.gr_id, 0) AS src_prrep_gr
                FROM ""Tepl"".""FormulValue"" f JOIN ""Tepl"".""ParametrRep_cnt"" r ON r.prrep_id = f.prrep_id WHERE f.pat_id = @p0 ORDER BY f.fv_id", patternId);
        }

        public PatternFormulaRow[] GetPatternFormulaList(int patternId)
        {
            return Select<PatternFormulaRow, PatternFormulaDataTable>(new PatternFormulaDataTable(), @"SELECT id_form, pat_id, ""Name_id"", ""Formula"", ""Comment"", ""Order""
                FROM ""Tepl"".""PatternFormula"" WHERE pat_id = @p0 ORDER BY ""Order"", id_form", patternId);
        }

        public PatternFormulaValueRow[] GetPatternFormulaParameterList(int formulaId)
        {
            return Select<PatternFormulaValueRow, PatternFormulaValueDataTable>(new PatternFormulaValueDataTable(), @"SELECT value_id, formula_id, ""Name"", type,
                    type_data, data_id, ""LevelData"", ""AdditionProp"", ""AdditionProp2"" FROM ""Tepl"".""PatternFormulaValue"" WHERE formula_id = @p0 ORDER BY value_id", formulaId);
        }

        public string GetDatabaseName()
        {
            return Connection.Database;
        }

        /// <summary>
        /// Новый шаблон (вид отчета "не задан") для типа места placeType (отрицательный - без типа).
        /// </summary>
        public int CreatePattern(string name, string comment, int placeType)
        {
            // Only Name, Comment and pat_type are written, with pat_type set to 0.
            int id = Convert.ToInt32(Scalar(@"INSERT INTO ""Tepl"".""PaternRep_cnt"" (""Name"", ""Comment"", pat_type) VALUES (@p0, @p1, 0) RETURNING pat_id", name, comment));
            // A negative placeType creates the template with no place type link.
            if (placeType >= 0)
                UpdatePatternPlaceTypes(id, new[] { placeType });
            return id;
        }

        public void DeletePattern(int patternId)
        {
            // Children are deleted before their parents. Rows found through a subquery on
            // ParametrRep_cnt or PatternFormula are removed before those tables are emptied; in
            // the other order, the subqueries would find nothing and leave AnaliticParametrRep and
            // PatternFormulaValue rows behind.
            Scalar(@"DELETE FROM ""Tepl"".""AnaliticParametrRep"" WHERE prrep_id IN (SELECT prrep_id FROM ""Tepl"".""ParametrRep_cnt"" WHERE pat_id = @p0);
                DELETE FROM ""Tepl"".""PatternFormulaValue"" WHERE formula_id IN (SELECT id_form FROM ""Tepl"".""PatternFormula"" WHERE pat_id = @p0);
                DELETE FROM ""Tepl"".""PatternFormula"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""FormulValue"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""ElToPR_Rep"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""InfoViewParametrrep"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""ParametrRep_cnt"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""GroupParRep"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""PaternToPlc"" WHERE pat_id = @p0;
                DELETE FROM ""Tepl"".""PaternRep_cnt"" WHERE pat_id = @p0", patternId);
        }

        public void UpdatePatternPlaceTypes(int patternId, int[] placeTypes)
        {
            // Replaces the whole set: old links are deleted, then one row is inserted per array
            // element. An empty array leaves the template with no place type.
            Scalar(@"DELETE FROM ""Tepl"".""PaternToPlc"" WHERE pat_id = @p0;
                INSERT INTO ""Tepl"".""PaternToPlc"" (pat_id, typ_id) SELECT @p0, unnest(@p1::int[])", patternId, placeTypes);
        }

        public void AddOrUpdatePattern(PaternRep_cntRow row)
        {
            // pat_id is read through the typed getter, so it must hold a value. The other columns
            // go through the indexer, so a NULL in the row is written as NULL.
            object[] p = { row.pat_id, row["Name"], row["parent_pat_id"], row["Comment"], row["pat_type"], row["pat_file"], row["htmlpat_file"],
                row["PlcPropFilter"], row["endOfDayHour"], row["typ_arh"], row["txt_export"] };
            // The UPDATE matches on pat_id alone; with no match, a new template is inserted and
            // its id is stored in the row.
            row.pat_id = Upsert(@"UPDATE ""Tepl"".""PaternRep_cnt"" SET ""Name"" = @p1, parent_pat_id = @p2, ""Comment"" = @p3, pat_type = @p4, pat_file = @p5,
                    htmlpat_file = @p6, ""PlcPropFilter"" = @p7, ""endOfDayHour"" = @p8, typ_arh = @p9, txt_export = @p10 WHERE pat_id = @p0 RETURNING pat_id",
                @"INSERT INTO ""Tepl"".""PaternRep_cnt"" (""Name"", parent_pat_id, ""Comment"", pat_type, pat_file, htmlpat_file, ""PlcPropFilter"", ""endOfDayHour"",
                    typ_arh, txt_export) VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10) RETURNING pat_id", p);
        }

        public void AddOrUpdateParameterGroup(GroupParRepRow row)
        {
            object[] p = { row.gr_id, row.pat_id, row["parent_gr"], row["Name"], row["Comment"], row["VisiblAtr"], row["fSort"] };
            // A null parent_gr is stored as 0. The UPDATE also requires pat_id to match, so a
            // gr_id from another template leads to an insert into this one.
            row.gr_id = Upsert(@"UPDATE ""Tepl"".""GroupParRep"" SET parent_gr = coalesce(@p2, 0), ""Name"" = @p3, ""Comment"" = @p4, ""VisiblAtr"" = @p5, ""fSort"" = @p6
                    WHERE gr_id = @p0 AND pat_id = @p1 RETURNING gr_id",
                @"INSERT INTO ""Tepl"".""GroupParRep"" (pat_id, parent_gr, ""Name"", ""Comment"", ""VisiblAtr"", ""fSort"")
                    VALUES (@p1, coalesce(@p2, 0), @p3, @p4, @p5, @p6) RETURNING gr_id", p);
        }

        public void AddOrUpdateParameter(ParametrRep_cntRow row)
        {
            object[] p = { row.prrep_id, row.pat_id, row.gr_id, row["Name"], row["Comment"], row["FCalc"], row["Formula"], row.prp_id, row["VisiblAtr"], row["fSort"] };
            // FCalc arrives as a boolean and is cast to int for the column, the reverse of
            // GetPatternParameters.
            row.prrep_id = Upsert(@"UPDATE ""Tepl"".""ParametrRep_cnt"" SET gr_id = @p2, ""Name"" = @p3, ""Comment"" = @p4, ""FCalc"" = @p5::int, ""Formula"" = @p6,
                    prp_id = @p7, ""VisiblAtr"" = @p8, ""fSort"" = @p9 WHERE prrep_id = @p0 AND pat_id = @p1 RETURNING prrep_id",
                @"INSERT INTO ""Tepl"".""ParametrRep_cnt"" (pat_id, gr_id, ""Name"", ""Comment"", ""FCalc"", ""Formula"", prp_id, ""VisiblAtr"", ""fSort"")
                    VALUES (@p1, @p2, @p3, @p4, @p5::int, @p6, @p7, @p8, @p9) RETURNING prrep_id", p);
        }

        /// <summary>
        /// Одна строка вида значения на колонку (по prrep_id).
        /// </summary>
        public void AddOrUpdateInfoViewParameter(InfoViewParametrrepRow row)
        {
            object[] p = { row["prrep_id"], row["pat_id"], row["type_data"], row["AdditionProp"], row["AdditionProp2"], row["skipNull"] };
            // The row is found by its column prrep_id rather than by infv_id, and a match takes
            // the pat_id given here. The resulting infv_id is written back into the row.
            row.infv_id = Upsert(@"UPDATE ""Tepl"".""InfoViewParametrrep"" SET pat_id = @p1, type_data = @p2, ""AdditionProp"" = @p3, ""AdditionProp2"" = @p4,
                    ""skipNull"" = @p5 WHERE prrep_id = @p0 RETURNING infv_id",
                @"INSERT INTO ""Tepl"".""InfoViewParametrrep"" (prrep_id, pat_id, type_data, ""AdditionProp"", ""AdditionProp2"", ""skipNull"")
                    VALUES (@p0, @p1, @p2, @p3, @p4, @p5) RETURNING infv_id", p);
        }

        /// <summary>
        /// Параметр ресурса в дереве ресурсов шаблона: строка без колонки, пока к нему ничего не привязано.
        /// </summary>
        public void AddOrUpdateParameterResource(ParamResPlcRep_cntRow row)
        {
            // Adds an unbound entry with a negated sequence id; for example, a sequence value of
            // 42 gives prrep_id -42. NOT EXISTS skips the insert when an unbound entry for this
            // template and resource already exists, so repeated calls add nothing.
            Scalar(@"INSERT INTO ""Tepl"".""ElToPR_Rep"" (prrep_id, pat_id, ""ParamRes_id"") SELECT -" + IdSequence + @", @p0, @p1
                WHERE NOT EXISTS (SELECT 1 FROM ""Tepl"".""ElToPR_Rep"" WHERE pat_id = @p0 AND ""ParamRes_id"" = @p1 AND prrep_id < 0)", row.pat_id, row.ParamRes_id);
        }

        public void AddOrUpdatePatternFormula(PatternFormulaRow row)
        {
            object[] p = { row.id_form, row.pat_id, row["Name_id"], row["Formula"], row["Comment"], row["Order"] };
            // Matched on id_form and pat_id; with no match, the formula is inserted and the new
            // id_form is written into the row.
            row.id_form = Upsert(@"UPDATE ""Tepl"".""PatternFormula"" SET ""Name_id"" = @p2, ""Formula"" = @p3, ""Comment"" = @p4, ""Order"" = @p5
                    WHERE id_form = @p0 AND pat_id = @p1 RETURNING id_form",
                @"INSERT INTO ""Tepl"".""PatternFormula"" (pat_id, ""Name_id"", ""Formula"", ""Comment"", ""Order"") VALUES (@p1, @p2, @p3, @p4, @p5) RETURNING id_form", p);
        }

        public void AddOrUpdatePatternFormulaValue(PatternFormulaValueRow row)
        {
            object[] p = { row.value_id, row.formula_id, row["Name"], row["type"], row["type_data"], row["data_id"], row["LevelData"], row["AdditionProp"], row["AdditionProp2"] };
            // The same upsert, keyed by value_id and formula_id, so a formula's values can be
            // saved only once the formula has its id.
            row.value_id = Upsert(@"UPDATE ""Tepl"".""PatternFormulaValue"" SET ""Name"" = @p2, type = @p3, type_data = @p4, data_id = @p5, ""LevelData"" = @p6,
                    ""AdditionProp"" = @p7, ""AdditionProp2"" = @p8 WHERE value_id = @p0 AND formula_id = @p1 RETURNING value_id",
                @"INSERT INTO ""Tepl"".""PatternFormulaValue"" (formula_id, ""Name"", type, type_data, data_id, ""LevelData"", ""AdditionProp"", ""AdditionProp2"")
                    VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8) RETURNING value_id", p);
        }

        public void DeleteUnusedGroups(int patternId, int[] groupIds)
        {
            // Deletes the template's groups whose id is not in groupIds. An empty array matches no
            // id, so every group of the template is deleted.
            Scalar(@"DELETE FROM ""Tepl"".""GroupParRep"" WHERE pat_id = @p0 AND NOT gr_id = ANY(@p1)", patternId, groupIds);
        }

        public void DeleteUnusedInfoViewParameter(int patternId, int[] parameterIds)
        {
            Scalar(@"DELETE FROM ""Tepl"".""InfoViewParametrrep"" WHERE pat_id = @p0 AND NOT prrep_id = ANY(@p1)", patternId, parameterIds);
        }

        public void DeleteUnusedParameters(int patternId, int[] parameterIds)
        {
            // The same rule for columns: an empty array deletes all of the template's columns.
            Scalar(@"DELETE FROM ""Tepl"".""ParametrRep_cnt"" WHERE pat_id = @p0 AND NOT prrep_id = ANY(@p1)", patternId, parameterIds);
        }

        public void DeleteUnusedParameterResources(int patternId, int[] paramResIds)
        {
            // Deletes bound and unbound entries alike for any resource not in paramResIds.
            Scalar(@"DELETE FROM ""Tepl"".""ElToPR_Rep"" WHERE pat_id = @p0 AND NOT ""ParamRes_id"" = ANY(@p1)", patternId, paramResIds);
        }

        /// <summary>
        /// Привязки колонок шаблона к параметрам ресурсов.
        /// </summary>
        public void DeleteParameterPrototypeRelation(int patternId)
        {
            // Only bindings whose prrep_id is a column of this template are deleted; unbound
            // entries with negative ids and formula value bindings stay.
            Scalar(@"DELETE FROM ""Tepl"".""ElToPR_Rep"" WHERE pat_id = @p0 AND prrep_id IN (SELECT prrep_id FROM ""Tepl"".""ParametrRep_cnt"" WHERE pat_id = @p0)", patternId);
        }

        /// <param name="relations">prrep_id колонки - ParamRes_id; 0 и меньше - без привязки</param>
        public void AddParameterPrototypeRelation(int patternId, Dictionary<int, int> relations)
        {
            // Entries with a value of 0 or below are skipped, so those columns stay unbound.
            foreach (KeyValuePair<int, int> relation in relations.Where(r => r.Value > 0))
                Bind(patternId, relation.Key, relation.Value);
        }

        private void Bind(int patternId, int elementId, int paramResId)
        {
            // The unbound entry for the resource is removed first, so a resource appears either
            // bound or as an unbound tree entry, not both. The same resource can still be bound to
            // several elements.
            Scalar(@"DELETE FROM ""Tepl"".""ElToPR_Rep"" WHERE pat_id = @p0 AND ""ParamRes_id"" = @p2 AND prrep_id < 0;
                INSERT INTO ""Tepl"".""ElToPR_Rep"" (prrep_id, pat_id, ""ParamRes_id"") VALUES (@p1, @p0, @p2)", patternId, elementId, paramResId);
        }

        public void DeleteFormulaValues(int patternId)
        {
            // Bindings are removed first because their subquery reads FormulValue, which the
            // second statement empties.
            Scalar(@"DELETE FROM ""Tepl"".""ElToPR_Rep"" WHERE pat_id = @p0 AND prrep_id IN (SELECT pr_id FROM ""Tepl"".""FormulValue"" WHERE pat_id = @p0);
                DELETE FROM ""Tepl"".""FormulValue"" WHERE pat_id = @p0", patternId);
        }

        /// <summary>
        /// Переменная формулы колонки prrepId; paramResId больше 0 - привязка к параметру ресурса.
        /// </summary>
        public void AddFormulaValue(int prrepId, int patternId, string name, int paramResId, int type, int? additionProp, int? additionProp2)
        {
            // pr_id comes from IdSequence, and that id is what Bind writes into ElToPR_Rep as
            // prrep_id.
            int id = Convert.ToInt32(Scalar(@"INSERT INTO ""Tepl"".""FormulValue"" (pat_id, prrep_id, pr_id, ""Name"", type_data, ""AdditionProp"", ""AdditionProp2"")
                VALUES (@p0, @p1, " + IdSequence + ", @p2, @p3, @p4, @p5) RETURNING pr_id", patternId, prrepId, name, type, additionProp, additionProp2));
            if (paramResId > 0)
                Bind(patternId, id, paramResId);
        }

        public void DeleteOldPatternFormula(int patternId, int[] formulaIds)
        {
            // Values of the removed formulas are deleted first, because their subquery needs the
            // formula rows.
            Scalar(@"DELETE FROM ""Tepl"".""PatternFormulaValue"" WHERE formula_id IN
                    (SELECT id_form FROM ""Tepl"".""PatternFormula"" WHERE pat_id = @p0 AND NOT id_form = ANY(@p1));
                DELETE FROM ""Tepl"".""PatternFormula"" WHERE pat_id = @p0 AND NOT id_form = ANY(@p1)", patternId, formulaIds);
        }

        public void DeleteOldPatternFormulaValues(int formulaId, int[] valueIds)
        {
            // An empty valueIds removes every value of the formula.
            Scalar(@"DELETE FROM ""Tepl"".""PatternFormulaValue"" WHERE formula_id = @p0 AND NOT value_id = ANY(@p1)", formulaId, valueIds);
        }

        /// <summary>
        /// Диапазоны аналитики колонок: ranges и prreps - три равные части (договорные, пользовательские,
        /// метрологические, BDConfigTepl.TypeAnalyticParameter); диапазон меньше 0 - не задан.
        /// </summary>
        public void AddorUpdateAnaliticRanges(int patternId, int[] ranges, int[] prreps)
        {
            // Each prreps element pairs with the ranges element at the same position. Ordinality o
            // starts at 1, and type is (o - 1) divided by a third of the length; for example, 6
            // columns give a part of 2, so positions 1-2 get type 0, 3-4 type 1 and 5-6 type 2.
            // Math.Max keeps the divisor at least 1 when fewer than 3 columns are passed. Negative
            // ranges, and the NULLs that pad a shorter array, fail r >= 0 and insert nothing.
            Scalar(@"DELETE FROM ""Tepl"".""AnaliticParametrRep"" WHERE prrep_id IN (SELECT prrep_id FROM ""Tepl"".""ParametrRep_cnt"" WHERE pat_id = @p0);
                INSERT INTO ""Tepl"".""AnaliticParametrRep"" (prrep_id, type, range_id)
                SELECT p, ((o - 1) / @p3)::int, r FROM unnest(@p1::int[], @p2::int[]) WITH ORDINALITY AS t(p, r, o) WHERE r >= 0",
                patternId, prreps, ranges, Math.Max(1, prreps.Length / 3));
        }
    }
}
