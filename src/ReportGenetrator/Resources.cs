/*
 * Provides, through the single shared instance Default, the SQL fragments and user-facing texts
 * the report generator puts together. Apart from Default, every member is a read-only property
 * that returns a constant string, and many of these contain composite-format placeholders {0},
 * {1}, ... that must be filled before the pieces are joined. Many fragments begin with a space,
 * and many leave a parenthesis, subquery or SQL comment open for a later fragment to close, so
 * they only form valid SQL when joined in the intended order. The temp tables they create, such as
 * report_params, report_cache, report_sensor, report_result and report_numbers, last for the
 * PostgreSQL session, so all statements of one report have to run on the same connection.
 */
namespace ReportGenetrator
{
    /// <summary>
    /// Фрагменты SQL и тексты, из которых ReportGenerator собирает запрос отчета над схемой "Tepl".
    /// Запрос отчета:
    /// 1) кэш (TimerRefreshIfCommandExecuting): report_params - параметры ресурсов мест с приборами,
    ///    report_cache - архивные записи (plc_id, paramres_id, typ_arh, dt, value, quality) нужных мест и
    ///    параметров за окно отчета;
    /// 2) вступление: SELECT с настройкой формата дат;
    /// 3) на каждый подотчет: SELECT колонок INTO TEMP report_result из строк r (место, дата периода)
    ///    с LEFT JOIN кэша v{i} на каждую колонку i;
    /// 4) выборка результата, упорядоченная по колонкам места и даты; удаление временных таблиц.
    /// Колонка с ParamRes_id берет значения параметра ресурса места ("Tepl"."ParamResPlc_cnt").
    /// </summary>
    public sealed class Resources
    {
        /// <summary>
        /// The private constructor makes this the only instance; the class holds no state, so every
        /// caller reads the same texts.
        /// </summary>
        public static readonly Resources Default = new Resources();

        private Resources() { }

        #region Периоды (интервалы PostgreSQL)
        /// <summary>
        /// PostgreSQL interval texts for the report period, matching the interval '{2}' slots of
        /// WhereTmpl and LEFTJOINPREVPATTERN2; for example, '1 hour' steps rows hourly.
        /// </summary>
        public string HourDataTypeCount { get { return "1 hour"; } }
        public string DayDataTypeCount { get { return "1 day"; } }
        public string MonthDataTypeCount { get { return "1 month"; } }
        public string HalfHourDataTypeCount { get { return "30 minute"; } }
        /// <summary>{0} - дата начала, {1} - период, {2} - сдвиг в периодах.</summary>
        public string CASTTO100 { get { return "CAST('{0}'::timestamp + interval '{1}' * {2} AS timestamp)"; } }
        /// <summary>Число периодов {2} между {0} и {1}.</summary>
        public string COUNTsensorarchive { get { return "(SELECT count(*) FROM generate_series('{0}'::timestamp, '{1}'::timestamp, interval '{2}'))"; } }
        #endregion

        #region Кэш архивов
        /// <summary>
        /// Removes the cache and result tables left by a previous report in the same session; IF
        /// EXISTS keeps the first report of a session from failing.
        /// </summary>
        public string ClearCahe { get { return "DROP TABLE IF EXISTS report_cache; DROP TABLE IF EXISTS report_result;"; } }
        /// <summary>
        /// Ends with AS, so it must be followed by a SELECT; CacheWithParametrido, the optional
        /// Distinct and the fragments below fit together as that SELECT over ParamResPlc_cnt.
        /// </summary>
        public string DropTable { get { return "DROP TABLE IF EXISTS report_params; CREATE TEMP TABLE report_params AS "; } }
        public string CacheWithParametrido { get { return "SELECT"; } }
        public string Distinct { get { return " DISTINCT"; } }
        /// <summary>
        /// Column names of report_params; CacheWithParametrid and CacheColumns4 rely on these exact
        /// names (prp_id, paramres_id, plc_id, dev_id).
        /// </summary>
        public string ParameterResourcePlaceDevice { get { return " prp.prp_id, prp.\"ParamRes_id\" AS paramres_id, prp.plc_id, pr.dev_id"; } }
        public string ParameterResourcePlaceDevice2 { get { return " FROM \"Tepl\".\"ParamResPlc_cnt\" prp"; } }
        /// <summary>
        /// The LEFT JOINs keep parameters that have no reading point or device, leaving dev_id
        /// NULL. Without Distinct, a parameter with several PointRead rows appears once for each of
        /// them.
        /// </summary>
        public string Id { get { return " LEFT JOIN \"Tepl\".\"PointRead\" pr ON pr.prp_id = prp.prp_id"; } }
        public string Device { get { return " LEFT JOIN \"Tepl\".\"Device_cnt\" d ON d.dev_id = pr.dev_id"; } }
        public string CacheSemiColon { get { return ";"; } }
        public string Create { get { return "CREATE TEMP TABLE "; } }
        public string Table { get { return "report_cache AS "; } }
        /// <summary>
        /// Starts the report_cache SELECT that follows Create and Table. The plain and grouped
        /// variants give the same text, and CacheColumns1 to CacheColumns4 complete the column list
        /// and the join with report_params.
        /// </summary>
        public string CacheWithParametrid { get { return "SELECT p.prp_id, p.paramres_id, p.plc_id, p.dev_id, a.typ_arh, "; } }
        public string CacheWithParametridGrouped { get { return "SELECT p.prp_id, p.paramres_id, p.plc_id, p.dev_id, a.typ_arh, "; } }
        public string CacheColumns1 { get { return "a.\"DateValue\" AS dt, "; } }
        public string CacheColumns2 { get { return "a.\"DataValue\" AS value, "; } }
        public string CacheColumns3 { get { return "a.\"QuwalValue\" AS quality"; } }
        public string CacheColumns4 { get { return " FROM \"Tepl\".\"DataArchiveTable\" a JOIN report_params p ON p.prp_id = a.prp_id"; } }
        /// <summary>Все места (глобальный отчет, {0} = 0).</summary>
        public string LastValue { get { return " WHERE ({0} = 0"; } }
        /// <summary>Дочерние места места {0}.</summary>
        public string LastValueForGlobalReport { get { return " WHERE (p.plc_id IN (SELECT c.plc_id FROM \"Tepl\".\"Places_cnt\" c WHERE c.place_id = {0})"; } }
        /// <summary>Само место {0}.</summary>
        public string LastValueForGlobalReport2 { get { return " WHERE (p.plc_id = {0}"; } }
        /// <summary>И его дочерние места.</summary>
        public string LastValueForGlobalReport3 { get { return " OR p.plc_id IN (SELECT c.plc_id FROM \"Tepl\".\"Places_cnt\" c WHERE c.place_id = {0})"; } }
        public string FROM { get { return " FROM "; } }
        public string Comma { get { return ", "; } }
        /// <summary>
        /// Closes the parenthesis opened by whichever WHERE fragment was used, so the OR of place
        /// conditions is evaluated before the AND. For example, LastValueForGlobalReport2 with 5,
        /// LastValueForGlobalReport3 with 5 and this fragment with '3, 7' give WHERE (p.plc_id = 5
        /// OR p.plc_id IN (children of 5)) AND p.paramres_id IN (3, 7). {0} is a list joined with
        /// ParamIdSeparator.
        /// </summary>
        public string SelectparamResid { get { return ") AND p.paramres_id IN ({0})"; } }
        public string ParamIdSeparator { get { return ", "; } }
        /// <summary>
        /// Limits the cache to one archive type; without it, every archive type of the selected
        /// parameters is copied.
        /// </summary>
        public string Condition { get { return " AND a.typ_arh = {0}"; } }
        /// <summary>Окно кэша: {0}..{1}, {2} - расширение конца окна (AddingCondition).</summary>
        public string DateIntervalCondition { get { return " AND a.\"DateValue\" BETWEEN '{0}' AND '{1}'::timestamp{2}"; } }
        /// <summary>Конец окна дальше на {0} суток (наибольший AdditionProp значений формул).</summary>
        public string AddingCondition { get { return " + interval '{0} day'"; } }
        /// <summary>Завершает выборку кэша; за ним идут отдельные вставки данных приборов и последних значений.</summary>
        public string UnionAll { get { return ";"; } }
        #endregion

