/*
 * Reads Pulsar radio devices over a radio link. The constructor picks the transport from the first
 * child node's mode: a local COM port, a TCP client or an HTTP LoRa uplink. Readed is the worker
 * loop. It waits for a configuration, then on each pass answers pending write tasks through
 * LoraClient downlink queues, and every five minutes makes sure each current-period task's device
 * has a fixed frame queued. It then either starts an HTTP uplink server or polls the serial link
 * for markers. Markers from both paths end in ProcessMarkers, which matches them to tasks by
 * factory number, checks the device model and sends decoded values, while a per-device state map
 * under its own lock feeds FillDiagnostics.
 */
using DeviceWork.CustomTransmitter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SerialTepl;
using PulsarWork;
using Pulsar.LoraRpc;
using ReaderTepl.Diagnostics;
using DeviceWork;
using Logging;
using ReaderTepl.Handlers;
namespace ReaderTepl
{
    public sealed class RadioLinkConnectRead : RadioWakeableConnectRead
    {
        /// <summary>
        /// The diagnostics clock and the empty device-state map are set before the child check, so
        /// both exist even when the constructor returns early.
        /// </summary>
        public RadioLinkConnectRead(DirectReador reader, BDConfigTepl.ConnectNode con) : base(reader)
        {
            _sessionStartingTime = DateTime.Now;
            _deviceOnlineStatusList = new Dictionary<uint, DeviceRadioState>();//Основной список состояний устройств
            // With no child nodes the constructor returns before choosing a transport, so this
            // constructor sets neither ConnectorSerial nor its callbacks.
            if (con.ChildCount == 0)
            {
                Logging.Logger.AddMessage("Нет настраиваемых устройств, обратитесь к администратору");
                return;
            }
            // Only the first child node's RadioLinkPortMode is read, and it picks the transport
            // for the whole connection.
            switch (con[0].RadioLinkPortMode)
            {
                case SerialTepl.enRadioLinkMode.RS232:
                    ConnectorSerial = new SerialTepl.SerialPort();//связь через локальный COM-порт
                    break;
                case SerialTepl.enRadioLinkMode.TCPClient:
                    ConnectorSerial = new SerialTepl.SerialTCPRadioLInk();//связь через TCP-порт
                    break;
                case SerialTepl.enRadioLinkMode.HttpLora:
                    ConnectorSerial = new SerialTepl.SerialHttpLora();//связь через TCP-порт
                    break;
            }
            // Every frame the transport reports goes through OnGetBytesPort, which logs it and
            // checks it for a test-connection frame.
            ConnectorSerial.InfoGetBytes = OnGetBytesPort;
            ConnectorSerial.InfoSendBytes = OnSendBytesPort;
            ConnectorSerial.FindE = findend;
        }
        #region RadioLinkConnectRead
        public event ProcessMarkersHandler OnProcessMarkers;

        protected int findend(String s1, String s2)
        {

            return 0;
        }
        
