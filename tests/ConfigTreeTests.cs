/*
 * Checks how the configuration tree loads from a small database and how it is walked the way the
 * polling engine walks it. ConfigTreeFixture fills one database that all tests in the class share.
 * Each test connects its own BDNode with a chosen starter id, gathers connections and USPD nodes
 * with CollectConnects, and flattens subtrees with All. The tests cover tree contents, lock counts
 * up the tree, and loading with no connection or with another starter, closing each BDNode at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.PropertysDevices;
using Fensavo;
using SerialTepl;
using Utils;
using Xunit;
using Prop = BDConfigTepl.PropertysDevices.PropertyDevBase.enAdditionPropDev;

namespace Obbelix.Tests
{
    /// <summary>
    /// Own "Tepl" database with a small configuration: a district with two houses, two connections
    /// (RS, TCP) polled by any starter, one more for starter 7, a REST USPD with its own connection.
    /// </summary>
    public sealed class ConfigTreeFixture : IDisposable
    {
        /// <summary>
        /// xUnit creates a class fixture once and shares it among the class's tests, so this
        /// database is filled only once.
        /// </summary>
        public readonly TeplDatabaseFixture Db = new TeplDatabaseFixture();

        public ConfigTreeFixture()
        {
            // Enum values are cast to int so the rows match the connection types and property ids
            // the loader reads. The Connect_cnt rows with 0 load for starter 0, COM5 with 7 loads
            // only for starter 7, and connection 4 is the one tied to USPD 1, as the tests below
            // confirm.
            TeplDatabaseFixture.Execute(TeplDatabaseFixture.Server + "Database=" + Db.Name, $@"SET search_path = ""Tepl"";
INSERT INTO ""Places_cnt"" (plc_id, place_id, ""Name"") VALUES (1, 0, 'Район'), (2, 1, 'Дом 1'), (3, 1, 'Дом 2');
INSERT INTO ""Resourse_cnt"" (res_id, ""Name"") VALUES (1, 'Тепло'), (2, 'Вода');
INSERT INTO ""ParametrResourse"" VALUES (10, 1, 'Q', 'q'), (11, 1, 'T1', 't1'), (12, 2, 'V', 'v');
INSERT INTO ""ParamResPlc_cnt"" (prp_id, plc_id, ""ParamRes_id"") VALUES (101, 2, 10), (102, 2, 11), (103, 3, 12), (104, 3, 10);
INSERT INTO ""TypeDevices"" VALUES (56, 'ТВ-7'), (99, 'Пульсар');
INSERT INTO ""DeviceTypeParametr"" VALUES (1, 56, 'Q'), (2, 56, 'T1'), (3, 99, 'V');
INSERT INTO ""USPD_cnt"" (uspd_id, plc_id, ""Name"", ""Version"", ""API_IPAddress"", ""Port"", ""Login"", ""Paswprd"") VALUES (1, 1, 'УСПД', 2, '127.0.0.1', 8080, 'admin', 'p');
INSERT INTO ""Connect_cnt"" VALUES (1, 2, {(int)ConnectType.enTypeConnect.RS}, 'COM3', 0, NULL), (2, 3, {(int)ConnectType.enTypeConnect.TCP}, 'Модем', 0, NULL),
    (3, 3, {(int)ConnectType.enTypeConnect.RS}, 'COM5', 7, NULL), (4, 1, {(int)ConnectType.enTypeConnect.RS}, 'RS УСПД', 0, 1);
INSERT INTO ""ConfigConnect_cnt"" (""Conf_id"", con_id, ""Name"", ""ReadPeriod"") VALUES (1, 1, 'ТВ-7', '600'), (2, 2, 'Пульсар', NULL), (3, 3, 'x', NULL), (4, 4, 'y', NULL);
INSERT INTO ""TypePropertyConnect"" VALUES (1, {(int)ConnectType.enTypeConnect.RS}, 'PortName'), (2, {(int)ConnectType.enTypeConnect.RS}, 'Speed'),
    (3, {(int)ConnectType.enTypeConnect.TCP}, 'IPAdr'), (4, {(int)ConnectType.enTypeConnect.TCP}, 'nPort'), (5, {(int)ConnectType.enTypeConnect.TCP}, 'ServerMode');
INSERT INTO ""ProperConnect_cnt"" VALUES (1, 1, '3'), (1, 2, '19200'), (2, 3, '127.0.0.1'), (2, 4, '4001'), (2, 5, 'False');
INSERT INTO ""Device_cnt"" VALUES (1, 56, '123', 1), (2, 99, '456', 2);
INSERT INTO ""Device_Property"" VALUES (1, {(int)Prop.ArchiveCorrectClockEnable}, 'True');
INSERT INTO ""PointRead"" (prp_id, dev_id, pr_typ_id) VALUES (101, 1, 1), (102, 1, 2), (103, 2, 3);
INSERT INTO ""TypeSensor"" VALUES (1, 'x', 0, 2, 0);
INSERT INTO ""Sensor_cnt"" VALUES (1, 101, true, 1);
INSERT INTO ""Sensor_Property"" VALUES (1, {(int)Prop.SettingString}, 'virtsum');
INSERT INTO ""Task_cnt"" (""PRP_ID"", typ_task, ""Period"") VALUES (101, {(int)TaskTypes.ReadCurrentPeriod}, 60);
INSERT INTO ""StarterRemoting"" VALUES (0, '127.0.0.1', 8085);");
        }

        /// <summary>
        /// The database is disposed after every test in the class has run.
        /// </summary>
        public void Dispose() => Db.Dispose();
    }

    public class ConfigTreeTests : IClassFixture<ConfigTreeFixture>
    {
        private readonly TeplDatabaseFixture db;

        public ConfigTreeTests(ConfigTreeFixture fixture) { db = fixture.Db; }

        /// <summary>
        /// Как DirectReador.Connect: новый узел базы, подключение по ConnectBase; номер потока - как Starter.Connect.
        /// </summary>
        private BDNode Connect(int starterId)
        {
            // Only the database name is set; the rest of ConnectBase stays as BDInfo creates it.
            var info = new BDInfo();
            info.ConnectBase.BDName = db.Name;
            var bd = new BDNode(info);
            // Asserting the connect result stops the test at once if the connection fails. The
            // starter id is assigned afterwards, on the connected bdconnect.
            Assert.Equal(StorageResponce.Ok, bd.bdconnect.Connect(info.ConnectBase));
            bd.bdconnect.starter_id = starterId;
            return bd;
        }

        /// <summary>
        /// Обход DirectReador.LoadStruct/CreateConnAndReader: соединения наборов Connects - в общий набор, узлы SourceMessage (УСПД) - в список.
        /// </summary>
        private static ConnectsNode CollectConnects(BDNode bd, List<NodeConfig> sources)
        {
            // The combined set shares the tree's dictionaries and database connection.
            var all = new ConnectsNode(bd.Dictionaries, bd.bdconnect);
            // The whole tree is walked once. USPD nodes go only into the list and never into the
            // combined set.
            Navigator.ReqursiveLoop(bd, node =>
            {
                if (node.typ == NodeConfig.TypeNodeConfig.SourceMessage)
                    sources.Add(node);
                if (node.typ == NodeConfig.TypeNodeConfig.Connects)
                    foreach (var child in node.ChildNod)
                    {
                        // ParentNode is saved before AddChild and restored after it, so each
                        // connection appears in the combined set but still reports its own
                        // Connects node as parent.
                        var parent = child.ParentNode;
                        all.AddChild(child);
                        child.ParentNode = parent;
                    }
            });
            return all;
        }

        private static IEnumerable<T> All<T>(NodeConfig root) where T : NodeConfig
        {
            var res = new List<T>();
            // Nodes are kept in walk order and matched by runtime type, so derived types also
            // count.
            Navigator.ReqursiveLoop(root, n => { if (n is T t) res.Add(t); });
            return res;
        }

        [Fact]
        public void LoadTree_AsEngineWalksIt()
        {
            // Starter 0 sees COM3 and Модем; COM5 belongs to starter 7 and is absent.
            var bd = Connect(0);
            var sources = new List<NodeConfig>();
            var connects = CollectConnects(bd, sources);

            // Объекты учета и параметры ресурсов (сгруппированы по ресурсам объекта).
            var district = bd.Places.ChildNod.OfType<Node>().Single();
            Assert.Equal(new[] { "Дом 1", "Дом 2" }, district.ChildNod.OfType<Node>().Select(n => n.DisplayName));
            var parameters = All<ResourceParameter>(bd.Places).ToDictionary(p => p.id);
            // All four ParamResPlc_cnt rows become parameters, including 104, which has no point.
            Assert.Equal(new[] { 101, 102, 103, 104 }, parameters.Keys.OrderBy(k => k));
            // A parameter hangs under its resource node, so 102's parent is the Тепло node of Дом
            // 1.
            Assert.Equal("Тепло", parameters[102].ParentNode.DisplayName);
            Assert.Equal("t1", parameters[102].Type.ResIndefer);

            // Соединения с настройками связи: Info-класс по типу соединения, значения из ProperConnect_cnt.
            Assert.Equal(new[] { "COM3", "Модем", "COM5" }, connects.ChildNod.Select(c => c.DisplayName));
            // connects[0][0] is the first configuration of the first connection: ConfigConnect 1
            // on COM3.
            var rs = connects[0][0];
            Assert.Equal(ConnectType.enTypeConnect.RS, rs.ParentConnect.TypeConnect);
            // PortName is parsed from "3" and Speed from "19200" in ProperConnect_cnt. ReadPeriod
            // stays as the text stored in ConfigConnect_cnt.
            Assert.Equal(3, ((RS232Info)rs.ObjectConnectConfig).PortName);
            Assert.Equal(19200, rs.Speed);
            Assert.Equal("600", rs.ReadPeriod);
            // No row sets the answer timeout, so 3000 is the value the loaded object carries
            // without one.
            Assert.Equal(3000, rs.TimeOutAnswer);
            // The connection's owner is Дом 1's Connects node, the same object reached through the
            // place tree.
            Assert.Same(district.ChildNod.OfType<Node>().First().Connects, rs.ParentConnect.ParentConnects);
            var tcp = connects[1][0];
            // The IP and port rows combine into one endpoint, and the text 'False' reads as false.
            Assert.Equal("127.0.0.1:4001", tcp.TCPINFO.IPEnd.ToString());
            Assert.False(tcp.TCPINFO.ServerMode);

            // Приборы, их свойства и точки.
            var device = rs.Devices.Single();
            Assert.Equal(56, device.TypDev);
            // The display name joins the device type name and the serial number.
            Assert.Equal("ТВ-7 №123", device.DisplayName);
            Assert.Equal(true, device.PropertyDevice[Prop.ArchiveCorrectClockEnable].Value);
            Assert.Equal("Пульсар", tcp.Devices.Single().Type.DisplayName);
            // Point 101 links the parameter to the COM3 configuration, the ТВ-7 device and that
            // device's Q parameter.
            var point = parameters[101].PointNod;
            Assert.Same(rs, point.CurrentConfigNode);
            Assert.Same(device, point.Deviceparametr.Device);
            Assert.Equal("Q", point.Deviceparametr.DisplayName);
            Assert.Same(parameters[101], point.ResourceParameter);
            // The device's children are the two device parameters that have points, Q and T1.
            Assert.Equal(new[] { "Q", "T1" }, device.ChildNod.Select(p => p.DisplayName));

            // Датчик и задания параметра.
            var sensor = parameters[101].FirstSen;
            Assert.True(sensor.OnKoff);
            // The sensor type's B coefficient comes from the fourth column of TypeSensor.
            Assert.Equal(2f, sensor.Type.B);
            // Differential_2 has no Sensor_Property row, so its value reads 0.
            Assert.Equal(0f, sensor.PropertySensor[Prop.Differential_2].Value);
            Assert.Equal("virtsum", sensor.PropertySensor[Prop.SettingString].StringValue);
            Assert.Equal(60, parameters[101].ParametrTasks.tsk[TaskTypes.ReadCurrentPeriod].Period);
            // Only ReadCurrentPeriod has a Task_cnt row; another task type is still present but
            // marked new.
            Assert.True(parameters[101].ParametrTasks.tsk[TaskTypes.ReadHourArhLacking].IsNew);

            // УСПД - узел SourceMessage со своим соединением; поток опроса и справочники.
            var uspd = Assert.IsType<USPDNode2>(sources.Single());
            Assert.Equal(8080, uspd.Port);
            Assert.Same(uspd, uspd[0].ParentConnects);
            Assert.Same(district, uspd.ParentPlaceNode);
            // Port 8085 comes from the StarterRemoting row for starter 0.
            Assert.Equal(8085, bd.Starter.remotingPort);
            Assert.Equal("Пульсар", bd.Dictionaries.TypesDevice.GetDevName(99));
            Assert.Same(bd, Navigator.FindBDNode(device));
            // Closing leaves the node disconnected.
            bd.Clouse();
            Assert.False(bd.Connected);
        }

        [Fact]
        public void Locking_CountsUpTheTree()
        {
            var bd = Connect(0);
            var parameters = All<ResourceParameter>(bd.Places).ToDictionary(p => p.id);
            var config = parameters[101].PointNod.CurrentConfigNode;
            var device = config.Devices.Single();
            // The house is two levels up: the parameter's parent is its resource node, whose
            // parent is Дом 1.
            var house = (Node)parameters[101].ParentNode.ParentNode;

            // Как DirectReador.RegisterConnect/RegisterConnectConfig/RegisterPointNode для двух точек прибора.
            config.ParentConnect.Locked = true;
            config.Locked = true;
            foreach (var rp in new[] { parameters[101], parameters[102] })
            {
                rp.Locked = true;
                rp.PointNod.Deviceparametr.Locked = true;
                device.Locked = true;
            }
            // Expected counts: 3 under the configuration, 4 under the connection, 7 under the
            // house.
            Assert.Equal(3, config.SubLockedCount);
            Assert.Equal(4, config.ParentConnect.SubLockedCount);
            Assert.Equal(7, house.SubLockedCount);

            // Как UnregisterPointNode: прибор освобождается с последней точкой.
            parameters[101].PointNod.Deviceparametr.Locked = false;
            Assert.Equal(1, device.SubLockedCount);
            parameters[102].PointNod.Deviceparametr.Locked = false;
            Assert.Equal(0, device.SubLockedCount);
            // device.Locked was set true once per point in the loop, so it is released twice.
            // After that the configuration's count is 0, while the connection still counts the
            // configuration's own lock.
            device.Locked = false;
            device.Locked = false;
            Assert.Equal(0, config.SubLockedCount);
            Assert.Equal(1, config.ParentConnect.SubLockedCount);
            bd.Clouse();
        }

        [Fact]
        public void Load_EmptyAndFilteredResults()
        {
            // Без подключения дерево пусто; после подключения загружается.
            var info = new BDInfo();
            info.ConnectBase.BDName = db.Name;
            var bd = new BDNode(info);
            // Before connecting, the node has no children and no place tree.
            Assert.Empty(bd.ChildNod);
            Assert.Null(bd.Places);
            // Once ConnectToStarter returns true, Places is filled.
            Assert.True(bd.ConnectToStarter());
            Assert.NotNull(bd.Places);
            // A node outside any tree has no BDNode above it.
            Assert.Null(Navigator.FindBDNode(new NodeConfig()));
            bd.Clouse();

            // Поток 7 берет только свои соединения; без записи StarterRemoting адреса нет.
            bd = Connect(7);
            var sources = new List<NodeConfig>();
            Assert.Equal(new[] { "COM5" }, CollectConnects(bd, sources).ChildNod.Select(c => c.DisplayName));
            Assert.Equal(0, ((USPDNode2)sources.Single()).Count);
            // There is no StarterRemoting row for starter 7, so the host stays null and the port
            // 0.
            Assert.Null(bd.Starter.remotingHost);
            Assert.Equal(0, bd.Starter.remotingPort);

            // Параметр без точки и датчика.
            var rp = All<ResourceParameter>(bd.Places).Single(p => p.id == 104);
            Assert.Null(rp.PointNod);
            Assert.Null(rp.FirstSen);
            bd.Clouse();
        }
    }
}
