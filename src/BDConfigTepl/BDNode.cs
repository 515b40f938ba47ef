/*
 * Builds the program's configuration tree from the "Tepl" schema and exposes it through lazily
 * loading properties. The first access to ChildNod, Places, Dictionaries or Starter while
 * connected runs Load under a lock. Load reads the tables in a fixed order: places, resource
 * parameters, sensors, tasks, USPDs, connects, connection configs, devices, points, then the
 * starter. Each stage attaches rows to nodes indexed by id in an earlier stage and drops rows
 * whose owner was not loaded, so the order cannot change. Connection settings are applied by
 * reflection through SetValue, and ParseEndPoint turns "address:port" text into endpoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Net;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using BDConfigTepl.PropertysDevices;
using Fensavo;
using SerialTepl;

namespace BDConfigTepl
{
    /// <summary>
    /// База программы: дерево конфигурации (справочники, объекты учета с ресурсами, соединениями,
    /// приборами и точками, поток опроса), загружаемое из базы при первом обращении после подключения
    /// </summary>
    public class BDNode : NodeConfig
    {
        /// <summary>
        /// Класс настроек связи по типу соединения; остальные типы - TCPInfo
        /// </summary>
        private static readonly Dictionary<ConnectType.enTypeConnect, Type> InfoTypes = new Dictionary<ConnectType.enTypeConnect, Type>
        {
            { ConnectType.enTypeConnect.RS, typeof(RS232Info) },
            { ConnectType.enTypeConnect.BACNET_IP, typeof(BacNetUDPInfo) },
            { ConnectType.enTypeConnect.GSM, typeof(GSMInfo) },
            { ConnectType.enTypeConnect.modemPool, typeof(GSMInfo) },
            { ConnectType.enTypeConnect.TcpMoxaConnect, typeof(TCPInfoMoxa) },
            { ConnectType.enTypeConnect.MindServer, typeof(MindInfo) },
            { ConnectType.enTypeConnect.CSD_MIND_Connect, typeof(MindCSDInfo) },
            { ConnectType.enTypeConnect.PULSAR_SERVER, typeof(PulsarServerInfo) },
            { ConnectType.enTypeConnect.PULSAR_NS2_SERVER, typeof(PulsarTCPServerNSInfo) },
            { ConnectType.enTypeConnect.TvHook, typeof(TCPServerIDInfo) },
            { ConnectType.enTypeConnect.TCP_Pulsar_Modem_4k, typeof(TCPPulsarModem4kInfo) },
            { ConnectType.enTypeConnect.OPC_UA, typeof(OPCUAInfo) },
            { ConnectType.enTypeConnect.RadioModemPulsar, typeof(RadioModemPulsarInfo) },
            { ConnectType.enTypeConnect.RADIUSB, typeof(RadioUSBInfo) },
            { ConnectType.enTypeConnect.RadioModemLink, typeof(RadioLinkInfo) },
            { ConnectType.enTypeConnect.LoraOrion, typeof(LoraOrionInfo) },
        };

        /// <summary>
        /// Serializes Load so that getters called from several threads cannot build the tree twice
        /// or see it half built.
        /// </summary>
        private readonly object loadLock = new object();
        /// <summary>
        /// Set only after every stage has finished; if a query or cast throws, it stays false and
        /// the next access rebuilds from scratch.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Filled by Load; null until Load has run while connected.
        /// </summary>
        private Node places;
        private DictionariesNode dictionaries;
        private StarterNode starter;

        /// <summary>
        /// Only creates the database access object; nothing connects or loads until
        /// ConnectToStarter and a tree getter are called.
        /// </summary>
        public BDNode(BDInfo bdInfo) : base(TypeNodeConfig.Database)
        {
            BdIndo = bdInfo;
            DisplayName = bdInfo.ConnectBase.BDName;
            bdconnect = new ConnectBDConfig();
        }

        public BDInfo BdIndo { get; }

        public ConnectBDConfig bdconnect { get; }

        public bool Connected
        {
            // Gates Load: while this is false, the getters return whatever is already built.
            get { return bdconnect.Connected; }
        }

        /// <summary>
        /// Подключение к базе от имени потока опроса: сессия снова записывается за потоком bdconnect.starter_id
        /// </summary>
        public bool ConnectToStarter()
        {
            // Any response other than Ok returns false without registering the session.
            if (bdconnect.Connect(BdIndo.ConnectBase) != StorageResponce.Ok)
                return false;
            // starter_id must be set before this call; the same value also selects which connects
            // Load reads.
            bdconnect.set_pid_starter_id(bdconnect.starter_id);
            return true;
        }

        public void Clouse()
        {
            // Does not reset loaded, so a tree that is already built stays in place after closing
            // and is not reloaded on reconnect.
            bdconnect.Close();
        }

        public override NodeConfig[] ChildNod
        {
            get
            {
                // Just browsing the tree triggers the load.
                Load();
                return base.ChildNod;
            }
        }

        /// <summary>
        /// Корень объектов учета (id 0)
        /// </summary>
        public Node Places
        {
            get
            {
                Load();
                return places;
            }
        }

        public DictionariesNode Dictionaries
        {
            get
            {
                Load();
                return dictionaries;
            }
        }

        /// <summary>
        /// Поток опроса bdconnect.starter_id
        /// </summary>
        public StarterNode Starter
        {
            get
            {
                Load();
                return starter;
            }
        }

        private DataRowCollection Rows(string sql, params object[] values)
        {
            return bdconnect.Table(sql, values).Rows;
        }

        /// <summary>
        /// Загрузка дерева; без подключения дерево пусто, и загрузка повторится при следующем обращении
        /// </summary>
        private void Load()
        {
            lock (loadLock)
            {
                if (loaded || !Connected)
                    return;
                // Clears leftovers from an earlier failed pass so that a retry starts from an
                // empty tree.
                ClearChild();
                // Created first because devices take their type names from TypesDevice and each
                // ConnectsNode is given these dictionaries.
                dictionaries = new DictionariesNode(bdconnect);
                AddChild(dictionaries);
                places = new Node { DisplayName = "Объекты учета" };
                AddChild(places);

                // Объекты учета: place_id - родитель, 0 (или несуществующий) - корень
                var placeById = new Dictionary<int, Node>();
                // Read once and walked twice: the first pass creates every node, so the second can
                // attach a child to a parent whose row comes later. For example, plc 5 with
                // place_id 9 is attached after node 9 exists; place_id 0 or an unknown id goes to
                // the root. A repeated plc_id makes Add throw.
                var placeRows = Rows("SELECT plc_id, place_id, \"Name\" FROM \"Tepl\".\"Places_cnt\" ORDER BY plc_id");
                foreach (DataRow row in placeRows)
                    placeById.Add((int)row[0], new Node { id = (int)row[0], DisplayName = row[2] as string });
                foreach (DataRow row in placeRows)
                    (placeById.TryGetValue((int)row[1], out var parent) ? parent : places).AddChild(placeById[(int)row[0]]);

                // Параметры ресурсов, сгруппированные по ресурсам объекта
                var parameters = new Dictionary<int, ResourceParameter>();
                // The current group. It relies on ORDER BY plc_id, res_id, which keeps one
                // resource's parameters on one place consecutive.
                ResourceNode resource = null;
                foreach (DataRow row in Rows("SELECT prp.prp_id, prp.plc_id, prp.\"ParamRes_id\", pr.\"Name\", pr.\"ResIndefer\", pr.res_id, r.\"Name\" " +
                    "FROM \"Tepl\".\"ParamResPlc_cnt\" prp LEFT JOIN \"Tepl\".\"ParametrResourse\" pr ON pr.\"ParamRes_id\" = prp.\"ParamRes_id\" " +
                    "LEFT JOIN \"Tepl\".\"Resourse_cnt\" r ON r.res_id = pr.res_id ORDER BY prp.plc_id, pr.res_id, prp.prp_id"))
                {
                    // Parameters of places not in the tree are skipped.
                    if (!placeById.TryGetValue((int)row[1], out var place))
                        continue;
                    // A missing resource from the LEFT JOIN gives DBNull, which becomes 0.
                    var resId = row[5] as int? ?? 0;
                    // Starts a new group when the place or res_id differs from the previous row's.
                    // For example, rows (plc 3, res 1), (plc 3, res 1), (plc 3, res 2) give two
                    // ResourceNodes under place 3.
                    if (resource == null || resource.ParentNode != place || resource.id != resId)
                        place.AddChild(resource = new ResourceNode { id = resId, DisplayName = row[6] as string });
                    var rp = new ResourceParameter
                    {
                        id = (int)row[0],
                        DisplayName = row[3] as string,
                        Type = new ParametrResourse { id = row[2] as int? ?? 0, ResIndefer = row[4] as string }
                    };
                    resource.AddChild(rp);
                    // Keyed by prp_id; sensors, tasks and points all look parameters up here.
                    parameters.Add(rp.id, rp);
                }

                // Первый датчик параметра и его свойства
                var sensors = new Dictionary<int, SensorNode>();
                // Ordered by s_id, so the sensor with the lowest s_id becomes the parameter's
                // FirstSen; later sensors are skipped below.
                foreach (DataRow row in Rows("SELECT s.s_id, s.prp_id, s.\"OnKoff\", t.\"A\", t.\"B\", t.\"C\" FROM \"Tepl\".\"Sensor_cnt\" s " +
                    "LEFT JOIN \"Tepl\".\"TypeSensor\" t ON t.typ_s_id = s.typ_s_id ORDER BY s.s_id"))
                {
                    // Also skips sensors of parameters that were not loaded.
                    if (!parameters.TryGetValue((int)row[1], out var rp) || rp.FirstSen != null)
                        continue;
                    // Type stays null when the TypeSensor join finds no row, which shows as DBNull
                    // in column A.
                    rp.FirstSen = new SensorNode
                    {
                        OnKoff = (bool)row[2],
                        Type = row[3] is DBNull ? null : new TypeSensor { A = (float)row[3], B = (float)row[4], C = (float)row[5] }
                    };
                    // Ensures Differential_2 exists with a null value; a Sensor_Property row of
                    // the same type later replaces it, because AddProperty assigns by key.
                    AddProperty(rp.FirstSen.PropertySensor, PropertyDevBase.enAdditionPropDev.Differential_2, null);
                    // Only first sensors are indexed, so the properties of other sensors are
                    // dropped.
                    sensors.Add((int)row[0], rp.FirstSen);
                }
                // Unordered; when a sensor has two rows of one property type, the last row read
                // wins.
                foreach (DataRow row in Rows("SELECT s_id, id_type_property, \"Propert_Value\" FROM \"Tepl\".\"Sensor_Property\""))
                    if (sensors.TryGetValue((int)row[0], out var sensor))
                        AddProperty(sensor.PropertySensor, (PropertyDevBase.enAdditionPropDev)(int)row[1], row[2] as string);

                // Задания опроса параметров
                foreach (DataRow row in Rows("SELECT \"Task_id\", \"PRP_ID\", typ_task, \"Activ\", \"Period\", hours, mask FROM \"Tepl\".\"Task_cnt\""))
                    if (parameters.TryGetValue((int)row[1], out var rp))
                        rp.ParametrTasks.tsk[(TaskTypes)(int)row[2]] = new TaskItem
                        {
                            id = (int)row[0],
                            Activ = (bool)row[3],
                            Period = row[4] as int? ?? 0,
                            DateStart = row[5] as DateTime? ?? DateTime.MinValue,
                            MagnetTestMask = row[6] as int? ?? 0
                        };

                // УСПД объектов учета
                var uspds = new Dictionary<int, ConnectsNode>();
                // Read with SELECT *, so columns are taken by name.
                foreach (DataRow row in Rows("SELECT * FROM \"Tepl\".\"USPD_cnt\" ORDER BY uspd_id"))
                {
                    if (!placeById.TryGetValue((int)row["plc_id"], out var place))
                        continue;
                    // Version 2 builds a USPDNode2 with API address and login settings; any other
                    // version builds a USPDNode. Both are typed as ConnectsNode so that connects
                    // can be attached to them.
                    var uspd = (int)row["Version"] == 2
                        ? new USPDNode2
                        {
                            API_IPAddress = row["API_IPAddress"] as string,
                            Port = row["Port"] as int? ?? 0,
                            Login = row["Login"] as string,
                            Paswprd = row["Paswprd"] as string
                        }
                        : (ConnectsNode)new USPDNode
                        {
                            // (uint)(int) reinterprets the stored integer; in an unchecked
                            // context, -1 becomes 4294967295.
                            AutoLoad = (bool)row["AutoLoad"],
                            PriorityIP = ParseEndPoint(row["PriorityIP"] as string),
                            SlaveOn = (bool)row["SlaveOn"],
                            MaxRepeat = (int)row["MaxRepeat"],
                            TimeOutSend = (uint)(int)row["TimeOutSend"],
                            PeriodTest = (uint)(int)row["PeriodTest"]
                        };
                    // id and name are common to both kinds, so they are set after construction.
                    uspd.id = (int)row["uspd_id"];
                    uspd.DisplayName = row["Name"] as string;
                    place.AddChild(uspd);
                    uspds.Add(uspd.id, uspd);
                }

                // Соединения потока опроса (starter_id 0 - все): в УСПД или в набор соединений объекта
                var connects = new Dictionary<int, ConnectNode>();
                // starter_id 0 loads every starter's connects; otherwise only the matching ones.
                // @p0 is bound once and used twice.
                foreach (DataRow row in Rows("SELECT con_id, plc_id, typ_con_id, \"Name\", starter_id, uspd_id FROM \"Tepl\".\"Connect_cnt\" " +
                    "WHERE @p0 = 0 OR starter_id = @p0 ORDER BY con_id", bdconnect.starter_id))
                {
                    if (!placeById.TryGetValue((int)row[1], out var place))
                        continue;
                    // A connect goes under its USPD when uspd_id names a loaded USPD. Otherwise,
                    // when uspd_id is null or unknown, it goes under the place's ConnectsNode,
                    // which is created on the first such connect, so places without direct
                    // connects keep Connects null.
                    if (!(row[5] is int uspdId && uspds.TryGetValue(uspdId, out var owner)))
                    {
                        if (place.Connects == null)
                            place.AddChild(place.Connects = new ConnectsNode(dictionaries, bdconnect));
                        owner = place.Connects;
                    }
                    var connect = new ConnectNode
                    {
                        id = (int)row[0],
                        PlaceID = (int)row[1],
                        TypeConnect = (ConnectType.enTypeConnect)(int)row[2],
                        DisplayName = row[3] as string,
                        Starter_id = (int)row[4]
                    };
                    owner.AddChild(connect);
                    // Keyed by con_id; because connects are filtered by starter, configs of other
                    // starters, and everything below them, are skipped next.
                    connects.Add(connect.id, connect);
                }

                // Опрашиваемые объекты и их настройки связи: свойство Info-класса, иначе узла
                var configs = new Dictionary<int, ConnectConfigNode>();
                foreach (DataRow row in Rows("SELECT * FROM \"Tepl\".\"ConfigConnect_cnt\" ORDER BY \"Conf_id\""))
                {
                    if (!connects.TryGetValue((int)row["con_id"], out var connect))
                        continue;
                    // The Info class comes from InfoTypes by connect type, falling back to
                    // TCPInfo; for example, GSM and modemPool both get GSMInfo. Activator needs a
                    // parameterless constructor.
                    var config = new ConnectConfigNode
                    {
                        id = (int)row["Conf_id"],
                        DisplayName = row["Name"] as string,
                        TimeOutAnswer = (int)row["TimeOutAnswer"],
                        TimeOutAfter = (int)row["TimeOutAfter"],
                        MaxRepeat = (int)row["MaxRepeat"],
                        TimeOutAnswerGSM = (int)row["TimeOutAnswerGSM"],
                        TimeOutAfterGSM = (int)row["TimeOutAfterGSM"],
                        MaxRepeatGSM = (int)row["MaxRepeatGSM"],
                        RepeatErrorRead = (bool)row["RepeatErrorRead"],
                        ReadTimes = row["ReadTimes"] as string,
                        ReadPeriod = row["ReadPeriod"] as string,
                        ObjectConnectConfig = Activator.CreateInstance(InfoTypes.TryGetValue(connect.TypeConnect, out var infoType) ? infoType : typeof(TCPInfo))
                    };
                    connect.AddChild(config);
                    configs.Add(config.id, config);
                }
                // Each property is tried first on the Info object by its dotted name, then on the
                // config node itself; a name found on neither is ignored, and text the converter
                // rejects throws.
                foreach (DataRow row in Rows("SELECT p.\"Conf_id\", t.\"Name\", p.\"ValueProp\" FROM \"Tepl\".\"ProperConnect_cnt\" p " +
                    "JOIN \"Tepl\".\"TypePropertyConnect\" t ON t.typ_id = p.typ_id"))
                    if (configs.TryGetValue((int)row[0], out var config) && !SetValue(config.ObjectConnectConfig, (string)row[1], row[2] as string))
                        SetValue(config, (string)row[1], row[2] as string);

                // Приборы опрашиваемых объектов и их свойства
                var devices = new Dictionary<int, DeviceNode>();
                // Devices whose Conf_id is null or names an unloaded config are skipped.
                foreach (DataRow row in Rows("SELECT dev_id, dev_typ_id, \"Numbe\", \"Conf_id\" FROM \"Tepl\".\"Device_cnt\" ORDER BY dev_id"))
                {
                    if (!(row[3] is int confId && configs.TryGetValue(confId, out var config)))
                        continue;
                    var typ = (int)row[1];
                    var device = new DeviceNode
                    {
                        id = (int)row[0],
                        TypDev = typ,
                        Numbe = row[2] as string,
                        Type = new NodeConfig { id = typ, DisplayName = dictionaries.TypesDevice.GetDevName(typ) }
                    };
                    // Name is the type name from the dictionary, then " №", then the number; for
                    // example, type name T and Numbe "12" give "T №12".
                    device.DisplayName = device.Type.DisplayName + " №" + device.Numbe;
                    config.AddChild(device);
                    devices.Add(device.id, device);
                }
                // Last row wins per property type, as with sensors.
                foreach (DataRow row in Rows("SELECT dev_id, id_type_property, \"Propert_Value\" FROM \"Tepl\".\"Device_Property\""))
                    if (devices.TryGetValue((int)row[0], out var device))
                        AddProperty(device.PropertyDevice, (PropertyDevBase.enAdditionPropDev)(int)row[1], row[2] as string);

                // Точки: параметр прибора -> параметр ресурса
                foreach (DataRow row in Rows("SELECT p.prp_id, p.dev_id, p.pr_typ_id, t.\"Name\" FROM \"Tepl\".\"PointRead\" p " +
                    "LEFT JOIN \"Tepl\".\"DeviceTypeParametr\" t ON t.pr_typ_id = p.pr_typ_id ORDER BY p.prp_id"))
                {
                    // A point is built only when both its device and its parameter are loaded.
                    if (!devices.TryGetValue((int)row[1], out var device) || !parameters.TryGetValue((int)row[0], out var rp))
                        continue;
                    // One node per point, with id pr_typ_id (0 when null), so two points of the
                    // same type on one device give two nodes.
                    var parametr = new DeviceParametrNode { id = row[2] as int? ?? 0, DisplayName = row[3] as string };
                    device.AddChild(parametr);
                    // The point's id is the prp_id. If a prp_id has several PointRead rows, the
                    // last one becomes rp.PointNod, while each device parameter keeps its own
                    // point node.
                    rp.PointNod = new PointNode { id = rp.id, DisplayName = rp.DisplayName, ResourceParameter = rp };
                    parametr.AddChild(rp.PointNod);
                }

                // Built even when StarterRemoting has no row; host then stays null and port 0, and
                // with several rows the last one wins.
                starter = new StarterNode { id = bdconnect.starter_id, DisplayName = "Опросчик " + bdconnect.starter_id };
                foreach (DataRow row in Rows("SELECT \"remotingHost\", \"remotingPort\" FROM \"Tepl\".\"StarterRemoting\" WHERE starter_id = @p0", bdconnect.starter_id))
                {
                    starter.remotingHost = row[0] as string;
                    starter.remotingPort = row[1] as int? ?? 0;
                }
                AddChild(starter);
                // Set last, so a failure anywhere above leaves the tree to be rebuilt on the next
                // access.
                loaded = true;
            }
        }

        private static void AddProperty(Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase> properties,
            PropertyDevBase.enAdditionPropDev type, string value)
        {
            // Replaces any existing entry of the same type instead of throwing.
            properties[type] = new PropertyDevBase(type, value);
        }

        /// <summary>
        /// Присваивает свойству name (путь через точку по свойствам и полям, например "RADIOLINKInfo.IP_Port",
        /// "_tcp_info.nPort") значение из текста;
        /// false - такого свойства нет
        /// </summary>
        private static bool SetValue(object target, string name, string value)
        {
            // Walks every segment but the last through a property, or else a field, of the same
            // name; for example, "_tcp_info.nPort" reads field _tcp_info, then sets property
            // nPort. A missing member or a null value makes target null and the call return false.
            var path = name.Split('.');
            for (int i = 0; i < path.Length - 1 && target != null; i++)
                target = target.GetType().GetProperty(path[i])?.GetValue(target) ?? target.GetType().GetField(path[i])?.GetValue(target);
            var property = target?.GetType().GetProperty(path[path.Length - 1]);
            // Only a writable property can be the last segment; a field there is not set.
            if (property == null || !property.CanWrite)
                return false;
            // IPEndPoint text goes through ParseEndPoint; other types use their TypeDescriptor
            // converter with the invariant culture, so "1.5" reads the same under any locale.
            property.SetValue(target, property.PropertyType == typeof(IPEndPoint)
                ? ParseEndPoint(value)
                : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
            return true;
        }

        /// <summary>
        /// "адрес:порт"; пусто - null
        /// </summary>
        private static IPEndPoint ParseEndPoint(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            var i = text.LastIndexOf(':');
            return new IPEndPoint(IPAddress.Parse(text.Substring(0, i)), int.Parse(text.Substring(i + 1)));
        }
    }

    /// <summary>
    /// Поток опроса (Starter) и адрес его сервера Remoting ("Tepl"."StarterRemoting")
    /// </summary>
    [Serializable]
    public class StarterNode : NodeConfig
    {
        public string remotingHost { get; set; }

        public int remotingPort { get; set; }
    }
}
