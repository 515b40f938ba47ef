/*
 * Tests a licensing data layer against a throwaway PostgreSQL database. LicensingDatabaseFixture
 * creates a database with a random name, runs licensing.sql from the test folder in it and drops
 * it when the class is done, and every test of the class shares it. The tests cover the model
 * layer's per-entity Database accessors, which the constructor points at that database, its custom
 * lookups, ConnectionPool limits, Repository insert-or-update and the SQL text built by
 * SqlQueryBuilder. Rows stay between tests, so checks rely on unique tags, membership or counts
 * rather than whole table contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;
using Pulsar.Complex.Licensing.Database.Dto.Customers;
using Pulsar.Complex.Licensing.Database.Dto.Dictionary;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Complex.Licensing.Database.Dto.Workers;
using Pulsar.Complex.Licensing.Database.Model;
using Pulsar.Complex.Licensing.Database.Model.Authentication;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Complex.Licensing.Database.Model.Dictionary;
using Pulsar.Complex.Licensing.Database.Model.Keys;
using Pulsar.Complex.Licensing.Database.Model.Workers;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Database.Repositories;
using Pulsar.Sql;
using Pulsar.Sql.Types;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Own database made from Pulsar.Complex.Licensing.Database's schema script (copied beside the tests), dropped at the end.
    /// </summary>
    public sealed class LicensingDatabaseFixture : IDisposable
    {
        /// <summary>
        /// Pooling=false makes every Close end the server session, so no idle pooled connection
        /// lingers on the test database.
        /// </summary>
        private const string Server = "Server=localhost;Port=5432;User Id=webtep;Password=123;Pooling=false;";
        /// <summary>
        /// A random name gives each run its own database.
        /// </summary>
        private readonly string name = "licensing_test_" + Guid.NewGuid().ToString("N");

        public LicensingDatabaseFixture()
        {
            // CREATE DATABASE runs from the postgres maintenance database, since the new database
            // does not exist yet.
            Execute(Server + "Database=postgres", $"CREATE DATABASE \"{name}\"");
            // The whole schema script runs as one command; Npgsql accepts several statements in
            // one command text.
            Execute(ConnectionString, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "licensing.sql")));
        }

        public string ConnectionString => Server + "Database=" + name;

        /// <summary>
        /// WITH (FORCE) ends sessions still connected to the database, which a plain DROP DATABASE
        /// would refuse; it needs PostgreSQL 13 or newer.
        /// </summary>
        public void Dispose() => Execute(Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");

        private static void Execute(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }
    }

    public class LicensingDatabaseTests : IClassFixture<LicensingDatabaseFixture>
    {
        private readonly LicensingDatabaseFixture db;

        public LicensingDatabaseTests(LicensingDatabaseFixture db)
        {
            this.db = db;
            // Runs for every test because xUnit builds a new instance per test; the Database
            // accessors used below rely on this pool.
            ModelLayer.InitializeDatabaseAccess(new ConnectionPool(db.ConnectionString));
        }

        private static List<E> SaveTwo<E, D>(DatabaseAccess<E, D> access, Func<int, E> make) where E : Entity where D : Pulsar.Database.Dto
        {
            // ToList forces both saves before Get runs, since Select alone is lazy. The returned
            // entities are kept, so later steps refer to saved entities with their ids.
            var items = new[] { make(0), make(1) }.Select(access.Save).ToList();
            var all = access.Get().Select(e => e.Id).ToList();
            // Contains rather than equality, because other tests leave rows in the same tables.
            Assert.All(items, e => Assert.Contains(e.Id, all));
            return items;
        }

        private static void UpdateAndDelete<E, D>(DatabaseAccess<E, D> access, E item, Action<E> change, Func<E, object> read) where E : Entity where D : Pulsar.Database.Dto
        {
            change(item);
            access.Save(item);
            // Compared through read, because Get returns a new object; reference fields are
            // compared by a value such as a number or a name.
            Assert.Equal(read(item), read(access.Get(item.Id)));
            access.Delete(item);
            // Get by id returns null once the row is gone.
            Assert.Null(access.Get(item.Id));
        }

        [Fact]
        public void ModelLayer_StoresEveryEntityWithItsReferences()
        {
            // Entities are saved in reference order: logins before the workers and customers that
            // point to them, and so on down to the license infos.
            var logins = SaveTwo(Login.Database, i => new Login { Username = "user" + i, Salt = "s", Verifier = "v" });
            var workers = SaveTwo(Worker.Database, i => new Worker { FirstName = "Иван", LastName = "Петров" + i, PersonnelNumber = "P" + i, Login = logins[i], UserType = UserType.SalesManager });
            var customers = SaveTwo(Customer.Database, i => new Customer { Name = "ООО " + i, Email = i + "@example.org", Login = logins[i] });
            // Index i selects matching references and values, so item 1 gets day 5 + 1 = 6, and
            // later mask 5 + 1 = 6 and count 10 + 1 = 11, which the reads below check.
            var invoices = SaveTwo(Invoice.Database, i => new Invoice { DateTime = new DateTime(2024, 3, 5 + i), Number = "A-" + i, Customer = customers[i], Worker = workers[i] });
            var devices = SaveTwo(DeviceType.Database, i => new DeviceType { Index = i, Name = "Пульсар " + i });
            var keys = SaveTwo(ActivationKey.Database, i => new ActivationKey { LicenseType = LicenseType.Additional, Customer = customers[i], FeaturesMask = 5 + i });
            var activations = SaveTwo(ActivationInformation.Database, i => new ActivationInformation { ActivationKey = keys[i], DateTime = new DateTime(2024, 4, 1 + i), MemoryHash = "m" + i });
            var additional = SaveTwo(AdditionalLicenseInfo.Database, i => new AdditionalLicenseInfo { ActivationKey = keys[i], DeviceType = devices[i], DevicesCount = 10 + i, Invoice = invoices[i] });
            var universal = SaveTwo(UniversalLicenseInfo.Database, i => new UniversalLicenseInfo { ActivationKey = keys[i], DevicesCount = 20 + i, Invoice = invoices[i] });

            // Get loads nested references, down to the customer's login.
            var invoice = Invoice.Database.Get(invoices[1].Id);
            Assert.Equal(("A-1", new DateTime(2024, 3, 6), "ООО 1", "1@example.org", "user1", "Петров1"),
                (invoice.Number, invoice.DateTime, invoice.Customer.Name, invoice.Customer.Email, invoice.Customer.Login.Username, invoice.Worker.LastName));
            var key = ActivationKey.Database.Get(keys[1].Id);
            // LastRollbackDate was never set and comes back null.
            Assert.Equal((LicenseType.Additional, 6, "ООО 1", (DateTime?)null), (key.LicenseType, key.FeaturesMask, key.Customer.Name, key.LastRollbackDate));
            var extra = AdditionalLicenseInfo.Database.Get(additional[1].Id);
            Assert.Equal((11, "Пульсар 1", "A-1", 6), (extra.DevicesCount, extra.DeviceType.Name, extra.Invoice.Number, extra.ActivationKey.FeaturesMask));
            Assert.Equal("m1", ActivationInformation.Database.Get(activations[1].Id).MemoryHash);

            // Each item [0] is deleted only after every item [0] that refers to it: license infos
            // and activations before keys, keys and invoices before customers, and workers and
            // customers before logins.
            UpdateAndDelete(UniversalLicenseInfo.Database, universal[0], e => e.DevicesCount = 30, e => e.DevicesCount);
            UpdateAndDelete(AdditionalLicenseInfo.Database, additional[0], e => e.Invoice = invoices[1], e => e.Invoice.Number);
            UpdateAndDelete(ActivationInformation.Database, activations[0], e => e.OperatingSystemHash = "os", e => e.OperatingSystemHash);
            UpdateAndDelete(ActivationKey.Database, keys[0], e => e.LastRollbackDate = new DateTime(2024, 5, 1), e => e.LastRollbackDate);
            UpdateAndDelete(DeviceType.Database, devices[0], e => e.Description = "счётчик", e => e.Description);
            UpdateAndDelete(Invoice.Database, invoices[0], e => e.Worker = workers[1], e => e.Worker.LastName);
            UpdateAndDelete(Customer.Database, customers[0], e => e.Phone = "+7 900", e => e.Phone);
            UpdateAndDelete(Worker.Database, workers[0], e => e.Banned = true, e => e.Banned);
            UpdateAndDelete(Login.Database, logins[0], e => e.Banned = true, e => e.Banned);
            // The [1] items were left untouched, so login 1 is still present.
            Assert.NotNull(Login.Database.Get(logins[1].Id));
        }

        [Fact]
        public void CustomQueries_FindRowsByTheirColumns()
        {
            // The unique tag makes Single() and the lookups match only this test's rows in the
            // shared database.
            var tag = Guid.NewGuid().ToString("N");
            var login = Login.Database.Save(new Login { Username = tag });
            var worker = Worker.Database.Save(new Worker { PersonnelNumber = tag, Login = login, UserType = UserType.TechnicalSupport });
            var customer = Customer.Database.Save(new Customer { Name = tag, Login = login });
            var invoice = Invoice.Database.Save(new Invoice { Number = tag, Customer = customer, Worker = worker });
            var key = ActivationKey.Database.Save(new ActivationKey { Customer = customer });
            var universal = UniversalLicenseInfo.Database.Save(new UniversalLicenseInfo { ActivationKey = key, Invoice = invoice, DevicesCount = 7 });

            Assert.Equal(customer.Id, Customer.Database.GetCustomerByLogin(login).Id);
            Assert.Equal(tag, Invoice.Database.GetInvoiceByNumber(tag).Customer.Name);
            Assert.Equal(invoice.Id, Invoice.Database.GetInvoicesOfCustomer(customer).Single().Id);
            Assert.Equal(invoice.Id, Invoice.Database.GetInvoicesByWorker(worker).Single().Id);
            // This Get overload takes a user type and returns a list, so membership is checked.
            Assert.Contains(Worker.Database.Get(UserType.TechnicalSupport), w => w.Id == worker.Id);
            Assert.Equal(worker.Id, Worker.Database.GetByPersonalNumber(tag).Id);
            Assert.Equal(worker.Id, Worker.Database.GetByLogin(login).Id);
            Assert.Equal(7, UniversalLicenseInfo.Database.GetUniversalLicenseInfoForKey(key).Single().DevicesCount);
            Assert.Equal(universal.Id, UniversalLicenseInfo.Database.GetUniversalLicenseInfoForInvoice(invoice).Single().Id);
            // An unknown number gives null rather than an exception.
            Assert.Null(Invoice.Database.GetInvoiceByNumber("нет такого"));
        }

        [Fact]
        public void ConnectionPool_RefusesTheSixthCaptureAndForeignConnections()
        {
            // A separate pool with the default size, not the one given to ModelLayer.
            var pool = new ConnectionPool(db.ConnectionString);
            var captured = Enumerable.Range(0, 5).Select(i => pool.CaptureConnection()).ToList();

            // The default size allows five captured connections; the sixth throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => pool.CaptureConnection());

            pool.ReleaseConnection(captured[2]);
            // A released connection is handed out again as the same object and is still open.
            Assert.Same(captured[2], pool.CaptureConnection());
            Assert.Equal(System.Data.ConnectionState.Open, captured[2].State);
            // Releasing a connection the pool did not hand out throws the same exception type.
            Assert.Throws<ArgumentOutOfRangeException>(() => pool.ReleaseConnection(new NpgsqlConnection(db.ConnectionString)));
            // Releases every connection so none stays open on the fixture database.
            pool.ReleaseConnections();

            // A connection that fails to open goes back to the pool: the next capture tries again
            var down = new ConnectionPool("Host=127.0.0.1;Port=1;Username=x;Password=x;Database=x", 1);
            // Nothing answers on port 1, and this pool has one slot. If the failed capture kept
            // the slot, the second call would throw ArgumentOutOfRangeException, so matching
            // exception types show the slot came back.
            Assert.Equal(Record.Exception(() => down.CaptureConnection()).GetType(), Record.Exception(() => down.CaptureConnection()).GetType());
        }

        [Fact]
        public void RepositorySave_InsertsWhenIdIsEmptyAndUpdatesOtherwise()
        {
            var repository = new Repository<DeviceDto>(new ConnectionPool(db.ConnectionString));
            var device = new DeviceDto { Name = "новый" };

            // A Guid.Empty id means insert, and Save sets the new id on the same object.
            repository.Save(device);
            Assert.NotEqual(Guid.Empty, device.Id);
            var count = repository.GetAll().Count;

            device.Name = "изменён";
            repository.Save(device);
            // A second save with the id set updates in place, so the row count does not change.
            Assert.Equal(count, repository.GetAll().Count);
            Assert.Equal("изменён", repository.Get(device.Id).Name);
        }

        [Fact]
        public void SqlQueryBuilder_QuotesIdentifiersAndLowerCasesParameters()
        {
            var insert = new SqlQueryBuilder().Insert<CustomerDto>().ToString();
            // Table names are schema-qualified and double-quoted.
            Assert.StartsWith("INSERT INTO \"Customers\".\"Customers\" (", insert);
            Assert.Contains("\"E-Mail\"", insert);
            // A parameter name is the column name lower-cased with "-" replaced by "_": "E-Mail"
            // becomes @e_mail.
            Assert.Contains("@e_mail", insert);

            // Column names keep their case inside quotes while parameters are lower-cased, and
            // Where on Id reuses @id.
            Assert.Equal("UPDATE \"Workers\".\"Workers\" SET \"FirstName\" = @firstname, \"Id\" = @id WHERE \"Id\" = @id",
                new SqlQueryBuilder().Update<WorkerDto>(new[] { "FirstName", "Id" }).Where(("Id", ConditionMode.Equal)).ToString());
            // Where takes a field name in any case and emits the column's quoted spelling, so
            // "activationKeyId" becomes "ActivationKeyId"; chained Where calls are joined with
            // AND.
            Assert.Equal("SELECT * FROM \"Keys\".\"UniversalLicenseInfo\" WHERE \"ActivationKeyId\" = @activationkeyid AND \"InvoiceId\" = @invoiceid",
                new SqlQueryBuilder().Select<UniversalLicenseInfoDto>().Where(("activationKeyId", ConditionMode.Equal)).Where(("invoiceId", ConditionMode.Equal)).ToString());
        }
    }
}
