using System;
using System.Collections;
using System.Data;
using System.Xml;
using Fensavo;
using Npgsql;

namespace BDConfigTepl
{
    /// <summary>
    /// Доступ движка опроса к базе программы (схема "Tepl"). Архивы, события и свойства базы -
    /// запросами Fensavo.PostGR1, остальное - здесь.
    /// </summary>
    public class ConnectBDConfig : PostGR1
    {
        public ConnectBDConfig(IDbConnection connection = null) : base(connection)
        {
        }

        /// <summary>
        /// Номер потока опроса (Starter), под которым записана эта сессия
        /// </summary>
        public int starter_id { get; set; }

        public StorageResponce Connect(ConnectBase connectBase)
        {
            return Connect(connectBase.ToFensavo());
        }

        public void Close()
        {
            Disconnect();
        }

        private NpgsqlCommand Command(string sql, params object[] values)
        {
            var cmd = new NpgsqlCommand(sql, Connection);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        // Одно подключение делят потоки движка (задания, таймер сессии, планировщики, Remoting):
        // запросы к нему идут по одному, под блокировкой этого объекта.
        private void Execute(string sql, params object[] values)
        {
            lock (this)
                Command(sql, values).ExecuteNonQuery();
        }

        private object Scalar(string sql, params object[] values)
        {
            lock (this)
                return Command(sql, values).ExecuteScalar();
        }

        internal DataTable Table(string sql, params object[] values)
        {
            var res = new DataTable();
            lock (this)
                new NpgsqlDataAdapter(Command(sql, values)).Fill(res);
            return res;
        }

        #region Сессии потоков опроса
        /// <summary>
        /// Удаляет записи потоков, чьих сессий на сервере уже нет
        /// </summary>
        public void clear_starter_id()
        {
            Execute("SELECT \"Tepl\".clear_starter_id()");
        }

        /// <summary>
        /// Число живых сессий других потоков опроса
        /// </summary>
        public int count_sesion_starter()
        {
            return (int)Scalar("SELECT \"Tepl\".count_sesion_starter()");
        }

        /// <summary>
        /// IP сессии, занявшей поток, или пустая строка, если поток свободен
        /// </summary>
        public string get_starter_ip(int starterId)
        {
            return (string)Scalar("SELECT \"Tepl\".get_starter_ip(@p0)", starterId);
        }

        /// <summary>
        /// Записывает эту сессию за потоком
        /// </summary>
        public void set_pid_starter_id(int starterId)
        {
            Execute("SELECT \"Tepl\".set_pid_starter_id(@p0)", starterId);
        }
        #endregion

        #region Задания и качество чтений
        /// <summary>
        /// Задания опроса одного типа (typTask - число ReaderTepl.TaskType):
        /// Task_id, PRP_ID, Period, days, hours, mask
        /// </summary>
        public DataTable GetTask(string typTask, bool activ)
        {
            return Table("SELECT \"Task_id\", \"PRP_ID\", \"Period\", days, hours, mask FROM \"Tepl\".\"Task_cnt\" " +
                "WHERE typ_task = @p0 AND \"Activ\" = @p1 ORDER BY \"Task_id\"", int.Parse(typTask), activ);
        }

        /// <summary>
        /// Последние даты архива по каждому параметру, в том же порядке; DateTime.MinValue - архива нет.
        /// null при ошибке.
        /// </summary>
        public DateTime[] GetLastDates(int[] prp_ids, int typ_arh)
        {
            var dates = new DateTime[prp_ids.Length];
            lock (this)
                for (int i = 0; i < prp_ids.Length; i++)
                    if (GetMaxDateElement(new PG1Key { prp_id = prp_ids[i], typ_arh = typ_arh }, out dates[i]) == StorageResponce.OPERATION_FAILURE)
                        return null;
            return dates;
        }

        public bool InsertArhiv(DateTime time, double value, int typ_arh, int prp_id)
        {
            lock (this)
                return AddRecord(new PG1Key { prp_id = prp_id, typ_arh = typ_arh },
                    new[] { new StorageParametrValue { Time = time, Data = value } }) == StorageResponce.OPERATION_SUCCESS;
        }

        // Запросы Fensavo.PostGR1, которые движок делает из разных потоков, - под той же блокировкой.
        public new DSParamValMany GetArhivMany(int[] prp_ids, int typ_arh, DateTime dateBegin, DateTime dateEnd)
        {
            lock (this)
                return base.GetArhivMany(prp_ids, typ_arh, dateBegin, dateEnd);
        }

        public new DSPatternContingencies.PatternContingenciesDataTable GetPatternContingencies()
        {
            lock (this)
                return base.GetPatternContingencies();
        }

        public new DSContingencies.ContingenciesDataTable GetContingencies(int[] assessmentIds)
        {
            lock (this)
                return base.GetContingencies(assessmentIds);
        }

        public new System.Collections.Specialized.StringDictionary GetBDProperties()
        {
            lock (this)
                return base.GetBDProperties();
        }

        /// <summary>
        /// Последнее качество чтения по каждому заданию: Task_id -> качество
        /// </summary>
        public Hashtable GetArhivErrors()
        {
            var res = new Hashtable();
            foreach (DataRow row in Table("SELECT DISTINCT ON (\"Task_id\") \"Task_id\", quality FROM \"Tepl\".\"ArhivErrors\" " +
                "ORDER BY \"Task_id\", \"DateValue\" DESC").Rows)
                res.Add(row[0], row[1]);
            return res;
        }

        public bool InsertArhivError(int taskId, DateTime time, int quality)
        {
            try
            {
                Execute("INSERT INTO \"Tepl\".\"ArhivErrors\" (\"Task_id\", \"DateValue\", quality) VALUES (@p0, @p1, @p2)", taskId, time, quality);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RemoveOldLogsErrorRead(DateTime before)
        {
            Execute("DELETE FROM \"Tepl\".\"ArhivErrors\" WHERE \"DateValue\" < @p0", before);
        }
        #endregion

        #region События
        public bool InsertArhivContingency(int prp_id, int patternId, DateTime timeSample, DateTime timeQuery, int quality,
            string comment, string oper, bool accident)
        {
            try
            {
                Execute("INSERT INTO \"Tepl\".\"ArhivContingency\" (prp_id, ev_pat_id, \"DateSample\", \"DateQuery\", quality, \"Comment\", \"Operator\", \"Accident\") " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", prp_id, patternId, timeSample, timeQuery, quality, comment, oper, accident);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void InsertContingencyComment(int pointId, DateTime time, string oper, string comment, string description)
        {
            Execute("INSERT INTO \"Tepl\".\"ContingencyComment\" (prp_id, \"DateComment\", \"Operator\", \"Comment\", \"Description\") " +
                "VALUES (@p0, @p1, @p2, @p3, @p4)", pointId, time, oper, comment, description);
        }

        /// <summary>
        /// Шаблоны событий в XML (таблица DSPatternContingencies)
        /// </summary>
        public static XmlDocument GetPatternsContingency(ConnectBDConfig connect)
        {
            var doc = new XmlDocument();
            doc.LoadXml(connect.GetPatternContingencies().DataSet.GetXml());
            return doc;
        }

        /// <summary>
        /// Комментарии к событиям точек в XML
        /// </summary>
        public static XmlDocument GetContingencyCommentsXML(int[] pointIds, ConnectBDConfig connect)
        {
            var ds = new DataSet("ContingencyComments");
            ds.Tables.Add(connect.Table("SELECT * FROM \"Tepl\".\"ContingencyComment\" WHERE prp_id = ANY (@p0) ORDER BY \"DateComment\"", pointIds));
            ds.Tables[0].TableName = "ContingencyComment";
            var doc = new XmlDocument();
            doc.LoadXml(ds.GetXml());
            return doc;
        }
        #endregion

        #region Журналы и время приборов
        /// <summary>
        /// Дата последней записи журнала jid точки, null - записей нет
        /// </summary>
        public DateTime? GetLastDataJrn(int pointId, int jid)
        {
            var res = Scalar("SELECT max(\"DateStart\") FROM \"Tepl\".\"Journal\" WHERE prp_id = @p0 AND jid = @p1", pointId, jid);
            return res is DateTime ? (DateTime?)res : null;
        }

        public void InsertJournal(int jid, string descr, int pointId, DateTime start, DateTime end, string text, double? value = null)
        {
            Execute("INSERT INTO \"Tepl\".\"Journal\" (jid, \"Descr\", prp_id, \"DateStart\", \"DateEnd\", \"Comment\", \"Value\") " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", jid, descr, pointId, start, end, text, value);
        }

        public void InsertDeviceTimeDiff(int devId, DateTime deviceTime, DateTime serverTime)
        {
            Execute("INSERT INTO \"Tepl\".\"DeviceTimeDiff\" (dev_id, \"DeviceTime\", \"ServerTime\") VALUES (@p0, @p1, @p2)",
                devId, deviceTime, serverTime);
        }

        public void DeleteDeviceTimeDiff(DateTime before)
        {
            Execute("DELETE FROM \"Tepl\".\"DeviceTimeDiff\" WHERE \"ServerTime\" < @p0", before);
        }
        #endregion

        #region Справочники
        public DataTable GetTypeDevices()
        {
            return Table("SELECT dev_typ_id, \"Name\" FROM \"Tepl\".\"TypeDevices\" ORDER BY dev_typ_id");
        }
        #endregion

        #region Выгрузки и автоотчеты
        /// <summary>
        /// Последний день выгрузки 80020; пока выгрузок нет - последний день перед DateTime.MaxValue (к нему
        /// еще прибавляется день), и ShedulerFor80020
        /// берет начальную дату из настроек
        /// </summary>
        public DateTime GetLastExportedDate80020()
        {
            var res = Scalar("SELECT max(\"Date\") FROM \"Tepl\".\"A41_EXPORT\"");
            return res is DateTime ? (DateTime)res : DateTime.MaxValue.Date.AddDays(-1);
        }

        public void InsertOrUpdateNumberForDate80020(DateTime date, ushort number)
        {
            Execute("INSERT INTO \"Tepl\".\"A41_EXPORT\" (\"Date\", \"Number\") VALUES (@p0::date, @p1) " +
                "ON CONFLICT (\"Date\") DO UPDATE SET \"Number\" = EXCLUDED.\"Number\"", date, (int)number);
        }

        /// <summary>
        /// Задания автоотчетов объектов учета; -1 в списке - всех объектов
        /// </summary>
        public DataTable GetPlaceAutoReportTasks(int[] plc_ids)
        {
            return Table("SELECT * FROM \"Tepl\".\"AutoReportTask\" WHERE -1 = ANY (@p0) OR plc_id = ANY (@p0) ORDER BY id", plc_ids);
        }
        #endregion
    }
}