        #region Первая и последняя даты данных параметров за период (report_sensor: DataStartDate/DataEndDate/FirstValueInterval/LastValueInteval)
        /// <summary>
        /// Pairs of a column name and an aggregate for report_sensor: first_dt is the minimum and
        /// last_dt the maximum archive date per parameter. Each name and its aggregate belong in
        /// the {0} slots of SensorDataColumns and SensorDataCondition in the same order, for
        /// example ", first_dt, last_dt" with ", min(...), max(...)".
        /// </summary>
        public string FirstSensorColumns { get { return ", first_dt"; } }
        public string FirstSensorValues { get { return ", min(a.\"DateValue\")"; } }
        public string SecondSensorColumns { get { return ", last_dt"; } }
        public string SecondSensorValues { get { return ", max(a.\"DateValue\")"; } }
        /// <summary>
        /// report_sensor is rebuilt in three steps: this drop, a CREATE from SensorDataInsert2 to
        /// SensorDataInsert4 (HaveDateBetweenResult adds nothing), and then an INSERT from
        /// SensorDataInsert5, SensorDataColumns and SensorDataCondition.
        /// </summary>
        public string SensorDataInsert1 { get { return " DROP TABLE IF EXISTS report_sensor;"; } }
        public string SensorDataInsert2 { get { return " CREATE TEMP TABLE report_sensor (prp_id int"; } }
        public string SensorDataInsert3 { get { return ", first_dt timestamp, last_dt timestamp"; } }
        public string HaveDateBetweenResult { get { return ""; } }
        public string SensorDataInsert4 { get { return ");"; } }
        public string SensorDataInsert5 { get { return " INSERT INTO report_sensor (prp_id"; } }
        public string SensorDataColumns { get { return "{0}) SELECT a.prp_id"; } }
        /// <summary>
        /// Can only run after report_cache exists, because it reads the archive types present
        /// there. NULL values are ignored, so first_dt and last_dt are the first and last dates
        /// with data between {1} and {2}, and a parameter with no data in that range gets no row.
        /// </summary>
        public string SensorDataCondition { get { return "{0} FROM \"Tepl\".\"DataArchiveTable\" a JOIN report_params p ON p.prp_id = a.prp_id WHERE a.\"DataValue\" IS NOT NULL AND a.typ_arh IN (SELECT DISTINCT typ_arh FROM report_cache) AND a.\"DateValue\" BETWEEN '{1}' AND '{2}' GROUP BY a.prp_id;"; } }
        /// <summary>
        /// Ties the column's cache alias v{0} to the date of the row; LEFTJOINIOUR then pins a
        /// single archive type.
        /// </summary>
        public string HOURDAYEndOfDayHourMINarh100 { get { return " AND v{0}.dt = r.dt"; } }
        /// <summary>
        /// Scalar subqueries that return the first_dt or last_dt of the column's parameter; the
        /// result is NULL when report_sensor has no row for that parameter.
        /// </summary>
        public string CREATETEMPTABLE100 { get { return "(SELECT s.first_dt FROM report_sensor s WHERE s.prp_id = v{0}.prp_id)"; } }
        public string CREATETEMPTABLE2100 { get { return "(SELECT s.last_dt FROM report_sensor s WHERE s.prp_id = v{0}.prp_id)"; } }
        public string LEFTJOINIOUR { get { return " AND v{0}.typ_arh = {1}"; } }
        /// <summary>
        /// Rather than the row date, these match the parameter's first or last dated record in the
        /// window, so the same value repeats on every row of the place.
        /// </summary>
        public string LEFTJOINIOURLESS { get { return " AND v{0}.dt = (SELECT s.first_dt FROM report_sensor s WHERE s.prp_id = v{0}.prp_id)"; } }
        public string LEFTJOINIOURLESS100 { get { return " AND v{0}.dt = (SELECT s.last_dt FROM report_sensor s WHERE s.prp_id = v{0}.prp_id)"; } }
        #endregion

