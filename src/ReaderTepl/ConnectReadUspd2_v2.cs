/*
 * Adapts a networked data concentrator, reached over HTTP through UspdClientV2, to the reader's
 * serial-style connection and device framework. The constructor builds the client from the node's
 * address and port, a connector that does no byte I/O, and a uspd2_device that shares the same
 * client. TryConnect(conf) opens a session and loads the concentrator's structure.
 * SetupDeviceDriver then walks that structure to pick the device GUID and fill the
 * parameter-to-resource map that uspd2_device uses for current reads, archives, journals and
 * writes. Each request's HTTP status becomes a quality code, and Unauthorized or NotFound close
 * the connector, which clears the connection flags through event_connect.
 */
namespace ReaderTepl
{
    using BDConfigTepl;
    using Pulsar.USPD.ClientsV2;
    using Pulsar.USPD.OutputV2;
    using SerialTepl;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Connection driver for one concentrator node. The same client instance is shared with the
    /// device object, so a session created by TryConnect is the one used by every later read.
    /// </summary>
    public class ConnectReadUspd2_v2 : ConnectRead
    {
        private UspdClientV2 uspdClient;
        private USPDNode2 uspdNode;
        /// <summary>
        /// Structure fetched in TryConnect(conf). SetupDeviceDriver reads its Connections, so it is
        /// null until a TryConnect(conf) call has succeeded.
        /// </summary>
        private StructObject structObject;

        public ConnectReadUspd2_v2(DirectReador reader, USPDNode2 uspdNode2) : base(reader)
        {
            // The base URL comes from a format string in the string table, filled with the node's
            // API address and port.
            string str = string.Format(StringTable.GetString(157843112), uspdNode2.API_IPAddress, uspdNode2.Port);
            this.uspdClient = new UspdClientV2(str);
            // The client raises these handlers for each outgoing request and incoming response,
            // and each message ends up in both the debug log and the reader's history.
            this.uspdClient.log_request = new EventHandler(this.LogReqest);
            this.uspdClient.log_response = new EventHandler(this.LogResponse);
            this.uspdNode = uspdNode2;
            this.ConnectorSerial = new ConnectorSerialUSPD(new EventHandler(this.event_connect));
            base.Device = new uspd2_device(this.uspdClient);
            base.Device.ComPort = base.ConnectorSerial;
        }

        /// <summary>
        /// Each new configuration is an RSConfigConnect, kept in _configs so the reader can iterate
        /// it later.
        /// </summary>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            RSConfigConnect item = new RSConfigConnect(configInfo, connectConf);
            this._configs.Add(item);
            return item;
        }

        /// <summary>
        /// The message object is converted with ToString and prefixed with a fixed string from the
        /// string table. The same text is written to the global logger at debug level and to this
        /// reader's History.
        /// </summary>
        protected void LogReqest(object mes, EventArgs e)
        {
            Logging.Logger.Debug(StringTable.GetString(157843141) + mes.ToString());
            base.History.Debug(StringTable.GetString(157843141) + mes.ToString());
        }

        protected void LogResponse(object mes, EventArgs e)
        {
            Logging.Logger.Debug(StringTable.GetString(157843170) + mes.ToString());
            base.History.Debug(StringTable.GetString(157843170) + mes.ToString());
        }

        /// <summary>
        /// Called by ConnectorSerialUSPD with a boxed bool: true from Connect and false from Close.
        /// Both fConnect and fSetConfig follow that value, so a failed HTTP request that closes the
        /// connector also marks the configuration as not set.
        /// </summary>
        protected void event_connect(object connect_status, EventArgs arg)
        {
            bool flag = (bool) connect_status;
            base.fConnect = flag;
            base.fSetConfig = flag;
        }

        protected override void CloseConnect()
        {
        }

        /// <summary>
        /// Only logs in with the node's stored credentials. Unlike the overload below, it does not
        /// load the structure or connect the connector.
        /// </summary>
        protected override bool TryConnect()
        {
            return this.uspdClient.CreateSession(this.uspdNode.Login, this.uspdNode.Paswprd);
        }

