/*
 * Checks the SerialTepl transports and the DeviceWork drivers against local peers on the loopback
 * address. Most transport tests bind a listener or UDP socket to port 0 so the OS picks a free
 * port. A peer thread then answers, the client under test runs Connect, SendArray and Close, and
 * the test joins the peer before stopping the listener. FindE is the callback each transport calls
 * on the text received so far: 0 means complete, 1 means keep waiting, and 2 ends the wait as a
 * checksum error and triggers a retry. Other tests cover the BACnet driver, the ConfigConnect
 * editor, DeviceStructList files and the DeviceInitializer model-code factory.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.BACnet;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using DeviceTools;
using DeviceWork;
using DeviceWork.DeviceStructure;
using DeviceWork.Drivers.BacNet;
using ReaderTepl;
using SerialTepl;
using SerialTepl.ConfigConnect;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Transports (SerialTepl), the device layer (DeviceWork, DeviceTools, nDeviceCPPExtract) and the jobs built on them, against
    /// stand-in peers on 127.0.0.1.
    /// </summary>
    public class SerialDeviceTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS choose a port; after Stop the port is only known to be
        /// unused at that moment. Callers use it where the code under test binds the port itself,
        /// or where nothing must listen on it.
        /// </summary>
        private static int FreeTcpPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // A reply is complete once it ends with a line feed.
        private static int LineEnd(string request, string reply) => reply.EndsWith("\n") ? 0 : 1;

        /// <summary>Stand-in meter: answers each request line with "ANS:" + the line.</summary>
        private static void AnswerLines(Stream s, int count)
        {
            // Each request is taken as one Read of at most 256 bytes and echoed with an "ANS:"
            // prefix. A request split across reads would be answered in parts.
            var buf = new byte[256];
            for (int i = 0; i < count; i++)
            {
                int n = s.Read(buf, 0, buf.Length);
                var answer = Encoding.ASCII.GetBytes("ANS:" + Encoding.ASCII.GetString(buf, 0, n));
                s.Write(answer, 0, answer.Length);
            }
        }

        [Fact]
        public void TcpClient_RequestReply()
        {
            // Port 0 plus LocalEndpoint gives the port the OS chose.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The peer accepts one connection, answers one request and disposes the socket.
            var peer = new Thread(() => { using (var c = listener.AcceptTcpClient()) AnswerLines(c.GetStream(), 1); });
            peer.Start();

            var client = new SerialTCPClient { History = new EventsHistory(10), FindE = LineEnd };
            Assert.True(client.Connect(new TCPInfo("127.0.0.1", port, false)));
            var reply = client.SendArray(Encoding.ASCII.GetBytes("PING\n"));
            Assert.Equal("ANS:PING\n", Encoding.ASCII.GetString(reply));
            client.Close();
            // Join first so the peer has finished with its socket before the listener stops.
            peer.Join();
            listener.Stop();
        }

        [Fact]
        public void MoxaClient_SetsUpConverterThenExchanges()
        {
            // Command port: 9-byte answer to 0x2C, "<op>OK" to the other commands.
            var cmd = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            cmd.Start();
            data.Start();
            var cmdPeer = new Thread(() =>
            {
                using (var c = cmd.AcceptTcpClient())
                {
                    var s = c.GetStream();
                    var buf = new byte[256];
                    int n;
                    while ((n = s.Read(buf, 0, buf.Length)) > 0)
                    {
                        // The peer answers opcode 0x2C with nine zero bytes and echoes any other
                        // first byte with "OK"; no reply depends on the rest of the command.
                        var answer = buf[0] == 0x2C ? new byte[9] : new byte[] { buf[0], (byte)'O', (byte)'K' };
                        s.Write(answer, 0, answer.Length);
                    }
                }
            });
            // The data port gets one line and one answer, after the converter setup on the command
            // port.
            var dataPeer = new Thread(() => { using (var c = data.AcceptTcpClient()) AnswerLines(c.GetStream(), 1); });
            cmdPeer.Start();
            dataPeer.Start();

            // The data port comes before the command port in the constructor arguments.
            var info = new TCPInfoMoxa(9600, "1", EParity.None, 8, "127.0.0.1", ((IPEndPoint)data.LocalEndpoint).Port,
                ((IPEndPoint)cmd.LocalEndpoint).Port, false);
            var moxa = new SerialTCPClientMoxa { History = new EventsHistory(10) };
            Assert.True(moxa.Connect(info));
            // FindE is set only after Connect, so the command-port exchange runs without it.
            moxa.FindE = LineEnd;
            Assert.Equal("ANS:M\n", Encoding.ASCII.GetString(moxa.SendArray(Encoding.ASCII.GetBytes("M\n"))));
            moxa.Close();
            dataPeer.Join();
            // cmdPeer is not joined; its loop ends when Read returns 0 after the command
            // connection closes.
            cmd.Stop();
            data.Stop();
        }

        [Fact]
        public void MindClient_LinkLost_ReconnectsWithTranzitOn()
        {
            // The module answers the channel command with OK; the first link is reset after the request.
            // The request that finds the link lost gives null, the reconnect budget is spent, and a
            // later one connects again with the channel command and is answered.
            var module = new TcpListener(IPAddress.Loopback, 0);
            module.Start();
            var peer = new Thread(() =>
            {
                // Two links: on the first, the peer reads the channel command and a request and
                // then resets; on the second, it answers the command and one request.
                for (int link = 0; link < 2; link++)
                    using (var c = module.AcceptTcpClient())
                    {
                        var s = c.GetStream();
                        var buf = new byte[256];
                        s.Read(buf, 0, buf.Length);
                        s.Write(Encoding.ASCII.GetBytes("OK"), 0, 2);
                        if (link == 1)
                            AnswerLines(s, 1);
                        else
                        {
                            s.Read(buf, 0, buf.Length);
                            // Linger with zero timeout makes disposal send a reset instead of a
                            // normal close, so the client sees the link as lost.
                            c.Client.LingerState = new LingerOption(true, 0);
                        }
                    }
            });
            peer.Start();
            // A 500 ms AfteTime bounds each wait, so the failing attempts end quickly.
            var client = new SerialTCPMindClient { History = new EventsHistory(10), FindE = LineEnd, AfteTime = 500 };
            Assert.True(client.Connect(new MindInfo { IPEnd = (IPEndPoint)module.LocalEndpoint }));
            byte[] reply = null;
            // Up to three sends: the one that meets the reset link and those used up by the
            // reconnect budget give null, and a later one is answered.
            for (int i = 0; i < 3 && reply == null; i++)
                reply = client.SendArray(Encoding.ASCII.GetBytes("PING\n"));
            Assert.Equal("ANS:PING\n", Encoding.ASCII.GetString(reply));
            peer.Join();
            module.Stop();
        }

        [Fact]
        public void TcpServer_MeterDialsIn_RequestReply()
        {
            // The server binds the port itself, so the port is chosen in advance.
            int port = FreeTcpPort();
            var server = new SerialTCPServer { History = new EventsHistory(10), FindE = LineEnd };
            // The third TCPInfo argument is true for the server and false for every client in this
            // file.
            server.Connect(new TCPInfo("127.0.0.1", port, true));
            using (var meter = new TcpClient())
            {
                meter.Connect(IPAddress.Loopback, port);
                var peer = new Thread(() => AnswerLines(meter.GetStream(), 1));
                peer.Start();
                // Polls up to 50 × 20 ms = 1 s for the server to accept the dialing-in connection
                // before sending.
                for (int i = 0; i < 50 && !server.Connected; i++) Thread.Sleep(20);
                var reply = server.SendArray(Encoding.ASCII.GetBytes("REQ\n"));
                Assert.Equal("ANS:REQ\n", Encoding.ASCII.GetString(reply));
                peer.Join();
            }
            // Shutdown, not Close, stops the server.
            server.Shutdown();
        }

        [Fact]
        public void Udp_RequestReply()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var t = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // Receive fills from with the sender's address, so the answer goes back to the
                    // SerialUDP socket.
                    var rq = peer.Receive(ref from);
                    var answer = Encoding.ASCII.GetBytes("ANS:" + Encoding.ASCII.GetString(rq));
                    peer.Send(answer, answer.Length, from);
                });
                t.Start();
                var udp = new SerialUDP { History = new EventsHistory(10), FindE = LineEnd };
                Assert.True(udp.Connect(new TCPInfo("127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port, false)));
                Assert.Equal("ANS:U\n", Encoding.ASCII.GetString(udp.SendArray(Encoding.ASCII.GetBytes("U\n"))));
                udp.Close();
                t.Join();
            }
        }

        [Fact]
        public void BacNetDevice_ReadsPresentValues()
        {
            int port;
            // Binding and disposing a UDP socket finds a free port for the device to use.
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)u.Client.LocalEndPoint).Port;
            // Static setting: discovery broadcasts then go to loopback, where the device listens;
            // it stays set for later tests.
            BacnetIpUdpProtocolTransport.BroadcastAddress = IPAddress.Loopback;
            using (var device = new Stubs.BacnetStandInDevice(1234, new IPEndPoint(IPAddress.Loopback, port)))
            {
                // Present values are keyed by object type and instance; the binary input holds an
                // enumerated 1.
                device.PresentValues[new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_INPUT, 5)] = new BacnetValue(21.5f);
                device.PresentValues[new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_INPUT, 1)] = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, 1u);
                var bacnet = new BacNetUDP { AfteTime = 300 };
                Assert.True(bacnet.Connect(new BacNetUDPInfo { IpАdr = "127.0.0.1", port = port }));
                // Model code 457 gives a BacNetDevice; the port is assigned again on the driver
                // explicitly.
                var driver = DeviceInitializer.Init(457, bacnet);
                Assert.IsType<BacNetDevice>(driver);
                driver.ComPort = bacnet;

                // NameP1 is the device instance and NameP2 is the object as TYPE:instance.
                var pvs = new[]
                {
                    new ParamVal { NameP1 = "1234", NameP2 = "OBJECT_ANALOG_INPUT:5" },
                    new ParamVal { NameP1 = "1234", NameP2 = "OBJECT_BINARY_INPUT:1" },
                };
                driver.GetCurrPars(pvs);
                // Values come back as strings: the float 21.5 as "21.5" and the enumerated 1 as
                // "1".
                Assert.Equal(new object[] { "21.5", "1" }, pvs.Select(p => p.val.Value));
                Assert.All(pvs, p => Assert.Equal(0xC0, p.val.Qualit));

                // A device name that is not a number gets quality 0x4, the same as an unknown
                // object.
                var bad = new[] { new ParamVal { NameP1 = "dev-1234", NameP2 = "OBJECT_ANALOG_INPUT:5" } };
                driver.GetCurrPars(bad);
                Assert.Equal(0x4, bad[0].val.Qualit);
                bacnet.Close();
            }
        }

        [Fact]
        public void BacNetQualities_UnknownDeviceEmpty_UnknownObjectError()
        {
            int port;
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)u.Client.LocalEndPoint).Port;
            BacnetIpUdpProtocolTransport.BroadcastAddress = IPAddress.Loopback;
            using (var device = new Stubs.BacnetStandInDevice(77, new IPEndPoint(IPAddress.Loopback, port)))
            {
                var bacnet = new BacNetUDP { AfteTime = 300 };
                Assert.True(bacnet.Connect(new BacNetUDPInfo { IpАdr = "", port = port }));
                // Built directly rather than through DeviceInitializer.
                var driver = new BacNetDevice { ComPort = bacnet };
                // A device that never answered Who-Is: empty strings, quality 0x0C.
                var other = new[] { new ParamVal { NameP1 = "78", NameP2 = "OBJECT_ANALOG_INPUT:1" } };
                driver.GetCurrPars(other);
                Assert.Equal(0x0C, other[0].val.Qualit);
                // An object the device does not have: error tag, quality 0x4.
                var missing = new[] { new ParamVal { NameP1 = "77", NameP2 = "OBJECT_ANALOG_INPUT:9" } };
                driver.GetCurrPars(missing);
                Assert.Equal(0x4, missing[0].val.Qualit);
                bacnet.Close();
            }
        }

        [Fact]
        public void ConnectionEditor_ConnectDisconnect_SaveLoad()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var cfg = new ConfigConnect();
            // The event is set from the ConnectEvent callback; the test waits on it for up to 5 s
            // before checking Connected.
            var events = new AutoResetEvent(false);
            cfg.ConnectEvent = (s, e) => events.Set();
            // Setting TypeConnect replaces ConnectInfo with the matching type, hence the cast on
            // the next line.
            cfg.TypeConnect = EnTypeConnect.TCPClient;
            var tcp = (TCPInfo)cfg.ConnectInfo;
            tcp.IPAdr = "127.0.0.1";
            tcp.nPort = ((IPEndPoint)listener.LocalEndpoint).Port;

            // The grid's view of the editor: localized names from the shipped resources.
            string grid = cfg.ToString();
            Assert.Contains("Тип подключения = TCPClient", grid);
            Assert.Contains("IP адрес = 127.0.0.1", grid);

            cfg.Connect();
            Assert.True(events.WaitOne(5000));
            Assert.True(cfg.ConnectSerial.Connected);
            cfg.Disconnect();
            Assert.False(cfg.ConnectSerial.Connected);
            listener.Stop();

            cfg.TypeConnect = EnTypeConnect.GSM;
            ((GSMInfo)cfg.ConnectInfo).Tel_Number = "+79001234567";
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Connect"));
            // GSM and TCP settings are saved into one element.
            cfg.SaveSettings(doc.DocumentElement);

            var loaded = new ConfigConnect();
            loaded.LoadSettings(doc.DocumentElement);
            // After LoadSettings, switching the type brings back that type's saved settings: first
            // the GSM number, then the TCP port.
            loaded.TypeConnect = EnTypeConnect.GSM;
            Assert.Equal("+79001234567", ((GSMInfo)loaded.ConnectInfo).Tel_Number);
            loaded.TypeConnect = EnTypeConnect.TCPClient;
            Assert.Equal(tcp.nPort, ((TCPInfo)loaded.ConnectInfo).nPort);
        }

        [Fact]
        public void DeviceStructList_PlainAndEncryptedRoundTrip()
        {
            var list = new DeviceStructList();
            var dev = new DeviceStruct("Пульсар", "счётчик", null, 1);
            // AddGroup returns the group, so the parameter is added to it directly.
            dev.AddGroup("Текущие", "").AddParametr("Энергия", "кВт*ч", "0", "P1");
            list.AddDeviceStruct(dev);
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string plain = Path.Combine(dir, "dev.xml"), coded = Path.Combine(dir, "dev.dat");
                Assert.True(DeviceStructList.SaveStructureXml(list, plain));
                Assert.True(DeviceStructList.SaveDeviceStructure(coded, list));
                // The encrypted file does not contain the tag name as UTF-8 text.
                Assert.DoesNotContain("DeviceStruct", Encoding.UTF8.GetString(File.ReadAllBytes(coded)));

                // Both the plain loader and the encrypted loader must give the same device, group
                // and parameter back.
                foreach (var back in new[] { DeviceStructList.LoadDeviceStructListNotCode(plain), DeviceStructList.LoadDeviceStructList(coded) })
                {
                    Assert.Equal("Пульсар", back.Devices.Single().Name);
                    Assert.Equal("P1", back.Devices[0].Groups.Single().Parametrs.Single().ParametrRead);
                }
                // The plain file is no encrypted catalogue: loading it that way fails with null.
                Assert.Null(DeviceStructList.LoadDeviceStructList(plain));
            }
            finally
            {
                // The temp folder is removed even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DriverFactory_ModelCodes()
        {
            Assert.IsType<PulsarWork.Pulsar>(DeviceInitializer.Init(3));
            Assert.IsType<PulsarWork.PulsarM>(DeviceInitializer.Init(145));
            Assert.IsType<DemoDevice>(DeviceInitializer.Init(156));
            Assert.IsType<ModemPulsar4K>(DeviceInitializer.Init(228));
            Assert.IsType<BacNetDevice>(DeviceInitializer.Init(457));
            // Model 18 gives no driver.
            Assert.Null(DeviceInitializer.Init(18));
            var native = DeviceInitializer.Init(185);
            Assert.IsType<nDeviceCPPExtract.DeviceCPPExtract>(native);
            // Model 185 gives the native extractor with Model 163, not 185.
            Assert.Equal(163, native.Model);
            // An unmapped code such as 999 still gives a driver that keeps the code.
            Assert.Equal(999, DeviceInitializer.Init(999).Model);
            // With a SerialChirpStack port the driver is wrapped in LoraWanWrapper, even for model
            // 3.
            Assert.IsType<LoraWanWrapper>(DeviceInitializer.Init(3, new SerialChirpStack()));
        }

        [Fact]
        public void TcpClient_FindE_RetriesIncompleteReplyThenGivesUp()
        {
            // The peer answers without the end marker: each attempt times out and the request is
            // sent again, MaxRepeat times in all, then SendArray gives null.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Incremented from the peer thread with Interlocked; read only after Join.
            int requests = 0;
            var peer = new Thread(() =>
            {
                using (var c = listener.AcceptTcpClient())
                {
                    var s = c.GetStream();
                    var buf = new byte[64];
                    try
                    {
                        // Each Read counts as one request and gets a single 'x', which never ends
                        // in a line feed, so FindE keeps returning 1.
                        while (s.Read(buf, 0, buf.Length) > 0)
                        {
                            Interlocked.Increment(ref requests);
                            s.Write(new byte[] { (byte)'x' }, 0, 1);
                        }
                    }
                    catch (IOException) { }
                }
            });
            peer.Start();
            // With three attempts of 200 ms each, SendArray gives up after about 600 ms.
            var client = new SerialTCPClient { History = new EventsHistory(10), FindE = LineEnd, AfteTime = 200, MaxRepeat = 3 };
            Assert.True(client.Connect(new TCPInfo("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false)));
            Assert.Null(client.SendArray(Encoding.ASCII.GetBytes("Q\n")));
            client.Close();
            peer.Join();
            listener.Stop();
            // Exactly MaxRepeat sends reached the peer, so the first try is counted in the 3.
            Assert.Equal(3, requests);
        }

        [Fact]
        public void TcpClient_FindECrcError_StopsWaitingAndRetries()
        {
            // FindE 2 (bad checksum) ends the wait at once; the next attempt gets a good answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var peer = new Thread(() =>
            {
                using (var c = listener.AcceptTcpClient())
                {
                    var s = c.GetStream();
                    var buf = new byte[64];
                    s.Read(buf, 0, buf.Length);
                    // The first answer is complete but FindE marks it with 2, so the client sends
                    // the request again and reads "GOOD\n".
                    s.Write(Encoding.ASCII.GetBytes("BAD\n"), 0, 4);
                    s.Read(buf, 0, buf.Length);
                    s.Write(Encoding.ASCII.GetBytes("GOOD\n"), 0, 5);
                }
            });
            peer.Start();
            var history = new EventsHistory(10);
            var client = new SerialTCPClient
            {
                History = history,
                AfteTime = 5000,
                FindE = (rq, rs) => rs == "BAD\n" ? 2 : LineEnd(rq, rs),
            };
            Assert.True(client.Connect(new TCPInfo("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false)));
            // AfteTime is 5 s; finishing in under 4 s shows that result 2 ended the wait early
            // instead of timing out.
            var started = DateTime.Now;
            Assert.Equal("GOOD\n", Encoding.ASCII.GetString(client.SendArray(Encoding.ASCII.GetBytes("Q\n"))));
            Assert.True((DateTime.Now - started).TotalMilliseconds < 4000);
            // The rejected answer is logged as "CRC ERROR" in the history.
            Assert.Contains(history.Events, e => e.Message == "CRC ERROR");
            client.Close();
            peer.Join();
            listener.Stop();
        }

        [Fact]
        public void TcpClient_RefusedConnection_ReportsFalse()
        {
            var history = new EventsHistory(10);
            var client = new SerialTCPClient { History = history };
            // Nothing listens on the freed port, so Connect fails and the last history event is an
            // error.
            Assert.False(client.Connect(new TCPInfo("127.0.0.1", FreeTcpPort(), false)));
            Assert.Equal(HistoryEventType.Error, history.Events.Last().Type);
        }

        [Fact]
        public void TftpVzliot_WrapsRequestInReadRequest()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                byte[] received = null;
                var t = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    received = peer.Receive(ref from);
                    // The answer is a TFTP DATA packet (opcode 3, block 1) whose payload is "OK";
                    // SendArray returns only the payload.
                    var answer = new byte[] { 0, 3, 0, 1, (byte)'O', (byte)'K' };
                    peer.Send(answer, answer.Length, from);
                });
                t.Start();
                var tftp = new SerialTFTPVzliot { History = new EventsHistory(10), FindE = (rq, rs) => rs == "OK" ? 0 : 1 };
                tftp.Connect(new TCPInfo("127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port, false));
                Assert.Equal("OK", Encoding.ASCII.GetString(tftp.SendArray(new byte[] { 0x01, 0xAB })));
                t.Join();
                // The request is sent as a TFTP read request (opcode 1) whose file name is "="
                // followed by the request bytes in uppercase hex, so 0x01 0xAB gives "=01AB". The
                // name is followed by the mode "octet", each ending with a zero byte.
                Assert.Equal(new byte[] { 0, 1 }.Concat(Encoding.ASCII.GetBytes("=01AB\0octet\0")), received);
                tftp.Close();
            }
        }
    }
}