        #region Последнее значение не НД (LastNotND): записи не НД за LastNotNDDays суток до начала или конца добавляются в кэш
        /// <summary>
        /// Names of the two temp tables and their date fields for last values that are not NULL;
        /// DateBeginEnd and InsertInto take a table name as {0}.
        /// </summary>
        public string LastNotNDTable { get { return "report_lastnotnd"; } }
        public string LastNotNDTable2 { get { return "report_lastnotnd2"; } }
        public string LastNotNDDateField { get { return "report_lastnotnd_dt"; } }
        public string LastNotNDDateField2 { get { return "report_lastnotnd2_dt"; } }
        public string DateBeginEnd { get { return " DROP TABLE IF EXISTS {0};"; } }
        public string InsertInto { get { return " CREATE TEMP TABLE {0} AS "; } }
        public string PrepareReportString { get { return " LEFT JOIN \"Tepl\".\"PointRead\" pr ON pr.prp_id = prp.prp_id"; } }
        public string BuildReportFormula { get { return ";"; } }
        /// <summary>
        /// {0} goes only into an SQL comment that labels the insert in the log. Because the INSERT
        /// has no column list, the SELECT that follows must return columns in report_cache's order.
        /// </summary>
        public string CreateResultTable { get { return " INSERT INTO report_cache /* {0} */ "; } }
        public string CreateGroupBy { get { return ""; } }
        /// <summary>
        /// Adds non-NULL archive records between {0} and {1} to the cache. NOT EXISTS skips any
        /// (prp_id, typ_arh, dt) that is already cached, so a window that overlaps the cache adds
        /// no duplicates.
        /// </summary>
        public string AddingCondition4 { get { return " AND a.\"DateValue\" BETWEEN '{0}' AND '{1}' AND a.\"DataValue\" IS NOT NULL AND NOT EXISTS (SELECT 1 FROM report_cache c WHERE c.prp_id = a.prp_id AND c.typ_arh = a.typ_arh AND c.dt = a.\"DateValue\")"; } }
        public string InsertIntoValues { get { return " CREATE TEMP TABLE {0} AS SELECT"; } }
        /// <summary>
        /// With JoinDateField's ORDER BY c.prp_id, c.dt DESC, DISTINCT ON keeps the first row of
        /// each prp_id, which is its latest non-NULL value; PostgreSQL requires the ORDER BY to
        /// begin with the DISTINCT ON expression. Records 09:00=4, 10:00=5 and 11:00=NULL yield
        /// 10:00=5.
        /// </summary>
        public string UniqueValue { get { return " DISTINCT ON (c.prp_id) c.prp_id,"; } }
        public string ExecuteReport { get { return " c.dt, c.value"; } }
        public string SelectQueryParam { get { return " FROM report_cache c /* {0} */"; } }
        public string JoinDateField { get { return " WHERE c.value IS NOT NULL AND c.prp_id IN (SELECT prp_id FROM {0}) ORDER BY c.prp_id, c.dt DESC"; } }
        public string ExecuteCommand { get { return ";"; } }
        /// <summary>
        /// Picks the latest non-NULL record of the same parameter and archive at or before the row
        /// date, so a row that falls in a gap shows the last known value; it is NULL when no
        /// earlier record exists.
        /// </summary>
        public string LEFTJOIN_not_nullValue_SensorRecordRes_id100 { get { return " AND v{0}.dt = (SELECT max(x.dt) FROM report_cache x WHERE x.prp_id = v{0}.prp_id AND x.typ_arh = v{0}.typ_arh AND x.value IS NOT NULL AND x.dt <= r.dt)"; } }
        /// <summary>
        /// The same pick without the date bound: the latest non-NULL record in the whole cache,
        /// which is identical on every row.
        /// </summary>
        public string LEFTJOINNOTNULLValueiouray200 { get { return " AND v{0}.dt = (SELECT max(x.dt) FROM report_cache x WHERE x.prp_id = v{0}.prp_id AND x.typ_arh = v{0}.typ_arh AND x.value IS NOT NULL)"; } }
        public string LEFTJOINLastNotND { get { return " AND v{0}.typ_arh = {1}"; } }
        public string LEFTJOINLastNotNDrrr { get { return " AND v{0}.typ_arh = {1}"; } }
        public string LEFTJOINCOUNTNOSENSKOD200 { get { return ""; } }
        public string CASTINTOSENSOR { get { return "v{0}.dt"; } }
        #endregion