        /// <summary>
        /// The connection counts as made only if login succeeds and the returned structure is
        /// non-null, has a non-empty Address and non-null Connections and Places. Only then is the
        /// connector "connected", which raises event_connect(true). Any other outcome clears the
        /// GUI links of every point and returns false.
        /// </summary>
        protected override bool TryConnect(ConfigConnectRead conf)
        {
            if (this.uspdClient.CreateSession(this.uspdNode.Login, this.uspdNode.Paswprd))
            {
                this.structObject = this.uspdClient.GetStruct();
                if ((this.structObject != null) && ((!(this.structObject.Address == string.Empty) && (this.structObject.Connections != null)) && (this.structObject.Places != null)))
                {
                    base.Device.ComPort.Connect(conf);
                    return true;
                }
            }
            this.ClearGuiNodes();
            return false;
        }

        /// <summary>
        /// Sets GuiNode to null on the device of every point in every configuration. It runs
        /// whenever TryConnect(conf) fails.
        /// </summary>
        private void ClearGuiNodes()
        {
            foreach (ConfigConnectRead read in this.configs)
            {
                foreach (PointInfo info in read.Points)
                {
                    info.Device.GuiNode = null;
                }
            }
        }

        /// <summary>
        /// Returns the fixed quality 0xe4 for any configuration, the same code used for
        /// Unauthorized and NotFound responses.
        /// </summary>
        protected override short TryConnectConfigQualities(ConfigConnectRead confRead)
        {
            return 0xe4;
        }

        /// <summary>
        /// Resolves the concentrator device for a batch of points in three steps. It matches the
        /// connection by port name, then the port configuration by speed and data bits, then the
        /// device by trimmed address and device type, using the first point in rInfs. The first
        /// match wins at each step. It depends on structObject from a successful TryConnect(conf),
        /// and rInfs must contain at least one element.
        /// </summary>
        protected override void SetupDeviceDriver(IReadInfo[] rInfs, ConfigConnectRead config)
        {
            uspd2_device device = this.DeviceUSPD;
            PointInfo info = rInfs[0] as PointInfo;
            // The map and the GUID are reset first, so a configuration that finds no match cannot
            // reuse the device or resources resolved for the previous one.
            device.DevP_ResP.Clear();
            device.GuidDevice = string.Empty;
            Pulsar.USPD.OutputV2.Connection connection = null;
            foreach (Pulsar.USPD.OutputV2.Connection connection2 in this.structObject.Connections)
            {
                if (connection2.Port == config.ConnectConfNode.PortName)
                {
                    connection = connection2;
                    break;
                }
            }
            if (connection == null)
            {
                Logging.Logger.Warn(StringTable.GetString(157842973) + config.ConnectConfNode.ParentConnect.DisplayName);
                base.History.Warning(StringTable.GetString(157842973) + config.ConnectConfNode.ParentConnect.DisplayName);
            }
            else
            {
                Pulsar.USPD.OutputV2.Config config2 = null;
                foreach (Pulsar.USPD.OutputV2.Config config3 in connection.Configs)
                {
                    if ((config3.Speed == config.ConnectConfNode.Speed) && (config3.DataBit == config.ConnectConfNode.DataBit))
                    {
                        config2 = config3;
                        break;
                    }
                }
                if (config2 == null)
                {
                    Logging.Logger.Warn(StringTable.GetString(157843056) + config.ConnectConfNode.DisplayName);
                    base.History.Warning(StringTable.GetString(157843056) + config.ConnectConfNode.DisplayName);
                }
                else
                {
                    // Setting Model also builds the inner device driver that the journal text
                    // methods delegate to. If no device matches, GuidDevice stays empty and Model
                    // keeps its previous value.
                    foreach (Pulsar.USPD.OutputV2.Device device2 in config2.Devices)
                    {
                        if ((rInfs[0].NumbeDev.Trim() == device2.Address.Trim()) && (rInfs[0].typ_dev == device2.DeviceType))
                        {
                            device.GuidDevice = device2.Guid;
                            device.Model = device2.DeviceType;
                            break;
                        }
                    }
                    // The map is filled even when no device matched. Points that share a
                    // ParametrRead keep the resource of the first such point, for example two
                    // points both reading "P" map to the first point's ResIndefer.
                    foreach (IReadInfo info2 in rInfs)
                    {
                        info = info2 as PointInfo;
                        if (!device.DevP_ResP.ContainsKey(info.ParametrRead))
                        {
                            device.DevP_ResP.Add(info.ParametrRead, info.Node.ResourceParameter.Type.ResIndefer);
                        }
                    }
                }
            }
        }

