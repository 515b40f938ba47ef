/*
 * Runs integration tests of the polling engine against PostgreSQL databases created per test
 * fixture. One shared fixture starts a Starter configured from ReaderEngine.sql, with an
 * in-process BACnet device answering on a loopback UDP port and a remoting server on a free TCP
 * port. The tests observe that engine through database rows, remoting calls, written files and
 * sent mail, and they share its state: rows one test inserts stay visible to later ones. Two tests
 * start a Starter of their own on a separate database and stop it before returning, and the last
 * class checks scheduling and quality-text rules with no database.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.BACnet;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceWork;
using Npgsql;
using ReaderDataProvider;
using ReaderTepl;
using Xunit;

// The engine tests keep a live engine that logs all the time, and the launcher tests delete the log
// folder: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obbelix.Tests
{
    /// <summary>
    /// The polling engine as IASKUE_lite joins it (Starter: SetStartConfig, Connect, Start, LoadTasks;
    /// DataProviderServer), on an own database made from tepl.sql and tests/ReaderEngine.sql, with the
    /// BACnet stand-in on 127.0.0.1 and a TCP port where nothing listens.
    /// </summary>
    public sealed class ReaderEngineFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this database exists when the
        /// constructor runs its script.
        /// </summary>
        public readonly TeplDatabaseFixture Db = new TeplDatabaseFixture();
        public readonly Starter Starter;
        /// <summary>
        /// Written into the engine's configuration as {REMOTING_PORT}; the remoting test's client
        /// connects to this same number.
        /// </summary>
        public readonly int RemotingPort = FreePort();
        /// <summary>
        /// A unique temporary folder per fixture, used as the settings location, so app.config and
        /// the export folders of the tests live here and go away in Dispose.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "reader_" + Guid.NewGuid().ToString("N"));
        public readonly Stubs.BacnetStandInDevice Device;

        public ReaderEngineFixture()
        {
            Directory.CreateDirectory(Dir);
            // The field is static, so it applies to every Starter in this process, including those
            // the tests create themselves.
            Starter.settingsLocation = Dir;
            int bacnetPort;
            // Binding to port 0 lets the system pick a free UDP port; the client is disposed at
            // the end of the using, which frees the port for the device to bind.
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) bacnetPort = ((IPEndPoint)u.Client.LocalEndPoint).Port;
            // Each placeholder in the script is replaced with a number: the BACnet port where the
            // device answers, a fresh free TCP port where nothing listens (point 4's connection
            // fails there), and the remoting port.
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReaderEngine.sql"))
                .Replace("{BACNET_PORT}", bacnetPort.ToString()).Replace("{TCP_PORT}", FreePort().ToString())
                .Replace("{REMOTING_PORT}", RemotingPort.ToString()));

            // A static setting, so it affects every BACnet transport created later in the process.
            BacnetIpUdpProtocolTransport.BroadcastAddress = IPAddress.Loopback;
            Device = new Stubs.BacnetStandInDevice(1234, new IPEndPoint(IPAddress.Loopback, bacnetPort));
            // These present values are what the poll and remoting tests later expect for points 1
            // and 2; 1500.25 and 730.5 are exact in binary floating point, so they survive
            // conversion to double unchanged.
            Device.PresentValues[new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5)] = new BacnetValue(1500.25f);
            Device.PresentValues[new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 7)] = new BacnetValue(730.5f);
            Device.PresentValues[new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_INPUT, 1)] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, 1u);

            // The order matches how the engine is started for real: configure, connect to the
            // database, start, then load the polling tasks.
            Starter = new Starter();
            Starter.SetStartConfig(new StringDictionary { { "-DBName", Db.Name } });
            Assert.True(Starter.Connect());
            Assert.True(Starter.Start());
            Starter.LoadTasks();
            // The remoting host and port come from the configuration loaded from the database,
            // which the script filled with RemotingPort.
            var remoting = Starter.DirectRead.DbNode.Starter;
            DataProviderServer.StartServer(Starter.DirectRead, remoting.remotingHost, remoting.remotingPort);
        }

        /// <summary>
        /// Opens a listener on port 0, reads the port the system assigned and stops it, so the port
        /// was free at that moment.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Database= is appended directly to Server, so Server must already end with a separator.
        /// </summary>
        public void Sql(string sql) => TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + Db.Name, sql);

        /// <summary>
        /// Opens a new connection per call and returns the first column of the first row;
        /// ExecuteScalar gives null when there are no rows.
        /// </summary>
        public object Scalar(string sql)
        {
            using (var c = new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=" + Db.Name))
            {
                c.Open();
                return new NpgsqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// Waits up to 30 s for the query to give a non-zero count
        /// </summary>
        public bool WaitFor(string countSql)
        {
            // 300 checks at 100 ms apart make the 30 s; the Sleep sits in the iterator, so the
            // first check is immediate, and a null result converts to 0 and counts as not yet.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
                if (Convert.ToInt64(Scalar(countSql)) > 0)
                    return true;
            return false;
        }

        /// <summary>
        /// The remoting server and engine stop before the device they poll and the database they
        /// write are removed; the folder goes last, after the engine whose settings live there has
        /// stopped.
        /// </summary>
        public void Dispose()
        {
            DataProviderServer.StopServer();
            Starter.Stop();
            Device.Dispose();
            Db.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit creates one ReaderEngineFixture for the whole class and disposes it after the last
    /// test, so every test here sees the same running engine.
    /// </summary>
    public class ReaderEngineTests : IClassFixture<ReaderEngineFixture>
    {
        private readonly ReaderEngineFixture engine;

        public ReaderEngineTests(ReaderEngineFixture engine) { this.engine = engine; }

        [Fact]
        public void Start_RegistersSession_StopsCleanly_AbsentDatabaseStartsNothing()
        {
            // A database of its own, so starting and stopping this engine leaves the shared
            // fixture's engine untouched.
            using (var db = new TeplDatabaseFixture())
            {
                // The engine's configuration with nothing to answer it: read threads that poll and fail
                TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + db.Name, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReaderEngine.sql"))
                    .Replace("{BACNET_PORT}", ReaderEngineFixture.FreePort().ToString()).Replace("{TCP_PORT}", ReaderEngineFixture.FreePort().ToString()).Replace("{REMOTING_PORT}", "0"));
                var starter = new Starter();
                starter.SetStartConfig(new StringDictionary { { "-DBName", db.Name } });
                Assert.True(starter.Connect());
                Assert.True(starter.Start());
                starter.LoadTasks();
                // LoadTasks has run, so the reader is expected to be in the Started state before
                // any checks on threads.
                Assert.Equal(StateReador.Started, starter.DirectRead.State);
                // The read thread is a private field of ConnectRead, read here by reflection; a
                // null entry means that connection has no thread.
                var threads = starter.DirectRead.ConnectReads.Select(r => (Thread)typeof(ConnectRead).GetField("ThreadReadData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(r)).ToList();
                // The script configures two connections, so exactly two read threads must exist.
                Assert.Equal(2, threads.Count(t => t != null));
                // Gives the threads time to poll and fail before the session count is checked.
                Thread.Sleep(2000);
                using (var c = new NpgsqlConnection(TeplDatabaseFixture.Server + "Database=" + db.Name))
                {
                    c.Open();
                    // Starting registers exactly one row of this starter in Starter_cnt.
                    Assert.Equal(1L, new NpgsqlCommand("SELECT count(*) FROM \"Tepl\".\"Starter_cnt\"", c).ExecuteScalar());
                    starter.Stop();
                    // No read thread outlives Stop, whatever it was doing (the process must end after it)
                    Assert.All(threads, t => Assert.True(t.Join(10000)));
                    Assert.Equal(StateReador.Stoped, starter.DirectRead.State);
                    // Closes idle pooled connections so that none of them keeps a server session
                    // alive and the session count below can reach zero.
                    NpgsqlConnection.ClearAllPools();
                    // The server ends a closed session's backend a moment later
                    for (int i = 0; i < 50 && (int)new NpgsqlCommand("SELECT \"Tepl\".count_sesion_starter()", c).ExecuteScalar() > 0; i++)
                        Thread.Sleep(100);
                    Assert.Equal(0, new NpgsqlCommand("SELECT \"Tepl\".count_sesion_starter()", c).ExecuteScalar());
                }
            }

            // A database name made unique by a GUID cannot exist, so Connect must report failure
            // rather than throw.
            var absent = new Starter();
            absent.SetStartConfig(new StringDictionary { { "-DBName", "absent_" + Guid.NewGuid().ToString("N") } });
            Assert.False(absent.Connect());
        }

        [Fact]
        public void Settings_WrittenWithDefaults_ReadBack_ZeroMeansDefault()
        {
            // Starter.settingsLocation points at the fixture folder, so this is where LoadSettings
            // reads and writes.
            string file = Path.Combine(engine.Dir, "app.config");
            // With the file gone, LoadSettings writes a new one filled with defaults, HistoryDeep
            // 256 among them.
            File.Delete(file);
            Starter.LoadSettings();
            Assert.Contains("<HistoryDeep>256</HistoryDeep>", File.ReadAllText(file));

            // Sets HistoryDeep to 100, the UDP receive timeout to 0 and PeriodJournal to 60 in the
            // file just written.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<HistoryDeep>256<", "<HistoryDeep>100<")
                .Replace("<UDPChannelTimeOutRecieve>120000<", "<UDPChannelTimeOutRecieve>0<").Replace("<PeriodJournal>300<", "<PeriodJournal>60<"));
            Starter.LoadSettings();
            Assert.Equal(100, Starter.settings.HistoryDeep);
            Assert.Equal(60, Starter.settings.PeriodJournal);
            // The timeout written as 0 reads back as its default 120000, while the other two
            // edited values are taken as written.
            Assert.Equal(120000, Starter.settings.UDPChannelTimeOutRecieve);

            // A file that is not valid XML makes every setting fall back to its default, so
            // HistoryDeep is 256 again.
            File.WriteAllText(file, "<Settings>");
            Starter.LoadSettings();
            Assert.Equal(256, Starter.settings.HistoryDeep);
            // The settings are static and shared with the running engine and later tests, so the
            // defaults are put back.
            Starter.setDefaultSettings();
        }

        [Fact]
        public void Poll_CurrentAndMonthlyArchiveStored_TcpFailureLogged()
        {
            // Current values (archive 0) and this month's value of the monthly archive (3) of both objects
            Assert.True(engine.WaitFor("SELECT count(DISTINCT prp_id) - 1 FROM \"Tepl\".\"DataArchiveTable\" WHERE typ_arh = 0"));
            Assert.Equal(1500.25, engine.Scalar("SELECT \"DataValue\" FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 1 AND typ_arh = 0 LIMIT 1"));
            Assert.Equal(730.5, engine.Scalar("SELECT \"DataValue\" FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 2 AND typ_arh = 0 LIMIT 1"));
            // The monthly value is stamped with the first instant of the current month.
            Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE typ_arh = 3 AND \"DateValue\" = date_trunc('month', now())"));
            // Quality per archive record: earlier months have no value (no connection), this month is good
            Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"ArhivErrors\" e JOIN \"Tepl\".\"Task_cnt\" t USING (\"Task_id\") " +
                "WHERE t.\"PRP_ID\" = 1 AND e.quality = 192 AND e.\"DateValue\" = date_trunc('month', now())"));
            // Exactly two earlier-month records of point 1 carry quality 2097152.
            Assert.Equal(2L, engine.Scalar("SELECT count(*) FROM \"Tepl\".\"ArhivErrors\" e JOIN \"Tepl\".\"Task_cnt\" t USING (\"Task_id\") " +
                "WHERE t.\"PRP_ID\" = 1 AND e.quality = 2097152"));
            // The device behind the dead TCP port: connection failure quality, no archive
            Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"ArhivErrors\" e JOIN \"Tepl\".\"Task_cnt\" t USING (\"Task_id\") " +
                "WHERE t.\"PRP_ID\" = 4 AND e.quality = 8"));
            // Point 4 never gets archive rows, since its connection never succeeds.
            Assert.Equal(0L, engine.Scalar("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 4"));
        }

        [Fact]
        public void Remoting_StructureDictionariesCurrentArchive_ForcedGapRead()
        {
            // Server and client share this process: the server holds the channel name "tcp", so the
            // client side gets a channel of its own name.
            if (System.Runtime.Remoting.Channels.ChannelServices.GetChannel("tcp client") == null)
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Tcp.TcpClientChannel("tcp client", null), false);
            // The client connects to the remoting server the fixture started on RemotingPort.
            var client = new DataProvider();
            Assert.True(client.Connect("127.0.0.1", engine.RemotingPort));
            try
            {
                var structure = client.GetFullStructure("Энергия");
                // The place from the script lists parameters 1, 2 and 4, in this order.
                Assert.Equal(new[] { "1", "2", "4" }, structure.SelectNodes("//place[@name='Котельная']//parameter").Cast<System.Xml.XmlElement>().Select(e => e.GetAttribute("id")));
                Assert.Equal("BACnet", client.Dictionaries.TypesDevice.GetDevName(457));

                var values = new Dictionary<int, ParametrValue>();
                // Each callback stores the latest value of its point under a lock, because the
                // loop below reads the dictionary at the same time.
                var points = new[] { 1, 2 }.Select(id => new TaskIdent(id, this, (o, v) => { lock (values) values[id] = (ParametrValue)v; })).ToArray();
                // Subscribes both points at a 1000 ms period; every returned handle must exist.
                Assert.All(client.AddReadCurrent(points, 1000), Assert.NotNull);
                // Waits up to 200 × 100 ms = 20 s until both points have reported quality 192.
                for (int i = 0; i < 200; i++)
                {
                    lock (values)
                        if (values.Count(v => v.Value.Qualit == 192) >= 2)
                            break;
                    Thread.Sleep(100);
                }
                lock (values)
                    Assert.Equal(new object[] { 1500.25, 730.5 }, new[] { values[1].Value, values[2].Value });

                Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 1 AND typ_arh = 3"));
                // The first day of the current month at midnight, the stamp the monthly archive
                // uses.
                var month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // Asking for archive 3 from the month start to the month start returns exactly one
                // record.
                Assert.Equal(1500.25, client.GetArhivs(new[] { 1 }, 3, month, month).Tabb.Single().DataValue);
                // Each input's month is read from that input
                Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 2 AND typ_arh = 3"));
                Assert.Equal(730.5, client.GetArhivs(new[] { 2 }, 3, month, month).Tabb.Single().DataValue);

                // A forced gap read of points whose archive is not due leaves the connection's current reads going
                var place = engine.Starter.DirectRead.DbNode.Places.ChildNod.Single();
                Assert.Null(DataProvider.ForceLoadArchResParams(place, false));
                // Changing the device's value and waiting for it to appear as point 2's current
                // value shows the current reads still run after the forced read.
                engine.Device.PresentValues[new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 7)] = new BacnetValue(731.5f);
                Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 2 AND typ_arh = 0 AND \"DataValue\" = 731.5"));
            }
            finally
            {
                // Disconnects even when an assertion fails, so the client does not stay attached
                // to the shared server.
                client.Disconnect();
            }
        }

        [Fact]
        public void Export80020_DailyJobWritesYesterdaysHalfHours()
        {
            var day = DateTime.Today.AddDays(-1);
            // Two half-hour values of point 1 in archive 4 for yesterday, stamped 00:30 and 01:00.
            engine.Sql($"INSERT INTO \"Tepl\".\"DataArchiveTable\" VALUES (1, 4, '{day:yyyy-MM-dd} 00:30', 10.5, 192), (1, 4, '{day:yyyy-MM-dd} 01:00', 11, 192)");
            string folder = Path.Combine(engine.Dir, "80020");
            Directory.CreateDirectory(folder);
            // The export time is armed only while it is ahead, and runs once it has passed.
            var time = DateTime.Now.AddSeconds(2);
            var sheduler = new ShedulerFor80020(time.ToString("HH:mm:ss"), folder, "", "", day.ToString("dd.MM.yyyy"), engine.Starter.DirectRead.DbNode, 4);
            Thread.Sleep(time.AddMilliseconds(500) - DateTime.Now);
            Assert.True(sheduler.Start());

            string file = Path.Combine(folder, $"80020_{day:yyyyMMdd}_1.xml");
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            // The file can appear before its content is complete, so the test waits a little more
            // before loading it.
            Thread.Sleep(300);
            var xml = new System.Xml.XmlDocument();
            xml.Load(file);
            var periods = xml.SelectNodes("/message[@class='80020']/area/measuringpoint[@code='1']/measuringchannel/period").Cast<System.Xml.XmlElement>();
            // A record is stamped with the end of its half hour: 00:30 gives period 0000-0030 and
            // 01:00 gives 0030-0100.
            Assert.Equal(new[] { "0000-0030:10.5", "0030-0100:11" }, periods.Select(p => p.GetAttribute("start") + "-" + p.GetAttribute("end") + ":" + p.InnerText));
            // The export also records the day it exported in A41_EXPORT.
            Assert.True(engine.WaitFor($"SELECT count(*) FROM \"Tepl\".\"A41_EXPORT\" WHERE \"Date\" = '{day:yyyy-MM-dd}'"));
        }

        [Fact]
        public void XmlCurrent_SensorReportJobWritesTodaysReadings()
        {
            // A value of point 2 in archive 2 stamped today, which the job is expected to report.
            engine.Sql($"INSERT INTO \"Tepl\".\"DataArchiveTable\" VALUES (2, 2, '{DateTime.Today:yyyy-MM-dd}', 42.5, 192)");
            Starter.settings.PathForXMLCurrent = Path.Combine(engine.Dir, "xml");
            Directory.CreateDirectory(Starter.settings.PathForXMLCurrent);
            // Built as day, dot, then time; for example on the 15th at 10:47 it gives "15.10:46",
            // a minute already past.
            Starter.settings.TimeForXMLCurrent = DateTime.Now.Day + "." + DateTime.Now.AddMinutes(-1).ToString("HH:mm");
            try
            {
                Assert.True(new SensorReportJob(engine.Starter.DirectRead.DbNode).StartDaemon());
                string file = Path.Combine(Starter.settings.PathForXMLCurrent, $"current_{DateTime.Today:yyyyMMdd}_1.xml");
                for (int i = 0; i < 100 && !File.Exists(file); i++)
                    Thread.Sleep(100);
                Thread.Sleep(300);
                var xml = new System.Xml.XmlDocument();
                xml.Load(file);
                Assert.Equal("42.5", xml.SelectSingleNode("/message[@class='current']/area/measuringpoint[@code='2']//value").InnerText);
            }
            finally
            {
                // These settings are static and shared with the running engine, so the defaults
                // are restored even on failure.
                Starter.setDefaultSettings();
            }
        }

        [Fact]
        public void AutoReport_CronRendersExcelAndMailsIt()
        {
            // Reports database of the report tests (template 4 has no template file: a new workbook)
            string name = "autoreport_" + Guid.NewGuid().ToString("N"), dir = Path.Combine(engine.Dir, "reports");
            Directory.CreateDirectory(dir);
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=postgres", $"CREATE DATABASE \"{name}\"");
            try
            {
                using (var smtp = new Stubs.SmtpStandIn())
                {
                    // Once a day, a few seconds from now (seconds first)
                    var at = DateTime.Now.AddSeconds(4);
                    // Seconds come first; for example 10:47:12 gives "12 47 10 * * *", once a day
                    // at that second.
                    string cron = $"{at.Second} {at.Minute} {at.Hour} * * *";
                    foreach (var script in new[] { "tepl.sql", "reports.sql", "reports_test.sql" })
                        TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + name,
                            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportsData", script)));
                    // A task for template 4 and archive 2 writing into dir, plus BDProperties that
                    // point mail at the local SMTP server's port and templates at dir.
                    TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + name,
                        "INSERT INTO \"Tepl\".\"AutoReportTask\" (template_id, type_arhiv, directory, emails, date_start, plc_id, first_date, last_date, \"Sending_period\") " +
                        $"VALUES (4, 2, '{dir}', 'energo@example.org', date_trunc('month', now()), 2, '2000-01-01', '2000-01-02', '{cron}'); " +
                        "INSERT INTO \"Tepl\".\"BDProperties\" (\"Name\", \"Value\") VALUES ('SMTP-from', 'asku@example.org'), ('SMTP-serverUrl', '127.0.0.1'), " +
                        $"('SMTP-serverPort', '{smtp.Port}'), ('SMTP-ssl', 'false'), ('TemplateReport', '{dir}')");

                    // Only Connect and Start are needed for the automatic reports; no LoadTasks
                    // call.
                    var starter = new Starter();
                    starter.SetStartConfig(new StringDictionary { { "-DBName", name } });
                    Assert.True(starter.Connect());
                    Assert.True(starter.Start());
                    // Waits up to 30 s for the first mail, then stops the engine before inspecting
                    // it.
                    for (int i = 0; i < 300 && smtp.Messages.Count == 0; i++)
                        Thread.Sleep(100);
                    starter.Stop();

                    // The rendered workbook is the mail's attachment (base64 lines of the message body).
                    string mail = smtp.Messages.First();
                    Assert.Contains("content-disposition: attachment", mail.ToLowerInvariant());
                    Assert.Contains("energo@example.org", mail);
                    // The single file the report wrote, base64-encoded, must appear in the mail
                    // body once its line breaks are removed.
                    Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(Directory.GetFiles(dir).Single())), mail.Replace("\r", "").Replace("\n", ""));
                }
            }
            finally
            {
                // Pooled connections to the report database are closed first, and WITH (FORCE)
                // ends any remaining sessions so the drop can go through.
                NpgsqlConnection.ClearAllPools();
                TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=postgres", $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
            }
        }

        [Fact]
        public void Tasks_DaysMaskOneTaskPerDay_PeriodDefault_SharedCurrentTask()
        {
            // days = 6: bits 1 and 2, one daily archive task for each; no period: 1000 ms
            engine.Sql("INSERT INTO \"Tepl\".\"Task_cnt\" (\"PRP_ID\", typ_task, days, hours, mask) VALUES (4, 3, 6, now() - interval '2 day', 0); " +
                "INSERT INTO \"Tepl\".\"Task_cnt\" (\"PRP_ID\", typ_task) VALUES (4, 1)");
            var reader = engine.Starter.DirectRead;
            // The task worker removes cancelled tasks under the reader's lock: holding it keeps the worker out
            // until the new tasks are loaded and started
            lock (reader)
                Assert.True(engine.Starter.task.LoadAllTask() && engine.Starter.task.StartAllTasks());
            // Only live tasks of point 4 count; cancelled ones may still be in the list.
            var tasks = reader.GetConfigConnectReadByPointID(4).GetAllTasks().Cast<ConfigConnectRead.TaskBase>().Where(t => !t.Canceled && t.Point.idPoint == 4).ToArray();
            // One daily archive task (ArchiveType 2) for each set bit, so two.
            Assert.Equal(2, tasks.OfType<ConfigConnectRead.TaskArhLacking>().Count(t => t.ArchiveType == 2));
            Assert.Equal(new[] { 1000 }, tasks.OfType<ConfigConnectRead.TaskCurrentPeriod>().Select(t => t.Period));

            // Two subscribers of one point and period share one reader task until the last one cancels
            var config = reader.GetConfigConnectReadByPointID(2);
            // Counts live current-value tasks with period 777 on point 2's connection.
            Func<int> shared = () => config.GetAllTasks().OfType<ConfigConnectRead.TaskCurrentPeriod>().Count(t => !t.Canceled && t.Period == 777);
            var handles = reader.AddReadCurrent(new ITaskIdent[] { new TaskIdent(2, "a"), new TaskIdent(2, "b") }, 777);
            Assert.Equal(1, shared());
            // After the first cancel the shared task stays for the other subscriber; the second
            // cancel removes it.
            handles[0].Cancel();
            Assert.Equal(1, shared());
            handles[1].Cancel();
            Assert.Equal(0, shared());
        }

        [Fact]
        public void ArchiveTask_RoundsTimeToItsPeriod_ParsesVirtualSumStart()
        {
            var config = engine.Starter.DirectRead.GetConfigConnectReadByPointID(1);
            // Builds a task of the given archive type at the given time and returns its RoundDate
            // of that time.
            Func<int, DateTime, DateTime> round = (type, time) => new ConfigConnectRead.CustomArchiveTask(config, new System.Collections.ArrayList(), new TaskIdent(1), time, type).RoundDate(time);
            var t = new DateTime(2024, 3, 15, 10, 47, 12);
            // Type 4 rounds down to the half hour: 10:47:12 becomes 10:30, and 35 minutes earlier,
            // 10:12:12, becomes 10:00.
            Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0), round(4, t));
            Assert.Equal(new DateTime(2024, 3, 15, 10, 0, 0), round(4, t.AddMinutes(-35)));
            // Type 1 rounds to the hour, type 2 to midnight, type 3 to the first of the month, and
            // type 0 leaves the time as it is.
            Assert.Equal(new DateTime(2024, 3, 15, 10, 0, 0), round(1, t));
            Assert.Equal(new DateTime(2024, 3, 15), round(2, t));
            Assert.Equal(new DateTime(2024, 3, 1), round(3, t));
            Assert.Equal(t, round(0, t));

            // A point without read info gets a task too; an answer not past the known position is
            // dropped when the owner is not an appended-archives task
            Assert.False(new ConfigConnectRead.CustomArchiveTask(config, new System.Collections.ArrayList(), new TaskIdent(999), t, 2).IsVirtualSum);
            new ConfigConnectRead.CustomArchiveTask(config, new System.Collections.ArrayList(), new TaskIdent(1, "client"), t, 2)
                .SendDat(new[] { new ParametrValue { Time = new DateTime(1999, 1, 1), Value = 1.0, Qualit = 0xC0 } });

            // Gives point 1's parameter a first sensor whose setting string starts with virtsum
            // and carries a start date.
            var parameter = engine.Starter.DirectRead.GetPointInfoByPointID(1).Node.ResourceParameter;
            parameter.FirstSen = new BDConfigTepl.Assessment.SensorNode();
            parameter.FirstSen.PropertySensor[BDConfigTepl.PropertysDevices.PropertyDevBase.enAdditionPropDev.SettingString] =
                new BDConfigTepl.PropertysDevices.PropertyDevBase(BDConfigTepl.PropertysDevices.PropertyDevBase.enAdditionPropDev.SettingString, "virtsum,2024-03-01");
            try
            {
                var task = new ConfigConnectRead.CustomArchiveTask(config, new System.Collections.ArrayList(), new TaskIdent(1), t, 2);
                // With that setting the task is a virtual sum and its start is the date after the
                // comma.
                Assert.True(task.IsVirtualSum);
                Assert.Equal(new DateTime(2024, 3, 1), task.StartVirtualSum);
            }
            finally
            {
                // The parameter belongs to the shared engine's configuration, so the sensor is
                // removed even when an assertion fails.
                parameter.FirstSen = null;
            }
        }

        [Fact]
        public void Contingency_PatternFires_WrittenWithComment()
        {
            // Waits for a contingency of point 3 from pattern 1, marked as an accident with
            // quality 192 and the comment text the script defines.
            Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"ArhivContingency\" WHERE prp_id = 3 AND ev_pat_id = 1 " +
                "AND \"Accident\" AND quality = 192 AND \"Comment\" = 'Насос остановлен'"));
        }
    }

    /// <summary>
    /// Checks Sheduler timing and the quality texts of Tasker without a database or a running
    /// engine.
    /// </summary>
    public class ReaderRulesTests
    {
        [Fact]
        public void Sheduler_WindowsAndPeriod()
        {
            // No window and no period: every call says it is time to read.
            Assert.True(new Sheduler(null, null).IsTimeForRead());

            // A period of "1": the first call right after construction is false, true after 1.1 s,
            // then false again at once.
            var periodic = new Sheduler(null, "1");
            Assert.False(periodic.IsTimeForRead());
            Thread.Sleep(1100);
            Assert.True(periodic.IsTimeForRead());
            Assert.False(periodic.IsTimeForRead());

            // A window covering the whole day is open now, reads once, and reads again only after
            // Reset_LastTimeRead.
            var open = new Sheduler("00:00-23:59:59", "");
            Assert.True(open.IsWindow());
            Assert.True(open.IsTimeForRead());
            // Read once a day in a window, again after a reset
            Assert.False(open.IsTimeForRead());
            open.Reset_LastTimeRead();
            Assert.True(open.IsTimeForRead());

            // Picks an hour range of the same form on the half of the day the clock is not in, so
            // the window is closed whatever the current hour.
            var closed = new Sheduler(DateTime.Now.Hour < 12 ? "2.22:00-23:00" : "2.00:00-01:00", "");
            Assert.False(closed.IsWindow());
            Assert.False(closed.IsTimeForRead());
        }

        [Fact]
        public void QualityDescriptions()
        {
            // Quality 192 has an empty text, listed codes have their own texts, and unlisted ones
            // get the generic text; 5 gets it with the number appended, 20000 without.
            Assert.Equal("", Tasker.GetQualityDescription(192));
            Assert.Equal("Ошибка чтения по точке. Канал связи", Tasker.GetQualityDescription(8));
            Assert.Equal("BAD: Нет связи", Tasker.GetQualityDescription(2097152));
            Assert.Equal("Без описания", Tasker.GetQualityDescription(20000));
            Assert.Equal("Без описания 5", Tasker.GetQualityDescription(5));
        }
    }
}