        #region Запрос отчета
        public string SelectFrom { get { return "SELECT "; } }
        /// <summary>
        /// The third argument, true, makes the DateStyle change local to the current transaction;
        /// DMY makes ambiguous date literals in later fragments read the day before the month.
        /// </summary>
        public string SelectFromEnd { get { return "set_config('DateStyle', 'ISO, DMY', true) AS report_init"; } }
        public string SelectFromSemiColon { get { return ";"; } }
        public string FIELD { get { return "FIELD"; } }
        /// <summary>{0} - выражение колонки, {1} - ее имя.</summary>
        public string FieldTemplate { get { return "{0} AS \"{1}\""; } }
        /// <summary>Номер шаблона и ';' за ним остаются в комментарии.</summary>
        public string SelectInto { get { return " INTO TEMP TABLE report_result /* шаблон "; } }
        public string SqlSecondPart { get { return " "; } }
        public string SemiColon { get { return ";"; } }
        /// <summary>Строки отчета: места и даты кэша.</summary>
        public string SqlFourthPart { get { return " */ FROM (SELECT DISTINCT c.plc_id, c.dt FROM report_cache c"; } }
        /// <summary>
        /// Report rows come only from cached records that have a date, and NoRecordsFound can
        /// narrow them further to records with a value. The subquery opened by SqlFourthPart stays
        /// open until WhereTmpl closes it with "))) r".
        /// </summary>
        public string SqlFifthPart { get { return " WHERE c.dt IS NOT NULL"; } }
        public string NoRecordsFound { get { return " AND c.value IS NOT NULL"; } }
        /// <summary>Даты отчета {0}..{1} с шагом периода {2}.</summary>
        public string WhereTmpl { get { return " AND c.dt BETWEEN '{0}' AND '{1}' AND c.dt IN (SELECT generate_series('{0}'::timestamp, '{1}'::timestamp, interval '{2}'))) r"; } }
        /// <summary>Только места, у которых есть свойство {0}.</summary>
        public string CheckIsLast { get { return " JOIN \"Tepl\".\"PropPlc_cnt\" pf ON pf.plc_id = r.plc_id AND pf.prop_id = {0}"; } }
        /// <summary>Порядок мест по значению свойства {0}, {1} - ASC/DESC, {2} - фильтр (не используется).</summary>
        public string PropertyIDPatternName { get { return "(SELECT pp.\"ValueProp\" FROM \"Tepl\".\"PropPlc_cnt\" pp WHERE pp.plc_id = r.plc_id AND pp.prop_id = {0}) {1}"; } }
        public string Next { get { return "|"; } }
        /// <summary>
        /// With {0} = 0 this gives WHERE 0 = 0, which keeps every row.
        /// </summary>
        public string CalcNextPeriod { get { return " WHERE {0} = 0"; } }
        /// <summary>
        /// NotDetailedReport keeps rows of the children of place {0}; DetailedReport keeps only
        /// place {0} itself.
        /// </summary>
        public string NotDetailedReport { get { return " WHERE r.plc_id IN (SELECT c.plc_id FROM \"Tepl\".\"Places_cnt\" c WHERE c.place_id = {0})"; } }
        public string DetailedReport { get { return " WHERE r.plc_id = {0}"; } }
        public string OrderByTable { get { return " ORDER BY "; } }
        /// <summary>
        /// Needed when column expressions use aggregates such as ValueMin4 to ValueMin7. Rows then
        /// collapse to one per place, so every other selected expression has to be an aggregate or
        /// r.plc_id.
        /// </summary>
        public string TablelName { get { return " GROUP BY r.plc_id"; } }
        /// <summary>
        /// Appends a quoted column name to an ORDER BY list; the quotes keep mixed-case and
        /// Cyrillic names exactly as FieldTemplate created them.
        /// </summary>
        public string DecodeRowNumbering { get { return ", \"{0}\""; } }
        /// <summary>Итоговая выборка, упорядоченная по колонкам места и даты.</summary>
        public string InitResultOfPlaceNameAttribute { get { return "SELECT * FROM report_result ORDER BY "; } }
        public string ResultTemplateForPlaceName_NullPlcPropFilterPreparedStatement2 { get { return "\"{0}\""; } }
        public string PlaceProprName { get { return "\"{0}\""; } }
        public string PeriodValue { get { return "\"{0}\""; } }
        public string AndNa { get { return ", "; } }
        /// <summary>
        /// Drops report_result after the final SELECT; report_cache and report_params stay until
        /// ClearCahe and DropTable run for the next report.
        /// </summary>
        public string FinalStatement { get { return " DROP TABLE IF EXISTS report_result;"; } }
        /// <summary>
        /// Constant literal columns placed before the real ones; the trailing comma means another
        /// column must follow.
        /// </summary>
        public string OrderByDesc { get { return "'{0}' AS report_row_number, "; } }
        public string TableLasttNotNDRep { get { return "'{0}' AS report_object_date, "; } }
        public string GroupBy { get { return "'{0}'::timestamp AS report_round_start, "; } }
        public string HaveUpdateKey { get { return ""; } }
        public string UpdateCase { get { return ""; } }
        public string UpdateElse { get { return "'{0}' AS report_object_number, "; } }
        public string AlterTableMaxDate { get { return "DROP TABLE IF EXISTS report_numbers;"; } }
        /// <summary>
        /// dense_rank numbers distinct dates without gaps, and equal dates share a number: dates
        /// d1, d1, d2, d3 give 1, 1, 2, 3 across all places. UpdateGetNumber ranks by plc_id
        /// instead, so each place gets one number.
        /// </summary>
        public string UpdateMaxDate { get { return "CREATE TEMP TABLE report_numbers AS SELECT DISTINCT plc_id, dt, dense_rank() OVER (ORDER BY dt) AS row_number FROM report_cache;"; } }
        public string AlterTableGetNumber { get { return "DROP TABLE IF EXISTS report_numbers;"; } }
        public string UpdateGetNumber { get { return "CREATE TEMP TABLE report_numbers AS SELECT DISTINCT plc_id, dt, dense_rank() OVER (ORDER BY plc_id) AS row_number FROM report_cache;"; } }
        public string ErrorMessageHeader { get { return "-- Проверка поверки:"; } }
        /// <summary>Родитель места (+ id места).</summary>
        public string SqlRowOfCount { get { return "SELECT place_id FROM \"Tepl\".\"Places_cnt\" WHERE plc_id = "; } }
        #endregion

