/*
 * Integration tests that run the whole polling engine, Starter, against its own database and local
 * network servers. The fixture picks free ports, starts the Stubs servers, writes those ports into
 * ReaderConnections.sql, and then connects, starts and loads tasks in that order. Each test either
 * talks to a port the engine listens on, or polls the database or a task's LastParamValue until
 * the engine has stored a value or an error quality. Factory_BuildsReaderClassPerConnectType
 * builds readers directly through DirectReador, without the running engine.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BDConfigTepl;
using ReaderTepl;
using SerialTepl;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// The polling engine as IASKUE_lite starts it, on an own database made from tepl.sql and
    /// tests/ReaderConnections.sql: listening servers of the other connection kinds, and clients of
    /// the serial device server stand-in on 127.0.0.1 (their devices answer without exchange).
    /// </summary>
    public sealed class ReaderConnectionsFixture : IDisposable
    {
        /// <summary>
        /// The fixture owns its TeplDatabaseFixture, so the database exists before the engine
        /// starts and is dropped only after it stops.
        /// </summary>
        public readonly TeplDatabaseFixture Db = new TeplDatabaseFixture();
        public readonly Starter Starter;
        /// <summary>
        /// Ports for the engine's listeners and for the Stubs servers, picked once when the fixture
        /// is built. Each key matches a "{KEY}" placeholder in ReaderConnections.sql.
        /// </summary>
        public readonly Dictionary<string, int> Ports = new[] { "UDP_PORT", "NS2_PORT", "HOOK_PORT", "TCPS_PORT", "HTTP_PORT", "USPD_PORT", "CHIRP_PORT", "HTTP2_PORT", "RADIO_PORT" }
            .ToDictionary(p => p, p => ReaderEngineFixture.FreePort());
        private readonly Stubs.SerialServerStandIn stand = new Stubs.SerialServerStandIn();
        private readonly Stubs.UspdControllerStandIn uspd;
        public readonly Stubs.ChirpStackStandIn ChirpStack;
        public readonly Stubs.LoraOrionStandIn Lora = new Stubs.LoraOrionStandIn { AppId = "7" };

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "connections_" + Guid.NewGuid().ToString("N"));

        public ReaderConnectionsFixture()
        {
            Directory.CreateDirectory(Dir);
            // Set before any Starter is created, so engine settings go into the temporary folder
            // that Dispose deletes.
            Starter.settingsLocation = Dir;
            // These two servers chose their own ports, so their entries are added after
            // construction.
            Ports["STAND_PORT"] = stand.Port;
            Ports["WS_PORT"] = Lora.Port;
            ChirpStack = new Stubs.ChirpStackStandIn(Ports["CHIRP_PORT"]) { Password = "pw" };
            ChirpStack.Applications["pulsar"] = 3;
            // The network server knows one application with id 3, holding one device whose EUI
            // maps to a factory number. The radio-link test relies on this data.
            ChirpStack.Devices[3] = new Dictionary<string, string> { { "0004A30B001C0530", "123456" } };
            Lora.Messages["70B3D5"] = new List<Stubs.LoraOrionStandIn.Message>
                { new Stubs.LoraOrionStandIn.Message { MType = 4, Data = "0001E2400A0C", Time = DateTime.Now.AddHours(-1) } };
            uspd = new Stubs.UspdControllerStandIn(Ports["USPD_PORT"]) { Login = "oper", Password = "pw" };
            // Aggregate replaces each "{KEY}" in the script with its port in turn before the
            // script runs, e.g. "{UDP_PORT}" becomes the chosen UDP port number.
            Sql(Ports.Aggregate(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReaderConnections.sql")),
                (s, p) => s.Replace("{" + p.Key + "}", p.Value.ToString())));

            // The steps must run in this order: configure the database name, connect, start, then
            // load tasks. A failed assertion here fails every test in the class.
            Starter = new Starter();
            Starter.SetStartConfig(new StringDictionary { { "-DBName", Db.Name } });
            Assert.True(Starter.Connect());
            Assert.True(Starter.Start());
            Starter.LoadTasks();
        }

        public void Sql(string sql) => TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + Db.Name, sql);

        /// <summary>
        /// Waits up to 30 s for the query to give a non-zero count
        /// </summary>
        public bool WaitFor(string countSql)
        {
            // 300 tries × 100 ms gives the 30 s. The sleep sits in the loop's iterator, so it runs
            // only after a zero count.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
                if (Convert.ToInt64(TeplDatabaseFixture.Scalar(TeplDatabaseFixture.Server + "Database=" + Db.Name, countSql)) > 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Takes the first task of the point's configuration whose Point.idPoint equals point;
        /// First throws if there is none.
        /// </summary>
        public ConfigConnectRead.TaskBase Task(int point) =>
            Starter.DirectRead.GetConfigConnectReadByPointID(point).GetAllTasks().Cast<ConfigConnectRead.TaskBase>().First(t => t.Point.idPoint == point);

        public void Dispose()
        {
            // The engine stops first, so no reader is still using the servers or the database
            // while they are disposed.
            Starter.Stop();
            stand.Dispose();
            uspd.Dispose();
            Lora.Dispose();
            ChirpStack.Dispose();
            Db.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Runs alone: the engine's settings folder (Starter.settingsLocation) is shared by all starters
    /// </summary>
    [CollectionDefinition("Reader connections", DisableParallelization = true)]
    public class ReaderConnectionsCollection { }

    [Collection("Reader connections")]
    public class ReaderConnectionsTests : IClassFixture<ReaderConnectionsFixture>
    {
        private readonly ReaderConnectionsFixture engine;

        public ReaderConnectionsTests(ReaderConnectionsFixture engine) { this.engine = engine; }

        /// <summary>
        /// A row with typ_arh 0 for the point shows that the engine polled it and stored a current
        /// value.
        /// </summary>
        private bool CurrentStored(int point) =>
            engine.WaitFor($"SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = {point} AND typ_arh = 0");

        [Fact]
        public void PulsarUdpServer_ListensOnItsPort()
        {
            // A datagram to a port nobody holds comes back as "refused"; the receiver takes it (the Pulsar packet protocol is not in the code)
            using (var udp = new UdpClient())
            {
                udp.Connect(IPAddress.Loopback, engine.Ports["UDP_PORT"]);
                udp.Client.ReceiveTimeout = 500;
                udp.Send(new byte[] { 0, 0, 0, 0x15, 1, 2 }, 6);
                var remote = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(SocketError.TimedOut, Assert.Throws<SocketException>(() => udp.Receive(ref remote)).SocketErrorCode);
            }
        }

        [Fact]
        public void PulsarNs2Server_BrokenClientGivesNoConnectionQuality()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, engine.Ports["NS2_PORT"]);
                client.GetStream().Write(new byte[] { 0, 0, 0, 0x15, 1, 2 }, 0, 6);
                Thread.Sleep(500);
                // Linger enabled with a zero timeout makes Close reset the connection instead of
                // shutting it down normally, so the server sees a broken client. The task for
                // point 2 then gets up to 10 s to record NOTCONNECTSERVER.
                client.Client.LingerState = new LingerOption(true, 0);
                client.Client.Close();
            }
            for (int i = 0; i < 100 && engine.Task(2).LastParamValue == null; i++)
                Thread.Sleep(100);
            Assert.Equal((int)DeviceWork.Gui.ErrorTable.ERRORS.NOTCONNECTSERVER, engine.Task(2).LastParamValue.Qualit);
        }

        [Fact]
        public void TvHook_ClientWithItsIdIsPolled()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, engine.Ports["HOOK_PORT"]);
                // The client sends its id "HOOK1" plus a terminating zero byte, 6 bytes in all.
                // The engine must match this id to point 3 and poll it.
                client.GetStream().Write(Encoding.ASCII.GetBytes("HOOK1\0"), 0, 6);
                Assert.True(CurrentStored(3));
            }
        }

        [Fact]
        public void TcpServerMode_ConnectedDeviceIsPolled()
        {
            using (var client = new TcpClient())
            {
                // Connecting is all the test does. The client stays open inside the using block
                // until a current value for point 4 is stored.
                client.Connect(IPAddress.Loopback, engine.Ports["TCPS_PORT"]);
                Assert.True(CurrentStored(4));
            }
        }

        /// <summary>
        /// Test-connection frame: factory number 123456 (big-endian), byte 4 = 10, work time at 6, CRC-16/MODBUS at the end
        /// </summary>
        private static byte[] TestFrame(ulong workTime)
        {
            // The frame is 18 bytes. BitConverter writes the 8-byte work time at offset 6 in
            // machine byte order. The checksum covers the first 16 bytes and fills the last two.
            var frame = new byte[18];
            frame[1] = 0x01; frame[2] = 0xE2; frame[3] = 0x40; frame[4] = 10;
            BitConverter.GetBytes(workTime).CopyTo(frame, 6);
            PulsarWork.PulsarM2.Checksum(frame, 16).CopyTo(frame, 16);
            return frame;
        }

        [Fact]
        public void RadioLinkHttpUplink_TestFrameGivesWorkTime()
        {
            // Port 22 of a ChirpStack uplink
            Func<ulong, bool> uplink = work =>
            {
                // Posting is retried for up to 10 s, because the HTTP listener may not be up yet;
                // each failed try throws a WebException that is ignored. Success means a stored
                // value equal to the work time, so 4321 and 4322 separate the runs before and
                // after the pause.
                string body = "{\"fPort\": 22, \"BufferData\": \"" + Convert.ToBase64String(TestFrame(work)) + "\"}";
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                    try
                    {
                        using (var http = new WebClient())
                        {
                            http.Headers[HttpRequestHeader.ContentType] = "application/json";
                            http.UploadString($"http://127.0.0.1:{engine.Ports["HTTP_PORT"]}/api/uplink", body);
                            break;
                        }
                    }
                    catch (WebException) { }
                return engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 5 AND typ_arh = 0 AND \"DataValue\" = " + work);
            };
            Assert.True(uplink(4321));

            // Paused, the reader lets the port go; resumed, it listens again
            var reader = engine.Starter.DirectRead;
            var radio = reader.GetConnectReadByConnectNode((ConnectNode)reader.GetConfigConnectReadByPointID(5).ConnectConfNode.ParentNode);
            // released is checked while paused but asserted only after start, so the reader is
            // restarted even when the port was not freed.
            radio.Pause();
            bool released = new SerialHttpLora().IsPortAvailable(engine.Ports["HTTP_PORT"]);
            Assert.True(radio.start());
            Assert.True(released);
            Assert.True(uplink(4322));
        }

        [Fact]
        public void RadioLinkTcpClient_NoChirpStackSettings_ModemFrameGivesWorkTime()
        {
            // The reader connects to the modem; the ChirpStack check without an address finds no link and polling goes on
            var modem = new TcpListener(IPAddress.Loopback, engine.Ports["RADIO_PORT"]);
            // The test plays the modem: it listens on RADIO_PORT and gives the engine up to 30 s
            // to connect.
            modem.Start();
            try
            {
                for (int i = 0; i < 300 && !modem.Pending(); i++)
                    Thread.Sleep(100);
                using (var client = modem.AcceptTcpClient())
                {
                    client.GetStream().Write(TestFrame(8765), 0, 18);
                    Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"DataArchiveTable\" WHERE prp_id = 19 AND typ_arh = 0 AND \"DataValue\" = 8765"));
                }
            }
            finally
            {
                modem.Stop();
            }
        }

        [Fact]
        public void PulsarModem4k_ModemSetupFailsWithoutItsProtocol()
        {
            // The link comes up, the modem (model 228) cannot be set up: the object's reads fail
            for (int i = 0; i < 300 && engine.Task(8).LastParamValue == null; i++)
                Thread.Sleep(100);
            Assert.Equal(8, engine.Task(8).LastParamValue.Qualit);
        }

        [Fact]
        public void LoraOrion_ArchiveRequestedOverWebSocket_MarkerStopsAtMissingFormat()
        {
            // The radio marker format is not in the code: the archive gets quality 4 (the server's answer is decoded up to the marker)
            Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"ArhivErrors\" e JOIN \"Tepl\".\"Task_cnt\" t USING (\"Task_id\") WHERE t.\"PRP_ID\" = 13 AND e.quality = 4"));
            // The lock is held while the assertion walks the request list.
            lock (engine.Lora.Requests)
                Assert.Contains(engine.Lora.Requests, r => (string)r["cmd"] == "get_data_req" && (string)r["devEui"] == "70B3D5" && (string)r["appId"] == "7");
        }

        [Fact]
        public void RadioLinkChirpStack_QueuesConfigFrameForDeviceOfApplication_RefusedLoginIsNoLink()
        {
            // The periodic check finds the device by its factory number and queues the 12-byte frame once
            for (int i = 0; i < 300 && !engine.ChirpStack.Queues.ContainsKey("0004A30B001C0530"); i++)
                Thread.Sleep(100);
            // The assertion expects exactly one queued item, so a frame queued twice fails the
            // test.
            lock (engine.ChirpStack.Queues)
                Assert.Equal(new[] { "AAAAAAoMjAEBABps" }, engine.ChirpStack.Queues["0004A30B001C0530"]);
            // With a refused login the device's task gets "no link"
            for (int i = 0; i < 100 && engine.Task(18).LastParamValue == null; i++)
                Thread.Sleep(100);
            Assert.Equal(8, engine.Task(18).LastParamValue.Qualit);
        }

        [Fact]
        public void OpcUa_ConnectsToServer_HistoryReadFailsWithoutStack()
        {
            // Passes once an archive error with quality 24 exists for point 14's task.
            Assert.True(engine.WaitFor("SELECT count(*) FROM \"Tepl\".\"ArhivErrors\" e JOIN \"Tepl\".\"Task_cnt\" t USING (\"Task_id\") WHERE t.\"PRP_ID\" = 14 AND e.quality = 24"));
        }

        [Fact]
        public void Container_OccupiesObjectsOfItsPlaceConnections()
        {
            // One virtual task on the TCP object of its place, none on the other place's objects
            var config = engine.Starter.DirectRead.GetConfigConnectReadByPointID(17);
            // Point 17 gets up to 10 s to show a virtual task. Point 6, which belongs to the other
            // place, must have none.
            for (int i = 0; i < 100 && config.CountVirtual == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(1, config.CountVirtual);
            Assert.Equal(0, engine.Starter.DirectRead.GetConfigConnectReadByPointID(6).CountVirtual);
        }

        [Theory]
        [InlineData(6)] // Moxa
        [InlineData(7)] // Mind
        [InlineData(9)] // UDP
        [InlineData(10)] // TFTP Vzliot
        public void Client_ConnectsToStandInAndPolls(int point)
        {
            // Each point must end up with a stored current value within the 30 s WaitFor limit.
            Assert.True(CurrentStored(point));
        }

        [Fact]
        public void Factory_BuildsReaderClassPerConnectType()
        {
            // Reader class and the link settings class the configuration tree gives each kind (others: TCPInfo)
            var expected = new Dictionary<ConnectType.enTypeConnect, (Type, object)>
            {
                { ConnectType.enTypeConnect.RS, (typeof(RSConnectRead), new RS232Info()) },
                { ConnectType.enTypeConnect.BACNET_IP, (typeof(BacNetConnectRead), new BacNetUDPInfo()) },
                { ConnectType.enTypeConnect.TCP, (typeof(TCPConnectRead), null) },
                { ConnectType.enTypeConnect.GSM, (typeof(GSMConnectRead), new GSMInfo()) },
                { ConnectType.enTypeConnect.TcpMoxaConnect, (typeof(TCPMoxaConnectRead), new TCPInfoMoxa()) },
                { ConnectType.enTypeConnect.TcpPulsarConnect, (null, null) },
                { ConnectType.enTypeConnect.MindServer, (typeof(TCPMindConnectRead), new MindInfo()) },
                { ConnectType.enTypeConnect.CSD_MIND_Connect, (typeof(MindCSDConnectRead), new MindCSDInfo()) },
                { ConnectType.enTypeConnect.OPC_UA, (typeof(OPCUAConnectRead), new OPCUAInfo()) },
                { ConnectType.enTypeConnect.ContainerConnect, (typeof(ContainerConnectRead), null) },
                { ConnectType.enTypeConnect.PULSAR_SERVER, (typeof(PulsarServerConnectRead), new PulsarServerInfo()) },
                { ConnectType.enTypeConnect.PULSAR_NS2_SERVER, (typeof(PulsarTCPServerNSConnectRead), new PulsarTCPServerNSInfo()) },
                { ConnectType.enTypeConnect.UDP_CONNECT, (typeof(UDPConnectRead), null) },
                { ConnectType.enTypeConnect.TFTP_VZLIOT, (typeof(TFTPVzliotConnectRead), null) },
                { ConnectType.enTypeConnect.TvHook, (typeof(TCPServerIDConnectRead), new TCPServerIDInfo()) },
                { ConnectType.enTypeConnect.modemPool, (typeof(ModemPoolConnectRead), new GSMInfo()) },
                { ConnectType.enTypeConnect.RadioModemPulsar, (typeof(RadioModemPulsarConnectRead), new RadioModemPulsarInfo()) },
                { ConnectType.enTypeConnect.TCP_Pulsar_Modem_4k, (typeof(TCPPulsarModem4kConnectRead), null) },
                { ConnectType.enTypeConnect.RADIUSB, (typeof(RadioUSBConnectRead), new RadioUSBInfo()) },
                { ConnectType.enTypeConnect.RadioModemLink, (typeof(RadioLinkConnectRead), new RadioLinkInfo()) },
                { ConnectType.enTypeConnect.LoraOrion, (typeof(LoraOrionConnectRead), new LoraOrionInfo()) },
                { ConnectType.enTypeConnect.Teleofis, (typeof(TeleofisConnectRead), null) },
            };
            // The expected map must hold exactly as many entries as the enum has values, so adding
            // a connect type without an entry here fails the test.
            Assert.Equal(Enum.GetValues(typeof(ConnectType.enTypeConnect)).Length, expected.Count);

            var reader = new DirectReador();
            // register builds a ConnectNode whose PlaceID is the enum value, with one config child
            // holding info, or a TCPInfo when info is null. It adds the node under parent and
            // registers it with the reader.
            Func<ConnectsNode, ConnectType.enTypeConnect, object, ConnectRead> register = (parent, type, info) =>
            {
                var connect = new ConnectNode { TypeConnect = type, PlaceID = (int)type };
                connect.AddChild(new ConnectConfigNode { ObjectConnectConfig = info ?? new TCPInfo() });
                parent.AddChild(connect);
                return reader.RegisterConnect(connect, true);
            };
            var place = new ConnectsNode(null, null);
            foreach (var pair in expected)
                Assert.Equal(pair.Value.Item1, register(place, pair.Key, pair.Value.Item2)?.GetType());

            // USPD parents: the binary protocol only with AutoLoad and a priority address, the REST one always
            var uspd = new USPDNode { AutoLoad = true, PriorityIP = new IPEndPoint(IPAddress.Loopback, 1) };
            Assert.IsType<UspdConnectRead>(register(uspd, ConnectType.enTypeConnect.TCP, null));
            // Without AutoLoad and a priority address, a USPD parent falls back to the plain TCP
            // reader.
            Assert.IsType<TCPConnectRead>(register(new USPDNode(), ConnectType.enTypeConnect.TCP, null));
            var uspd2 = new USPDNode2();
            Assert.IsType<ConnectReadUspd2_v2>(register(uspd2, ConnectType.enTypeConnect.RS, new RS232Info()));

            // Unregistering the REST USPD's connection stops it and drops it from the reader
            Assert.IsType<ConnectReadUspd2_v2>(reader.UnregisterConnect(uspd2[0], true));
            Assert.Empty(reader.Uspd2Reads);
        }
    }
}
