/*
 * Runs the two USPD client kinds, the JSON-RPC UspdClient and the REST UspdClientV2, against a
 * UspdControllerStandIn HTTP server on a free loopback port. The constructor switches the thread
 * culture, picks the port and seeds two points with readings and a journal, all timed from one
 * fixed reference time. Dispose stops the server and puts the culture back. xUnit builds a fresh
 * instance for each test, so each test gets its own server and data. The tests cover login,
 * setting, reading and cancelling tasks, catalogue queries, REST jobs, and how error replies and
 * non-JSON bodies reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pulsar.JsonRpc.Implementation;
using Pulsar.USPD.Clients;
using Pulsar.USPD.ClientsV2;
using Pulsar.USPD.Exceptions;
using Pulsar.USPD.Input;
using Pulsar.USPD.Input.Types;
using Pulsar.USPD.Output.Types;
using Stubs;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Pulsar.JsonRpc/Pulsar.USPD: the USPD clients as ReaderTepl builds them, against the stand-in controller on 127.0.0.1.
    /// </summary>
    public class UspdClientsTests : IDisposable
    {
        /// <summary>
        /// Every seeded time is an offset from this value, so the assertions can compare exact
        /// DateTime values. The archive and journal windows run from one day before it up to it.
        /// </summary>
        private static readonly DateTime March5 = new DateTime(2024, 3, 5, 14, 7, 9);
        private readonly int port;
        private readonly UspdControllerStandIn uspd;
        /// <summary>
        /// Read when the field is initialised, before the constructor changes the culture, so
        /// Dispose can restore what the thread had before the test.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// Filled by the request and response hooks of every client that RpcClient makes;
        /// JsonRpc_Session looks in it for the Login call.
        /// </summary>
        private readonly List<string> log = new List<string>();

        public UspdClientsTests()
        {
            // The program runs in ru-RU (BelriniaApplication).
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            // Binding port 0 makes the OS choose a free port. The listener is then stopped so that
            // UspdControllerStandIn can bind that same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // JsonRpc_Session expects the login "OPER" to be accepted with these credentials.
            uspd = new UspdControllerStandIn(port) { Login = "oper", Password = "pw" };
            var place = new UspdControllerStandIn.Point { Name = "Котельная" };
            place.Properties["Serial"] = "1234";
            // Energy has one current value of 2.5 and three archived ones. The archive-1 entry one
            // hour back is inside the one-day window, but the one ten days back is not. The
            // archive-2 entry, "8", is read only by the REST Archive call.
            place.Parameters["Energy"] = new List<UspdControllerStandIn.Reading>
            {
                new UspdControllerStandIn.Reading { Time = March5, Value = "2.5", Quality = 1 },
                new UspdControllerStandIn.Reading { Time = March5.AddHours(-1), Value = "7", Archive = 1 },
                new UspdControllerStandIn.Reading { Time = March5.AddDays(-10), Value = "6", Archive = 1 },
                new UspdControllerStandIn.Reading { Time = March5.AddHours(-1), Value = "8", Archive = 2 },
            };
            // The REST test expects ValueConvert 11 from this int-typed value. Rest_Jobs later
            // writes 12.5 to it.
            place.Parameters["Power"] = new List<UspdControllerStandIn.Reading>
            {
                new UspdControllerStandIn.Reading { Time = March5, Value = "11", Type = "int" },
            };
            // Journal 1: only the first entry starts inside the one-day window, so both the RPC
            // journal task and REST Event expect that entry alone, with data {3, 0, 9}.
            place.Journals[1] = new List<UspdControllerStandIn.JournalEntry>
            {
                new UspdControllerStandIn.JournalEntry { Start = March5, End = March5.AddMinutes(1), Data = new byte[] { 3, 0, 9 } },
                new UspdControllerStandIn.JournalEntry { Start = March5.AddDays(-10), End = March5, Data = new byte[] { 1 } },
            };
            // This unnamed point holds one archive-1 reading two hours back. Its task, the third,
            // is expected to return "5".
            var other = new UspdControllerStandIn.Point();
            other.Parameters["Energy"] = new List<UspdControllerStandIn.Reading>
            {
                new UspdControllerStandIn.Reading { Time = March5.AddHours(-2), Value = "5", Archive = 1 },
            };
            uspd.Points["1/2/3"] = place;
            uspd.Points["1/2/4"] = other;
            // REST addresses devices by GUID.
            uspd.Points["6f1c"] = place;
        }

        public void Dispose()
        {
            // Rest_WrongPasswordExpiredTokenAndOffline already disposes the server partway
            // through, so there this is a second call.
            uspd.Dispose();
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// The path defaults to "/". NonJsonBodies passes "/api/v1/rpc" to reach an address that
        /// does not answer with JSON. Both hooks cast their event args to EvetArgsMetod and log its
        /// data.
        /// </summary>
        private UspdClient RpcClient(string path = "/")
        {
            var client = new HttpJsonRpcClient(new HttpClient(), "http://127.0.0.1:" + port + path);
            return new UspdClient(client)
            {
                log_request = (s, e) => log.Add(((EvetArgsMetod)e).data),
                log_response = (s, e) => log.Add(((EvetArgsMetod)e).data)
            };
        }

        /// <summary>
        /// Builds an hourly Energy archive task for the window from one day before March5 to
        /// March5. That window keeps the one-hour-old readings and drops the ten-day-old one.
        /// </summary>
        private static ReadArchivesValuesFromUspdParameters Archive(string address)
        {
            var p = new ReadArchivesValuesFromUspdParameters
            {
                Address = address, Lifetime = 3600, Period = 5, DateStart = March5.AddDays(-1), DateEnd = March5,
                ArchiveType = ArchiveType.Hourly
            };
            p["Energy"] = true;
            return p;
        }

        [Fact]
        public void JsonRpc_Session()
        {
            var client = RpcClient();
            // A wrong password gives false and leaves IsSession false, as the next line checks.
            Assert.False(client.CreateSession("oper", "wrong"));
            Assert.False(client.IsSession);

            Assert.True(client.CreateSession("OPER", "pw"));
            Assert.True(client.IsSession);
            Assert.True(client.CheckSession());
            Assert.Contains(log, l => l.Contains("\"method\":\"Login\""));
        }

        [Fact]
        public void JsonRpc_Tasks()
        {
            var client = RpcClient();
            client.CreateSession("oper", "pw");
            var current = new ReadCurrentValuesParameters { Address = "1/2/3", Lifetime = 3600, Period = 0 };
            current["Energy"] = true;
            // The results come back in the order the tasks were sent: current, archive on 1/2/3,
            // archive on 1/2/4. Each one must be Ok.
            var set = client.SetTasks(new BasicTaskParameters[] { current, Archive("1/2/3"), Archive("1/2/4") }).ToList();
            Assert.All(set, s => Assert.Equal(SetTaskStatus.Ok, s.Status));

            var journal = new ReadJournalValuesFromUspdParameters
            {
                Address = "1/2/3", Lifetime = 3600, DateStart = March5.AddDays(-1), Count = 500, Options = "Energy"
            };
            journal[1] = true;
            var setJournal = client.SetTasksEvent(new[] { journal }).Single();
            Assert.Equal(SetTaskStatus.Ok, setJournal.Status);

            // The ids keep that order, so got[0], got[1] and got[2] match those same three tasks.
            var ids = new TasksIdsParameters { Ids = set.Select(s => s.Id).ToList() };
            var got = client.GetTasks(new[] { ids }).ToList();
            var value = got[0].Values.Single();
            Assert.Equal("2.5", value.Value);
            Assert.Equal(March5, value.DateTime);
            // Only "7" is expected here. The ten-day-old archive-1 value is outside the window,
            // and the archive-2 "8" is not part of an hourly task.
            Assert.Equal(new[] { "7" }, got[1].Values.Select(v => v.Value));
            Assert.Equal(new[] { "5" }, got[2].Values.Select(v => v.Value));

            var events = client.GetTasksJournal(new[] { new TasksIdsParameters { Ids = new[] { setJournal.Id } } }).Single();
            var entry = events.Values.Single();
            Assert.Equal(March5, entry.TimeStart);
            Assert.Equal(new byte[] { 3, 0, 9 }, entry.Value);

            // One status comes back per cancelled id. After that, GetTasks on the same ids reports
            // TaskNotExists.
            Assert.Equal(new[] { CancelTaskStatus.Canceled, CancelTaskStatus.Canceled, CancelTaskStatus.Canceled },
                client.CancelTasks(new[] { ids }).ToArray());
            Assert.Equal(GetTaskStatus.TaskNotExists, client.GetTasks(new[] { ids }).First().Status);
        }

        [Fact]
        public void JsonRpc_Catalogue()
        {
            // The connection tree the server returns. The test reads its RS232Speed of 9600 back
            // through Rs232Speed.
            uspd.Connections = JToken.Parse("{\"Connection\":[{\"Interface\":1,\"ConnectionType\":2,\"Configuration\":[{\"ConnectConf\":1," +
                "\"RS232Speed\":9600,\"RS232StopBit\":1,\"RS232Parity\":0,\"TimeOutAfter\":50,\"TimeOutAnswer\":500,\"MaxRepeat\":3,\"DataBit\":8}]}]}");
            var client = RpcClient();
            client.CreateSession("oper", "pw");
            var ask = new PlaceParameters { Address = "1/2/3" };
            // Both flags are set so that the reply carries the Serial property and the resource
            // parameter names.
            ask[ParametersNames.SHOW_PROPERTIES] = true;
            ask[ParametersNames.SHOW_RESOURCE_PARAMETERS] = true;

            var place = client.GetPlaces(new[] { ask }).Single();
            Assert.Equal("Котельная", place.Name);
            Assert.Equal("1234", place.Properties.Single(p => p.Name == "Serial").Value);
            // The expected order, Energy then Power, is the order in which the constructor added
            // the parameters.
            Assert.Equal(new[] { "Energy", "Power" }, place.ResourceParameters.Select(r => r.Name));
            Assert.Equal(new[] { "Energy", "Power" }, client.GetResources(new[] { ask }).Select(r => r.Name));
            Assert.Equal(9600, client.GetConnections().Connections.Single().Configuration.Single().Rs232Speed);
        }

        [Fact]
        public void Rest_Jobs()
        {
            // The structure maps place 1/2/3's Energy resource and the device to GUID 6f1c. REST
            // calls use this GUID, which the constructor also registered as a point.
            uspd.Struct = "{\"address\":\"10\",\"places\":[{\"address\":\"1/2/3\",\"resources\":[{\"param\":\"Energy\",\"guid\":\"6f1c\",\"dev_param\":\"Energy\"}]}]," +
                "\"connections\":[{\"port\":1,\"configs\":[{\"speed\":9600,\"devices\":[{\"GUID\":\"6f1c\",\"address\":\"5\",\"device_type\":3}]}]}]}";
            var client = new UspdClientV2("http://127.0.0.1:" + port);
            Assert.True(client.CreateSession("oper", "pw"));

            var structure = client.GetStruct();
            Assert.Equal("6f1c", structure.Connections[0].Configs[0].Devices[0].Guid);

            // Values come back in the order of the names passed, so index 0 is Energy and index 1
            // is Power.
            var current = client.Current("6f1c", new[] { "Energy", "Power" });
            Assert.Equal(HttpStatusCode.OK, client.Status);
            Assert.Equal(2.5, current[0].ValueConvert);
            Assert.Equal(11, current[1].ValueConvert);
            Assert.Equal(March5, current[0].datetime);

            // The archive number is 2 here, so the expected value is the "8" entry, not the
            // archive-1 "7".
            var archive = client.Archive("6f1c", "Energy", 2, March5.AddDays(-1), March5);
            Assert.Equal("8", archive.result.Single().Value);

            var events = client.Event("6f1c", March5.AddDays(-1), 1);
            Assert.Equal(March5, events.result.Single().TimeStart);
            Assert.Equal(new byte[] { 3, 0, 9 }, events.result.Single().data);

            var written = client.SetCurrent("6f1c", "Power", 12.5);
            Assert.Equal(HttpStatusCode.OK, client.Status);
            Assert.Equal(12.5, written.ValueConvert);
            // A fresh Current read returns the written 12.5, so the write is kept on the server.
            Assert.Equal(12.5, client.Current("6f1c", new[] { "Power" }).Single().ValueConvert);
        }

        [Fact]
        public void Rest_WrongPasswordExpiredTokenAndOffline()
        {
            var client = new UspdClientV2("http://127.0.0.1:" + port);
            Assert.False(client.CreateSession("oper", "wrong"));
            Assert.Equal(HttpStatusCode.Unauthorized, client.Status);

            // With a zero lifetime, login still succeeds, but every later call made with that
            // session is refused.
            uspd.SessionLifetime = TimeSpan.Zero;
            Assert.True(client.CreateSession("oper", "pw"));
            Assert.Null(client.Current("6f1c", new[] { "Energy" }));
            Assert.Equal(HttpStatusCode.Unauthorized, client.Status);
            // GetStruct reports every refusal as BadRequest.
            Assert.Null(client.GetStruct());
            Assert.Equal(HttpStatusCode.BadRequest, client.Status);

            // Once the server is stopped, the failed connection gives a null result with status
            // NotFound.
            uspd.Dispose();
            Assert.Null(client.Archive("6f1c", "Energy", 2, March5.AddDays(-1), March5));
            Assert.Equal(HttpStatusCode.NotFound, client.Status);
        }

        [Fact]
        public void JsonRpc_ErrorResponses()
        {
            var rpc = new HttpJsonRpcClient(new HttpClient(), "http://127.0.0.1:" + port + "/");
            // Reboot is not served, so the error carries the reserved code -32601.
            var unknown = rpc.Method("Reboot").Execute<object>();
            Assert.True(unknown.HasErrors);
            Assert.Equal(-32601, unknown.Error.Code);
            Assert.Equal("Method not found", unknown.Error.Message);

            // Codes outside the reserved ones keep the code but not the server's message.
            var client = RpcClient();
            // This client never logged in, so the server refuses the call. The exception keeps
            // only the code -32000.
            var ex = Assert.Throws<RpcException>(() => client.SetTasks(new[] { Archive("1/2/3") }));
            Assert.Equal(-32000, ex.Code);
            Assert.Equal("Unknown server error", ex.Message);

            // The session has expired on arrival, so CheckSession reports false even though
            // CreateSession gave true.
            uspd.SessionLifetime = TimeSpan.Zero;
            Assert.True(client.CreateSession("oper", "pw"));
            Assert.False(client.CheckSession());
        }

        [Fact]
        public void NonJsonBodies()
        {
            // An HTTP error page is not an RPC error: the parser's exception leaves the client.
            Assert.Throws<JsonReaderException>(() => RpcClient("/api/v1/rpc").CreateSession("oper", "pw"));

            // REST: an answer that is not JSON gives no result and InternalServerError.
            uspd.Struct = "<html>maintenance</html>";
            // Login here goes through normally. Only the structure body is HTML, and GetStruct
            // turns it into null with InternalServerError.
            var client = new UspdClientV2("http://127.0.0.1:" + port);
            client.CreateSession("oper", "pw");
            Assert.Null(client.GetStruct());
            Assert.Equal(HttpStatusCode.InternalServerError, client.Status);
        }
    }
}
