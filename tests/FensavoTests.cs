/*
 * Integration tests against a real PostgreSQL server. TeplDatabaseFixture creates a uniquely named
 * database from the tepl.sql schema script, gives its connection details to PostGR1 and
 * ConnectBDConfig, and drops it when xUnit disposes the fixture. FensavoTests cover archive writes
 * and reads, failure codes when no server answers, report preferences and database administration.
 * ConnectBDConfigTests cover starter session bookkeeping, the archive journal, device clock
 * differences and task reads. Each class gets one fixture instance, so its tests share a database
 * and keep their rows apart by using different point ids.
 */
using System;
using System.IO;
using System.Linq;
using BDConfigTepl;
using Fensavo;
using Npgsql;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Own database made from the "Tepl" schema script (bin/Data/tepl.sql), dropped at the end.
    /// </summary>
    public sealed class TeplDatabaseFixture : IDisposable
    {
        /// <summary>
        /// This is only a prefix: callers append "Database=..." to reach either the maintenance
        /// database postgres or the test database. With Pooling=false, closing a connection ends
        /// its server session, so no idle session is left to block DROP DATABASE.
        /// </summary>
        public const string Server = "Server=localhost;Port=5432;User Id=webtep;Password=123;Pooling=false;";
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no dashes) gives every fixture instance its own
        /// database, so test classes running in parallel never share one. The name is double-quoted
        /// wherever it goes into SQL.
        /// </summary>
        public readonly string Name = "tepl_test_" + Guid.NewGuid().ToString("N");

        public TeplDatabaseFixture()
        {
            // CREATE DATABASE runs from the postgres database, because the new database does not
            // exist yet. The whole schema script is then sent to the new database as a single
            // multi-statement command.
            Execute(Server + "Database=postgres", $"CREATE DATABASE \"{Name}\"");
            Execute(Server + "Database=" + Name, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "tepl.sql")));
        }

        /// <summary>
        /// Every read builds a new InfoConnectPostGr, so a test can change Port or BDName on its
        /// copy without affecting the other tests.
        /// </summary>
        public InfoConnectPostGr Info => new InfoConnectPostGr { UserName = "webtep", Password = "123", HostName = "localhost", Port = 5432, BDName = Name };

        public void Dispose()
        {
            // Clearing every Npgsql pool first closes idle pooled connections the code under test
            // may hold. WITH (FORCE) then ends any session still attached, and IF EXISTS makes a
            // second drop harmless.
            NpgsqlConnection.ClearAllPools();
            Execute(Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)");
        }

        /// <summary>
        /// The scalar result is thrown away; this is used for DDL and inserts.
        /// </summary>
        public static void Execute(string connectionString, string sql)
        {
            Scalar(connectionString, sql);
        }

        public static object Scalar(string connectionString, string sql)
        {
            // Each call opens and disposes its own connection, so the helpers keep no state
            // between calls. ExecuteScalar returns the first column of the first row, e.g. a
            // count(*) as a long.
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection)) return command.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// All tests in this class share one TeplDatabaseFixture and therefore one database.
    /// </summary>
    public class FensavoTests : IClassFixture<TeplDatabaseFixture>
    {
        private readonly TeplDatabaseFixture db;

        public FensavoTests(TeplDatabaseFixture db) { this.db = db; }

        private static StorageParametrValue Value(DateTime time, double data) => new StorageParametrValue { Time = time, Data = data };

        [Fact]
        public void Archive_StoreAndRead()
        {
            var pg = new PostGR1();
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.Connect(db.Info));
            var key = new PG1Key { prp_id = 7, typ_arh = 1 };
            var t0 = new DateTime(2024, 3, 1, 10, 0, 0);
            // The two values are passed out of time order; the read below expects them back sorted
            // by time, t0 and then t0+1h.
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.AddRecord(key, new[] { Value(t0.AddHours(1), 2.5), Value(t0, 1.25) }));
            // Повторная запись того же часа заменяет значение.
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.AddRecord(key, new[] { Value(t0.AddHours(1), 3.5) }));
            // These rows differ from key in only one part each, prp_id or typ_arh. The reads below
            // must filter on both: the max stays t0+1h even though prp 7 holds t0+5h in typ_arh 2.
            pg.AddRecord(new PG1Key { prp_id = 8, typ_arh = 1 }, new[] { Value(t0, 9) });
            pg.AddRecord(new PG1Key { prp_id = 7, typ_arh = 2 }, new[] { Value(t0.AddHours(5), 9) });

            // Последняя дата, и соединение после нее свободно для следующих запросов.
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.GetMaxDateElement(key, out var max));
            Assert.Equal(t0.AddHours(1), max);

            // data starts empty and GetElementData replaces the whole array through ref.
            var data = new StorageParametrValue[0];
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.GetElementData(key, ref data));
            Assert.Equal(new[] { t0, t0.AddHours(1) }, data.Select(v => v.Time));
            Assert.Equal(new[] { 1.25, 3.5 }, data.Select(v => v.Data));

            // The range t0..t0 includes its bound and selects one row per parameter, in the order
            // 7 then 8. Without a range, all three typ_arh 1 rows come back: two for prp 7 and one
            // for prp 8.
            var many = pg.GetArhivMany(new[] { 7, 8 }, 1, t0, t0);
            Assert.Equal(new[] { 7, 8 }, many.Tabb.Select(r => r.pr_id));
            Assert.Equal(new[] { 1.25, 9.0 }, many.Tabb.Select(r => r.DataValue));
            Assert.Equal(3, pg.GetArhivMany(new[] { 7, 8 }, 1).Tabb.Count);

            // После Disconnect запись сама подключается заново по сохраненным параметрам.
            pg.Disconnect();
            // Clearing from t0 to t0 removes only the t0 value and leaves 3.5 at t0+1h.
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.ClearRecord(key, t0, t0));
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.GetElementData(key, ref data));
            Assert.Equal(new[] { 3.5 }, data.Select(v => v.Data));
            pg.Disconnect();
        }

        [Fact]
        public void Archive_ParameterWithNothingStored()
        {
            var pg = new PostGR1();
            pg.Connect(db.Info);
            var key = new PG1Key { prp_id = 100, typ_arh = 2 };
            // For a parameter with no rows, GetMaxDateElement reports DATA_ACCESS_FAIL and sets
            // DateTime.MinValue. GetElementData still succeeds and replaces the one-element array
            // with an empty one.
            Assert.Equal(StorageResponce.DATA_ACCESS_FAIL, pg.GetMaxDateElement(key, out var max));
            Assert.Equal(DateTime.MinValue, max);
            var data = new[] { Value(DateTime.Now, 1) };
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.GetElementData(key, ref data));
            Assert.Empty(data);
            Assert.Equal(0, pg.GetArhivMany(new[] { 100 }, 2, DateTime.MinValue, DateTime.MaxValue).Tabb.Count);
            pg.Disconnect();
        }

        [Fact]
        public void Archive_NoServer_Fails()
        {
            var pg = new PostGR1();
            var info = db.Info;
            // No server listens on port 1, so Connect fails. Later calls on the same object return
            // OPERATION_FAILURE instead of throwing.
            info.Port = 1;
            Assert.Equal(StorageResponce.OPERATION_FAILURE, pg.Connect(info));
            Assert.Equal(StorageResponce.OPERATION_FAILURE, pg.AddRecord(new PG1Key(), new[] { Value(DateTime.Now, 1) }));
            Assert.Equal(StorageResponce.OPERATION_FAILURE, pg.GetMaxDateElement(new PG1Key(), out _));
            // Запись до любого Connect - тоже отказ
            Assert.Equal(StorageResponce.OPERATION_FAILURE, new PostGR1().AddRecord(new PG1Key(), new[] { Value(DateTime.Now, 1) }));
        }

        [Fact]
        public void PreferencedReport_KeptPerParameterSet()
        {
            var pg = new PostGR1();
            pg.Connect(db.Info);
            // The third argument tells the two entries apart: "1,2" and "3" keep separate report
            // ids under the same first two arguments, and the second call does not overwrite the
            // first.
            pg.SetPreferencedReportId(1, 2, "1,2", 10);
            pg.SetPreferencedReportId(1, 2, "3", 20);
            Assert.Equal(new[] { 10, 20 }, new[] { pg.GetPreferencedReportId(1, 2, "1,2"), pg.GetPreferencedReportId(1, 2, "3") });
            pg.Disconnect();
        }

        [Fact]
        public void Administration_CreateListDrop()
        {
            var name = "tepl_admin_" + Guid.NewGuid().ToString("N");
            // The administration object is built around an open connection to the postgres
            // database, since a database cannot be created or dropped from a connection to itself.
            var admin = new PostGR1(new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=postgres"));
            admin.Connection.Open();
            try
            {
                Assert.True(admin.New(name));
                // Creating an existing name again returns false. The listing below leaves out the
                // maintenance database postgres.
                Assert.False(admin.New(name));
                Assert.True(admin.GetDatabaseList(out var list));
                Assert.Contains(name, list);
                Assert.DoesNotContain("postgres", list);

                // Открытая сессия мешает удалению, пока CancelProcess (столбец pid по версии сервера) ее не завершит.
                var user = new PostGR1();
                var info = db.Info;
                info.BDName = name;
                Assert.Equal(StorageResponce.OPERATION_SUCCESS, user.Connect(info));
                // user is never disconnected, so its session is still attached and the first Drop
                // is expected to fail.
                Assert.False(admin.Drop(name));
                admin.CancelProcess(name);
                Assert.True(admin.Drop(name));
                Assert.True(admin.GetDatabaseList(out list));
                Assert.DoesNotContain(name, list);
            }
            finally
            {
                // Runs even when an assertion failed before Drop, so no test database is left
                // behind.
                TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
                admin.Connection.Close();
            }
        }
    }

    /// <summary>
    /// These tests use ConnectBDConfig, which reports StorageResponce.Ok rather than PostGR1's
    /// OPERATION_SUCCESS.
    /// </summary>
    public class ConnectBDConfigTests : IClassFixture<TeplDatabaseFixture>
    {
        private readonly TeplDatabaseFixture db;

        public ConnectBDConfigTests(TeplDatabaseFixture db) { this.db = db; }

        private ConnectBDConfig Open()
        {
            var c = new ConnectBDConfig();
            Assert.Equal(StorageResponce.Ok, c.Connect(new ConnectBase { BDName = db.Name }));
            return c;
        }

        [Fact]
        public void Starter_SessionBookkeeping()
        {
            var first = Open();
            // clear_starter_id runs first so the count starts at 0. set_pid_starter_id(3) then
            // records this session for thread 3.
            first.clear_starter_id();
            Assert.Equal(0, first.count_sesion_starter());
            first.set_pid_starter_id(3);

            // Вторая сессия видит занятый поток, пока первая жива.
            var second = Open();
            second.clear_starter_id();
            Assert.Equal(1, second.count_sesion_starter());
            Assert.NotEqual(string.Empty, second.get_starter_ip(3));
            Assert.Equal(string.Empty, second.get_starter_ip(4));

            first.Close();
            // The server may end the closed session a little later, so the loop polls up to 50 ×
            // 100 ms = 5 s for the count to drop before clearing and asserting.
            for (int i = 0; i < 50 && second.count_sesion_starter() > 0; i++) System.Threading.Thread.Sleep(100);
            second.clear_starter_id();
            Assert.Equal(0, second.count_sesion_starter());
            Assert.Equal(string.Empty, second.get_starter_ip(3));
            second.Close();
        }

        [Fact]
        public void ArchiveJournalAndClock_AsTaskerWritesThem()
        {
            var c = Open();
            Assert.True(c.InsertArhiv(new DateTime(2024, 2, 1), 12.5, 3, 21));
            Assert.True(c.InsertArhiv(new DateTime(2024, 3, 1), 14, 3, 21));
            // Point 22 has no rows and the range covers both months. The values are sorted before
            // comparing because the test does not rely on row order.
            var many = c.GetArhivMany(new[] { 21, 22 }, 3, new DateTime(2024, 1, 1), new DateTime(2024, 12, 1));
            Assert.Equal(new[] { 12.5, 14.0 }, many.Tabb.Select(r => Convert.ToDouble(r["DataValue"])).OrderBy(v => v).ToArray());

            Assert.Null(c.GetLastDataJrn(21, 1));
            c.InsertJournal(1, "Отключение питания", 21, new DateTime(2024, 3, 2), new DateTime(2024, 3, 3), "ком.");
            // The later entry, passed with an extra trailing argument 1, decides the result:
            // GetLastDataJrn returns its start date, 2024-03-05.
            c.InsertJournal(1, "Отключение питания", 21, new DateTime(2024, 3, 5), new DateTime(2024, 3, 6), "ком.", 1);
            Assert.Equal(new DateTime(2024, 3, 5), c.GetLastDataJrn(21, 1));

            c.InsertDeviceTimeDiff(5, new DateTime(2024, 3, 1, 0, 0, 30), new DateTime(2024, 3, 1));
            c.DeleteDeviceTimeDiff(new DateTime(2024, 2, 1));
            // Deleting with a date a month before the inserted difference keeps that row, so the
            // count stays 1.
            Assert.Equal(1L, TeplDatabaseFixture.Scalar(TeplDatabaseFixture.Server + "Database=" + db.Name, "SELECT count(*) FROM \"Tepl\".\"DeviceTimeDiff\""));
            c.Close();
        }

        [Fact]
        public void Tasks_AsTaskerReadsThem()
        {
            // Point 11 is an active type-3 task, point 12 is an inactive type-3 task and point 13
            // is an active type-1 task with Period 60. Asking for active type-3 tasks must return
            // only point 11.
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + db.Name,
                "INSERT INTO \"Tepl\".\"Task_cnt\" (\"PRP_ID\", typ_task, \"Activ\", \"Period\", days, hours, mask) VALUES " +
                "(11, 3, true, NULL, 6, '2024-01-01 03:00', 1), (12, 3, false, NULL, 0, NULL, 0), (13, 1, true, 60, NULL, NULL, NULL)");
            var c = Open();
            var tasks = c.GetTask("3", true);
            Assert.Equal(1, tasks.Rows.Count);
            Assert.Equal(11, (int)tasks.Rows[0]["PRP_ID"]);
            Assert.Equal(6, (int)tasks.Rows[0]["days"]);
            Assert.Equal(new DateTime(2024, 1, 1, 3, 0, 0), tasks.Rows[0]["hours"]);
            Assert.Equal(60, (int)c.GetTask("1", true).Rows[0]["Period"]);

            // Последние даты архива по точкам в порядке запроса; пустой архив - DateTime.MinValue.
            Assert.True(c.InsertArhiv(new DateTime(2024, 1, 2), 5, 2, 11));
            Assert.Equal(new[] { DateTime.MinValue, new DateTime(2024, 1, 2) }, c.GetLastDates(new[] { 12, 11 }, 2));
            c.Close();
        }
    }
}