        protected override void SetupDeviceDriver(int deviceTypeId, ConfigConnectRead config)
        {
        }

        protected override DeviceWork.DeviceBase Device
        {
            get
            {
                return base.Device;
            }
            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// The getter reads the connector's flag rather than the value stored by the setter, so the
        /// connection state follows ConnectorSerialUSPD.Connect and Close.
        /// </summary>
        protected override bool fConnect
        {
            get
            {
                return base.Device.ComPort.Connected;
            }
            set
            {
                base.fConnect = value;
            }
        }

        /// <summary>
        /// This is an as-cast, so it yields null if Device has been replaced by anything other than
        /// a uspd2_device.
        /// </summary>
        protected uspd2_device DeviceUSPD
        {
            get
            {
                return (base.Device as uspd2_device);
            }
        }

        /// <summary>
        /// Implements the serial connector interface without any port. Connect and Close only flip
        /// the connected flag and report it through the callback. The byte methods return null, DTR
        /// and RTS ignore their values, and the timing, repeat and byte-info properties only store
        /// what they are given.
        /// </summary>
        public class ConnectorSerialUSPD : IConnectorSerial
        {
            private object config;
            private bool connected;
            private EventHandler connectEvent;
            private int befoTime;
            private int afteTime;
            private int maxRepeat;
            private SerialBytes infoSendBytes;
            private SerialBytes infoGetBytes;
            private FindEnd findEnd;
            /// <summary>
            /// canRead and typeConnect are readonly and never assigned here, so CanRead and
            /// TypeConnect return 0.
            /// </summary>
            private readonly int canRead;
            private readonly int typeConnect;
            private EventsHistory history = null;

            public ConnectorSerialUSPD(EventHandler connect_event)
            {
                this.connectEvent = connect_event;
            }

            /// <summary>
            /// ConInf is ignored. Connect always succeeds and reports true to the owner through
            /// connectEvent.
            /// </summary>
            public bool Connect(object ConInf)
            {
                this.connected = true;
                this.connectEvent(this.connected, null);
                return this.connected;
            }

            public byte[] ReadBytes(int cnt)
            {
                return null;
            }

            public byte[] SendArray(byte[] OutBytes)
            {
                return null;
            }

            public byte[] SendArray(byte[] OutBytes, object readparam)
            {
                return null;
            }

            public bool Connected
            {
                get
                {
                    return this.connected;
                }
            }

            public int BefoTime
            {
                get
                {
                    return this.befoTime;
                }
                set
                {
                    this.befoTime = value;
                }
            }

            public int AfteTime
            {
                get
                {
                    return this.afteTime;
                }
                set
                {
                    this.afteTime = value;
                }
            }

            public int MaxRepeat
            {
                get
                {
                    return this.maxRepeat;
                }
                set
                {
                    this.maxRepeat = value;
                }
            }

            /// <summary>
            /// Only remembers the object so GetConfig can return it, and always returns true.
            /// </summary>
            public bool SetConfig(object ConfigInfo)
            {
                this.config = ConfigInfo;
                return true;
            }

            public object GetConfig()
            {
                return this.config;
            }

            public SerialBytes InfoSendBytes
            {
                get
                {
                    return this.infoSendBytes;
                }
                set
                {
                    this.infoSendBytes = value;
                }
            }

            public SerialBytes InfoGetBytes
            {
                get
                {
                    return this.infoGetBytes;
                }
                set
                {
                    this.infoGetBytes = value;
                }
            }

            public FindEnd FindE
            {
                get
                {
                    return this.findEnd;
                }
                set
                {
                    this.findEnd = value;
                }
            }

            public int CanRead
            {
                get
                {
                    return this.canRead;
                }
            }

            public bool DTR
            {
                set
                {
                }
            }

            public bool RTS
            {
                set
                {
                }
            }

            public int TypeConnect
            {
                get
                {
                    return this.typeConnect;
                }
            }

            public EventsHistory History
            {
                get
                {
                    return this.history;
                }
                set
                {
                    this.history = value;
                }
            }

            /// <summary>
            /// Reports false through the callback, which makes the owning ConnectReadUspd2_v2 clear
            /// fConnect and fSetConfig. The device calls this on Unauthorized and NotFound
            /// responses.
            /// </summary>
            public void Close()
            {
                this.connected = false;
                this.connectEvent(this.connected, null);
            }
        }

        /// <summary>
        /// Device object that answers the framework's read, archive, journal and write calls by
        /// HTTP requests to the concentrator for the device identified by GuidDevice.
        /// </summary>
        public class uspd2_device : DeviceWork.DeviceBase
        {
            private UspdClientV2 client;
            private DeviceWork.DeviceBase deviceDriver = null;
            private string guidDevice;
            /// <summary>
            /// Maps a point's parameter name (NameP2 in requests) to the concentrator's resource
            /// identifier. SetupDeviceDriver fills it, and a name missing here yields quality 4
            /// without any request.
            /// </summary>
            public Dictionary<string, string> DevP_ResP = new Dictionary<string, string>();

            public uspd2_device(UspdClientV2 uspd)
            {
                this.client = uspd;
            }

            /// <summary>
            /// Both journal-text methods delegate to the driver built in the Model setter, so they
            /// need Model to have been set first.
            /// </summary>
            public override string GetJournalDescr(int JID)
            {
                return this.deviceDriver.GetJournalDescr(JID);
            }

            public override string GetJournalEventText(int JID, DeviceWork.ParamValueEvent PVE)
            {
                return this.deviceDriver.GetJournalEventText(JID, PVE);
            }

            /// <summary>
            /// Sends one archive request per parameter, unlike GetCurrPars, which batches. Each
            /// result is stored in arh.vals either as a single ParametrValue or, on success, as an
            /// ArrayList of values. For HTTP statuses not listed below, vals is left unchanged.
            /// </summary>
            public override void GetArhPars(DeviceWork.ParamValArh[] PVs)
            {
                string resInfo = string.Empty;
                for (int i = 0; i < PVs.Length; i++)
                {
                    int num2;
                    Pulsar.USPD.OutputV2.ResponseArhiv.Arhiv report;
                    DeviceWork.ParamValArh arh = PVs[i];
                    if (this.DevP_ResP.ContainsKey(arh.NameP2))
                    {
                        // int.Parse throws FormatException if NameP3 is not an integer. The switch
                        // renumbers the archive kind before the request: 4→1, 1→2, 2→4, 3 and 6→8,
                        // anything else→0. For example, NameP3 "6" sends 8 as the archive type.
                        num2 = int.Parse(arh.NameP3);
                        switch (num2)
                        {
                            case 4:
                                num2 = 1;
                                break;

                            case 1:
                                num2 = 2;
                                break;

                            case 2:
                                num2 = 4;
                                break;

                            case 3:
                            case 6:
                                num2 = 8;
                                break;

                            default:
                                num2 = 0;
                                break;
                        }
                        resInfo = this.DevP_ResP[arh.NameP2];
                        report = this.client.Archive(this.GuidDevice, resInfo, num2, arh.DateStart, arh.DateEnd);
                        switch (this.client.Status)
                        {
                            case HttpStatusCode.Unauthorized:
                                arh.vals = new DeviceWork.ParametrValue
                                {
                                    Time = DateTime.Now,
                                    Qualit = 0xe4
                                };
                                this.ComPort.Close();
                                break;

                            case HttpStatusCode.NotFound:
                                arh.vals = new DeviceWork.ParametrValue
                                {
                                    Time = DateTime.Now,
                                    Qualit = 0xe4
                                };
                                this.ComPort.Close();
                                break;

                            case HttpStatusCode.BadRequest:
                            case HttpStatusCode.InternalServerError:
                                arh.vals = new DeviceWork.ParametrValue
                                {
                                    Time = DateTime.Now,
                                    Qualit = 4
                                };
                                break;

                            case HttpStatusCode.OK:
                                if (report == null)
                                {
                                    arh.vals = new DeviceWork.ParametrValue
                                    {
                                        Time = DateTime.Now,
                                        Qualit = 4
                                    };
                                }
                                else
                                {
                                    // The continue statements in this inner switch continue the
                                    // outer for loop, skipping the quality-4 fallback below.
                                    switch (report.Status)
                                    {
                                        case 4:
                                            arh.vals = new DeviceWork.ParametrValue
                                            {
                                                Time = DateTime.Now,
                                                Value = null,
                                                Qualit = 4
                                            };
                                            continue;

                                        case 5:
                                            arh.vals = new DeviceWork.ParametrValue
                                            {
                                                Time = DateTime.Now,
                                                Value = null,
                                                Qualit = 4
                                            };
                                            continue;

                                        case 3:
                                            arh.vals = new DeviceWork.ParametrValue
                                            {
                                                Time = DateTime.Now,
                                                Value = null,
                                                Qualit = 8
                                            };
                                            continue;

                                        // Report statuses 0 to 2 carry data. Every entry becomes a
                                        // value with its own timestamp, converted value and
                                        // quality, in the order the concentrator returned them.
                                        case 0:
                                        case 1:
                                        case 2:
                                        {
                                            ArrayList list = new ArrayList();
                                            foreach (Pulsar.USPD.OutputV2.ResponseCurrent.CurrentData data in report.result)
                                            {
                                                DeviceWork.ParametrValue value2 = new DeviceWork.ParametrValue
                                                {
                                                    Time = data.datetime,
                                                    Value = data.ValueConvert,
                                                    Qualit = data.Quality
                                                };
                                                list.Add(value2);
                                            }
                                            arh.vals = list;
                                            continue;
                                        }
                                        default:
                                            arh.vals = new DeviceWork.ParametrValue
                                            {
                                                Time = DateTime.Now,
                                                Value = null,
                                                Qualit = 4
                                            };
                                            continue;
                                    }
                                }
                                break;
                        }
                        // Reached for mapped parameters, so only parameters missing from DevP_ResP
                        // fall through to the quality-4 assignment below.
                        continue;
                    }
                    arh.vals = new DeviceWork.ParametrValue
                    {
                        Time = DateTime.Now,
                        Qualit = 4
                    };
                }
            }

            /// <summary>
            /// Splits the parameters into mapped ones, collected in list with their resource IDs in
            /// resInfos at matching positions, and unmapped ones, which get quality 4 at once. It
            /// then makes one batched Current request, and no request at all if nothing is mapped.
            /// </summary>
            public override void GetCurrPars(DeviceWork.ParamVal[] PVs)
            {
                List<DeviceWork.ParamVal> list = new List<DeviceWork.ParamVal>();
                List<string> resInfos = new List<string>();
                for (int i = 0; i < PVs.Length; i++)
                {
                    DeviceWork.ParamVal item = PVs[i];
                    if (this.DevP_ResP.ContainsKey(item.NameP2))
                    {
                        resInfos.Add(this.DevP_ResP[item.NameP2]);
                        list.Add(item);
                    }
                    else
                    {
                        item.val = new DeviceWork.ParametrValue
                        {
                            Time = DateTime.Now,
                            Qualit = 4
                        };
                    }
                }
                if (list.Count != 0)
                {
                    int num2;
                    Pulsar.USPD.OutputV2.ResponseCurrent.CurrentData[] dataArray = this.client.Current(this.GuidDevice, resInfos.ToArray());
                    switch (this.client.Status)
                    {
                        case HttpStatusCode.Unauthorized:
                            foreach (DeviceWork.ParamVal val2 in list)
                            {
                                val2.val = new DeviceWork.ParametrValue
                                {
                                    Time = DateTime.Now,
                                    Qualit = 0xe4
                                };
                            }
                            this.ComPort.Close();
                            break;

                        case HttpStatusCode.NotFound:
                            foreach (DeviceWork.ParamVal val3 in list)
                            {
                                val3.val = new DeviceWork.ParametrValue
                                {
                                    Time = DateTime.Now,
                                    Qualit = 0xe4
                                };
                            }
                            this.ComPort.Close();
                            break;

                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.InternalServerError:
                            foreach (DeviceWork.ParamVal val4 in list)
                            {
                                val4.val = new DeviceWork.ParametrValue
                                {
                                    Time = DateTime.Now,
                                    Qualit = 4
                                };
                            }
                            return;

                        case HttpStatusCode.OK:
                            if (dataArray == null)
                            {
                                foreach (DeviceWork.ParamVal val5 in list)
                                {
                                    val5.val = new DeviceWork.ParametrValue
                                    {
                                        Time = DateTime.Now,
                                        Qualit = 4
                                    };
                                }
                            }
                            else
                            {
                                // Results are matched to parameters by position. For PVs [A
                                // mapped, B unmapped, C mapped], resInfos is [rA, rC], list is [A,
                                // C], dataArray[0] goes to A and dataArray[1] to C. Statuses not
                                // listed leave the values unchanged.
                                for (num2 = 0; num2 < list.Count; num2++)
                                {
                                    list[num2].val = new DeviceWork.ParametrValue
                                    {
                                        Time = dataArray[num2].datetime,
                                        Value = dataArray[num2].ValueConvert,
                                        Qualit = dataArray[num2].Quality
                                    };
                                }
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Reads one journal (JID) from TimeStart and fills resultjournals.result with a
            /// quality and event counts. On statuses not listed, the method returns without setting
            /// result.
            /// </summary>
            public override void GetJournalData(DeviceWork.JournalDataParamsArh resultjournals)
            {
                Pulsar.USPD.OutputV2.ResponseEvent.EventData data = this.client.Event(this.GuidDevice, resultjournals.TimeStart, resultjournals.JID);
                switch (this.client.Status)
                {
                    case HttpStatusCode.Unauthorized:
                        resultjournals.result = new DeviceWork.JournalDataResultsArh
                        {
                            Qualit = 0xe4,
                            ReadedEvents = 0,
                            RemainedEvents = 0
                        };
                        this.ComPort.Close();
                        break;

                    case HttpStatusCode.NotFound:
                        resultjournals.result = new DeviceWork.JournalDataResultsArh
                        {
                            Qualit = 0xe4,
                            ReadedEvents = 0,
                            RemainedEvents = 0
                        };
                        this.ComPort.Close();
                        break;

                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.InternalServerError:
                        resultjournals.result = new DeviceWork.JournalDataResultsArh
                        {
                            Qualit = 4,
                            ReadedEvents = 0,
                            RemainedEvents = 0
                        };
                        break;

                    case HttpStatusCode.OK:
                        if (data == null)
                        {
                            resultjournals.result = new DeviceWork.JournalDataResultsArh
                            {
                                Qualit = 4,
                                ReadedEvents = 0,
                                RemainedEvents = 0
                            };
                        }
                        else
                        {
                            // The journal's own status is checked next. Status 3 gives 0xe4 but,
                            // unlike the HTTP error cases, does not close the connector. Statuses
                            // 4, 5 and any unknown value give 4. Statuses 0 to 2 carry events.
                            switch (data.status)
                            {
                                case 3:
                                    resultjournals.result = new DeviceWork.JournalDataResultsArh
                                    {
                                        Qualit = 0xe4,
                                        ReadedEvents = 0,
                                        RemainedEvents = 0
                                    };
                                    return;

                                case 4:
                                case 5:
                                    resultjournals.result = new DeviceWork.JournalDataResultsArh
                                    {
                                        Qualit = 4,
                                        ReadedEvents = 0,
                                        RemainedEvents = 0
                                    };
                                    return;

                                case 0:
                                case 1:
                                case 2:
                                {
                                    DeviceWork.ParamValueEvent[] resParam = new DeviceWork.ParamValueEvent[data.result.Length];
                                    int index = 0;
                                    foreach (Pulsar.USPD.OutputV2.ResponseEvent.JournalData data2 in data.result)
                                    {
                                        DateTime time;
                                        DateTime parsed;
                                        // TimeEnd arrives as a string and is parsed with the
                                        // current culture. A value that cannot be parsed becomes
                                        // DateTime.MinValue instead of failing the whole journal.
                                        if (DateTime.TryParse(data2.TimeEnd, out parsed))
                                        {
                                            time = parsed;
                                        }
                                        else
                                        {
                                            time = DateTime.MinValue;
                                        }
                                        DeviceWork.ParamValueEvent event2 = new DeviceWork.ParamValueEvent
                                        {
                                            EventData = data2.data.ToArray(),
                                            EventDataUsed = data2.data.Count,
                                            TimeStart = data2.TimeStart,
                                            TimeEnd = time
                                        };
                                        resParam[index] = event2;
                                        index++;
                                    }
                                    resultjournals.PVE = resParam;
                                    // All returned events are reported as read with none
                                    // remaining, so the caller gets the whole batch in one call
                                    // with quality 0xc0.
                                    resultjournals.result = new DeviceWork.JournalDataResultsArh
                                    {
                                        Qualit = 0xc0,
                                        ReadedEvents = resParam.Length,
                                        RemainedEvents = 0
                                    };
                                    return;
                                }
                                default:
                                    resultjournals.result = new DeviceWork.JournalDataResultsArh
                                    {
                                        Qualit = 4,
                                        ReadedEvents = 0,
                                        RemainedEvents = 0
                                    };
                                    return;
                            }
                        }
                        break;
                    default:
                        return;
                }
            }

            /// <summary>
            /// Writes NewValue to the resource mapped from NameP2 and returns the concentrator's
            /// answer. Only NameP2 is used to find the resource. A successful write returns
            /// data.Value, whereas the read methods use ValueConvert.
            /// </summary>
            public override DeviceWork.ParametrValue NewCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5, object NewValue)
            {
                string resInfo;
                if (this.DevP_ResP.ContainsKey(NameP2))
                {
                    resInfo = this.DevP_ResP[NameP2];
                }
                else
                {
                    return new DeviceWork.ParametrValue
                    {
                        Time = DateTime.Now,
                        Qualit = 4
                    };
                }
                Pulsar.USPD.OutputV2.ResponseCurrent.CurrentData data = this.client.SetCurrent(this.GuidDevice, resInfo, NewValue);
                switch (this.client.Status)
                {
                    case HttpStatusCode.Unauthorized:
                        this.ComPort.Close();
                        return new DeviceWork.ParametrValue
                        {
                            Time = DateTime.Now,
                            Qualit = 0xe4
                        };

                    case HttpStatusCode.NotFound:
                        this.ComPort.Close();
                        return new DeviceWork.ParametrValue
                        {
                            Time = DateTime.Now,
                            Qualit = 0xe4
                        };

                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.InternalServerError:
                        return new DeviceWork.ParametrValue
                        {
                            Time = DateTime.Now,
                            Qualit = 4
                        };

                    case HttpStatusCode.OK:
                        if (data == null)
                        {
                            return new DeviceWork.ParametrValue
                            {
                                Time = DateTime.Now,
                                Qualit = 4
                            };
                        }
                        return new DeviceWork.ParametrValue
                        {
                            Time = data.datetime,
                            Value = data.Value,
                            Qualit = data.Quality
                        };
                }
                // Reached for any HTTP status not handled by the switch.
                return new DeviceWork.ParametrValue
                {
                    Time = DateTime.Now,
                    Qualit = 4
                };
            }

            public override int Model
            {
                get
                {
                    return base.Model;
                }
                // The inner driver is built from the new model before the base value changes, and
                // the journal-text methods depend on it.
                set
                {
                    this.deviceDriver = DeviceTools.DeviceInitializer.Init(value, null);
                    base.Model = value;
                }
            }

            public string GuidDevice
            {
                get
                {
                    return this.guidDevice;
                }
                set
                {
                    this.guidDevice = value;
                }
            }
        }
    }
}
