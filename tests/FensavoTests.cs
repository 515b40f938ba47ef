using System;
using System.IO;
using System.Linq;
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
        public const string Server = "Server=localhost;Port=5432;User Id=webtep;Password=123;Pooling=false;";
        public readonly string Name = "tepl_test_" + Guid.NewGuid().ToString("N");

        public TeplDatabaseFixture()
        {
            Execute(Server + "Database=postgres", $"CREATE DATABASE \"{Name}\"");
            Execute(Server + "Database=" + Name, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "tepl.sql")));
        }

        public InfoConnectPostGr Info => new InfoConnectPostGr { UserName = "webtep", Password = "123", HostName = "localhost", Port = 5432, BDName = Name };

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Execute(Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)");
        }

        public static void Execute(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }
    }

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
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.AddRecord(key, new[] { Value(t0.AddHours(1), 2.5), Value(t0, 1.25) }));
            // Повторная запись того же часа заменяет значение.
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.AddRecord(key, new[] { Value(t0.AddHours(1), 3.5) }));
            pg.AddRecord(new PG1Key { prp_id = 8, typ_arh = 1 }, new[] { Value(t0, 9) });
            pg.AddRecord(new PG1Key { prp_id = 7, typ_arh = 2 }, new[] { Value(t0.AddHours(5), 9) });

            // Последняя дата, и соединение после нее свободно для следующих запросов.
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.GetMaxDateElement(key, out var max));
            Assert.Equal(t0.AddHours(1), max);

            var data = new StorageParametrValue[0];
            Assert.Equal(StorageResponce.OPERATION_SUCCESS, pg.GetElementData(key, ref data));
            Assert.Equal(new[] { t0, t0.AddHours(1) }, data.Select(v => v.Time));
            Assert.Equal(new[] { 1.25, 3.5 }, data.Select(v => v.Data));

            var many = pg.GetArhivMany(new[] { 7, 8 }, 1, t0, t0);
            Assert.Equal(new[] { 7, 8 }, many.Tabb.Select(r => r.pr_id));
            Assert.Equal(new[] { 1.25, 9.0 }, many.Tabb.Select(r => r.DataValue));
            Assert.Equal(3, pg.GetArhivMany(new[] { 7, 8 }, 1).Tabb.Count);

            // После Disconnect запись сама подключается заново по сохраненным параметрам.
            pg.Disconnect();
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
            info.Port = 1;
            Assert.Equal(StorageResponce.OPERATION_FAILURE, pg.Connect(info));
            Assert.Equal(StorageResponce.OPERATION_FAILURE, pg.AddRecord(new PG1Key(), new[] { Value(DateTime.Now, 1) }));
            Assert.Equal(StorageResponce.OPERATION_FAILURE, pg.GetMaxDateElement(new PG1Key(), out _));
        }

        [Fact]
        public void Administration_CreateListDrop()
        {
            var name = "tepl_admin_" + Guid.NewGuid().ToString("N");
            var admin = new PostGR1(new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=postgres"));
            admin.Connection.Open();
            try
            {
                Assert.True(admin.New(name));
                Assert.False(admin.New(name));
                Assert.True(admin.GetDatabaseList(out var list));
                Assert.Contains(name, list);
                Assert.DoesNotContain("postgres", list);

                // Открытая сессия мешает удалению, пока CancelProcess (столбец pid по версии сервера) ее не завершит.
                var user = new PostGR1();
                var info = db.Info;
                info.BDName = name;
                Assert.Equal(StorageResponce.OPERATION_SUCCESS, user.Connect(info));
                Assert.False(admin.Drop(name));
                admin.CancelProcess(name);
                Assert.True(admin.Drop(name));
                Assert.True(admin.GetDatabaseList(out list));
                Assert.DoesNotContain(name, list);
            }
            finally
            {
                TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
                admin.Connection.Close();
            }
        }
    }
}