        /// <summary>
        /// Создать конфигурацию
        /// </summary>
        /// <param name="configInfo">Конфигурация информационного обмена</param>
        /// <param name="connectConf">Конфигурации соединений</param>
        /// <returns>Объект конфигурации </returns>
        public override ConfigConnectRead NewConfig(object configInfo, BDConfigTepl.ConnectConfigNode connectConf)
        {
            // The new config is also kept in the inherited _configs list before being returned.
            var conf = new RadioLinkConfigConnect(configInfo, connectConf);
            _configs.Add(conf);
            return conf;
        }
        /// <summary>
        /// Logs each received frame as space-separated hex pairs and acts only on test-connection
        /// frames. It is reached from the transport and also through the SerialBytes wrappers given
        /// to PulsarRadiolink and the HTTP server.
        /// </summary>
        void OnGetBytesPort(byte[] b)
        {
            StringBuilder _sb = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
                _sb.Append(string.Format(" {0:X2}", b[i]));
            Logger.Debug(string.Format("Получен кадр {0} : {1}", b.Length, _sb));
            History.Info(string.Format("Получен кадр {0} : {1}", b.Length, _sb));
            // A frame is handled only when the two-byte result of PulsarM2.Checksum over the whole
            // frame reads as zero, the frame is exactly 18 bytes long and byte 4 equals 10;
            // anything else returns after logging.
            if (!(BitConverter.ToUInt16(PulsarM2.Checksum(b, b.Length, 0), 0) == 0 && b.Length == 18 && b[4] == 10)) return;
            Logger.AddMessage("Получен кадр тестового соединения");
            // Reversing bytes 0 to 3 in place makes BitConverter read the factory number in the
            // opposite byte order; on a little-endian machine the bytes 00 01 E2 40 give 123456.
            // The caller's buffer is changed by this step.
            Array.Reverse(b, 0, 4);
            UInt32 fn = BitConverter.ToUInt32(b, 0);
            try { fn = UInt32.Parse(fn.ToString("0000000000")); } catch { Logger.AddMessage("Найден кадр с неверным заводским номером!"); return; }
            // The work time is the eight bytes starting at offset 6, read in machine byte order
            // with no reversal.
            UInt64 worktime = BitConverter.ToUInt64(b, 6);
            Logger.AddMessage(String.Format("Заводской номер: {0}, Время работы: {1}", fn, worktime));
            // Only the first task whose factory number matches gets the value; the method returns
            // right after sending it.
            foreach (ConfigConnectRead.TaskBase task in GetAllTasks())
            {
                Logger.AddMessage("Проверка задания на тип: " + task.GetType().ToString());
                UInt32 zn;
                // A task without a Tag is matched by parsing its trimmed NumbeDev text, and an
                // unparsable number is logged and replaced with uint.MaxValue. Unlike
                // ProcessMarkers, the parsed number is not stored back into Tag.
                if (task.Tag == null)
                {
                    string fzn = task.Info.NumbeDev.Trim();
                    if (!UInt32.TryParse(fzn, out zn)) { History.Error(string.Format("Задание содержит неправильный заводской номер: {0}", fzn)); zn = uint.MaxValue; }
                }
                else
                    zn = Convert.ToUInt32(task.Tag);
                Logger.AddMessage("Target ZN: " + zn.ToString());
                if (zn != fn)
                    continue;
                Logger.AddMessage("Найден подходящий ЗН, отправка задания!");
                // The work time is sent as the value with quality 192 and the current local time.
                ParametrValue val = new ParametrValue() { Time = DateTime.Now, Value = worktime, Qualit = 192 };
                task.Executing = true;
                task.LastParamValue = null;
                task.SendDat(val);
                return;
            }
        }
        public override void Readed()
        {
            #region Определить переменные
            // Starting the timestamps a day in the past makes the five-minute queue check due on
            // the first pass, since one day is 1440 minutes.
            DateTime timeLastLoRaCheckUP = DateTime.Now.AddDays(-1);
            DateTime timeLastEmptyData = DateTime.Now.AddDays(-1);
            _sessionStartingTime = DateTime.Now;
            History.Debug("Начат сеанс опроса");
            //Дождатся готовности конфигурации
            ConfigConnectRead conf = null;
            // Polls every 100 ms for a configuration while the state is Undefined, Connected,
            // Error or Down; any other state ends Readed before any client is created.
            while (conf == null)
            {
                Thread.Sleep(100);
                var curState_ = State;
                if (curState_ == StateConnectRead.Undefined || curState_ == StateConnectRead.Connected || curState_ == StateConnectRead.Error || curState_ == StateConnectRead.Down)
                    conf = GetNextConfigConnectRead();
                else
                    return;
            }
            // One LoraClient serves the whole session; the loop below logs in with CreateSession
            // whenever its Status is not OK.
            _loraClient = new LoraClient(conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Point);
            History.Debug(String.Format("Обработка конфигурации {0}", conf.ConnectConfNode.DisplayName));
            // PulsarRadiolink works on the same transport as this object and hands raw frames back
            // through OnGetBytesPort.
            var deviceCommunication = new PulsarRadiolink(new SerialBytes(OnGetBytesPort)) { ComPort = ConnectorSerial };
            var listenPort = conf.ConnectConfNode.RADIOLINKInfo.IP_Port;
            var httpHandlerPath = "/api/uplink";
            // This instance is used only to ask whether the listen port is free.
            var httpPortConnection = new SerialHttpLora();
            #endregion
            #region Рабочий цикл обмена
            while (true)
            {
                // The same 100 ms pause is used at every early continue and at the end of each
                // pass.
                var noSeriaEvents = new Action(() => { Thread.Sleep(100/*shortSleep*/); });
                var curState = State;
                // Error and Down reset marker tracking and close the link, which also stops the
                // HTTP server, then retry after the pause. Any state other than Undefined or
                // Connected ends the loop.
                if (curState == StateConnectRead.Error || curState == StateConnectRead.Down)
                {
                    deviceCommunication.MarkerTracking.Reset();
                    CloseConnect();
                    noSeriaEvents();
                    continue;
                }
                else if (curState != StateConnectRead.Undefined && curState != StateConnectRead.Connected)
                    return;
                // Declared inside the loop, so the device EUI list starts empty on every pass and
                // is fetched again when needed.
                Dictionary<String, String> devsEUI = null;
                var taskWrite = conf.GetNextWrite();
                if (taskWrite != null)
                {
                    // If login fails, only this first write task is answered with quality 8 and
                    // cancelled, and no further write task is taken from the config on this pass.
                    taskWrite.Executing = true;
                    if (_loraClient.Status != HttpStatusCode.OK && !_loraClient.CreateSession(conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Login, conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Password))
                    {
                        var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 8 };
                        taskWrite.SendDat(paramValue);
                        taskWrite.Cancel();
                    }
                    else//пытается подключиться
                    {
                        var applicationFound = true;
                        if (devsEUI == null)
                        {
                            // A negative application id answers the task with quality 4, cancels
                            // it and skips the loop below.
                            var appId = _loraClient.GetApplicationID(conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Application);
                            if (appId < 0)
                            {
                                var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                                taskWrite.SendDat(paramValue);
                                taskWrite.Cancel();
                                applicationFound = false;
                            }
                            else
                                devsEUI = _loraClient.Get_devEUIs(appId);
                        }
                        if (applicationFound)
                        {
                            // Works through every pending write task in turn, using the same EUI
                            // list for all of them.
                            do
                            {
                                // An empty EUI for the task's device number gives quality 4. The
                                // continue jumps to the while test, so a null next task ends the
                                // loop.
                                var pulsarEUI = _loraClient.SearchPulsarEUI(devsEUI, taskWrite.Info.Device.Numbe);
                                if (pulsarEUI == String.Empty)
                                {
                                    var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                                    taskWrite.SendDat(paramValue);
                                    taskWrite.Cancel();
                                    taskWrite = conf.GetNextWrite();
                                    continue;
                                }
                                // Only the two type ids below are handled; a task with any other
                                // id is neither answered nor cancelled here before the next one is
                                // taken.
                                switch (taskWrite.Info.Node.ResourceParameter.Type.id)
                                {
                                    case 1143://"DeviceNoConnect":
                                    {
                                        // The requested value is echoed back with quality 192 and
                                        // nothing is queued.
                                        var paramValue = new ParametrValue() { Time = DateTime.Now, Value = taskWrite.WriteValue.Value, Qualit = 192 };
                                        taskWrite.SendDat(paramValue);
                                        taskWrite.Cancel();
                                        break;
                                    }
                                    case 1146: //"CorrectTime":
                                        {
                                            try
                                            {
                                                // A value that does not convert to Int32 throws into
                                                // the catch below and is answered with quality 4.
                                                // Zero picks the first fixed frame and any other
                                                // number picks the second.
                                                var flag = Convert.ToInt32(taskWrite.WriteValue.Value);
                                                byte[] ba = null;
                                                if (flag == 0)
                                                    ba = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x0B, 0x14, 0x8B, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xA1, 0x29, 0x10, 0x2C };
                                                else
                                                    ba = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x0B, 0x14, 0x8B, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5A, 0x95, 0x03, 0x68 };
                                                // The follow-up frame is queued only after the first
                                                // is accepted. When SetQueue returns zero or less,
                                                // the task is answered with quality 4 and cancelled.
                                                if (_loraClient.SetQueue(pulsarEUI, ba) > 0)
                                                {
                                                    // The task's answer does not depend on the result of
                                                    // the second SetQueue call.
                                                    var paramValue = new ParametrValue() { Time = DateTime.Now, Value = taskWrite.WriteValue.Value, Qualit = 192 };
                                                    ba = new byte[12] { 0x00, 0x00, 0x00, 0x00, 0x0A, 0x0C, 0x8C, 0x01, 0x01, 0x00, 0x1A, 0x6C };
                                                    _loraClient.SetQueue(pulsarEUI, ba);
                                                    taskWrite.SendDat(paramValue);
                                                    taskWrite.Cancel();
                                                }
                                                else
                                                {
                                                    var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                                                    taskWrite.SendDat(paramValue);
                                                    taskWrite.Cancel();
                                                }

                                            }
                                            catch
                                            {
                                                var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                                                taskWrite.SendDat(paramValue);
                                                taskWrite.Cancel();
                                            }
                                            break;
                                        }
                                }
                                taskWrite = conf.GetNextWrite();
                            } while (taskWrite != null);
                        }
                    }
                }
                DateTime curTime = DateTime.Now;

