/*
 * Wraps one NpgsqlConnection and runs storage, catalogue and report queries against a PostgreSQL
 * database whose objects live in the "Tepl" schema. The connection is either passed in or created
 * empty. Connect then fills its connection string from an InfoConnectPostGr and opens it. That
 * info object is kept in a field, so the archive record methods can reopen a closed connection on
 * their own, and Disconnect hands it back to the caller. Most other methods assume the connection
 * is already open and either call a stored function, filling a typed DataSet table through
 * NpgsqlDataAdapter, or run inline SQL. Depending on the method, failure shows up as a
 * StorageResponce code, a false or null result, an empty string, or an exception that reaches the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Collections.Specialized;
using System.Data.Common;
using System.Diagnostics;
using NpgsqlTypes;
using Npgsql;

namespace Fensavo
{
    /// <summary>
    /// Два класса необходимы для условных ссылок : PostGR1, PG1Key
    /// Для безусловных ссылок =>  Constants.cs 
    /// </summary>
    public class PostGR1
    {
        /// <summary>
        /// Holds the info last given to Connect. ClearRecord, AddRecord, GetElementData,
        /// GetMaxDateElement and the master archive methods use it to reopen a closed connection,
        /// and Disconnect returns it as its out value. It stays null until Connect first receives
        /// non-null info, and in that state every automatic reconnect fails.
        /// </summary>
        private InfoConnectPostGr infoConnect;

        /// <summary>
        /// With no argument, an empty NpgsqlConnection is created and Connect fills its connection
        /// string later. A passed NpgsqlConnection is used as is. Any other IDbConnection type is
        /// rejected with ArgumentException, so Connection is never null after construction.
        /// </summary>
        public PostGR1(IDbConnection connection = null)
        {
            if (connection == null)
                Connection = new NpgsqlConnection();
            else if (connection is NpgsqlConnection)
                this.Connection = (NpgsqlConnection)connection;
            else throw new ArgumentException("NpgsqlConnection required");
        }

        /// <summary>
        /// Подключение к базе
        /// </summary>
        public NpgsqlConnection Connection { get; protected set; }


        #region IPostGR1 Members

        /// <summary>
        /// Создать новый экземпляр БД с заданным именем
        /// </summary>
        /// <param name="name">Имя БД</param>
        /// <returns>Флаг ошибки создания</returns>
        public bool New(string name)
        {
            // Embedded double quotes are doubled before the name is wrapped in quotes, so a name
            // such as a"b becomes the identifier "a""b" and its letter case is kept. Returns true
            // on success and false on any exception, such as a closed connection or an existing
            // database; the exception itself is discarded.
            try
            {
                var cmd = new NpgsqlCommand($"CREATE DATABASE \"{name.Replace("\"", "\"\"")}\"", this.Connection);
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Удаление БД с заданным именем
        /// </summary>
        /// <param name="name">Имя БД</param>
        /// <returns>Флаг ошибки удаления</returns>
        public bool Drop(string name)
        {
            // Uses the same quoting as New. PostgreSQL refuses to drop a database that still has
            // connected sessions, and CancelProcess(string) can end those first; any refusal or
            // other exception simply yields false here.
            try
            {
                var cmd = new NpgsqlCommand($"DROP DATABASE \"{name.Replace("\"", "\"\"")}\"", this.Connection);
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a query and returns each row as a string array sized to the row's field count. Only
        /// string cells are copied; a cell that is NULL or holds any other type stays null, so
        /// queries given to this helper select text columns. Each item of args is added to the
        /// command's parameter collection as given. A query with no rows gives an empty array.
        /// </summary>
        private string[][] LoadMultiList(string commandText, params object[] args)
        {
            var command = new NpgsqlCommand(commandText, this.Connection);
            foreach(var item in args)
                command.Parameters.Add(item);
            var reader = command.ExecuteReader(CommandBehavior.Default);
            var res = new ArrayList();
            while (reader.Read())
            {
                var oneRecord = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                    if (!reader.IsDBNull(i) && reader[i] is string)
                        oneRecord[i] = reader.GetString(i);
                res.Add(oneRecord);
            }
            // Closing the reader frees the connection for the next command, since Npgsql allows
            // only one open reader per connection.
            reader.Close();
            // ArrayList.ToArray with typeof(string[]) builds a typed array whose elements are the
            // row arrays, which is what makes the cast to string[][] valid.
            return (string[][])res.ToArray(typeof(string[]));
        }

        /// <summary>
        /// Keeps only the first column of each row; for example, rows {"db1"} and {"db2"} give
        /// {"db1","db2"}. A non-text first column yields null entries.
        /// </summary>
        private string[] LoadList(string commandText, params object[] args)
        {
            var res = LoadMultiList(commandText, args);
            var list = new string[res.Length];
            for (int i = 0; i < res.Length; i++)
                list[i] = res[i][0];
            return list;
        }

        /// <summary>
        /// Печатает список всех существующих БД, кроме и шаблонных БД
        /// </summary>
        /// <param name="databaseList">Список БД</param>
        /// <returns>Флаг ошибки приема списка</returns>
        public bool GetDatabaseList(out string[] databaseList)
        {
            // Lists the names of non-template databases other than postgres, through LoadList.
            // True means the list was read. On any exception the out array is set to an empty
            // array and false is returned, so callers never receive null.
            try
            {
                databaseList = LoadList("SELECT datname FROM pg_database WHERE datname <> 'postgres' AND datistemplate = 'f'");
                return true;
            }
            catch (Exception)
            {
                databaseList = new string[0];
                return false;
            }
        }

        /// <summary>
        /// Derives a major.minor number from the text of SELECT version(). The first digit starts
        /// the number, and the first character that is neither a digit nor a dot ends it. For a
        /// response beginning "PostgreSQL 12.3 on ..." the span is "12.3", giving 12 + 3*0.1 =
        /// 12.3. If no digit is found, or the digits run to the end of the text, the default 9.1 is
        /// returned.
        /// </summary>
        private float CheckVersion()
        {
            string response = (string)new NpgsqlCommand("SELECT version();", this.Connection).ExecuteScalar();

            // Get start character
            int numStart = -1;
            for (int i = 0; i < response.Length; i++)
            {
                if ((response[i] >= '0') && (response[i] <= '9'))
                {
                    numStart = i;
                    break;
                }
            }

            // Default version - very old...
            float ret = 9.1f;

            if (numStart < 0)
                return ret;

            // Get end character
            int numEnd = -1;

            // Dots are allowed inside the span, so a version such as "9.6.1" is taken whole here
            // and split below.
            for (int i = numStart; i < response.Length; i++)
            {
                if ((response[i] != '.') && ((response[i] < '0') || (response[i] > '9')))
                {
                    numEnd = i;
                    break;
                }
            }

            if (numEnd < 0)
                return ret;

            // Split on parts
            string[] ver = response.Substring(numStart, numEnd - numStart).Split(".".ToCharArray());

            if (ver.Length == 0)
                return ret;

            // Only the first two parts count: "9.6.1" splits into 9, 6 and 1 and yields 9 + 6*0.1
            // = 9.6, and the third part is ignored.
            ret = int.Parse(ver[0]);

            if (ver.Length >= 2)
                ret += (int.Parse(ver[1]) * 0.1f);

            return ret;
        }

        /// <summary>
        /// Picks the pg_stat_activity column that holds the backend process id: procpid for server
        /// versions up to 9.1 and pid above that, so 9.0 gives procpid and 9.6 gives pid. A version
        /// of zero or less, which is the default, makes it ask the server through CheckVersion, so
        /// each call without an argument costs one extra round trip.
        /// </summary>
        private string GetProcPidFiled(float version = 0)
        {
            if (version <= 0)
                version = CheckVersion();

            if (version <= 9.1f)
                return "procpid";
            else
                return "pid";
        }

        /// <summary>
        /// Убиение определеного процесса по id процесса на сервере
        /// </summary>
        /// <param name="processId">id процесса, который необходимо убить</param>
        public void CancelProcess(int processId)
        {
            // Terminates the backend whose process id equals processId, if pg_stat_activity lists
            // one. The column name comes from GetProcPidFiled and the integer id is formatted into
            // the SQL text. ExecuteScalar returns only the first row's result, and that result is
            // discarded.
            new NpgsqlCommand(string.Format("SELECT pg_terminate_backend({1}) FROM pg_stat_activity WHERE {1} = {0};",
                                    processId, GetProcPidFiled()), this.Connection).ExecuteScalar();
        }

        /// <summary>
        /// Убиить процессы - все, id которых не участвуют в исключении (все - кроме).
        /// </summary>
        /// <param name="processId"> id процесса для исключения</param>
        public void CancelAllProcess(int processId)
        {
            // Terminates every backend listed in pg_stat_activity except the one with processId.
            // Passing this object's own ProcessID keeps its connection alive while all other
            // sessions on the server, in every database, are ended. pg_terminate_backend needs
            // sufficient server privileges; without them the command throws.
            new NpgsqlCommand(string.Format("SELECT pg_terminate_backend({1}) FROM pg_stat_activity WHERE {1} <> {0};",
                                    processId, GetProcPidFiled()), this.Connection).ExecuteScalar();
        }

        /// <summary>
        /// Убиение процессов по заданному имени БД
        /// </summary>
        /// <param name="dbName">Имя БД, для которой необходимо убить процесс за раз</param>
        public void CancelProcess(string dbName)
        {
            // Ends every session connected to the named database, for example before Drop. The
            // name is bound as a parameter. A null name becomes DBNull, which compares as NULL and
            // so matches no row. If this object's own connection is on that database, it is
            // terminated too.
            var cmd = new NpgsqlCommand(string.Format("SELECT pg_terminate_backend({0}) FROM pg_stat_activity WHERE datname = @dbName;",
                                    GetProcPidFiled()), this.Connection);
            cmd.Parameters.AddWithValue("@dbName", (object)dbName ?? DBNull.Value);
            cmd.ExecuteScalar();
        }

        /// <summary>
        /// Генерирует новый экземпляр класса
        /// </summary>
        /// <param name="CreateInfo"> Генерирует новый экземпляр класса SubSys_PostGr </param>
        /// <param name="SerializableOpenInfo"> Генерирует новый экземпляр класса  SubSys_PostGr </param>
        /// <returns> Флаг ошибки создания экземпляра класса </returns>
        public StorageResponce CreateNewInstance(object CreateInfo, out object SerializableOpenInfo)
        {
            SerializableOpenInfo = null;
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// закрываем текущее соединение и закрываем все открытые соединения, 
        /// Connection.ClearPool(Connection)- освобождаем ресурсы
        /// закрытие всех открытых соединений в заданном пуле
        /// </summary>
        /// <returns>Флаг ошибки отключения</returns>
        public StorageResponce Disconnect()
        {
            // Delegates to the out overload and discards the connection info it returns.
            object SerializableOpenInfo = null;
            return Disconnect(out SerializableOpenInfo);
        }

        /// <summary>
        /// закрыть все загруженные БД
        /// </summary>
        /// <param name="SerializableOpenInfo">Сериализационные данные о состоянии</param>
        /// <returns>Флаг ошибки открытия соединения</returns>
        public StorageResponce Disconnect(out object SerializableOpenInfo)
        {
            // Closing and clearing the pool are tried together and any exception is swallowed, so
            // the result is always OPERATION_SUCCESS. ClearPool discards the pooled physical
            // connections that share this connection string, so a later Connect opens a fresh
            // session instead of reusing a pooled one.
            try
            {
                this.Connection.Close();
                NpgsqlConnection.ClearPool(this.Connection);
            }
            catch
            {
            }
            // Hands back the info given to the last Connect so the caller can pass it to Connect
            // again; it is null if Connect never received info.
            SerializableOpenInfo = infoConnect;
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Очистка всех записей в указанном диапазоне
        /// </summary>
        /// <param name="start">Дата начала</param>
        /// <param name="end">Дата конца</param>
        /// <returns>Флаг ошибки выполнения</returns>
        public StorageResponce ClearRecord(DateTime start, DateTime end)
        {
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Очистка всех записей по указанному ключу 
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <param name="pv">Значение параметра</param>
        /// <returns>Флаг ошибки выполнения</returns>
        public StorageResponce ClearRecord(object KeyField, StorageParametrValue pv)
        {
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Очистка всех записей для указанного ключа в указанном диапазоне
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <param name="start">Дата начала</param>
        /// <param name="end">Дата конца</param>
        /// <returns>Флаг ошибки выполнения</returns>
        public StorageResponce ClearRecord(object KeyField, DateTime start, DateTime end)
        {
            // Like the other archive record methods, this first tries to reopen a closed
            // connection with the stored infoConnect. It runs only if the connection is then open;
            // otherwise it returns OPERATION_FAILURE without throwing.
            if (!Connected)
                this.Connect(this.infoConnect);

            if (Connected)
                try
                {
                    // KeyField must be a PG1Key. Any other type throws InvalidCastException inside
                    // the try, which becomes OPERATION_FAILURE.
                    var key = (PG1Key)KeyField;
                    var cmd = new NpgsqlCommand("\"Tepl\".\"DeleteArhivs\"", Connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Both ids are sent as one-element PostgreSQL array literals in text form:
                    // prp_id 42 becomes "{42}" and typ_arh 3 becomes "{3}". pDate1 and pDate2
                    // carry the range bounds, and whether they are inclusive is decided by the
                    // DeleteArhivs function.
                    cmd.Parameters.AddWithValue("ppr_id", "{" + key.prp_id.ToString() + "}");
                    cmd.Parameters.AddWithValue("ptyp_arh", "{" + key.typ_arh.ToString() + "}");
                    cmd.Parameters.AddWithValue("pDate1", start);
                    cmd.Parameters.AddWithValue("pDate2", end);
                    cmd.ExecuteNonQuery();
                    return StorageResponce.OPERATION_SUCCESS;
                }
                catch (Exception)
                {
                    return StorageResponce.OPERATION_FAILURE;
                }
            return StorageResponce.OPERATION_FAILURE;
        }

        /// <summary>
        /// Добавление записи для указанного ключа
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <param name="data">Список параметров</param>
        /// <returns>Флаг ошибки добавления в значения параметра</returns>
        public StorageResponce AddRecord(object KeyField, StorageParametrValue[] data)
        {
            if (!Connected)
                this.Connect(this.infoConnect);
            if (Connected)
                try
                {
                    var key = (PG1Key)KeyField;
                    var ins = new NpgsqlCommand("\"Tepl\".\"InsertArh\"", this.Connection);
                    ins.CommandType = CommandType.StoredProcedure;
                    // Parameters 0 and 1 are reassigned for every element, so they must stay first
                    // and in this order. The key's typ_arh and prp_id are set once and shared by
                    // all inserts. Data is sent as Real, a single-precision float.
                    ins.Parameters.Add("pDateValue", NpgsqlDbType.Timestamp);
                    ins.Parameters.Add("pDataValue", NpgsqlDbType.Real);
                    ins.Parameters.Add("ptyp_arh", NpgsqlDbType.Integer).Value = key.typ_arh;
                    ins.Parameters.Add("ppr_id", NpgsqlDbType.Integer).Value = key.prp_id;
                    // Runs one ExecuteNonQuery per element, and no transaction is opened here. If
                    // element 5 of 10 fails, elements 0 to 4 stay inserted and the method reports
                    // OPERATION_FAILURE. An empty array runs nothing and reports success.
                    for (int i = 0; i < data.Length; i++)
                    {
                        ins.Parameters[0].Value = data[i].Time;
                        ins.Parameters[1].Value = data[i].Data;
                        ins.ExecuteNonQuery();
                    }
                    return StorageResponce.OPERATION_SUCCESS;
                }
                catch (Exception)
                {
                    return StorageResponce.OPERATION_FAILURE;
                }
            return StorageResponce.OPERATION_FAILURE;
        }

        /// <summary>
        /// Статус подключения к серверу БД
        /// </summary>
        public bool Connected
        {
            get
            {
                // Only ConnectionState.Open counts as connected; any other state makes the record
                // methods call Connect again before they work.
                return this.Connection.State == ConnectionState.Open;
            }
        }

        /// <summary>
        /// Backend process id of this connection on the server. Passing it to CancelAllProcess
        /// spares this session.
        /// </summary>
        public int ProcessID
        {
            get
            {
                return this.Connection.ProcessID;
            }
        }


        /// <summary>
        /// Считывание всех ключевых полей
        /// </summary>
        /// <param name="KeyFields">Ключевые поля</param>
        /// <returns>Флаг ошибки считывания</returns>
        public StorageResponce GetKeys(out object[] KeyFields)
        {
            KeyFields = null;
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Подключение к заданной БД на указанном порте
        /// </summary>
        /// <param name="SerializableOpenInfo">Сериализационные данные о состоянии</param>
        /// <returns>Флаг ошибки открытия соединения</returns>
        public StorageResponce Connect(object SerializableOpenInfo)
        {
            // Returns at once when the connection is already open, so new info passed while
            // connected is neither applied nor stored.
            if (this.Connected)
                return StorageResponce.OPERATION_SUCCESS;
            // Without info (a record method called before any Connect) there is nothing to open.
            if (SerializableOpenInfo == null)
                return StorageResponce.OPERATION_FAILURE;
            // A non-null argument of another type throws InvalidCastException here, outside the
            // try, so the exception reaches the caller. The info is stored before opening, so even
            // a failed open leaves it available for later automatic reconnects.
            this.infoConnect = (InfoConnectPostGr)SerializableOpenInfo;
            // Builds a keyword connection string from the info fields. Timeout=60 limits how long
            // opening may wait, in seconds.
            var str = "User Id=" + infoConnect.UserName +
                ";Password=" + infoConnect.Password +
                ";Host=" + infoConnect.HostName +
                ";Port=" + infoConnect.Port.ToString() +
                ";Database=" + infoConnect.BDName +
                ";Timeout=60";
            // Npgsql lets the connection string change only while the connection is closed, and
            // the Connected check above ensures that on this path.
            Connection.ConnectionString = str;
            try
            {
                // Any failure to open, such as wrong credentials or an unreachable host, is
                // reported only as OPERATION_FAILURE, and the exception is discarded.
                Connection.Open();
                return StorageResponce.OPERATION_SUCCESS;
            }
            catch (Exception)
            {
                return StorageResponce.OPERATION_FAILURE;
            }
        }

        /// <summary>
        /// Выгрузка записей
        /// </summary>
        /// <param name="start">Дата начала</param>
        /// <param name="end">Дата окончания</param>
        /// <param name="data">Выгружаемые данные</param>
        /// <returns>Флаг ошибки выгрузки</returns>
        public StorageResponce GetElementData(DateTime start, DateTime end, ref StorageParametrValue[] data)
        {
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Выгрузка записей по указанному ключу, из указанного диапазона
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <param name="start">Дата начала</param>
        /// <param name="end">Дата конца</param>
        /// <param name="data">Выгружаемые данные</param>
        /// <returns>Флаг ошибки выгрузки</returns>
        private StorageResponce GetElementData(object KeyField, DateTime start, DateTime end, ref StorageParametrValue[] data)
        {
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Выгрузка записей по указанному ключу
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <param name="data">Выгружаемые данные</param>
        /// <returns>Флаг ошибки выгрузки</returns>
        public StorageResponce GetElementData(object KeyField, ref StorageParametrValue[] data)
        {
            if (!Connected)
                this.Connect(this.infoConnect);

            if (Connected)
            {
                try
                {
                    var key = (PG1Key)KeyField;
                    var cmd = new NpgsqlCommand("\"Tepl\".\"GetArhivOne\"", Connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Reads every archive row for the key's typ_arh and prp_id, with no date
                    // limit, through GetArhivOne into the typed DsParamVal.Tabb table.
                    cmd.Parameters.Add("ptyp_arh", NpgsqlDbType.Integer).Value = key.typ_arh;
                    cmd.Parameters.Add("ppr_id", NpgsqlDbType.Integer).Value = key.prp_id;
                    var dta = new NpgsqlDataAdapter(cmd);
                    var res = new DsParamVal();
                    dta.Fill(res.Tabb);
                    // The caller's array is replaced only after Fill succeeds, so on failure it is
                    // left as it was. Each row maps DateValue to Time, DataValue to Data and
                    // QuwalValue to Quality, in the order the function returns the rows.
                    data = new StorageParametrValue[res.Tabb.Count];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i].Time = res.Tabb[i].DateValue;
                        data[i].Data = res.Tabb[i].DataValue;
                        data[i].Quality = res.Tabb[i].QuwalValue;
                    }
                    return StorageResponce.OPERATION_SUCCESS;
                }
                catch (Exception)
                {
                    return StorageResponce.OPERATION_FAILURE;
                }
            }
            return StorageResponce.OPERATION_FAILURE;
        }

        /// <summary>
        /// Удаление записей по указанному ключу
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <returns>Флаг ошибки удаления</returns>
        public StorageResponce DeleteKey(object KeyField)
        {
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Удапение всех записей в таблице
        /// </summary>
        /// <returns>Флаг ошибки выгрузки</returns>
        public StorageResponce DeleteAll()
        {
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Создание ключевого поля
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <returns>Флаг ошибки выполнения</returns>
        public StorageResponce CreateNewKey(out object KeyField)
        {
            KeyField = null;
            return StorageResponce.OPERATION_SUCCESS;
        }

        /// <summary>
        /// Последняя дата записи
        /// </summary>
        /// <param name="KeyField">Ключевое поле</param>
        /// <param name="MaxDate">Последняя дата</param>
        /// <returns>Флаг ошибки выгрузки</returns>
        public StorageResponce GetMaxDateElement(object KeyField, out DateTime MaxDate)
        {
            if (!Connected)
                this.Connect(this.infoConnect);
            // MaxDate is preset to DateTime.MinValue so that every return path leaves it defined.
            MaxDate = DateTime.MinValue;
            if (Connected)
            {
                try
                {
                    var key = (PG1Key)KeyField;
                    var cmd = new NpgsqlCommand("\"Tepl\".\"GetLastData\"", Connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("pprp_id", NpgsqlDbType.Integer).Value = key.prp_id;
                    cmd.Parameters.Add("ptyp_arh", NpgsqlDbType.Integer).Value = key.typ_arh;
                    using (var res = cmd.ExecuteReader(CommandBehavior.Default)) // читатель закрывается, иначе соединение остается занятым
                    if (res.Read())
                    {
                        // There are three outcomes. A date gives OPERATION_SUCCESS with MaxDate
                        // set. A NULL from the function gives DATA_ACCESS_FAIL with MaxDate left
                        // at MinValue. No row at all, like an exception or a connection that
                        // cannot be opened, gives OPERATION_FAILURE.
                        var value = res.GetValue(0);
                        if (value != System.DBNull.Value)
                        {
                            MaxDate = (DateTime)value;
                            return StorageResponce.OPERATION_SUCCESS;
                        }
                        else
                            return StorageResponce.DATA_ACCESS_FAIL;
                    }
                    return StorageResponce.OPERATION_FAILURE;
                }
                catch (Exception)
                {
                    return StorageResponce.OPERATION_FAILURE;
                }
            }
            return StorageResponce.OPERATION_FAILURE;
        }

        /// <summary>
        /// Выгрузка всех связей
        /// </summary>
        /// <returns>Выгружаемые связи</returns>
        public DSPropPlc.PropPlcDataTable GetProperTypeConnect()
        {
            // Reads all property-to-connection-type links through GetProperConnectType into a
            // typed PropPlc table, allowing up to 1024 seconds. Any failure returns null instead
            // of throwing, so callers test for null.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetProperConnectType\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1024;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSPropPlc.PropPlcDataTable();
            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the distinct device type names used by the resource parameters of one place. The
        /// joins lead from parameters to read points, devices and device types, and GROUP BY on the
        /// name removes repeats. placeId is formatted into the text as an integer. Null is returned
        /// on any error, including a NULL name that fails the string cast; an empty array means no
        /// match.
        /// </summary>
        public string[] GetDeviceNamesByPlace(int placeId)
        {
            var sb = new StringBuilder();
            sb.AppendLine("SELECT types.\"Name\" AS \"dev_name\"");
            sb.AppendLine("FROM \"Tepl\".\"ParamResPlc_cnt\" params");
            sb.AppendLine("RIGHT JOIN \"Tepl\".\"PointRead\" points ON points.prp_id = params.prp_id");
            sb.AppendLine("RIGHT JOIN \"Tepl\".\"Device_cnt\" devices ON points.dev_id = devices.dev_id");
            sb.AppendLine("RIGHT JOIN \"Tepl\".\"TypeDevices\" types ON types.dev_typ_id = devices.dev_typ_id");
            sb.AppendFormat("WHERE params.plc_id = {0}{1}", placeId, Environment.NewLine);
            sb.AppendLine("GROUP BY types.\"Name\"");
            
            var cmd = new NpgsqlCommand(sb.ToString(), Connection);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();
            try
            {
                dta.Fill(res);
                var names = new string[res.Rows.Count];
                for (int i = 0; i < names.Length; i++)
                    names[i] = (string)res.Rows[i]["dev_name"];
                return names;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns one row per connection property of the device behind a read point, together with
        /// the names of the device type, property type, connection type and parameter type. All
        /// joins are inner, so a point that lacks any of these links yields no rows. The built
        /// query is written to Trace before it runs, and null is returned on failure.
        /// </summary>
        public DataTable GetPointReadFullInfo(int prp_id)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT");
            sb.AppendLine("\"Tepl\".\"ProperConnect_cnt\".typ_id,");
            sb.AppendLine("\"Tepl\".\"ProperConnect_cnt\".\"ValueProp\",");
            sb.AppendLine("\"Tepl\".\"Device_cnt\".\"dev_id\",");
            sb.AppendLine("\"Tepl\".\"Device_cnt\".\"Numbe\",");
            sb.AppendLine("\"Tepl\".\"PointRead\".prp_id,");
            sb.AppendLine("\"Tepl\".\"Device_cnt\".dev_typ_id,");
            sb.AppendLine("\"Tepl\".\"TypeDevices\".\"Name\" as typedevice,");
            sb.AppendLine("\"Tepl\".\"TypePropertyConnect\".\"Name\" as typepropertyconnect,");
            sb.AppendLine("\"Tepl\".\"ConnectType\".\"Name\" as typeconnect,");
            sb.AppendLine("\"Tepl\".\"DeviceTypeParametr\".\"Name\" as deviceparametr");
            sb.AppendLine("FROM");
            sb.AppendLine("\"Tepl\".\"PointRead\"");
            sb.AppendLine("INNER JOIN \"Tepl\".\"Device_cnt\" ON (\"Tepl\".\"PointRead\".dev_id = \"Tepl\".\"Device_cnt\".dev_id)");
            sb.AppendLine("INNER JOIN \"Tepl\".\"ProperConnect_cnt\" ON (\"Tepl\".\"Device_cnt\".\"Conf_id\" = \"Tepl\".\"ProperConnect_cnt\".\"Conf_id\")");
            sb.AppendLine("INNER JOIN \"Tepl\".\"TypeDevices\" ON (\"Tepl\".\"Device_cnt\".dev_typ_id = \"Tepl\".\"TypeDevices\".dev_typ_id)");
            sb.AppendLine("INNER JOIN \"Tepl\".\"TypePropertyConnect\" ON (\"Tepl\".\"ProperConnect_cnt\".typ_id = \"Tepl\".\"TypePropertyConnect\".typ_id)");
            sb.AppendLine("INNER JOIN \"Tepl\".\"ConnectType\" ON (\"Tepl\".\"TypePropertyConnect\".typ_con_id = \"Tepl\".\"ConnectType\".typ_con_id)");
            sb.AppendLine("INNER JOIN \"Tepl\".\"DeviceTypeParametr\" ON (\"Tepl\".\"PointRead\".pr_typ_id = \"Tepl\".\"DeviceTypeParametr\".pr_typ_id)");
            sb.AppendLine("Where");
            sb.AppendLine("\"Tepl\".\"PointRead\".prp_id=" + prp_id.ToString());

            #region -- DEBUG --
            Trace.WriteLine("--------");
            Trace.WriteLine("GetPointReadFullInfo(" + prp_id.ToString() + ")");
            Trace.WriteLine(sb.ToString());
            Trace.WriteLine("--------");
            #endregion

            var cmd = new NpgsqlCommand(sb.ToString(), Connection);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();
            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Deletes archive values for the given parameter ids and archive types between the two
        /// dates through DeleteArchivesFast, with both id lists turned into text by
        /// Utils.ArrayToString. The function's scalar result is returned as bool. Only
        /// NpgsqlException becomes false; any other exception, such as an InvalidCastException from
        /// that cast, reaches the caller. Unlike ClearRecord, it neither reconnects nor returns a
        /// status code.
        /// </summary>
        public bool DeleteArhivs(int[] prp_ids, int[] typ_arh, DateTime dateBegin, DateTime dateEnd)
        {
            var sPrpIds = Utils.ArrayToString<int>(prp_ids);
            var sTypArhIds = Utils.ArrayToString<int>(typ_arh);

            var cmd = new NpgsqlCommand("\"Tepl\".\"DeleteArchivesFast\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1024;
            cmd.Parameters.Add("param_array", NpgsqlDbType.Text).Value = sPrpIds;
            cmd.Parameters.Add("archive_array", NpgsqlDbType.Text).Value = sTypArhIds;
            cmd.Parameters.Add("start_date", NpgsqlDbType.Timestamp).Value = dateBegin;
            cmd.Parameters.Add("end_date", NpgsqlDbType.Timestamp).Value = dateEnd;
            try
            {
                return (bool)cmd.ExecuteScalar();
            }
            catch (NpgsqlException)
            { }
            return false;
        }



        /// <summary>
        /// Выгрузка информации точек учета
        /// </summary>
        /// <param name="plcId">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSPlacePostGr GetPlaceInfo(int plcId)
        {
            // Fills DSPlacePostGr.PlaceInfo with what GetPlace_info returns for one place. There
            // is no exception handling, so a closed connection or a server error reaches the
            // caller.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPlace_info\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("plc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = plcId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSPlacePostGr();
            dta.Fill(res.PlaceInfo);
            return res;
        }

        /// <summary>
        /// Выгрузка информации о точках учета
        /// </summary>
        /// <param name="parentPlcId">Id родительской точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSPlacePostGr GetChildPlc(int parentPlcId)
        {
            // Fills the same PlaceInfo layout as GetPlaceInfo, but from GetPlace, with the
            // children of parentPlcId. Exceptions reach the caller.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPlace\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("parentplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = parentPlcId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSPlacePostGr();
            dta.Fill(res.PlaceInfo);
            return res;
        }

        /// <summary>
        /// Passes the session id, name and state to UpdateSession and returns whatever table the
        /// function yields. AddWithValue infers the parameter types from the C# values (int, text,
        /// int). Null means the call failed.
        /// </summary>
        public DataTable UpdateSession(int sessionId, string sessionName, int sessionState)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"UpdateSession\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("session_id", sessionId);
            cmd.Parameters.AddWithValue("session_name", sessionName);
            cmd.Parameters.AddWithValue("session_state", sessionState);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();

            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public bool RemoveSession(int sessionId)
        {
            try
            {
                // Deletes the ActiveSessions row with this id. True only says the statement ran,
                // so it is also true when no row matched; any exception gives false.
                new NpgsqlCommand("DELETE FROM \"Tepl\".\"ActiveSessions\" WHERE id = " + sessionId.ToString(), this.Connection).ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Выгрузка параметров ресурса учета точки учета
        /// </summary>
        /// <param name="plcId">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSResPlc GetPlcResPar(int plcId)
        {
            // Fills DSResPlc.ResPlc with the resource parameters of one place from GetParamResPLC.
            // Exceptions reach the caller.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetParamResPLC\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = plcId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSResPlc();
            dta.Fill(res.ResPlc);
            return res;
        }

        /// <summary>
        /// Выгрузка  параметров ресурса учета событий точки учета
        /// </summary>
        /// <param name="plcId">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSParamEventPLC GetPlcParEvent(int plcId)
        {
            // Fills DSParamEventPLC.ResPlcEvent with the event parameters of one place from
            // GetParamEventResPLC. Exceptions reach the caller.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetParamEventResPLC\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = plcId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSParamEventPLC();
            dta.Fill(res.ResPlcEvent);
            return res;
        }

        /// <summary>
        /// Выгрузка характеристик точки учета
        /// </summary>
        /// <param name="plcId">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSPropPlc GetPropPlc(int plcId)
        {
            // Reads place properties through GetPropPlace into DSPropPlc.PropPlc.
            // GetAssessmentAdditionalProperties calls the same function but fills a DSResPlc table
            // instead.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPropPlace\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = plcId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSPropPlc();
            dta.Fill(res.PropPlc);
            return res;
        }

        /// <summary>
        /// Выгрузка событий 
        /// </summary>
        /// <param name="assessmentIds">Id оценок</param>
        /// <returns>Выгружаемые события</returns>
        public DSContingencies.ContingenciesDataTable GetContingencies(int[] assessmentIds)
        {
            // The ids are joined into one text value and passed to GetEvent. Any failure,
            // including a cast or mapping error during Fill, returns null.
            var sIds = Utils.ArrayToString<int>(assessmentIds);
            try
            {
                var cmd = new NpgsqlCommand("\"Tepl\".\"GetEvent\"", Connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("ppr_id", NpgsqlDbType.Text);
                var dta = new NpgsqlDataAdapter(cmd);
                // The value is set after the adapter is built; that works because the adapter
                // holds the same command object.
                cmd.Parameters["ppr_id"].Value = sIds;
                var ds = new DSContingencies();

                // The default mappings are cleared, and the result set, which the adapter names
                // Table, is mapped to Contingencies with its columns renamed, for example ev_id to
                // ID and OnArhivs to IsLogging, so the values land in the typed columns. Source
                // columns without a mapping keep their own names.
                dta.TableMappings.Clear();
                var d = dta.TableMappings.Add("Table", "Contingencies");
                d.ColumnMappings.Add("ev_id", "ID");
                d.ColumnMappings.Add("ev_pat_id", "PatternID");
                d.ColumnMappings.Add("prp_id", "ResourceParameterID");
                d.ColumnMappings.Add("Comment", "Comment");
                d.ColumnMappings.Add("AutoStart", "IsAutoStart");
                d.ColumnMappings.Add("OnArhivs", "IsLogging");

                dta.Fill(ds.Contingencies);
                return ds.Contingencies;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Выгрузка режимов событий
        /// </summary>
        /// <returns>Выгружаемые данные</returns>
        public DSPatternContingencies.PatternContingenciesDataTable GetPatternContingencies()
        {
            // Reads all event patterns from GetEventPatern, using the same mapping technique as
            // GetContingencies to rename columns, for example OnFault to ActionValue and Period to
            // CheckingInterval. Null on any failure.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetEventPatern\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            try
            {
                var ds = new DSPatternContingencies();
                var dta = new NpgsqlDataAdapter(cmd);

                dta.TableMappings.Clear();
                var d = dta.TableMappings.Add("Table", "PatternContingencies");
                d.ColumnMappings.Add("ev_pat_id", "ID");
                d.ColumnMappings.Add("Name", "Name");
                d.ColumnMappings.Add("Comment", "Comment");
                d.ColumnMappings.Add("OnFault", "ActionValue");
                d.ColumnMappings.Add("CommentFault", "AccidentComment");
                d.ColumnMappings.Add("CommentNormal", "NormComment");
                d.ColumnMappings.Add("Period", "CheckingInterval");

                dta.Fill(ds.PatternContingencies);
                return ds.PatternContingencies;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Выгрузка типов архивов
        /// </summary>
        /// <returns>Выгружаемые типы</returns>
        public DsTypeArh GetArhTypes()
        {
            // Fills DsTypeArh.TypeArhiv with all archive types. GetReportTypes,
            // GetPatternViewChildPlc and GetParameterNames fill the same table type from other
            // functions.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetTypeArh\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            var dta = new NpgsqlDataAdapter(cmd);
            var ds = new DsTypeArh();
            dta.Fill(ds.TypeArhiv);
            return ds;
        }

        /// <summary>
        /// Выгрузка типов в формат .NET HashTable
        /// </summary>
        /// <returns>Тип HashTable</returns>
        public Hashtable GetArchiveTypes()
        {
            // Maps each archive type's ind, as a string, to its DislayN text, so a row with ind 2
            // gives the key "2". A repeated ind makes Hashtable.Add throw. That error and any read
            // error are rethrown as an Exception with the message GetArchiveTypes and the original
            // as its inner exception.
            try
            {
                var ds = GetArhTypes();
                DsTypeArh.TypeArhivDataTable tArch = ds.TypeArhiv;
                Hashtable htArchTypes = new Hashtable();

                foreach (DsTypeArh.TypeArhivRow row in tArch)
                {
                    htArchTypes.Add(row.ind.ToString(), row.DislayN);
                }

                return htArchTypes;
            }
            catch (Exception e)
            {
                throw new Exception("GetArchiveTypes", e);
            }
        }

        /// <summary>
        /// Reads archive values of one archive type for many parameters at once. The ids are joined
        /// into a single text parameter and the timeout is 300 seconds. Exceptions reach the
        /// caller.
        /// </summary>
        public DSParamValMany GetArhivMany(int[] prp_ids, int typ_arh)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetArhivMany\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 300;
            cmd.Parameters.Add("typ_arh", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = typ_arh;
            var sPprIds = Utils.ArrayToString<int>(prp_ids);
            cmd.Parameters.AddWithValue("ppr_id", sPprIds);
            var adapter = new NpgsqlDataAdapter(cmd);
            var result = new DSParamValMany();
            adapter.Fill(result.Tabb);
            return result;
        }
        /// <summary>
        /// Works like the overload above, but GetArhivMany_interval also limits the rows to the
        /// dateBegin..dateEnd range.
        /// </summary>
        public DSParamValMany GetArhivMany(int[] prp_ids, int typ_arh, DateTime dateBegin, DateTime dateEnd)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetArhivMany_interval\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 300;
            cmd.Parameters.Add("@typ_arh", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = typ_arh;
            var sPprIds = Utils.ArrayToString<int>(prp_ids);
            cmd.Parameters.AddWithValue("@ppr_id", sPprIds);
            cmd.Parameters.AddWithValue("@date1", dateBegin);
            cmd.Parameters.AddWithValue("@date2", dateEnd);
            var adapter = new NpgsqlDataAdapter(cmd);
            var result = new DSParamValMany();
            adapter.Fill(result.Tabb);
            return result;
        }

        /// <summary>
        /// Выгрузка режимов отчета
        /// </summary>
        /// <param name="plcId">Id точки учета</param>
        /// <returns>Выгружаемые данные</returns>
        public DsTypeArh GetReportTypes(int plcId)
        {
            // Lists report patterns for a place through GetPaterns into the TypeArhiv table. plcId
            // is converted to a string first, so it is sent as text to the typ_id argument.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPaterns\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            var sPlcId = plcId.ToString();
            cmd.Parameters.AddWithValue("typ_id", sPlcId);
            var dta = new NpgsqlDataAdapter(cmd);
            var dsTypeArh = new DsTypeArh();
            dta.Fill(dsTypeArh.TypeArhiv);
            return dsTypeArh;
        }


        /// <summary>
        /// Выгрузка информации о точках учета
        /// </summary>
        /// <param name="parentPlcId">Id родительской точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSPlacePostGr GetPatternChildPlc(int patternId, int parentPlcId)
        {
            // Returns the child places of parentPlcId as seen by report pattern patternId, in the
            // PlaceInfo layout shared with GetChildPlc. Note that the pattern id comes first in
            // this signature.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPlacePatern\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("parentplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = parentPlcId;
            cmd.Parameters.Add("pat_id", NpgsqlDbType.Integer);
            cmd.Parameters[1].Value = patternId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSPlacePostGr();
            dta.Fill(res.PlaceInfo);
            return res;
        }

        /// <summary>
        /// Выгрузка параметров точек учета
        /// </summary>
        /// <param name="plcId">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DSResPlc GetPatternPlcResPar(int patternId, int plcId)
        {
            // Returns the resource parameters of a place filtered by report pattern, through
            // GetParamResPLCRep. Parameters are bound by position: plcId first, patternId second.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetParamResPLCRep\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = plcId;

            cmd.Parameters.Add("pat_id", NpgsqlDbType.Integer);
            cmd.Parameters[1].Value = patternId;

            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSResPlc();
            dta.Fill(res.ResPlc);
            return res;
        }


        /// <summary>
        /// Выгрузка соответствий параметров и строк
        /// </summary>
        /// <param name="patternId">Id шаблона</param>
        /// <returns>Выгружаемая информация</returns>
        public DSToTo GetPatternMapping(int patternId)
        {
            // Reads the links between pattern elements and parameters from GetElToPr. The pattern
            // id is sent under the argument name parentplc_id.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetElToPr\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("parentplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = patternId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSToTo();
            dta.Fill(res.ToToInfo);
            return res;
        }

        /// <summary>
        /// Выгрузка информации
        /// </summary>
        /// <param name="parentPlcId">Id родительской точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DsTypeArh GetPatternViewChildPlc(int patternId, int parentPlcId)
        {
            // Returns the child groups of parentPlcId within pattern patternId from
            // GetChildGroupPatern, in the TypeArhiv layout.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetChildGroupPatern\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pparent_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = parentPlcId;
            cmd.Parameters.Add("ppat_id", NpgsqlDbType.Integer);
            cmd.Parameters[1].Value = patternId;

            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DsTypeArh();
            dta.Fill(res.TypeArhiv);
            return res;
        }

        /// <summary>
        /// Выгрузка информации
        /// </summary>
        /// <param name="parentPlcId">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DsArhColumn GetPatternViewPlcResPar(int parentPlcId, int patternId)
        {
            // Returns report columns for a group and a pattern from GetColumnRep. Its arguments
            // come in the order (group id, pattern id), the reverse of GetPatternViewChildPlc and
            // GetPatternChildPlc, so a call written by analogy with those would swap the ids.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetColumnRep\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pgr_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = parentPlcId;

            cmd.Parameters.Add("pat_id", NpgsqlDbType.Integer);
            cmd.Parameters[1].Value = patternId;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DsArhColumn();
            dta.Fill(res.ArhColumn);
            return res;
        }

        /// <summary>
        /// Выгрузка информации
        /// </summary>
        /// <param name="ids">Id точки учета</param>
        /// <returns>Выгружаемая информация</returns>
        public DsTypeArh GetParameterNames(int[] ids)
        {
            // Returns names for the given parameter ids, passed to GetPRName as one joined text
            // value.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPRName\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            string str = Utils.ArrayToString<int>(ids);

            cmd.Parameters.AddWithValue("ppr_id", str);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DsTypeArh();
            dta.Fill(res.TypeArhiv);
            return res;
        }


        public DSResPlc GetAssessmentAdditionalProperties(int id)
        {
            // Uses the same GetPropPlace function as GetPropPlc, but fills the ResPlc table of a
            // DSResPlc with the result.
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetPropPlace\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("pplc_id", id);
            var adapter = new NpgsqlDataAdapter(cmd);
            var data = new DSResPlc();
            adapter.Fill(data.ResPlc);
            return data;
        }

        /// <summary>
        /// Turns the first result table of GetBDProperties into a dictionary, taking the second and
        /// third columns (indexes 1 and 2) as key and value and ignoring the first.
        /// StringDictionary stores keys in lower case, so lookups ignore case, and a repeated key
        /// makes Add throw. With no table returned, the dictionary is empty.
        /// </summary>
        public StringDictionary GetBDProperties()
        {
            var dict = new StringDictionary();
            var ds = new DataSet();
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetBDProperties\"", Connection);

            cmd.CommandType = CommandType.StoredProcedure;

            var dta = new NpgsqlDataAdapter(cmd);
            dta.Fill(ds);

            if (ds != null && ds.Tables.Count > 0)
            {
                var dt = ds.Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    dict.Add(row[1].ToString(), row[2].ToString());
                }
            }

            return dict;
        }

        public DSReportHeaderInfo GetReportHeaderInfo(int reportId)
        {
            var cmd = new NpgsqlCommand("", Connection);
            // Merges parameter rows and group rows into one list, named as the report header tree
            // (ReportGenetrator.ConstantsNameField.CustomReportTreeAttr). Parameter rows carry
            // GroupID = -1 and their group id in FieldParent, while group rows carry PropertyID = -1.
            // The -1 in each case marks which kind a row is. Rows are ordered by Sort ("fSort")
            // first, and then by the ids.
            cmd.CommandText = @"SELECT -1 as ""GroupID"", ""Name"" as ""FieldText"", gr_id as ""FieldParent"", ""VisiblAtr"" as ""FieldStyle"", prrep_id as ""PropertyID"", ""fSort"" as ""Sort""
                FROM ""Tepl"".""ParametrRep_cnt""
                WHERE pat_id = @reportTemplateId
                UNION
                SELECT gr_id, ""Name"", parent_gr, ""VisiblAtr"", -1 as prrep_id, ""fSort""
                FROM ""Tepl"".""GroupParRep""
                WHERE pat_id = @reportTemplateId
				ORDER BY ""Sort"", ""GroupID"", ""PropertyID""";
            // A single parameter serves both halves of the UNION. UNION also drops rows that are
            // identical in all six columns.
            cmd.Parameters.AddWithValue("@reportTemplateId", reportId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var reportHeaderInfo = new DSReportHeaderInfo();
            dataAdapter.Fill(reportHeaderInfo.ReportHeaderInfo);
            return reportHeaderInfo;
        }

        /// <summary>
        /// Returns the pat_type of the report pattern, or 0 when the pattern does not exist or its
        /// type is NULL. The value is unboxed as int, so the column must be a 4-byte integer.
        /// </summary>
        public int GetReportType(int reportId)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT pat_id, ""Name"", ""Comment"", pat_type
                FROM ""Tepl"".""PaternRep_cnt""
                WHERE pat_id = @reportTemplateId";
            cmd.Parameters.AddWithValue("@reportTemplateId", reportId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dt = new DataTable();
            dataAdapter.Fill(dt);

            if (dt.Rows.Count > 0)
                if (!Convert.IsDBNull(dt.Rows[0]["pat_type"]))
                    return (int)dt.Rows[0]["pat_type"];

            return 0;
        }

        /// <summary>
        /// Returns the pattern's pat_file as text, or null when there is no such pattern or the
        /// column is NULL. All columns are selected, but only pat_file is read.
        /// </summary>
        public string GetReportTemplateFile(int reportId)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT *
                FROM ""Tepl"".""PaternRep_cnt""
                WHERE pat_id = @reportTemplateId";
            cmd.Parameters.AddWithValue("@reportTemplateId", reportId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dt = new DataTable();
            dataAdapter.Fill(dt);

            if (dt.Rows.Count > 0)
                if (!Convert.IsDBNull(dt.Rows[0]["pat_file"]))
                    return dt.Rows[0]["pat_file"].ToString();

            return null;
        }

        /// <summary>
        /// Builds an address by walking up the place hierarchy at most deep levels. Each step reads
        /// the place's type name, its own name and its parent place_id, then puts "type name" in
        /// front of what was built so far, separated by two spaces. For example, place 7 (type A,
        /// name B, parent 3) and place 3 (type C, name D, parent 0) with deep 5 give "C D  A B".
        /// </summary>
        public string GetPlaceAddress(int placeId, int deep)
        {
            var address = "";
            // The walk stops at a parent id of 0 or below, or when deep runs out; deep 0 returns
            // an empty string. A place id with no row makes Rows[0] throw.
            for (; placeId > 0 && deep > 0; deep--)
            {
                var cmd = new NpgsqlCommand("", Connection);
                cmd.CommandText = @"SELECT pt.""Name"" as type, p.""Name"", p.place_id
				FROM ""Tepl"".""Places_cnt"" p
				INNER JOIN ""Tepl"".""PlaceTyp_cnt"" pt ON p.typ_id = pt.typ_id
				WHERE p.plc_id = @placeId";
                cmd.Parameters.AddWithValue("@placeId", placeId);
                var dataAdapter = new NpgsqlDataAdapter(cmd);
                var dataTable = new DataTable();
                dataAdapter.Fill(dataTable);
                address = dataTable.Rows[0]["type"] + " " + dataTable.Rows[0]["name"] + (address.Length == 0 ? "" : "  ") + address;
                placeId = (int)dataTable.Rows[0]["place_id"];
            }
            return address;
        }

        /// <summary>
        /// Returns the value of one property type of the sensor attached to a place's resource
        /// parameter. The place and resource ids select the parameter row, that parameter's sensors
        /// are joined, and the property row is matched by sensor and type. Only the first row is
        /// used when several match; no row or NULL gives an empty string.
        /// </summary>
        public string GetSensorProperty(int placeId, int paramResId, int idTypeProperty)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT sp.""Propert_Value""
                FROM ""Tepl"".""Sensor_Property"" sp
				INNER JOIN ""Tepl"".""ParamResPlc_cnt"" prp ON prp.plc_id = @placeId AND prp.""ParamRes_id"" = @paramResId
				INNER JOIN ""Tepl"".""Sensor_cnt"" s ON prp.prp_id = s.prp_id
				WHERE s.s_id = sp.s_id AND sp.id_type_property = @idTypeProperty";
            cmd.Parameters.AddWithValue("@placeId", placeId);
            cmd.Parameters.AddWithValue("@paramResId", paramResId);
            cmd.Parameters.AddWithValue("@idTypeProperty", idTypeProperty);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            if (dataTable.Rows.Count > 0)
                if (!Convert.IsDBNull(dataTable.Rows[0][0]))
                    return dataTable.Rows[0][0].ToString();

            return "";
        }

        /// <summary>
        /// Same lookup as GetSensorProperty, but it goes through the read point to the device and
        /// reads the device's property of the given type.
        /// </summary>
        public string GetDeviceProperty(int placeId, int paramResId, int idTypeProperty)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT dp.""Propert_Value""
				FROM ""Tepl"".""Device_Property"" dp
				INNER JOIN ""Tepl"".""ParamResPlc_cnt"" prp ON prp.plc_id = @placeId AND prp.""ParamRes_id"" = @paramResId
				INNER JOIN ""Tepl"".""PointRead"" pr ON prp.prp_id = pr.prp_id
				WHERE pr.dev_id = dp.dev_id AND dp.id_type_property = @idTypeProperty";
            cmd.Parameters.AddWithValue("@placeId", placeId);
            cmd.Parameters.AddWithValue("@paramResId", paramResId);
            cmd.Parameters.AddWithValue("@idTypeProperty", idTypeProperty);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            if (dataTable.Rows.Count > 0)
                if (!Convert.IsDBNull(dataTable.Rows[0][0]))
                    return dataTable.Rows[0][0].ToString();

            return "";
        }

        /// <summary>
        /// Returns the type name of the device that reads the given resource parameter of a place,
        /// with the same first-row and empty-string rules as GetSensorProperty.
        /// </summary>
        public string GetDeviceName(int placeId, int paramResId)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT td.""Name""
                FROM ""Tepl"".""PointRead"" pr
                INNER JOIN ""Tepl"".""Device_cnt"" d ON d.dev_id = pr.dev_id
                INNER JOIN ""Tepl"".""TypeDevices"" td ON td.dev_typ_id = d.dev_typ_id
                INNER JOIN ""Tepl"".""ParamResPlc_cnt"" prp ON prp.plc_id = @placeId AND prp.""ParamRes_id"" = @paramResId
                WHERE prp.prp_id = pr.prp_id";
            cmd.Parameters.AddWithValue("@placeId", placeId);
            cmd.Parameters.AddWithValue("@paramResId", paramResId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            if (dataTable.Rows.Count > 0)
                if (!Convert.IsDBNull(dataTable.Rows[0][0]))
                    return dataTable.Rows[0][0].ToString();

            return "";
        }

        /// <summary>
        /// Returns the device's Numbe column instead of its type name; otherwise it works like
        /// GetDeviceName.
        /// </summary>
        public string GetDeviceNumbe(int placeId, int paramResId)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT d.""Numbe""
                FROM ""Tepl"".""PointRead"" pr
				INNER JOIN ""Tepl"".""ParamResPlc_cnt"" prp ON prp.plc_id = @placeId AND prp.""ParamRes_id"" = @paramResId
                INNER JOIN ""Tepl"".""Device_cnt"" d ON d.dev_id = pr.dev_id                            
                WHERE prp.prp_id = pr.prp_id";
            cmd.Parameters.AddWithValue("@placeId", placeId);
            cmd.Parameters.AddWithValue("@paramResId", paramResId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            if (dataTable.Rows.Count > 0)
                if (!Convert.IsDBNull(dataTable.Rows[0][0]))
                    return dataTable.Rows[0][0].ToString();

            return "";
        }

        /// <summary>
        /// Returns the value of property idTypeProperty stored directly for the place in
        /// PropPlc_cnt, or an empty string when it is absent or NULL.
        /// </summary>
        public string GetPlaceProperty(int placeId, int idTypeProperty)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT pp.""ValueProp""
				FROM ""Tepl"".""PropPlc_cnt"" pp				
				WHERE pp.plc_id = @placeId AND pp.prop_id = @idTypeProperty";
            cmd.Parameters.AddWithValue("@placeId", placeId);
            cmd.Parameters.AddWithValue("@idTypeProperty", idTypeProperty);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            if (dataTable.Rows.Count > 0)
                if (!Convert.IsDBNull(dataTable.Rows[0][0]))
                    return dataTable.Rows[0][0].ToString();

            return "";
        }

        /// <summary>
        /// patternId is bound to the first parameter, pplc_id, and prrep_id to the second, pat_id.
        /// The rows GetFormulValue returns fill DsFormulValue.FormulValue.
        /// </summary>
        public DsFormulValue GetPatternFormulValues(int patternId, int prrep_id)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetFormulValue\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pplc_id", NpgsqlDbType.Integer);
            cmd.Parameters[0].Value = patternId;

            cmd.Parameters.Add("pat_id", NpgsqlDbType.Integer);
            cmd.Parameters[1].Value = prrep_id;

            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DsFormulValue();
            dta.Fill(res.FormulValue);
            return res;
        }

        /// <summary>
        /// Looks up the report a user prefers for a place type and a set of resource ids, where the
        /// set is matched as exact text in ParamRes_ids. ExecuteScalar gives null when no row
        /// matches, and that becomes -1, the same marker SetPreferencedReportId uses for no
        /// preference.
        /// </summary>
        public int GetPreferencedReportId(int userId, int placeTypeId, string paramRes_ids)
        {
            var cmd = new NpgsqlCommand("", Connection);
            cmd.CommandText = @"SELECT pat_id
				FROM ""Tepl"".""UserPreferencedReports""";
            cmd.CommandText += "WHERE usr_id=@userId AND plc_typ_id=@placeTypeId AND \"ParamRes_ids\"=@paramRes_ids";
            cmd.Parameters.AddWithValue("@userId", userId);
            cmd.Parameters.AddWithValue("@placeTypeId", placeTypeId);
            cmd.Parameters.AddWithValue("@paramRes_ids", paramRes_ids);

            var objValue = cmd.ExecuteScalar();
            if (objValue == null)
                return -1;
            else
                return (int)objValue;
        }

        /// <summary>
        /// Chooses between doing nothing, delete, insert and update by comparing with the currently
        /// stored id. Equal values do nothing, a new id of -1 deletes the row, a current -1 inserts
        /// one, and any other change updates pat_id. For example, current 5 and new -1 delete;
        /// current -1 and new 8 insert; current 5 and new 8 update.
        /// </summary>
        public void SetPreferencedReportId(int userId, int placeTypeId, string paramRes_ids, int newReportId)
        {
            var currReportId = GetPreferencedReportId(userId, placeTypeId, paramRes_ids);
            if (currReportId != newReportId)
            {
                NpgsqlCommand cmd;
                if (newReportId == -1){ // remove from table
                    cmd = new NpgsqlCommand("", Connection);
                    cmd.CommandText = @"DELETE FROM ""Tepl"".""UserPreferencedReports""
					      WHERE usr_id=@userId AND plc_typ_id=@placeTypeId AND ""ParamRes_ids""=@paramRes_ids";
                    cmd.Parameters.AddWithValue("@userId", userId);
                    cmd.Parameters.AddWithValue("@placeTypeId", placeTypeId);
                    cmd.Parameters.AddWithValue("@paramRes_ids", paramRes_ids);
                    cmd.Parameters.AddWithValue("@reportId", currReportId);
                    cmd.ExecuteNonQuery();
                    return;
                }

                if (currReportId == -1){ // insert into table
                    cmd = new NpgsqlCommand("", Connection);
                    cmd.CommandText = @"INSERT INTO ""Tepl"".""UserPreferencedReports""
					  (usr_id, plc_typ_id, ""ParamRes_ids"", pat_id)
					  VALUES (@userId, @placeTypeId, @paramRes_ids, @reportId)";
                    cmd.Parameters.AddWithValue("@userId", userId);
                    cmd.Parameters.AddWithValue("@placeTypeId", placeTypeId);
                    cmd.Parameters.AddWithValue("@paramRes_ids", paramRes_ids);
                    cmd.Parameters.AddWithValue("@reportId", newReportId);
                    cmd.ExecuteNonQuery();
                    return;
                }
                
                cmd = new NpgsqlCommand("", Connection);
                cmd.CommandText = @"UPDATE ""Tepl"".""UserPreferencedReports""
					  SET pat_id=@reportId
					  WHERE usr_id=@userId AND plc_typ_id=@placeTypeId AND ""ParamRes_ids""=@paramRes_ids";
                cmd.Parameters.AddWithValue("@userId", userId);
                cmd.Parameters.AddWithValue("@placeTypeId", placeTypeId);
                cmd.Parameters.AddWithValue("@paramRes_ids", paramRes_ids);
                cmd.Parameters.AddWithValue("@reportId", newReportId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads archive event records for the given parameter ids between startDate and endDate
        /// from GetArhivContingency, allowing 300 seconds. Exceptions reach the caller.
        /// </summary>
        public DSArhivContingency GetArhivContingency(DateTime startDate, DateTime endDate, int[] prp_ids)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetArhivContingency\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 300;
            cmd.Parameters.AddWithValue("startdate", startDate);
            cmd.Parameters.AddWithValue("enddate", endDate);
            string prpIds = Utils.ArrayToString<int>(prp_ids);
            cmd.Parameters.AddWithValue("prp_ids", prpIds);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSArhivContingency();
            dta.Fill(res.ArhivContingency);
            return res;
        }

        /// <summary>
        /// Returns the first column of each row from GetUserParamResIds as int. The unboxing cast
        /// needs a 4-byte integer column and throws on NULL; no rows give an empty array.
        /// </summary>
        public int[] GetUserParamResIds(int userId)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetUserParamResIds\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("usr_id", userId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            var result = new int[dataTable.Rows.Count];
            for (int i = 0; i < dataTable.Rows.Count; i++)
                result[i] = (int)dataTable.Rows[i][0];
            return result;
        }

        /// <summary>
        /// Same pattern as GetUserParamResIds, over the place ids GetUserPlaceIds returns for the
        /// user.
        /// </summary>
        public int[] GetUserPlaceIds(int userId)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetUserPlaceIds\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("usr_id", userId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            var result = new int[dataTable.Rows.Count];
            for (int i = 0; i < dataTable.Rows.Count; i++)
                result[i] = (int)dataTable.Rows[i][0];
            return result;
        }

        /// <summary>
        /// Same pattern as GetUserParamResIds, over the pattern ids for the user, with a timeout of
        /// 1024 seconds.
        /// </summary>
        public int[] GetUserPatternIds(int userId)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetUserPatternIds\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1024;
            cmd.Parameters.AddWithValue("usr_id", userId);
            var dataAdapter = new NpgsqlDataAdapter(cmd);
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            var result = new int[dataTable.Rows.Count];
            for (int i = 0; i < dataTable.Rows.Count; i++)
                result[i] = (int)dataTable.Rows[i][0];
            return result;
        }

        /// <summary>
        /// Returns all place types from GetTypePlc, or null on any failure.
        /// </summary>
        public DataTable GetTypePlaces()
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetTypePlc\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1024;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();
            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns resource types with their columns aliased to id, icon, name and comment; null on
        /// any failure.
        /// </summary>
        public DataTable GetTypeResources()
        {
            var query = "SELECT res_id AS \"id\", icon, \"Name\" AS \"name\", \"Comment\" AS \"comment\" FROM \"Tepl\".\"Resourse_cnt\"";
            var cmd = new NpgsqlCommand(query, Connection);
            cmd.CommandTimeout = 1024;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();
            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// confId defaults to -1 and is always sent, so GetDevice receives -1 when the caller gives
        /// none. Null on any failure.
        /// </summary>
        public DataTable GetPlaceDevices(int placeId, int confId = -1)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetDevice\"", Connection);
            cmd.Parameters.AddWithValue("pplc_id", placeId);
            cmd.Parameters.AddWithValue("pconf_id", confId);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1024;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();
            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns what GetUSPD yields for the place, or null on any failure.
        /// </summary>
        public DataTable GetPlaceUSPD(int placeId)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetUSPD\"", Connection);
            cmd.Parameters.AddWithValue("pplc_id", placeId);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 1024;
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DataTable();
            try
            {
                dta.Fill(res);
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion



        /// <summary>
        /// Exposes the same connection object through the IDbConnection interface.
        /// </summary>
        public IDbConnection IConnection
        {
            get { return this.Connection; }
        }

        /// <summary>
        /// Fills DSUser.User_cnt with whatever rows GetUser returns for this login and password.
        /// The C# code does no comparison of its own, so an empty table is what a caller gets when
        /// nothing matches.
        /// </summary>
        public DSUser GetUser(string login, string password)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetUser\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("Login", login);
            cmd.Parameters.AddWithValue("Password", password);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSUser();
            dta.Fill(res.User_cnt);
            return res;
        }

        /// <summary>
        /// COUNT yields a PostgreSQL bigint, which is read as long and then narrowed to int.
        /// Counting usr_id skips rows where it is NULL.
        /// </summary>
        public int GetUserCount()
        {
            var query = "SELECT COUNT(groups.usr_id) FROM \"Tepl\".\"User_cnt\" groups;";
            return (int)(long)(new NpgsqlCommand(query, Connection)).ExecuteScalar();
        }

        /// <summary>
        /// True when the user has at least one row in GroupToUserRelations. The integer id is
        /// formatted into the SQL text.
        /// </summary>
        public bool GetUserInGroup(int userId)
        {
            var query = "SELECT COUNT(groups.grp_id) FROM \"Tepl\".\"GroupToUserRelations\" groups WHERE groups.usr_id = {0};";
            var result = (long)(new NpgsqlCommand(string.Format(query, userId), Connection)).ExecuteScalar();
            return result > 0;
        }

        /// <summary>
        /// Maps property type to value for one user. A repeated prType makes Dictionary.Add throw
        /// ArgumentException, which reaches the caller.
        /// </summary>
        public Dictionary<int, string> GetUserProperties(int userId)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"GetUserProperties\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("pusr_id", userId);
            var dta = new NpgsqlDataAdapter(cmd);
            var res = new DSUserProp();
            dta.Fill(res._DSUserProp);
            var dictionary = new Dictionary<int, string>();
            foreach (DSUserProp.DSUserPropRow row in res._DSUserProp.Rows)
            {
                dictionary.Add(row.prType, row.prValue);
            }
            return dictionary;
        }

        /// <summary>
        /// Sends the property ids and the new values as two separate text parameters, each joined
        /// by Utils.ArrayToString. Any pairing of ids with values is left to the UpdatePropPLC
        /// function. Exceptions reach the caller.
        /// </summary>
        public void UpdatePropPLC(int[] ppr_ids, string[] pvalueprops)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"UpdatePropPLC\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("ppr_ids", NpgsqlDbType.Text);
            cmd.Parameters.Add("pvalueprops", NpgsqlDbType.Text);
            cmd.Parameters["ppr_ids"].Value = Utils.ArrayToString<int>(ppr_ids);
            cmd.Parameters["pvalueprops"].Value = Utils.ArrayToString(pvalueprops);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds properties to place pplc_id. The property ids and their values go as two joined
        /// text parameters, and exceptions reach the caller.
        /// </summary>
        public void InsertPropPLC(int pplc_id, int[] pprop_ids, string[] pvalueprops)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"InsertPropPLC\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("pplc_id", NpgsqlDbType.Integer);
            cmd.Parameters.Add("pvalueprops", NpgsqlDbType.Text);
            cmd.Parameters.Add("pprop_ids", NpgsqlDbType.Text);
            cmd.Parameters["pplc_id"].Value = pplc_id;
            cmd.Parameters["pvalueprops"].Value = Utils.ArrayToString(pvalueprops);
            cmd.Parameters["pprop_ids"].Value = Utils.ArrayToString<int>(pprop_ids);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the listed property rows through DeletePropPlc, with the ids joined into one
        /// text value.
        /// </summary>
        public void DeletePropPLC(int[] ppr_ids)
        {
            var cmd = new NpgsqlCommand("\"Tepl\".\"DeletePropPlc\"", Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("ppr_id", NpgsqlDbType.Text);
            cmd.Parameters["ppr_id"].Value = Utils.ArrayToString<int>(ppr_ids);
            cmd.ExecuteNonQuery();
        }

        #region Дополнительные функции для MaintainersEvaluation
        
        /// <summary>
        /// Reads the master parameter ids from GetMasterIDs as one text value, removes its first
        /// and last characters and splits the rest on commas. For a value such as {4,9} this gives
        /// 4 and 9, each stored as both key and value. Null is returned when no connection can be
        /// opened or on any failure: a NULL scalar, an empty list like {} whose single empty piece
        /// fails Convert.ToInt32, or a repeated id rejected by Hashtable.Add.
        /// </summary>
        public Hashtable GetMasterRelationAssessmentParameters()
        {
            var result = new Hashtable();
            if (!Connected)
                this.Connect(this.infoConnect);

            if (Connected)
            {
                var cmd = new NpgsqlCommand("\"Tepl\".\"GetMasterIDs\"", Connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 1024;
                try
                {
                    var tmp = cmd.ExecuteScalar();
                    var sIds = (string)tmp;
                    var sParsedIds = sIds.Substring(1, sIds.Length - 2);
                    var sSplit = ",";
                    var parsedIds = sParsedIds.Split(sSplit.ToCharArray());
                    var ids = new int[parsedIds.Length];
                    for (int i = 0; i < ids.Length; i++)
                        ids[i] = Convert.ToInt32(parsedIds[i]);

                    if (ids != null)
                    {
                        for (int i = 0; i < ids.Length; i++)
                        {
                            result.Add(ids[i], ids[i]);
                        }
                    }
                    return result;
                }
                catch
                {
                }
                return null;
            }
            return null;
        }
        
        /// <summary>
        /// Runs the same loop as AddRecord through InsertMasterArh, but sends Data as Double
        /// instead of Real and lets each insert run up to 1024 seconds. Parameters 0 and 1 are
        /// again reused for each element, and rows inserted before a failing one remain.
        /// </summary>
        public StorageResponce AddMasterRecord(object KeyField, StorageParametrValue[] data)
        {
            if (!Connected)
                this.Connect(this.infoConnect);
            if (Connected)
                try
                {
                    var key = (PG1Key)KeyField;
                    var ins = new NpgsqlCommand("\"Tepl\".\"InsertMasterArh\"", this.Connection);
                    ins.CommandType = CommandType.StoredProcedure;
                    ins.Parameters.Add("pDateValue", NpgsqlDbType.Timestamp);
                    ins.Parameters.Add("pDataValue", NpgsqlDbType.Double);
                    ins.Parameters.Add("ptyp_arh", NpgsqlDbType.Integer).Value = key.typ_arh;
                    ins.Parameters.Add("ppr_id", NpgsqlDbType.Integer).Value = key.prp_id;
                    ins.CommandTimeout = 1024;
                    for (int i = 0; i < data.Length; i++)
                    {
                        ins.Parameters[0].Value = data[i].Time;
                        ins.Parameters[1].Value = data[i].Data;
                        ins.ExecuteNonQuery();
                    }
                    return StorageResponce.OPERATION_SUCCESS;
                }
                catch (Exception)
                {
                    return StorageResponce.OPERATION_FAILURE;
                }
            return StorageResponce.OPERATION_FAILURE;
        }
        
        /// <summary>
        /// Master archive counterpart of ClearRecord(KeyField, start, end). It sends the ids as the
        /// same one-element array literals, such as "{42}", to DeleteMasterArhivs, with a timeout
        /// of 1024 seconds.
        /// </summary>
        public StorageResponce DeleteMasterArh(object KeyField, DateTime start, DateTime end)
        {
            if (!Connected)
                this.Connect(this.infoConnect);

            if (Connected)
                try
                {
                    var key = (PG1Key)KeyField;
                    var cmd = new NpgsqlCommand("\"Tepl\".\"DeleteMasterArhivs\"", this.Connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("ppr_id", "{" + key.prp_id.ToString() + "}");
                    cmd.Parameters.AddWithValue("ptyp_arh", "{" + key.typ_arh.ToString() + "}");
                    cmd.Parameters.AddWithValue("pDate1", start);
                    cmd.Parameters.AddWithValue("pDate2", end);
                    cmd.CommandTimeout = 1024;
                    cmd.ExecuteNonQuery();
                    return StorageResponce.OPERATION_SUCCESS;
                }
                catch (Exception)
                {
                    return StorageResponce.OPERATION_FAILURE;
                }
            return StorageResponce.OPERATION_FAILURE;
        }
        #endregion
    }
}