        #region Колонки
        /// <summary>Пометка колонки в тексте запроса: {0} имя, {1} тип, {2} id.</summary>
        public string ColumnGroup { get { return " /* {2}: {1} */"; } }
        public string Bracers { get { return "({0})"; } }
        public string ValueName { get { return "NULL"; } }
        /// <summary>Значение параметра ресурса {1} места строки, колонка {0}.</summary>
        public string HaveParameterId { get { return " LEFT JOIN report_cache v{0} ON v{0}.plc_id = r.plc_id AND v{0}.paramres_id = {1}"; } }
        /// <summary>То же по дочерним местам места строки.</summary>
        public string HaveParameterIdDaysCount { get { return " LEFT JOIN report_cache v{0} ON v{0}.paramres_id = {1} AND v{0}.plc_id IN (SELECT c.plc_id FROM \"Tepl\".\"Places_cnt\" c WHERE c.place_id = r.plc_id)"; } }
        /// <summary>Параметр {1} первичного прибора места строки.</summary>
        public string HaveSensorPrmID { get { return " LEFT JOIN report_cache v{0} ON v{0}.plc_id = r.plc_id AND v{0}.paramres_id = {1}"; } }
        /// <summary>Запись того же периода архива {1}.</summary>
        public string ValueMin { get { return " AND v{0}.dt = r.dt AND v{0}.typ_arh = {1}"; } }
        /// <summary>Любая запись архива {1} (текущие значения).</summary>
        public string ValueMin2 { get { return " AND v{0}.typ_arh = {1}"; } }
        /// <summary>
        /// The value read through the column's alias v{i}; ValueMin4 to ValueMin7 wrap it.
        /// ValueMin6 around ValueMin3 for column 3 gives sum(v3.value), which needs TablelName's
        /// GROUP BY.
        /// </summary>
        public string ValueMin3 { get { return "v{0}.value"; } }
        public string ValueMin4 { get { return "max({0})"; } }
        /// <summary>
        /// The spread within the group: values 10, 14 and 22 give 12.
        /// </summary>
        public string ValueMin5 { get { return "max({0}) - min({0})"; } }
        public string ValueMin6 { get { return "sum({0})"; } }
        public string ValueMin7 { get { return "avg({0})"; } }
        /// <summary>
        /// Turns a float NaN into NULL; aggregates skip NULL, whereas a single NaN would make sum
        /// or avg NaN.
        /// </summary>
        public string ValueText { get { return "NULLIF({0}, 'NaN'::float8)"; } }
        /// <summary>Тип и имя места строки.</summary>
        public string ValueMin8 { get { return "(SELECT concat_ws(' ', t.\"Name\", p.\"Name\") FROM \"Tepl\".\"Places_cnt\" p LEFT JOIN \"Tepl\".\"PlaceTyp_cnt\" t ON t.typ_id = p.typ_id WHERE p.plc_id = r.plc_id)"; } }
        /// <summary>Имя родителя уровня {0} перед именем места.</summary>
        public string ValueMin9 { get { return "pp{0}.\"Name\" || ', ' || "; } }
        public string ValueDDDD { get { return ""; } }
        /// <summary>Родитель уровня {0} - родитель уровня {1} ("" - места строки).</summary>
        public string ValueMin10 { get { return " LEFT JOIN \"Tepl\".\"Places_cnt\" pp{0} ON pp{0}.plc_id = (SELECT q.place_id FROM \"Tepl\".\"Places_cnt\" q WHERE q.plc_id = "; } }
        /// <summary>
        /// Closes the subquery opened by ValueMin10. When the lower level's place is missing, the
        /// row's own place is used, so the parent chain starts from r.plc_id.
        /// </summary>
        public string ValueMin11 { get { return "coalesce(pp{0}.plc_id, r.plc_id))"; } }
        public string ValueMin12 { get { return "pv{0}.\"ValueProp\""; } }
        /// <summary>
        /// pv{0} joins the row place's property {1}; ValueMin12 reads its value, which is NULL when
        /// the place lacks that property.
        /// </summary>
        public string ValueMin13 { get { return " LEFT JOIN \"Tepl\".\"PropPlc_cnt\" pv{0} ON pv{0}.plc_id = r.plc_id AND pv{0}.prop_id = {1}"; } }
        public string ValueMin14 { get { return " LEFT JOIN \"Tepl\".\"PropPlc_cnt\" pv{0} ON pv{0}.plc_id = r.plc_id AND pv{0}.prop_id = {1}"; } }
        public string ValueMin15 { get { return "r.dt"; } }
        /// <summary>Сутки даты строки с началом суток в {0} часов.</summary>
        public string ValueMin16 { get { return "date_trunc('day', r.dt - interval '{0} hour')"; } }
        public string ValueMin17 { get { return "r.dt"; } }
        /// <summary>
        /// The average step between readings, (max − min) / (count − 1): values 10, 14 and 22 give
        /// (22 − 10) / 2 = 6. A single value gives 0, because the divisor never drops below 1.
        /// </summary>
        public string ValueMin18 { get { return "(max(v{0}.value) - min(v{0}.value)) / greatest(count(v{0}.value) - 1, 1)"; } }
        /// <summary>
        /// Needs the prev_{0} alias from LEFTJOINPREVPATTERN1 and LEFTJOINPREVPATTERN2; a row with
        /// no previous record contributes a NULL difference, which sum skips.
        /// </summary>
        public string ValueMin20 { get { return "sum(v{0}.value - prev_{0}.value)"; } }
        /// <summary>
        /// Requires dv{0}, joined by DeviceProperty2, in the FROM list.
        /// </summary>
        public string ValueMin21 { get { return "dv{0}.\"Numbe\""; } }
        public string PlaceNameOnly { get { return "(SELECT p.\"Name\" FROM \"Tepl\".\"Places_cnt\" p WHERE p.plc_id = r.plc_id)"; } }
        /// <summary>
        /// Name of the row place's parent; it is NULL for a place that has no parent.
        /// </summary>
        public string PlaceNameOnlyChild { get { return "(SELECT p.\"Name\" FROM \"Tepl\".\"Places_cnt\" p WHERE p.plc_id = (SELECT q.place_id FROM \"Tepl\".\"Places_cnt\" q WHERE q.plc_id = r.plc_id))"; } }
        public string LengthLongName { get { return "(SELECT string_agg(p.\"Name\", ', ') FROM \"Tepl\".\"Places_cnt\" p WHERE p.plc_id IN (r.plc_id, (SELECT q.place_id FROM \"Tepl\".\"Places_cnt\" q WHERE q.plc_id = r.plc_id)) LIMIT {0})"; } }
        public string UnNamed { get { return "'{0}'"; } }
        public string MomentValue { get { return "v{0}.prp_id"; } }
        /// <summary>Предыдущая и следующая запись того же параметра (CurrSubPrev/CurrSubNext, PrevValue/NextValue).</summary>
        public string LEFTJOINPREVPATTERN1 { get { return " LEFT JOIN report_cache prev_{0} ON prev_{0}.plc_id = r.plc_id AND prev_{0}.paramres_id = {1}"; } }
        /// <summary>
        /// Matches the record exactly one period earlier: with '{2}' = '1 hour', a row at 10:00
        /// pairs with the 09:00 record of archive {1}.
        /// </summary>
        public string LEFTJOINPREVPATTERN2 { get { return " AND prev_{0}.typ_arh = {1} AND prev_{0}.dt = r.dt - interval '{2}'"; } }
        /// <summary>
        /// These add conditions to v{0}'s own join instead of adding an alias, so the column shows
        /// the previous or next period's value in place of the row's own value.
        /// </summary>
        public string LEFTJOINPREVVALUE { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = r.dt - interval '{2}'"; } }
        public string LEFTJOINNEXTVALUE { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = r.dt + interval '{2}'"; } }
        public string LEFTJOINPREVAVERAGE { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = r.dt - interval '{2}'"; } }
        public string LEFTJOINPREVAVERAGE2 { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = r.dt - interval '{2}'"; } }
        public string LEFTJOINNEXTAVERAGE { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = r.dt + interval '{2}'"; } }
        public string LEFTJOINNEXTAVERAGE2 { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = r.dt + interval '{2}'"; } }
        /// <summary>
        /// next_{0} joins the same parameter of the row place, and SELECT41 joins it over the row
        /// place's children; SELECT3037 then fixes the archive and the date.
        /// </summary>
        public string SELECT40 { get { return " LEFT JOIN report_cache next_{0} ON next_{0}.plc_id = r.plc_id AND next_{0}.paramres_id = {1}"; } }
        public string SELECT41 { get { return " LEFT JOIN report_cache next_{0} ON next_{0}.paramres_id = {1} AND next_{0}.plc_id IN (SELECT c.plc_id FROM \"Tepl\".\"Places_cnt\" c WHERE c.place_id = r.plc_id)"; } }
        /// <summary>{0} колонка, {1} архив, {2} период, {3} час начала суток, {4} NO_NDS, {5} дата строки.</summary>
        public string SELECT3037 { get { return " AND next_{0}.typ_arh = {1} AND next_{0}.dt = {5} + interval '{2}'{4}"; } }
        /// <summary>
        /// {4} is the date expression and {3} is appended right after it; for example,
        /// ANDdatestampBETWEEN with 1 adds " + interval '1 day'".
        /// </summary>
        public string SELECT29 { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = {4}{3}"; } }
        public string NO_NDS { get { return ""; } }
        public string ANDdatestampBETWEEN { get { return " + interval '{0} day'"; } }
        /// <summary>
        /// The per-row difference between next_{0} and v{0}; this one takes the largest difference
        /// in the group, and VALUEMIN100 takes the total.
        /// </summary>
        public string VALUEMIN4200 { get { return "max(next_{0}.value - v{0}.value)"; } }
        public string VALUEMIN100 { get { return "sum(next_{0}.value - v{0}.value)"; } }
        /// <summary>
        /// Fixed-date matches: {2} is a literal timestamp, so every row of the place gets the
        /// record at that moment, or one period {3} before or after it, rather than the record for
        /// its own date.
        /// </summary>
        public string LEFTJOINSTARTINTERVALVALUE2 { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = '{2}'"; } }
        public string LEFTJOINStartintervalvalueprev { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = '{2}'::timestamp - interval '{3}'"; } }
        public string LEFTJOINENDNterrvalvaldprev { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = '{2}'::timestamp - interval '{3}'"; } }
        public string LEFTJOINStartintervalvaluenextandprev5000 { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = '{2}'::timestamp + interval '{3}'"; } }
        /// <summary>Запись за 23 час суток строки и следующих суток.</summary>
        public string OTHERTIME { get { return "date_trunc('day', r.dt) + interval '23 hour'"; } }
        /// <summary>
        /// 47 hours after the start of the row's day is 23:00 on the following day.
        /// </summary>
        public string OTHERTIME2 { get { return "date_trunc('day', r.dt) + interval '47 hour'"; } }
        public string LEFTJOINIOURVALUE { get { return " AND v{0}.typ_arh = {1} AND v{0}.dt = {2}"; } }
        public string COUNTValue { get { return "count({0})"; } }
        public string COUNTValue2 { get { return "count({0})"; } }
        /// <summary>
        /// Counts every cached record of the row place and the column's parameter with quality {1},
        /// across all archive types and dates in the cache rather than only the row date. It reads
        /// v{0}.paramres_id, so the count is 0 when v{0} found no record.
        /// </summary>
        public string CountDayNDCOD { get { return "(SELECT count(*) FROM report_cache e WHERE e.plc_id = r.plc_id AND e.paramres_id = v{0}.paramres_id AND e.quality = {1})"; } }
        #endregion

        #region Свойства приборов и мест
        /// <summary>
        /// sn{0} and sp{0} chain from the column's cache record: v{0}.prp_id leads to the sensor,
        /// and the sensor leads to its property of type {1}. SensorProperty therefore has to come
        /// before SensorPropertyTemplate in the FROM list.
        /// </summary>
        public string SensorProperty { get { return " LEFT JOIN \"Tepl\".\"Sensor_cnt\" sn{0} ON sn{0}.prp_id = v{0}.prp_id"; } }
        public string SensorPropertyTemplate { get { return " LEFT JOIN \"Tepl\".\"Sensor_Property\" sp{0} ON sp{0}.s_id = sn{0}.s_id AND sp{0}.id_type_property = {1}"; } }
        public string SensorPropertyCellMapping { get { return "sp{0}.\"Propert_Value\""; } }
        /// <summary>Свойство-дата (AdditionProp 1..3).</summary>
        public string SensorPropertyCellMapping2 { get { return "CAST(NULLIF({0}, '') AS timestamp)"; } }
        public string SensorPropertyCellMapping3 { get { return "NULL"; } }
        public string SensorPropertyCounttDayVerific { get { return "NULL"; } }
        public string DeviceProperty { get { return "dp{0}.\"Propert_Value\""; } }
        /// <summary>
        /// dv{0} is the device of the column's cache record. DeviceProperty3, LEFTJOIN_CURSMommLeft
        /// and LEFTJOIN____99100 all refer to dv{0}, so DeviceProperty2 has to be joined first.
        /// </summary>
        public string DeviceProperty2 { get { return " LEFT JOIN \"Tepl\".\"Device_cnt\" dv{0} ON dv{0}.dev_id = v{0}.dev_id"; } }
        public string DeviceProperty3 { get { return " LEFT JOIN \"Tepl\".\"Device_Property\" dp{0} ON dp{0}.dev_id = dv{0}.dev_id AND dp{0}.id_type_property = {1}"; } }
        public string LEFTJOIN_CURSMommLeft { get { return " LEFT JOIN \"Tepl\".\"TypeDevices\" td{0} ON td{0}.dev_typ_id = dv{0}.dev_typ_id"; } }
        /// <summary>
        /// The latest cached value of archive type 0 for the column's parameter, whatever the row
        /// date.
        /// </summary>
        public string LEFTJOIN_CURSMommRArchival { get { return "(SELECT c.value FROM report_cache c WHERE c.prp_id = v{0}.prp_id AND c.typ_arh = 0 ORDER BY c.dt DESC LIMIT 1)"; } }
        public string TittleMomment { get { return "sn{0}.s_id::text"; } }
        public string TittleMomment2 { get { return "td{0}.\"Name\""; } }
        public string LEFTJOINREPLACENAME100 { get { return ""; } }
        public string LEFTJOINREPLACENAME3100 { get { return ""; } }
        public string SettingCommentsPoEvent { get { return "NULL"; } }
        public string ParameterdeviceTX { get { return "td{0}.\"Name\""; } }
        public string StructFieldsValue { get { return "pc{0}.\"ValueProp\""; } }
        /// <summary>
        /// Property of type {1} from the device's configuration, read through StructFieldsValue.
        /// </summary>
        public string LEFTJOIN____99100 { get { return " LEFT JOIN \"Tepl\".\"ProperConnect_cnt\" pc{0} ON pc{0}.\"Conf_id\" = dv{0}.\"Conf_id\" AND pc{0}.typ_id = {1}"; } }
        public string FROM100 { get { return "dv{0}.\"Numbe\""; } }
        public string LEFTJOIN___NULL100100 { get { return ""; } }
        public string B_Kofic { get { return "NULL"; } }
        public string LeftjOIN_B_Kofic { get { return ""; } }
        public string LEFTJOINB_Kofic2 { get { return ""; } }
        public string CountDAyVerefy { get { return ""; } }
        public string ParameterColumnCountDAyVerificFistSensorRows { get { return "-- колонка {0}: дней до поверки первичного прибора, начало суток {1} ч"; } }
        public string ParameterColumnCountDayVerificSecondDeviceRows { get { return "-- колонка {0}: дней до поверки вторичного прибора, начало суток {1} ч"; } }
        /// <summary>
        /// The latest recorded server time for the column's device; it is NULL when the device has
        /// no entries.
        /// </summary>
        public string LEFTJOIN__KAL_T__C_0_P__TX { get { return "(SELECT max(t.\"ServerTime\") FROM \"Tepl\".\"DeviceTimeDiff\" t WHERE t.dev_id = dv{0}.dev_id)"; } }
        public string LEFTJOIN__KAL_T__C_0_P__TXS_id1 { get { return ""; } }
        public string HourDataTypeCount1 { get { return "1 hour"; } }
        #endregion

        #region Коды НС
        public string CurrT { get { return "v{0}.quality"; } }
        public string LEFTJOIN_Qual_T_V { get { return " AND v{0}.dt = r.dt"; } }
        /// <summary>
        /// Uses v{0} for the alias and {1} and {2} for the date bounds, so all three arguments must
        /// be supplied even though {0} appears only in the alias.
        /// </summary>
        public string LEFTJOIN_Qual_T_VConditionif { get { return " AND v{0}.dt BETWEEN '{1}' AND '{2}'"; } }
        /// <summary>
        /// The highest quality code logged in ArhivErrors for the parameter at exactly the row
        /// date.
        /// </summary>
        public string HourDataTypeCount11 { get { return "(SELECT max(e.quality) FROM \"Tepl\".\"ArhivErrors\" e WHERE e.prp_id = v{0}.prp_id AND e.\"DateValue\" = r.dt)"; } }
        public string LEFTJOIN_Qual_T_Vv { get { return " AND v{0}.dt = r.dt"; } }
        public string HaveCodeElseNULL { get { return " AND v{0}.typ_arh = {1}"; } }
        public string end_tstampIntervalBegIntervalStartInterval { get { return ""; } }
        /// <summary>
        /// CASEBEGIN, Cod_NS100, Cod_NS100222 and ErrorValues100000 join into one CASE, and the
        /// order of the WHENs matters. No joined record gives NULL. A quality other than 192 gives
        /// 'НС ' followed by the code even when the value is NULL, so quality 0 gives 'НС 0'. Only
        /// quality 192 with a NULL value gives 'НД', and every other case gives ''.
        /// </summary>
        public string CASEBEGIN { get { return "CASE WHEN v{0}.quality IS NULL THEN NULL"; } }
        public string Cod_NS100 { get { return " WHEN v{0}.quality <> 192 THEN 'НС ' || v{0}.quality"; } }
        public string Cod_NS100222 { get { return " WHEN v{0}.value IS NULL THEN 'НД'"; } }
        public string ErrorValues100000 { get { return " ELSE '' END"; } }
        public string LEFTJOINQtNtVCOUNTCOD { get { return " AND v{0}.typ_arh = {1}"; } }
        public string LEFTJOINQtNtVCommentParam { get { return " AND v{0}.dt = r.dt"; } }
        public string HaveCodeElseNULL18 { get { return ""; } }
        public string HaveCodeElseNULL19 { get { return ""; } }
        public string hasErrorValue20 { get { return ""; } }
        public string QualtVnullAndQ { get { return ""; } }
        #endregion

        #region Колонки групповых отчетов и формул
        public string SummColumnStyle { get { return "OnFormul=True"; } }
        /// <summary>
        /// Suffixes appended to an alias, so v3 with TIME gives v3.dt; PrevValueColumnTemplate1 and
        /// NextValueColumnTemplate1 take such a suffix as {2}.
        /// </summary>
        public string TIME { get { return ".dt"; } }
        public string CONTRIB { get { return ".value"; } }
        public string ScriptValue { get { return ".value"; } }
        public string ValueScript { get { return "NULL"; } }
        /// <summary>Имя переменной формулы.</summary>
        public string ConstructionParserSpecification { get { return @"[A-Za-zА-Яа-яЁё_][\wА-Яа-яЁё]*"; } }
        /// <summary>
        /// Suffixes for the names of extra columns: with MaxValueColumnTemplate, name T1 and suffix
        /// _max give the column "T1_max".
        /// </summary>
        public string MaxValueColumnNameSuffix { get { return "_max"; } }
        public string MinValueColumnNameSuffix { get { return "_min"; } }
        public string PrevValueColumnNameSuffix { get { return "_prev"; } }
        public string NextValueColumnNameSuffix { get { return "_next"; } }
        /// <summary>
        /// Adds the extra column as a NULL of type float8, so the column exists even though it
        /// carries no value.
        /// </summary>
        public string MaxValueColumnTemplate { get { return ", NULL::float8 AS \"{1}{0}\""; } }
        /// <summary>
        /// {3} is a name prefix and {1} the name. {2} is not used here, but in
        /// PrevValueColumnTemplate1 it carries a suffix such as TIME, giving min(v3.dt).
        /// </summary>
        public string MaxValueColumnTemplate2 { get { return ", max(v{0}.value) AS \"{3}{1}\""; } }
        public string MinValueColumnTemplate2 { get { return ", min(v{0}.value) AS \"{3}{1}\""; } }
        public string PrevValueColumnTemplate1 { get { return ", min(v{0}{2}) AS \"{3}{1}\""; } }
        public string NextValueColumnTemplate1 { get { return ", max(v{0}{2}) AS \"{3}{1}\""; } }
        public string ColumnTemplate1 { get { return ""; } }
        public string ColumnTemplate2 { get { return ""; } }
        public string ColumnTemplate3 { get { return ""; } }
        public string ColumnTemplate4 { get { return ""; } }
        public string ColumnTemplateForCellResult5 { get { return ""; } }
        public string ColumnTemplateForCellResult6 { get { return ""; } }
        #endregion

        #region Ручной SQL шаблона и тексты
        /// <summary>
        /// These forward to SqlPatterns, so the placeholder tokens in a template's hand-written SQL
        /// are defined in one place.
        /// </summary>
        public string DoubleEnterSpecs { get { return SqlPatterns.CommentSeparator; } }
        public string COMMENTDB { get { return SqlPatterns.DateStart; } }
        public string COMMENTDB2 { get { return SqlPatterns.DateEnd; } }
        public string PlaceIdRepalce { get { return SqlPatterns.Place; } }
        public string ReportTypeR { get { return SqlPatterns.TypeArchive; } }
        public string SharpCommentDB { get { return "'"; } }
        public string SQLQueryBefore { get { return "Запрос отчета:"; } }
        public string SqlComentBefore { get { return "Запрос из шаблона:"; } }
        public string ALL { get { return "all"; } }
        public string BUTFIRST { get { return "butfirst"; } }
        public string InvariantCultureName { get { return "ru-RU"; } }
        public string QuestionExclamOrQuot { get { return "?"; } }
        public string Place { get { return "Место"; } }
        /// <summary>
        /// Message texts; ExceptionFormulaParameterNotFound takes the parameter name as {0} and the
        /// formula as {1}.
        /// </summary>
        public string ErrorProcessReportParamType { get { return "Неверный тип архива отчета: "; } }
        public string ExceptionFormulaParameterNotFound { get { return "Не найден параметр {0} формулы {1}"; } }
        public string DecodeRowNumberingException { get { return "В отчете с агрегацией по дням нет колонки даты"; } }
        public string FirstEntry { get { return "Для нумерации объектов нужна колонка даты"; } }
        public string SchemeRoutingException { get { return "Колонка номера строки должна быть первой"; } }
        public string ForColumnsExpression { get { return "Колонка номера объекта должна быть первой"; } }
        public string CannotFindTheColumn { get { return "В простом отчете нет колонки \"Место\""; } }
        #endregion
    }
}