                // Elapsed time is compared in minutes with fractions, so 5.5 minutes since the
                // last check passes and exactly 5 does not.
                if (new TimeSpan(curTime.Ticks - timeLastLoRaCheckUP.Ticks).TotalMinutes > 5)//проверяет раз в 5 минут есть ли достолоность пакетам
                {
                    var taskCUP = conf.GetNextCurrPeriod();
                    Dictionary<String, String> _Dev = null;
                    // Ответ задаче отдается только на время ее выполнения
                    Action<ConfigConnectRead.TaskBase, ParametrValue> sendDat = (t, v) => { t.Executing = true; try { t.SendDat(v); } finally { t.Executing = false; } };
                    while (taskCUP != null)
                    {
                        // The timestamp moves only while a task is pending, so with no
                        // current-period tasks the check runs again on the next pass.
                        timeLastLoRaCheckUP = DateTime.Now;
                        // If login fails, every remaining current-period task is answered with
                        // quality 8 and the check ends for this pass.
                        if (_loraClient.Status != HttpStatusCode.OK && !_loraClient.CreateSession(conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Login, conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Password))
                        {
                            var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 8 };
                            do
                            {
                                sendDat(taskCUP, paramValue);
                                taskCUP = conf.GetNextCurrPeriod();
                            } while (taskCUP != null);
                            break;
                        }
                        // _Dev stays null in this block, so the application id and EUI list are
                        // fetched again for every task. A negative id answers all remaining tasks
                        // with quality 4.
                        if (_Dev == null)
                        {
                            var appId = _loraClient.GetApplicationID(conf.ConnectConfNode.RADIOLINKInfo.Chirpstack_Application);
                            if (appId < 0)
                            {
                                var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                                do
                                {
                                    sendDat(taskCUP, paramValue);
                                    taskCUP = conf.GetNextCurrPeriod();
                                } while (taskCUP != null);
                                break;
                            }
                            devsEUI = _loraClient.Get_devEUIs(appId);
                        }
                        var paedteu = _loraClient.SearchPulsarEUI(devsEUI, taskCUP.Info.Device.Numbe);
                        // A device with no EUI gets quality 4; a device that has one gets no
                        // answer on this path, only the queue check below.
                        if (paedteu == string.Empty)
                        {
                            var paramValue = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                            sendDat(taskCUP, paramValue);
                        }
                        else
                        {
                            // If no queued item's data equals the fixed text, the same 12-byte
                            // frame that the CorrectTime case queues second is added to the
                            // device's queue.
                            var deviceQueueIt = _loraClient.GetQueue(paedteu);
                            var isConfQueue = false;
                            foreach (var queueIt in deviceQueueIt)
                                if (queueIt.data == "AAAAAA6MjAA=")
                                {
                                    isConfQueue = true;
                                    break;
                                }
                            if (!isConfQueue)
                            {
                                var ba = new byte[12] { 0x00, 0x00, 0x00, 0x00, 0x0A, 0x0C, 0x8C, 0x01, 0x01, 0x00, 0x1A, 0x6C };
                                _loraClient.SetQueue(paedteu, ba);
                            }
                        }
                        taskCUP = conf.GetNextCurrPeriod();
                    }

                }



                /*приняты данные по адресу*/
                if (ConnectorSerial is SerialTepl.SerialHttpLora)
                {
                    // The server is started only while the port is free. Once it holds the port,
                    // later passes skip this block; CloseConnect stops it.
                    if (httpPortConnection.IsPortAvailable(listenPort))
                    {
                        // OnHttpGetBytesPort receives uplink frames for marker parsing and
                        // OnGetBytesPort gets them for the test-frame check; the handler type is
                        // registered before Start.
                        _http = new SerialTepl.Http.Server(new SerialTepl.Http.Server.ProcessMarkersDelegate(OnHttpGetBytesPort), new SerialBytes(OnGetBytesPort));
                        _http.RegisterHandler(httpHandlerPath, typeof(HttpChirpHandler));
                        _http.Start(listenPort, -1);
                        Logger.AddMessage($"Запущен {httpHandlerPath} handler, listen {listenPort}");
                        History.Info($"Запущен {httpHandlerPath} handler, listen {listenPort}");
                    }
                    // On the HTTP path Wakeup is handed to PulsarRadiolink and cleared on every
                    // pass, while the serial path hands it over only once markers have arrived.
                    if (Wakeup)
                    {
                        deviceCommunication.Wakeup = true;
                        Wakeup = false;
                    }
                }
                else
                {
                    curTime = DateTime.Now;
                    // A connection of TypeConnect 2 is treated as a SerialTCPRadioLInk: one zero
                    // byte is written, and fConnect takes the Connected value read afterwards.
                    if (ConnectorSerial.TypeConnect == 2 && ConnectorSerial.Connected && new TimeSpan(curTime.Ticks - timeLastEmptyData.Ticks).Seconds > 30)
                    {
                        ((SerialTepl.SerialTCPRadioLInk)ConnectorSerial).WriteStream(new byte[1] { 0 }, 1, 0);
                        fConnect = ConnectorSerial.Connected;
                        timeLastEmptyData = DateTime.Now;
                    }
                    // Until fSetConfig is true after TryConnectConfig, the pass only pauses and
                    // reads no markers.
                    TryConnectConfig(conf);
                    if (!fSetConfig)
                    {
                        noSeriaEvents();
                        continue;
                    }
                    // An empty batch from marker tracking pauses and starts the next pass.
                    var markers = deviceCommunication.MarkerTracking.Do();
                    if (markers.Count <= 0)
                    {
                        noSeriaEvents();
                        continue;
                    }
                    if (Wakeup)
                    {
                        deviceCommunication.Wakeup = true;
                        Wakeup = false;
                    }

                    // Serial markers are handled here on the worker loop; HTTP markers reach
                    // ProcessMarkers through OnHttpGetBytesPort.
                    ProcessMarkers(markers);
                }
                noSeriaEvents();
            }
            #endregion
        }

        /// <summary>
        /// Принять кадр от лоры
        /// </summary>
        /// <param name="b"></param>
        void OnHttpGetBytesPort(byte[] b)
        {
            // Logs the frame in the same hex form as OnGetBytesPort before any parsing.
            StringBuilder _sb = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
                _sb.Append(string.Format(" {0:X2}", b[i]));
            Logger.Debug(string.Format("Получен кадр {0} : {1}", b.Length, _sb));
            History.Info(string.Format("Получен кадр {0} : {1}", b.Length, _sb));
            // One marker is parsed from offset 0 over the whole buffer; a null result drops the
            // frame.
            PulsarRadiolink.Marker m = PulsarRadiolink.Marker.Parse(b, b.Length, 0);
            if (m == null) return;
            var list = new List<PulsarRadiolink.Marker>();
            list.Add(m);
            ProcessMarkers(list);
        }
        /// <summary>
        /// Процесс приема данных по радиоканалу
        /// </summary>
        public void ProcessMarkers(List<PulsarRadiolink.Marker> markers)
        {
            
            // Each marker is handled on its own, so a skipped marker does not stop the rest.
            foreach (var marker in markers)
            {
                var factoryNumber = marker.Address;
                var proto = marker.GetMarkerPrototype();
                // Without a field prototype nothing can be decoded, so the marker is skipped
                // before any device state is created.
                if (proto == null)
                {
                   History.Error($"Нет протокола для устройства с заводским номером {factoryNumber} и типом платы {marker.Version}");
                    continue;
                }
                History.Info($"Передача данных {marker.GetDeviceFriendlyName(false)} по заводскому номеру {factoryNumber}");
                DeviceRadioState deviceOnlineStatus;
                // The state map is shared with FillDiagnostics, so lookup and insert happen under
                // its lock; each factory number gets one state object, created the first time it
                // is seen.
                lock (_deviceOnlineStatusList)
                {
                    if (!_deviceOnlineStatusList.TryGetValue(factoryNumber, out deviceOnlineStatus))
                    {
                        //Добавляем в список
                        deviceOnlineStatus = new DeviceRadioState();
                        _deviceOnlineStatusList.Add(factoryNumber, deviceOnlineStatus);
                    }
                }
                
                // A faulted device is ignored from then on; nothing in this class clears the flag.
                if (deviceOnlineStatus.faulted)
                {
                    History.Warning(String.Format("Найдено несоответствие {0} типа устройств. Работа замена типа опрашиваемого устройства и текущего замена на нет соединения.", factoryNumber));
                    continue;
                }
                var mismatch = false;
                var modelType = marker.GetModelType();
                List<ConfigConnectRead.TaskBase> tasks = new List<ConfigConnectRead.TaskBase>();
                // Task access is guarded by the reader lock; the state-map lock is already
                // released, so this method never holds both locks at once.
                lock (reader)
                {
                    foreach (ConfigConnectRead.TaskBase task in GetAllTasks())
                    {
                        // The parsed factory number is cached in Tag, so each task's text is
                        // parsed once; a bad number is cached as uint.MaxValue.
                        if (task.Tag == null)
                        {
                            var ZNOfConfString = task.Info.NumbeDev.Trim();
                            if (!uint.TryParse(ZNOfConfString, out var ZNOfConf))
                            {
                                History.Error($"Задание содержит неправильный заводской номер: {ZNOfConfString}");
                                ZNOfConf = uint.MaxValue;
                            }
                            task.Tag = ZNOfConf;
                        }
                        // The (uint) cast unboxes, so Tag must hold a boxed uint here, whereas
                        // OnGetBytesPort reads Tag through Convert.ToUInt32.
                        if (marker.Address != (uint)task.Tag)
                            continue;
                        // A single matching task with a different device type is enough to fault
                        // the whole device, even when other tasks match.
                        if (modelType != task.Info.typ_dev)
                        {
                            mismatch = true;
                        }
                        else
                        {
                            tasks.Add(task);
                        }
                        //Если тип устройства не совпадает по конфигурации то все задания по данному устройству сожно сбросить в нет связи
                    }
                }
                // On a mismatch no task is served and LastReceiveTime is left as it was, so
                // diagnostics then show the faulted text instead of a time.
                if (mismatch)
                {
                    History.Error($"Найдено несоответствие типов устройств с заводским номером - {factoryNumber}");
                    deviceOnlineStatus.faulted = true;
                    continue;
                }
                // The receive time is recorded even when no task matches, so diagnostics still
                // show the device as heard.
                deviceOnlineStatus.LastReceiveTime = marker.ReceiveTime;
                if (tasks.Count <= 0)
                {
                    History.Error($"Нет заданий на устройство с заводским номером {factoryNumber}");
                    continue;
                }
                History.Error($"Обработка {tasks.Count} заданий на устройство с заводским номером {factoryNumber}");
                for (int iT = 0; iT < tasks.Count; iT++)
                {
                    var task = tasks[iT];
                    // archiveType is used only in the log message below.
                    var archiveType = 0;
                    if (task is ConfigConnectRead.TaskArhLacking)
                        archiveType = ((ConfigConnectRead.TaskArhLacking)task).ArchiveType;
                    var parametrRead = task.Info.ParametrRead;
                    // The first prototype field whose Type equals the task's parameter is used,
                    // and its position in the prototype list is the index passed to ReadData; a
                    // match at position 3 reads field 3 of the marker.
                    var protoField = proto.FirstOrDefault((fieldProto => fieldProto.Type == parametrRead));
                    if (protoField == null)
                    {
                        History.Error($"Нет прототипа поля для параметра = {parametrRead} архива = {archiveType}");
                        continue;
                    }
                    var value = marker.ReadData(proto.IndexOf(protoField));
                    History.Debug($"Задание на параметр = {parametrRead} Значение после преобразования = {value.Value} Качество = {Qualities.GetCommentQualities(value.Qualit)}");
                    // Executing is raised around SendDat and lowered in the finally block, even
                    // when sending throws.
                    task.Executing = true;
                    try
                    {
                        var values = new ParametrValue[] { value };
                        // Status is written under the reader lock, the same lock used while the
                        // task list is built.
                        lock (reader)
                            task.Status = $"Получено значений в кадре = {values.Length}";

                        try
                        {
                            // A ThreadAbortException is caught with an empty handler, and .NET
                            // Framework raises it again at the end of that catch. Other exceptions
                            // are logged to both logs, and the loop moves on to the next task.
                            task.SendDat(values);
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception e)
                        {
                            History.Error(e.ToString());
                            Logger.Error(e, "Ошибка обработки задания");
                        }

                    }
                    finally
                    {
                        task.Executing = false;
                    }
                }
            }
        }
        protected override void CloseConnect()
        {
            // The HTTP server goes with the link on pause and stop; the next pass starts it again.
            _http?.Stop();
            base.CloseConnect();
        }
        /// <summary>
        /// Appends to the inherited diagnosticMessages list: the session start, the time elapsed
        /// since then, an empty message as a separator, then one line per device.
        /// </summary>
        protected override void FillDiagnostics()
        {
            Action<DiagnosticMessage> ActionSetLogMessages = (DiagnosticMessage mesage) =>
            {
                diagnosticMessages.Add(mesage);
            };

            DateTime now = DateTime.Now;
            ActionSetLogMessages(new DiagnosticMessage("Время начала сбора диагностической информации", _sessionStartingTime));
            // The elapsed TimeSpan counts from the later of constructor time and the start of
            // Readed, because Readed resets the start time.
            ActionSetLogMessages(new DiagnosticMessage("К-во секунд с начало сбора диагностической информации", now.Subtract(_sessionStartingTime)));
            ActionSetLogMessages(new DiagnosticMessage());
            // The state-map lock is held for the whole device walk, so ProcessMarkers cannot add a
            // device midway.
            lock (_deviceOnlineStatusList)
            {
                foreach (var group in this.OwnerConnect.ChildNod)
                {
                    // Only locked groups and locked devices with a numeric Numbe are listed; all
                    // others are skipped without a message.
                    if (!group.Locked) continue;
                    foreach (var device in group.ChildNod)
                    {
                        uint factoryNumber;
                        if (!device.Locked || !UInt32.TryParse(device.Numbe, out factoryNumber)) continue;
                        // The default text covers devices never seen in a marker; faulted devices
                        // show the text set below instead of a time.
                        string strStatus = "не обнаружено";
                        DeviceRadioState onlineStatus;
                        if (_deviceOnlineStatusList.TryGetValue(factoryNumber, out onlineStatus))
                        {
                            if (onlineStatus.faulted) strStatus = "Подключение";
                            else strStatus = onlineStatus.LastReceiveTime.ToString();
                        }
                        // The number is padded to at least six digits, so 4521 becomes 004521, and
                        // longer numbers print in full.
                        ActionSetLogMessages(new DiagnosticMessage(factoryNumber.ToString("000000"), strStatus));
                    }
                }
            }
        }
        /// <summary>
        /// Per-device record kept in the state map under the device's factory number.
        /// </summary>
        private sealed class DeviceRadioState
        {
            /// <summary>
            /// Set when a marker's model type differs from the device type of a task with the same
            /// factory number.
            /// </summary>
            public bool faulted;
            /// <summary>
            /// Copied from the marker's ReceiveTime each time a marker for the device passes the
            /// type check.
            /// </summary>
            public DateTime LastReceiveTime;
        }

        /// <summary>
        /// Set in the constructor and again when Readed starts.
        /// </summary>
        private DateTime _sessionStartingTime;
        //time of session starting - диагностика

        private readonly Dictionary<UInt32, DeviceRadioState> _deviceOnlineStatusList;

        /// <summary>
        /// Created at the start of Readed with the configured endpoint and reused for every later
        /// pass.
        /// </summary>
        private LoraClient _loraClient;

        /// <summary>
        /// Assigned each time Readed starts the HTTP server and stopped through CloseConnect.
        /// </summary>
        private SerialTepl.Http.Server _http;
        #endregion
    }
}
