/*
 * Keeps the polling model of one configuration database at run time. It connects to the database,
 * turns the configuration tree into registered connection readers, polled objects and points, and
 * sends write, archive, current-value and journal requests to the ConfigConnectRead that owns each
 * point id. Connect must run first. LoadStruct then clears every cache, rebuilds the connection
 * tree under StartInfo and registers all connections with force, and that registration reaches
 * down through polled objects to points. Start, Pause and Stop drive the ordinary, USPD and USPD2
 * reader lists, and most Add* request methods only accept work while State is Started. The
 * register and unregister methods keep the lookup maps, the Locked flags on nodes and the
 * PointsAvailable/PointsMissing events in step, while DirectPointTask shares one current-read task
 * per point and period among many callers.
 */
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.PropertysDevices;
using DeviceWork;
using Logging;
using SerialTepl;
using Fensavo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TeplClientOPC_UA;
using System.Threading;
using BDConfigTepl.Dictionary;
using Utils;
using Pulsar.USPD;
using DeviceTools;
using System.Xml;
using UspdController;

namespace ReaderTepl
{
    /// <summary>
    /// Class для работы с опросом прямыми подключениями. Является сущностью домена.
    /// </summary>
    public sealed partial class DirectReador : MarshalByRefObject, IProvidReador
    {

        #region Variables



        /// <summary>
        /// Ссылка на базу конфигурации
        /// </summary>
        private BDConfigTepl.BDNode _dbNode;

        /// <summary>
        /// Состояние читателя
        /// </summary>
        private StateReador _stateRead = StateReador.Stoped;

        /// <summary>
        /// Guards State and the request and current-task bookkeeping. Start, Pause, Stop, CancelAll
        /// and the task-controller calls lock on the instance itself instead, so the two locks
        /// protect different sequences.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// List активных текущих задач
        /// </summary>
        private readonly List<DirectPointTask> _activeCurrentTasks = new List<DirectPointTask>();

        /// <summary>
        /// List привязки номера порта GSM соединения
        /// </summary>
        private readonly Dictionary<GSMConnectRead, int> _portNumberGSMToConnect = new Dictionary<GSMConnectRead, int>();

        /// <summary>
        /// Document структуры
        /// </summary>
        private XmlDocument _dsStruct;

        /// <summary>
        /// Document паттернов
        /// </summary>
        private XmlDocument _dsPatterns;

        /// <summary>
        /// Таймер присутствия сессии
        /// </summary>
        private Timer _timer_object;

        /// <summary>
        /// Task контроллер
        /// </summary>
        private Tasker _taskControl;

        /// <summary>
        /// List соединений
        /// </summary>
        private readonly List<ConnectRead> _listConnects = new List<ConnectRead>();

        /// <summary>
        /// List USPD соединений
        /// </summary>
        private readonly List<ConnectRead> _listUSPDReads = new List<ConnectRead>();

        /// <summary>
        /// List USPD2 соединений
        /// </summary>
        private readonly List<ConnectRead> _listUSPD2Reads = new List<ConnectRead>();

        /// <summary>
        /// Регистрационная информация точек по id точки учета
        /// </summary>
        private readonly Dictionary<int, PointInfo> _pointInfoByPointId = new Dictionary<int, PointInfo>();

        /// <summary>
        /// Опрашиваемые объекты по id точки учета
        /// </summary>
        private readonly Dictionary<int, ConfigConnectRead> _configReaderByPointId = new Dictionary<int, ConfigConnectRead>();

        /// <summary>
        /// Пулы модемов по номеру порта
        /// </summary>
        private readonly Dictionary<int, ModemPoolConnectRead> _pollModemPool = new Dictionary<int, ModemPoolConnectRead>();

        /// <summary>
        /// Опрашиваемые объекты по узлу объекта
        /// </summary>
        private readonly Dictionary<ConnectConfigNode, ConfigConnectRead> _configReaderByConfigNode = new Dictionary<ConnectConfigNode, ConfigConnectRead>();

        /// <summary>
        /// Соединения по узлу соединения
        /// </summary>
        private readonly Dictionary<ConnectNode, ConnectRead> _connectReadByConnectNode = new Dictionary<ConnectNode, ConnectRead>();

        /// <summary>
        /// USPD соединения по узлу USPD
        /// </summary>
        private readonly Dictionary<IUSPDNode, ConnectRead> _usrdReadByConnectNode = new Dictionary<IUSPDNode, ConnectRead>();

        /// <summary>
        /// Настройки используемых машин
        /// </summary>
        public readonly Dictionary<DeviceNode, Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase>> htDeviceProperties = new Dictionary<DeviceNode, Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase>>();

        #endregion

        /// <summary>
        /// The reader is unusable until Connect has set DbNode. LoadStruct builds the connection
        /// tree only after Connect was given a StartInfo.
        /// </summary>
        public DirectReador() { }

        /// <summary>
        /// Словарь всех считывателей
        /// </summary>
        public static readonly Dictionary<BDConfigTepl.BDNode, DirectReador> DbReaders = new Dictionary<BDConfigTepl.BDNode, DirectReador>();

        /// <summary>
        /// начальные настройки подключения к БД
        /// </summary>
        private StartInfo _startInfo;

        /// <summary>
        /// Возвращает структуру в формате XML
        /// </summary>
        /// <param name="plc_id">id узла с которого подгружаем</param>
        public XmlDocument GetStructure(int plc_id, string filtr)
        {
            if (!Connection.Connected)
                return null;

            try
            {
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Возвращает всю структуру базы в формате XML: объекты учета (place) и их параметры
        /// (parameter); filtr - часть имени параметра, пустой - все параметры
        /// </summary>
        public XmlDocument GetFullStructure(string filtr)
        {
            // Needs a database node and a live connection. A null filter becomes the empty string,
            // and string.Contains with an empty string matches every parameter name.
            if (DbNode == null || !Connection.Connected)
                return null;

            try
            {
                var doc = new XmlDocument();
                // The single root element. Every place and parameter element is attached below it
                // by the recursive walk.
                var root = doc.AppendChild(doc.CreateElement("root"));
                AppendStructure(doc, root, DbNode, filtr ?? string.Empty);
                return doc;
            }
            catch (Exception ex)
            {
                // Any exception during the walk discards the partly built document, so callers get
                // either the whole tree or null.
                Logger.Error(ex, "Ошибка построения структуры");
                return null;
            }
        }

        /// <summary>
        /// Walks the configuration tree depth-first and emits only two kinds of element. Assessment
        /// nodes always become place elements. Resource parameters become parameter elements only
        /// when their display name contains the filter. Every other node, including a parameter
        /// that fails the filter, emits nothing itself, and its children are attached to the
        /// nearest emitted ancestor. For example, root → list node → place A → parameter P becomes
        /// root/place A/parameter P.
        /// </summary>
        private static void AppendStructure(XmlDocument doc, XmlNode parent, NodeConfig node, string filtr)
        {
            foreach (var child in node.ChildNod)
            {
                XmlElement el;
                // Places are emitted whatever the filter, so a place with no matching parameter
                // still appears as an empty element.
                if (child is BDConfigTepl.Assessment.Node)
                    el = doc.CreateElement("place");
                else if (child is ResourceParameter rp && (rp.DisplayName ?? string.Empty).Contains(filtr))
                {
                    el = doc.CreateElement("parameter");
                    // A parameter with no Type gets the attribute value from a null-conditional
                    // access, so nothing about the type is read when it is missing.
                    el.SetAttribute("type", rp.Type?.ResIndefer);
                }
                else
                {
                    // Промежуточные узлы (списки объектов и т.п.) в XML не попадают.
                    AppendStructure(doc, parent, child, filtr);
                    // Recursing with the same parent XML element lifts this node's children one
                    // level up, and continue skips the attribute and append code that needs an
                    // element.
                    continue;
                }
                el.SetAttribute("id", child.id.ToString());
                el.SetAttribute("name", child.DisplayName);
                parent.AppendChild(el);
                // The children of an emitted node hang under its new element, which keeps the
                // place/parameter nesting of the database.
                AppendStructure(doc, el, child, filtr);
            }
        }

        /// <summary>
        /// Загрузка данных контингенций
        /// </summary>
        public XmlDocument GetPatternsContingency()
        {
            // After the first load that returns a document, every later call returns the cached
            // instance without touching the database.
            if (_dsPatterns != null)
                return _dsPatterns;
            if (!Connection.Connected)
                return null;

            try
            {
                // If this throws or returns null, _dsPatterns stays null and the next call tries
                // the database again.
                _dsPatterns = ConnectBDConfig.GetPatternsContingency(Connection);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, global::StringTable.GetString(157818657));
            }
            
            return _dsPatterns;
        }

        /// <summary>
        /// Возвращает комментарии точек контингенций в формате XML
        /// </summary>       
        public XmlDocument GetContingencyCommentsXML(int[] pointIds)
        {
            if (!Connection.Connected)
                return null;

            try
            {
                // Database failures are logged and turned into a null result, the same null as for
                // a closed connection.
                return ConnectBDConfig.GetContingencyCommentsXML(pointIds, Connection);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, global::StringTable.GetString(157818014));
            }

            return null;
        }

        /// <summary>
        /// Состояние считывателя
        /// </summary>
        public StateReador State
        {
            get
            {
                // Reads and writes go through _locker so that a thread polling State sees the
                // value set inside Start/Stop under a different lock.
                lock (_locker)
                    return (_stateRead);
            }
            set
            {
                lock (_locker)
                    _stateRead = value;
            }
        }

        /// <summary>
        /// Узлы (словари)
        /// </summary>
        public BDConfigTepl.Dictionary.DictionariesNode Dictionaries { get { return (DbNode != null) ? DbNode.Dictionaries : null; } }

        public Tasker TaskControl { get { return _taskControl; } set { _taskControl = value; } }

        #region Методы интерфейса

        #region Методы интерфейса IProvidReador

        /// <summary>
        /// Соединение с датасервером
        /// </summary>
        public bool Connect(object startInf)
        {
            // Cleared first so that a call with null or a BDNode leaves no StartInfo from an
            // earlier call. Close and LoadStruct depend on StartInfo to tell the two kinds of
            // connection apart.
            _startInfo = null;

            if (startInf == null)
                return (false);

            // An existing database node is adopted as it is, without opening a new connection.
            // StartInfo stays null, so LoadStruct returns null and Close never closes that node.
            if (startInf is BDConfigTepl.BDNode)
            {
                DbNode = (BDConfigTepl.BDNode)startInf;
                return Connection.Connected;
            }
            else
            {
                // Any argument that is neither a BDNode nor a StartInfo throws
                // InvalidCastException here, and nothing in this method catches it.
                _startInfo = (StartInfo)startInf;
                // Assigning DbNode goes through the setter, which moves this reader's entry in the
                // static DbReaders map to the new node.
                DbNode = new BDConfigTepl.BDNode(StartInfo.bdInfo);
                return (Connection.Connect(StartInfo.bdInfo.ConnectBase) == Fensavo.StorageResponce.Ok);
            }
        }

        /// <summary>
        /// Возобновление опроса
        /// </summary>
        public bool Start()
        {
            // Only a stopped or paused reader can start. The check runs before the instance lock,
            // so Started, Stating or Stoping all return false at once.
            if (State != StateReador.Stoped && State != StateReador.Paused)
                return false;

            // The instance lock serializes Start, Pause, Stop and CancelAll. State itself is still
            // set through _locker.
            lock (this)
            {
                try
                {
                    // Stating is visible while connections start, so the Add* methods reject
                    // requests until every connection has been asked to start.
                    State = StateReador.Stating;
                    // Connections already Started are left alone, so resuming from Paused only
                    // restarts the ones that are not running.
                    foreach (ConnectRead cr in ConnectReads)
                        if (cr.State != ConnectRead.StateConnectRead.Started)
                            cr.start();

                    //Запуск USPD соединений
                    foreach (ConnectRead cr in UspdReads)
                        if (cr.State != ConnectRead.StateConnectRead.Started)
                            cr.start();

                    //Запуск USPD2 соединений
                    foreach (ConnectRead cr in Uspd2Reads)
                        if (cr.State != ConnectRead.StateConnectRead.Started)
                            cr.start();

                    State = StateReador.Started;

                    // The task controller starts last, after State is Started, so the tasks it
                    // creates are accepted by the Add* methods.
                    if (TaskControl != null)
                        TaskControl.Start();

                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817366));
                }
            }
            // Reached only when a start step threw. The reader is marked Stoped even if some
            // connections were already started.
            State = StateReador.Stoped;
            return false;
        }

        /// <summary>
        /// Остановка опроса 
        /// </summary>
        public void Pause()
        {
            // Every connection is paused whatever its state, and the task controller keeps
            // running. If one Pause throws, the remaining connections are not paused and State
            // keeps its previous value.
            lock (this)
            {
                try
                {
                    //проверка соединения
                    foreach (ConnectRead cr in ConnectReads)
                        cr.Pause();

                    //проверка USPD соединения
                    foreach (ConnectRead cr in UspdReads)
                        cr.Pause();

                    foreach (ConnectRead cr in Uspd2Reads)
                        cr.Pause();

                    State = StateReador.Paused;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817381));
                }
            }
        }

        /// <summary>
        /// Закрыть соединение с датасервером
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                try
                {
                    // Stoping is set first, so Add* calls made during shutdown are refused.
                    State = StateReador.Stoping;

                    foreach (ConnectRead cr in ConnectReads)
                    {
                        if (cr.State != ConnectRead.StateConnectRead.Stoped)
                            cr.stop();
                    }

                    foreach (ConnectRead cr in UspdReads)
                    {
                        if (cr.State != ConnectRead.StateConnectRead.Stoped)
                            cr.stop();
                    }

                    foreach (ConnectRead cr in Uspd2Reads)
                    {
                        if (cr.State != ConnectRead.StateConnectRead.Stoped)
                            cr.stop();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817458));
                }
            }

            // The task controller is stopped outside the instance lock, after all connections have
            // been asked to stop.
            if (TaskControl != null)
                TaskControl.Stop();

            lock (this)
            {
                // Stoped is only reached after the controller stops, and it is set even when
                // stopping a connection threw.
                State = StateReador.Stoped;
            }
        }

        /// <summary>
        /// Остановка опроса и закрытие сессии
        /// </summary>
        public void Close()
        {
            // Order matters. Polling stops before the maps are cleared, because ClearCache only
            // forgets readers and does not stop them.
            Stop();
            ClearCache();
            // StartInfo is non-null only when Connect created the database node itself. A node
            // passed in by the caller is left open for its owner.
            if (StartInfo != null)
            {
                DbNode.Clouse();
            }
        }

        /// <summary>
        /// Создание задачи на запись
        /// </summary>
        /// <param name="points">массив идентификаторов записываемых объектов</param>
        /// <param name="NewVal">массив новых значений для этих объектов</param>
        /// <returns>задачи</returns>
        public ICancel[] AddWrite(ITaskIdent[] points, ParametrValue[] NewVal)
        {
            ICancel[] cs;
            lock (_locker)
            {
                // Requests are accepted only while State is Started, and State is read again under
                // _locker, which the thread already holds.
                if (State != StateReador.Started)
                    return null;

                try
                {
                    // Keeps the caller's order. The result slot and the NewVal entry for each
                    // point are found by its position in this list.
                    ArrayList lstPoints = new ArrayList(points);
                    cs = new ICancel[points.Length];
                    // Groups points by the ConfigConnectRead registered for their idPoint. Points
                    // with no registration are dropped, so their slots in cs stay null.
                    var ReadsTask = GetTasksGroupByRead(points);
                    if (ReadsTask == null)
                        return null;
                    foreach (ConfigConnectRead read in ReadsTask.Keys)
                    {
                        var p = (ReadsTask[read]).ToArray();
                        var vals = new ParametrValue[p.Length];
                        for (var i = 0; i < p.Length; i++)
                            vals[i] = NewVal[lstPoints.IndexOf(p[i])];
                        var css = read.AddWrite(p, vals);
                        for (var i = 0; i < p.Length; i++)
                            cs[lstPoints.IndexOf(p[i])] = css[i];
                    }
                    return cs;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817743));
                }
            }
            return null;
        }

        /// <summary>
        /// Создание задачи на чтение архива
        /// </summary>
        /// <param name="points">массив идентификаторов опрашиваемых объектов</param>
        /// <param name="TypeArh">тип архива (час/сутки/месяц)</param>
        /// <param name="DateStart">начало интервала чтения</param>
        /// <param name="DateEnd">конец интервала чтения</param>
        /// <returns>созданные задачи</returns>
        public ICancel[] AddReadArh(ITaskIdent[] points, int TypeArh, DateTime DateStart, DateTime DateEnd)
        {
            ICancel[] cs;
            lock (_locker)
            {
                if (State != StateReador.Started)
                    return null;

                try
                {
                    ArrayList lstPoints = new ArrayList(points);
                    cs = new ICancel[points.Length];
                    var ReadsTask = GetTasksGroupByRead(points);
                    if (ReadsTask == null)
                        return null;
                    foreach (ConfigConnectRead read in ReadsTask.Keys)
                    {
                        var p = (ReadsTask[read]).ToArray();
                        // Each group gets one archive request for the same type and interval, and
                        // the handles are scattered back by position as in AddWrite.
                        var css = read.AddReadArh(p, TypeArh, DateStart, DateEnd);
                        for (var i = 0; i < p.Length; i++)
                            cs[lstPoints.IndexOf(p[i])] = css[i];
                    }
                    return cs;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817836));
                }
            }
            return null;
        }

        /// <summary>
        /// Создание задачи на чтение текущих данных
        /// </summary>
        /// <param name="points">массив идентификаторов опрашиваемых объектов</param>
        /// <param name="Period">период опроса</param>
        /// <returns>массив задач на опрос</returns>
        public ICancel[] AddReadCurrent(ITaskIdent[] points, int Period)
        {
            ICancel[] cs;
            lock (_locker)
            {
                if (State != StateReador.Started)
                    return null;

                try
                {
                    ArrayList lstPoints = new ArrayList(points);
                    cs = new ICancel[points.Length];
                    var ReadsTask = GetTasksGroupByRead(points);
                    if (ReadsTask == null)
                        return null;
                    foreach (ConfigConnectRead read in ReadsTask.Keys)
                    {
                        var p = (ReadsTask[read]).ToArray();
                        // A positive period makes each point share a read. All callers asking for
                        // the same point id and period subscribe to one DirectPointTask, and only
                        // that task's main task is queued on the connection reader.
                        if (Period > 0)
                        {
                            foreach (var taskPoint in p)
                            {
                                // Finds a live shared task with the same point id and period. If
                                // one exists, this caller only subscribes and receives the last
                                // value at once.
                                var currentTask = InCurrentTask(taskPoint, Period);
                                ICancel css;
                                if (currentTask != null)
                                {
                                    css = currentTask.CreateTask(taskPoint);
                                }
                                else
                                {
                                    // The first request for a point and period creates the shared
                                    // task. RemCurrentTask is passed as its completion callback,
                                    // so it leaves _activeCurrentTasks when its last subscriber
                                    // cancels.
                                    var newCurrentTask = new DirectPointTask(taskPoint.idPoint, taskPoint.ownner, Period, RemCurrentTask);
                                    // The shared task itself is the identifier sent to the reader,
                                    // so values from the reader arrive in its OnSendData and are
                                    // fanned out to subscribers.
                                    newCurrentTask.SetMainTask(read.AddReadCurrent(new ITaskIdent[] { newCurrentTask }, Period)[0]);
                                    AddCurrentTask(newCurrentTask);
                                    // The caller gets a per-subscriber handle, not the main task.
                                    // Cancelling it only unsubscribes, unless it was the last
                                    // subscription.
                                    css = newCurrentTask.CreateTask(taskPoint);
                                }
                                cs[lstPoints.IndexOf(taskPoint)] = css;
                            }
                        }
                        else
                        {
                            // A zero or negative period skips the sharing, and the points go to
                            // the reader in one batch as given.
                            var css = read.AddReadCurrent(p, Period);
                            for (var i = 0; i < p.Length; i++)
                                cs[lstPoints.IndexOf(p[i])] = css[i];
                        }
                    }
                    return cs;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817673));
                }
            }
            return null;
        }

        /// <summary>
        /// Создание задачи на чтение архива c проверкой полноты
        /// </summary>
        /// <param name="points">массив идентификаторов опрашиваемых объектов</param>
        /// <param name="TypeArh">тип архива (час/сутки/месяц)</param>
        /// <param name="DateStart">начало интервала чтения</param>
        /// <returns>созданные задачи</returns>
        public ICancel[] AddReadArhLacking(ITaskIdent[] points, int TypeArh, DateTime DateStart)
        {
            ICancel[] cs;

            lock (_locker)
            {
                try
                {
                    ArrayList lstPoints = new ArrayList(points);
                    cs = new ICancel[points.Length];
                    var ReadsTask = GetTasksGroupByRead(points);
                    if (ReadsTask == null)
                        return null;
                    foreach (ConfigConnectRead read in ReadsTask.Keys)
                    {
                        var p = (ReadsTask[read]).ToArray();
                        var css = read.AddReadArhLacking(p, TypeArh, DateStart);

                        foreach (ICancelEx cancelEx in css)
                        {
                            // Every handle returned by AddReadArhLacking is expected to be a
                            // TaskArhLacking. Any other type throws InvalidCastException, which
                            // the catch below logs before returning null.
                            var task = (ConfigConnectRead.TaskArhLacking)cancelEx;
                            // For virtual-sum tasks, both dates are cut to the start of their
                            // archive period, and a starting sum is loaded when the sum began
                            // before the requested period.
                            if (task.IsVirtualSum)
                            {
                                var searchDate = DateTime.Now;
                                // For example, with HOURS, StartVirtualSum 10:45 becomes 10:00 and
                                // DateStart 12:20 gives searchDate 12:00. For an archive type not
                                // listed here, StartVirtualSum is unchanged and searchDate stays
                                // DateTime.Now.
                                switch (task.ArchiveType)
                                {
                                    case (int)ArchivesMeaning.HOURS:
                                        task.StartVirtualSum =
                                            new DateTime(task.StartVirtualSum.Year, task.StartVirtualSum.Month, task.StartVirtualSum.Day, task.StartVirtualSum.Hour, 0, 0);
                                        searchDate = new DateTime(task.DateStart.Year, task.DateStart.Month, task.DateStart.Day, task.DateStart.Hour, 0, 0);
                                        break;
                                    case (int)ArchivesMeaning.DAYS:
                                        task.StartVirtualSum = new DateTime(task.StartVirtualSum.Year, task.StartVirtualSum.Month, task.StartVirtualSum.Day);
                                        searchDate = new DateTime(task.DateStart.Year, task.DateStart.Month, task.DateStart.Day);
                                        break;
                                    case (int)ArchivesMeaning.MONTHS:
                                        task.StartVirtualSum = new DateTime(task.StartVirtualSum.Year, task.StartVirtualSum.Month, 1);
                                        searchDate = new DateTime(task.DateStart.Year, task.DateStart.Month, 1);
                                        break;
                                }

                                // Only a sum that began strictly before the searched period needs
                                // a starting value. Equal dates leave VirtualSum untouched.
                                if (task.StartVirtualSum < searchDate)
                                {
                                    // Reads the stored archive value of this point for exactly the
                                    // period at searchDate. GetArhivs returns null when
                                    // disconnected, and the Tabb access then throws into the catch
                                    // below.
                                    var dsRequestTask = GetArhivs(new[] { task.Point.idPoint }, task.ArchiveType, searchDate, searchDate);
                                    // Exactly one archived row is taken as the starting sum. No
                                    // row, or several, falls back to the point's Shift value.
                                    if (dsRequestTask.Tabb.Count == 1)
                                        task.VirtualSum = dsRequestTask.Tabb[0].DataValue;
                                    else
                                        task.VirtualSum = task.Info.Shift;
                                }
                            }
                        }

                        // Handles go back to the caller's positions, and points that no reader
                        // owns keep null slots.
                        for (var i = 0; i < p.Length; i++)
                            cs[lstPoints.IndexOf(p[i])] = css[i];
                    }
                    return cs;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817046));
                }
            }
            return null;
        }

        /// <summary>
        /// Принудительный запуск опроса архивов за недостающие сутки
        /// </summary>
        public bool ForceArchiveLackingRead(int[] prpList)
        {
            //Запуск опроса архива
            if (_taskControl == null)
                return false;

            // Collects point ids that have a reader but no archive-lacking task yet. The task
            // controller must create tasks for these.
            var emptyPoints = new List<int>();
            var catalog = new Dictionary<ConfigConnectRead, List<int>>();

            //Опрашиваем найденные соединения
            foreach (var prp in prpList)
            {
                ConfigConnectRead configRead;
                // Ids with no registered reader are skipped and are not added to emptyPoints, so
                // nothing is started for them.
                if (!_configReaderByPointId.TryGetValue(prp, out configRead))
                    continue;

                List<int> prpConfigRead;
                if (!catalog.TryGetValue(configRead, out prpConfigRead))
                {
                    prpConfigRead = new List<int>();
                    catalog.Add(configRead, prpConfigRead);
                }
                prpConfigRead.Add(prp);
            }

            foreach (var configRead in catalog.Keys)
            {
                // The task list is fetched once per reader and reused for every point grouped
                // under that reader.
                var tasks = configRead.GetAllTasks();
                foreach (var prp in catalog[configRead])
                {
                    var taskFind = false;
                    foreach (var taskObject in tasks)
                    {
                        if (!(taskObject is ConfigConnectRead.TaskArhLacking))
                            continue;

                        var task = (ConfigConnectRead.TaskArhLacking)taskObject;
                        // Every TaskArhLacking for the point is raised in priority, not just the
                        // first one, and a point with at least one such task is not restarted.
                        if (task.Info.prp_id == prp)
                        {
                            task.UpPriority();
                            taskFind = true;
                        }
                    }
                    if (!taskFind)
                        emptyPoints.Add(prp);
                }
            }
            // The controller is called even when emptyPoints is empty, and its result is the
            // return value whether or not any priorities were raised.
            return _taskControl.StartArchiveTaskByPoints(emptyPoints.ToArray());
        }

        /// <summary>
        /// Создание задачи на чтение журнала
        /// </summary>
        /// <param name="points">массив идентификаторов опрашиваемых объектов</param>
        /// <param name="DateStart">начало интервала чтения</param>
        /// <returns>созданные задачи</returns>
        public ICancel[] AddReadJournal(ITaskIdent[] points, DateTime DateStart)
        {

            ICancel[] cs;
            lock (_locker)
            {
                try
                {
                    ArrayList lstPoints = new ArrayList(points);
                    cs = new ICancel[points.Length];
                    var ReadsTask = GetTasksGroupByRead(points);
                    if (ReadsTask == null)
                        return null;
                    foreach (ConfigConnectRead read in ReadsTask.Keys)
                    {
                        var p = (ReadsTask[read]).ToArray();
                        var css = read.AddReadJournal(p, DateStart);
                        for (var i = 0; i < p.Length; i++)
                            cs[lstPoints.IndexOf(p[i])] = css[i];
                    }
                    return cs;
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157816881));
                }
            }
            return null;
        }

        /// <summary>
        /// Загрузка комментариев контингенции
        /// </summary>
        public void AddContingencyComment(int pointId, DateTime remote_time, string oper, string comment, string description)
        {
            if (!Connection.Connected)
                return;
            try
            {
                // Nothing is written when the connection is down, and insert errors are only
                // logged, so the caller gets no signal of failure.
                Connection.InsertContingencyComment(pointId, remote_time, oper, comment, description);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, global::StringTable.GetString(157816928));
            }
        }

        /// <summary>
        /// Чтение данных параметров из архвных таблиц
        /// </summary>
        /// <param name="parameterIds">массив id параметров</param>
        /// <param name="archiveType">тип архива</param>
        /// <param name="startDate">начало периода</param>
        /// <param name="endDate">окончание периода</param>
        /// <returns>таблица значений параметров</returns>
        public DSParamValMany GetArhivs(int[] parameterIds, int archiveType, DateTime startDate, DateTime endDate)
        {
            if (!Connection.Connected)
                return null;

            try
            {
                // Returns null both for a closed connection and for a failed query. Callers such
                // as AddReadArhLacking must handle null.
                return Connection.GetArhivMany(parameterIds, archiveType, startDate, endDate);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, global::StringTable.GetString(157817285));
            }

            return null;
        }

        /// <summary>
        /// Загрузка полной структуры считывателя
        /// </summary>
        public BDConfigTepl.NodeConfig LoadStruct()
        {
            // Without a database node or a StartInfo there is nothing to build, and the current
            // StartInfo, possibly null, is returned unchanged.
            if (DbNode == null || StartInfo == null)
                return StartInfo;

            // Every registration map and reader list is emptied before the tree is rebuilt.
            // Running readers are not stopped here.
            ClearCache();

            StartInfo.ClearChild();
            // A fresh connection root is created before the walk, because CreateConnAndReader adds
            // each connection node under ConnectNodes.
            SetConnectsNode(new ConnectsNode(DbNode.Dictionaries, Connection));
            // The connection root becomes a child of StartInfo, beside the USPD nodes and message
            // sources that the walk adds there.
            StartInfo.AddChild(ConnectNodes);
            // Copies message sources and connection nodes from the database tree into StartInfo
            // before any reader is registered.
            Navigator.ReqursiveLoop(DbNode, CreateConnAndReader);

            // Forced registration creates a reader for each connection and cascades through its
            // polled objects down to every point.
            RegisterConnects(ConnectNodes);
            // USPD groups hang directly under StartInfo, so they are registered as separate
            // connection sets after the ordinary ones.
            foreach (USPDNode uspdNode in StartInfo.ChildNod.OfType<USPDNode>())
                RegisterConnects(uspdNode);


            foreach (USPDNode2 uspdNode in StartInfo.ChildNod.OfType<USPDNode2>())
                RegisterConnects(uspdNode);

            //Регистрация пула модемов
            if (_pollModemPool.Count > 0 && _portNumberGSMToConnect.Count > 0)
            {
                // Each GSM connection whose place id matches a modem pool's place id is handed to
                // that pool. Pools and GSM connections are both keyed by PlaceID in
                // RegisterOtherConnections.
                foreach (var pair in _portNumberGSMToConnect)
                    if (_pollModemPool.ContainsKey(pair.Value))
                    {
                        _pollModemPool[pair.Value].AddGsmConnectRead(pair.Key);
                        // Removing it from _listConnects takes the GSM reader out of direct
                        // Start/Pause/Stop handling, so from then on it is driven through its
                        // modem pool.
                        _listConnects.Remove(pair.Key);
                    }
            }

            // Starts the session presence timer at once and repeats it every 10,000 ms. Each
            // LoadStruct call creates a new timer in this field.
            _timer_object = new Timer(Loop, null, 0, 10000);

            return StartInfo;
        }

        #endregion

        #endregion

        public void CancelAll()
        {
            // Does nothing on a stopped reader. Otherwise it cancels work on connection readers
            // under the instance lock, one reader at a time.
            if (State == StateReador.Stoped)
                return;

            lock (this)
            {
                while (ConnectReads.Length > 0)
                    ConnectReads[0].CancelAll();
            }
        }

        #region StartInfo

        /// <summary>
        /// начальные настройки подключения к БД
        /// </summary>
        public StartInfo StartInfo
        {
            get { return _startInfo; }
        }

        /// <summary>
        /// Сохранение информации о связи с БД
        /// </summary>
        /// <param name="startInfo">параметры подключения к БД</param>
        private void SetStartInfo(StartInfo startInfo)
        {
            _startInfo = startInfo;
        }
        #endregion

        #region DbNode

        /// <summary>
        /// Ссылка на базу конфигурации
        /// </summary>
        public BDConfigTepl.BDNode DbNode
        {
            get { return _dbNode; }
            set
            {
                // Setting the same node again changes nothing. A change removes the old node's
                // entry from DbReaders and then adds the new one, and Dictionary.Add throws if
                // another reader already holds that node.
                if (value != _dbNode)
                {
                    // remove from map
                    if (_dbNode != null)
                        DbReaders.Remove(_dbNode);

                    // The field is replaced between the remove and the add, so DbReaders never
                    // maps the old node to this reader after the switch.
                    _dbNode = value;

                    // add in map
                    if (_dbNode != null)
                        DbReaders.Add(_dbNode, this);
                }
            }
        }

        /// <summary>
        /// Подключение к БД
        /// </summary>
        /// <returns>подключение к БД</returns>
        public BDConfigTepl.ConnectBDConfig Connection
        {
            // Without a database node, every read builds a new empty ConnectBDConfig, so the
            // object is not shared between calls.
            get { return ((DbNode != null) ? DbNode.bdconnect : new BDConfigTepl.ConnectBDConfig()); }
        }

        /// <summary>
        /// Сохранение информации о узлах связи
        /// </summary>
        /// <param name="connectsNode">узлы связи</param>
        private void SetConnectsNode(ConnectsNode connectsNode)
        {
            _connectNodes = connectsNode;
        }

        /// <summary>
        /// Корневой узел связи
        /// </summary>
        private ConnectsNode _connectNodes = null;

        /// <summary>
        /// Корневой узел связи
        /// </summary>
        public ConnectsNode ConnectNodes
        {
            get { return _connectNodes; }
        }

        /// <summary>
        /// Возвращает считыватели USPD
        /// </summary>
        public ConnectRead[] UspdReads
        {
            // ToArray returns a copy, so callers iterate a snapshot while registration methods may
            // add or remove readers.
            get { return _listUSPDReads.ToArray(); }
        }


        /// <summary>
        /// Возвращает считыватели USPD2
        /// </summary>
        public ConnectRead[] Uspd2Reads
        {
            // Snapshot copy, like UspdReads.
            get { return _listUSPD2Reads.ToArray(); }
        }


        /// <summary>
        /// Возвращает считыватели
        /// </summary>
        public ConnectRead[] ConnectReads
        {
            // Snapshot copy of the directly managed readers. GSM readers handed to a modem pool
            // are no longer in this list.
            get { return _listConnects.ToArray(); }
        }
        #endregion

        #region Регистрация новых точек и объектов

        #region PointsAvailable / PointsMissing

        /// <summary>
        /// Событие запуска опроса на точках
        /// </summary>
        private EventHandler PointsAvailableDelegate;
        /// <summary>
        /// Событие запуска опроса на точках
        /// </summary>
        public event EventHandler PointsAvailable
        {
            add
            {
                // Subscription without a lock: a new combined delegate is built and stored only if
                // the field still holds the value it was built from. Otherwise the loop retries
                // with the newer value.
                var previous = PointsAvailableDelegate;
                EventHandler current;
                do
                {
                    current = previous;
                    var newEvent = (EventHandler)System.Delegate.Combine(current, value);
                    // CompareExchange returns the value it found. A mismatch with current means
                    // another thread changed the list in the meantime.
                    previous = System.Threading.Interlocked.CompareExchange(ref PointsAvailableDelegate, newEvent, current);
                } while (previous != current);
            }
            remove
            {
                var previous = PointsAvailableDelegate;
                EventHandler current;
                do
                {
                    // Same retry loop as add, with Delegate.Remove. Removing a handler that is not
                    // subscribed leaves the list as it was.
                    current = previous;
                    var removeEvent = (EventHandler)System.Delegate.Remove(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref PointsAvailableDelegate, removeEvent, current);
                } while (previous != current);
            }
        }

        /// <summary>
        /// Событие остановки опроса
        /// </summary>
        private EventHandler PointsMissingDelegate;
        /// <summary>
        /// Событие остановки опроса
        /// </summary>
        public event EventHandler PointsMissing
        {
            add
            {
                // Lock-free subscription, built the same way as PointsAvailable.
                var previous = PointsMissingDelegate;
                EventHandler current;
                do
                {
                    current = previous;
                    var newEvent = (EventHandler)System.Delegate.Combine(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref PointsMissingDelegate, newEvent, current);
                } while (previous != current);
            }
            remove
            {
                var previous = PointsMissingDelegate;
                EventHandler current;
                do
                {
                    current = previous;
                    var removeEvent = (EventHandler)System.Delegate.Remove(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref PointsMissingDelegate, removeEvent, current);
                } while (previous != current);
            }
        }

        #endregion


        #region PointNode

        /// <summary>
        /// Регистрация точку учета
        /// </summary>
        /// <param name="pointNode">Узел точку учета</param>
        /// <param name="configConnectRead">Опрашиваемый объект</param>
        /// <param name="force">Запрет на автоматическую генерацию заданий с зарегестрированными параметрами</param>
        /// <returns>Регистрационная информация для подсистемы опроса точки</returns>
        public PointInfo RegisterPointNode(PointNode pointNode, ConfigConnectRead configConnectRead = null, bool force = false)
        {
            // The owning polled object comes from the argument or, failing that, from the map of
            // the point's current config node. Without either the point cannot be registered and
            // null is returned.
            if ((configConnectRead == null) && (!_configReaderByConfigNode.TryGetValue(pointNode.CurrentConfigNode, out configConnectRead)))
                return null;

            PointInfo pointInfo = null;
            // New or missing parameters get id -1 and are rejected below, because only saved
            // parameters have a stable id to key the maps.
            int pointId = (pointNode.ResourceParameter != null && !pointNode.ResourceParameter.IsNew) ? pointNode.ResourceParameter.id : -1;

            // Without force, a point that is already registered returns its existing PointInfo.
            // With force, the id must not be registered yet, because the Dictionary.Add calls
            // below throw on a duplicate key.
            if (pointId < 0 || (!force && _pointInfoByPointId.TryGetValue(pointId, out pointInfo)))
                return pointInfo;

            bool onKoff = false;
            float polKoff = 0f;
            float polKoff1 = 1f;
            float polKoff2 = 0f;
            float Delim = 0f;
            // The conversion values are taken from the first sensor only when it and its type
            // exist. Otherwise the defaults above are used: off, A=0, B=1, C=0, divider 0.
            if ((pointNode.ResourceParameter.FirstSen != null) && (pointNode.ResourceParameter.FirstSen.Type != null))
            {
                onKoff = pointNode.ResourceParameter.FirstSen.OnKoff;
                polKoff = pointNode.ResourceParameter.FirstSen.Type.A;
                polKoff1 = pointNode.ResourceParameter.FirstSen.Type.B;
                polKoff2 = pointNode.ResourceParameter.FirstSen.Type.C;
                // Reads the Differential_2 property of the sensor as the divider. The property
                // must exist in the sensor's collection, or the indexer fails.
                Delim = (float)pointNode.ResourceParameter.FirstSen.PropertySensor[PropertyDevBase.enAdditionPropDev.Differential_2].Value;
            }
            pointInfo = new PointInfo(pointNode, onKoff, polKoff, polKoff1, polKoff2, Delim);
            _pointInfoByPointId.Add(pointId, pointInfo);
            // Both maps get the same id, so GetTasksGroupByRead and GetPointInfoByPointID stay
            // consistent. Without force the point is pushed to its reader right away; with force
            // RegisterConnectConfig pushes all points in one batch.
            _configReaderByPointId.Add(pointId, configConnectRead);

            //Создаем регистрационную информация для опрашиваемой точки в опрашиваемом объекте
            if (!force) configConnectRead.Set_id_InfoRead(new[] { pointInfo }, false);
            // The Locked flags mark the parameter and its device parameter as polled.
            // RegisterParameter refuses locked parameters, and UnregisterParameter only accepts
            // them.
            pointNode.ResourceParameter.Locked = true;

            //Устанавливаем флаг показывающий, что машина опрашиваемого объекта используется
            pointNode.Deviceparametr.Locked = true;


            //Устанавливаем флаг показывающий, что опрашиваемая машина используется и добавляем информацию о настройках машины для регистрации
            var deviceNode = pointNode.Deviceparametr.Device;
            // Device settings are added once per device, guarded by its Locked flag, so a second
            // point on the same device does not add the device twice to htDeviceProperties.
            if (!deviceNode.Locked)
            {
                deviceNode.Locked = true;
                htDeviceProperties.Add(deviceNode, deviceNode.PropertyDevice);
            }

            //Шлем событие о регистрации первой точки
            if (_configReaderByPointId.Count == 1 && PointsAvailableDelegate != null)
            {
                //Шлем событие о появлении точки опроса
                try
                {
                    // Fires only when the point map grows from empty to one entry, that is, when
                    // polling gains its first point. Handler exceptions are logged, not passed to
                    // the caller.
                    PointsAvailableDelegate.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157817110));
                }
            }

            return pointInfo;
        }
        #endregion

        #region ConnectConfigNode
        /// <summary>
        /// Регистрация объекта опроса
        /// </summary>
        /// <param name="configNode">Узел объекта опроса</param>
        /// <param name="connectRead">Узел опрашиваемого соединения</param>
        /// <param name="force">Запрет на автоматическую генерацию заданий с зарегестрированными точками измерения</param>
        /// <returns>Класс описывающий создание и состояние опроса объекта</returns>
        public ConfigConnectRead RegisterConnectConfig(ConnectConfigNode configNode, ConnectRead connectRead = null, bool force = false)
        {
            // The connection reader comes from the argument or from the map of the node's parent
            // connection. No registered connection means null.
            if ((connectRead == null) && (!_connectReadByConnectNode.TryGetValue(configNode.ParentConnect, out connectRead)))
                return null;

            ConfigConnectRead configRead;
            // Without force an existing polled object is reused. With force a new one is always
            // made by the connection reader.
            if ((force) || (!_configReaderByConfigNode.TryGetValue(configNode, out configRead)))
            {
                //Создаем объект опроса
                configRead = connectRead.NewConfig(configNode.ObjectConnectConfig, configNode);
                // Under force, a config node that is already mapped keeps its earlier entry, while
                // the newly created object is the one returned and filled below.
                if (!_configReaderByConfigNode.ContainsKey(configNode))
                    _configReaderByConfigNode.Add(configNode, configRead);
                configNode.Locked = true;
            }

            // Without force only the object is created, and points are registered one by one by
            // the callers.
            if (!force)
                return configRead;


            //Добавляем все точки опроса
            var pointInfos = new List<PointInfo>();
            // Registers every point anywhere below this config node with force, so each point goes
            // into the maps without pushing it to the reader on its own.
            Navigator.ReqursiveLoop(configNode, (subnode) =>
            {
                var pointNode = subnode as PointNode;
                if (pointNode == null)
                    return;

                var pointInfo = RegisterPointNode(pointNode, configRead, true);
                if (pointInfo != null)
                    pointInfos.Add(pointInfo);
            });

            //Создаем регистрационную информация для объекта опроса
            configRead.Set_id_InfoRead(pointInfos.ToArray(), true);
            // The collected points were given to the reader in one Set_id_InfoRead call with the
            // true flag, after all of them were registered.
            return configRead;
        }
        #endregion

        #region ConnectNode
        /// <summary>
        /// Регистрацию уви соединения по ip для считывателя
        /// </summary>
        /// <param name="connectNode">Узел соединения</param>
        /// <param name="force">Запрет на автоматическую генерацию заданий с зарегестрированными объектами опроса</param>
        /// <returns>Класс описывающий создание и состояние опроса соединения</returns>
        public ConnectRead RegisterUspdConnect(ConnectNode connectNode, bool force = false)
        {
            // Handles connections under USPD or USPD2 group nodes. A null result makes
            // RegisterConnect fall back to the ordinary connection types, and force is not used
            // here.
            ConnectRead connectRead;
            //Регистрация USRD соединений
            if (connectNode.ParentConnects is USPDNode)
            {
                var uspdNode = connectNode.ParentConnects as USPDNode;
                // A USPD node without auto-load or without a priority address gets no USPD reader.
                // Its connection then goes through RegisterOtherConnections by type.
                if (!uspdNode.AutoLoad || uspdNode.PriorityIP == null)
                    return null;
                else if (_usrdReadByConnectNode.TryGetValue(uspdNode, out connectRead))
                    return connectRead;

                //Создаем соединение
                TCPInfo tcpInfo = new TCPInfo(uspdNode.PriorityIP, uspdNode.SlaveOn);
                // One reader serves the whole USPD node, keyed by that node, so every connection
                // under the same node gets the same reader object.
                connectRead = new UspdConnectRead(this, tcpInfo, uspdNode.MaxRepeat, (int)uspdNode.TimeOutSend, (int)uspdNode.PeriodTest);
                _listUSPDReads.Add(connectRead);
                _usrdReadByConnectNode.Add(uspdNode, connectRead);
                uspdNode.Locked = true;
                return connectRead;
            }
            //Регистрация USPD2 соединений
            if (connectNode.ParentConnects is USPDNode2)
            {
                var uspdNode = connectNode.ParentConnects as USPDNode2;
                if (_usrdReadByConnectNode.TryGetValue(uspdNode, out connectRead))
                    return connectRead;

                //Создаем соединение
                connectRead = new ConnectReadUspd2_v2(this, uspdNode);
                // USPD2 nodes always get a reader, with no auto-load or address check, and share
                // it the same way through the node key.
                _listUSPD2Reads.Add(connectRead);
                _usrdReadByConnectNode.Add(uspdNode, connectRead);
                uspdNode.Locked = true;
                return connectRead;
            }
            // Not under a USPD group, so the caller falls back to RegisterOtherConnections.
            return null;
        }

        /// <summary>
        /// Регистрация соединения для считывателя
        /// </summary>
        /// <param name="connectNode">Узел соединения</param>
        /// <param name="force">Запрет на автоматическую генерацию заданий с зарегестрированными объектами опроса</param>
        /// <returns>Класс описывающий создание и состояние опроса соединения</returns>
        public ConnectRead RegisterOtherConnections(ConnectNode connectNode, bool force = false)
        {
            ConnectRead connectRead = null;
            // Without force an already registered connection is returned. With force a new reader
            // is built, and the Add into _connectReadByConnectNode below requires that the node is
            // not registered yet.
            if (!force && _connectReadByConnectNode.TryGetValue(connectNode, out connectRead))
                return connectRead;


            // Picks the reader class by connection type. Types not listed, and TcpPulsarConnect,
            // leave connectRead null, so nothing is registered for them.
            switch (connectNode.TypeConnect)
            {
                case ConnectType.enTypeConnect.RS:
                    connectRead = new RSConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.BACNET_IP:
                    connectRead = new BacNetConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.TCP:
                    {
                        connectRead = null;
                        // A TCP reader takes its server mode from the first child. Without
                        // children, or when construction throws, no reader is made and the failure
                        // is only logged.
                        if (connectNode.ChildNod.Length > 0)
                            try
                            {
                                connectRead = new TCPConnectRead(connectNode[0].TCPINFO.ServerMode, this);
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, global::StringTable.GetString(157817121));
                            }
                        break;
                    }

                case ConnectType.enTypeConnect.GSM:
                    connectRead = new GSMConnectRead(this);
                    // GSM readers remember the connection's place id, so LoadStruct can hand them
                    // to the modem pool with the same id.
                    _portNumberGSMToConnect.Add((GSMConnectRead)connectRead, connectNode.PlaceID);
                    break;

                case ConnectType.enTypeConnect.TcpMoxaConnect:
                    {
                        connectRead = new TCPMoxaConnectRead(this);
                        break;
                    }
                case ConnectType.enTypeConnect.TcpPulsarConnect:
                    connectRead = null;
                    break;

                case ConnectType.enTypeConnect.MindServer:
                    connectRead = new TCPMindConnectRead(true, this);
                    break;

                case ConnectType.enTypeConnect.CSD_MIND_Connect:
                    connectRead = new MindCSDConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.OPC_UA:
                    connectRead = new OPCUAConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.ContainerConnect:
                    connectRead = new ContainerConnectRead(this, connectNode);
                    break;

                case ConnectType.enTypeConnect.PULSAR_SERVER:
                    connectRead = new PulsarServerConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.PULSAR_NS2_SERVER:
                    connectRead = new PulsarTCPServerNSConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.UDP_CONNECT:
                    connectRead = new UDPConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.TFTP_VZLIOT:
                    connectRead = new TFTPVzliotConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.TvHook:
                    connectRead = new TCPServerIDConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.modemPool:
                    connectRead = new ModemPoolConnectRead(this);
                    // Pools are keyed by place id, and a second pool with the same place id makes
                    // Dictionary.Add throw.
                    _pollModemPool.Add(connectNode.PlaceID, (ModemPoolConnectRead)connectRead);
                    break;

                case ConnectType.enTypeConnect.RadioModemPulsar:
                    connectRead = new RadioModemPulsarConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.TCP_Pulsar_Modem_4k:
                    // Like TCP, this type needs a first child for the server mode. An empty node
                    // is logged and gets no reader.
                    if (connectNode.Count == 0)
                    {
                        Logger.Error(global::StringTable.GetString(157817196));
                    }
                    else
                        connectRead = new TCPPulsarModem4kConnectRead(connectNode[0].TCPINFO.ServerMode, this);
                    break;

                case ConnectType.enTypeConnect.RADIUSB:
                    connectRead = new RadioUSBConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.RadioModemLink:
                    connectRead = new RadioLinkConnectRead(this, connectNode);
                    break;

                case ConnectType.enTypeConnect.LoraOrion:
                    connectRead = new LoraOrionConnectRead(this);
                    break;

                case ConnectType.enTypeConnect.Teleofis:
                    connectRead = new TeleofisConnectRead(this);
                    break;
            }
            // Only a built reader goes into the list driven by Start/Stop and into the node map.
            if (connectRead != null)
            {
                _listConnects.Add(connectRead);
                _connectReadByConnectNode.Add(connectNode, connectRead);
            }
            return connectRead;
        }

        /// <summary>
        /// Регистрация соединения для считывателя
        /// </summary>
        /// <param name="connectNode">Узел соединения</param>
        /// <param name="force">Запрет на автоматическую генерацию заданий с зарегестрированными опрашиваемыми объектами</param>
        /// <returns>Класс описывающий создание и состояние опроса соединения</returns>
        public ConnectRead RegisterConnect(ConnectNode connectNode, bool force = false)
        {
            // USPD registration is tried first, so a connection under an auto-loading USPD node
            // never gets its own ordinary reader.
            var connectRead = RegisterUspdConnect(connectNode, force) ?? RegisterOtherConnections(connectNode, force);
            if (connectRead == null)
                return null;

            // The reader keeps a reference to its configuration node, and the node is marked in
            // use so unregistration can find it.
            connectRead.OwnerConnect = connectNode;
            connectNode.Locked = true;

            // Forced registration cascades to every child polled object with force, which also
            // registers their points. Without force the reader is started if it is stopped,
            // whatever the reader's own State.
            if (force)
            {
                for (int i = 0; i < connectNode.Count; i++)
                    RegisterConnectConfig(connectNode[i], connectRead, true);
            }
            else if (connectRead.State == ConnectRead.StateConnectRead.Stoped)
                connectRead.start();
            return connectRead;
        }
        #endregion

        #region ConnectsNode
        /// <summary>
        /// Регистрация набора уви соединений по ip для считывателя
        /// </summary>
        /// <param name="connectsNode">Корневой узел набора соединений</param>
        /// <returns>Все зарегистрированные соединения</returns>
        public ConnectRead[] RegisterConnects(ConnectsNode connectsNode)
        {
            var connReads = new List<ConnectRead>();
            var plugins = new List<ConnectNode>();

            foreach (var connectNode in connectsNode.ChildNod.OfType<ConnectNode>())
            {
                // Container connections are put aside and registered in a second pass, after every
                // other connection in this set.
                if (connectNode.TypeConnect == ConnectType.enTypeConnect.ContainerConnect)
                    plugins.Add(connectNode);
                else
                {
                    var connectRead = RegisterConnect(connectNode, true);
                    if (connectRead != null)
                        connReads.Add(connectRead);
                }
            }

            foreach (var connectNode in plugins)
            {
                var connectRead = RegisterConnect(connectNode, true);
                if (connectRead != null)
                    connReads.Add(connectRead);
            }
            return connReads.ToArray();
        }
        #endregion

        #region ConnectConfigNode
        /// <summary>
        /// Регистрация объекта опроса безопасным способом
        /// (регистрируются только связанные узлы, если отсутствует необходимое соединение то оно также регистрируется)
        /// </summary>
        /// <param name="configNode">узел опрашиваемого объекта</param>
        /// <returns>Класс описывающий создание и состояние опроса объекта</returns>
        public ConfigConnectRead RegisterConnectConfigSafe(ConnectConfigNode configNode)
        {
            // Registers the parent connection without force. An existing reader is reused; a new
            // one is created and started if it is stopped.
            var connectRead = RegisterConnect(configNode.ParentConnect);
            if (connectRead == null)
                return null;

            return RegisterConnectConfig(configNode, connectRead);
        }
        #endregion

        #region ResourceParameter
        /// <summary>
        /// Регистрация точки учета безопасным способом
        /// (регистрируются только связанные узлы, если отсутствует необходимое соединение и опрашиваемый объект то они также регистрируются)
        /// </summary>
        /// <param name="parameter">точка учета</param>
        /// <returns>Стстус операции</returns>
        public bool RegisterParameter(ResourceParameter parameter)
        {
            // Rejects unsaved parameters, parameters without a point or device parameter, and ones
            // already locked, that is, already registered.
            if (parameter.IsNew || parameter.PointNod == null || parameter.PointNod.Deviceparametr == null || parameter.Locked)
                return false;

            var deviceNode = parameter.PointNod.Deviceparametr.Device;
            // Registers the chain from the connection down to the device's polled object, creating
            // only the missing links.
            var configRead = RegisterConnectConfigSafe(deviceNode.ParentConfigNode);
            if (configRead == null)
                return false;

            // The point is registered without force, so it is pushed straight to its reader. True
            // means a PointInfo was created or found.
            return RegisterPointNode(parameter.PointNod, configRead) != null;
        }

        /// <summary>
        /// Регистрация точек учета
        /// </summary>
        /// <param name="parameters">набор точек учета</param>
        /// <returns>Зарегистрированные точки учета</returns>
        public ResourceParameter[] RegisterParameters(IEnumerable<ResourceParameter> parameters)
        {
            // Returns only the parameters that registration accepted, in input order.
            var currentActive = new List<ResourceParameter>();
            foreach (var param in parameters)
                if (RegisterParameter(param))
                    currentActive.Add(param);
            return currentActive.ToArray();
        }
        #endregion

        #endregion

        #region Работа с тасками из БД
        /// <summary>
        /// Асинхронное создание задач из таблицы конфигурации точек 
        /// </summary>
        public TaskInfo[] AsyncStartTasks(IEnumerable<ResourceParameter> parameters, TaskType taskType, params object[] _params)
        {
            // Task creation needs a task controller, and without one the call throws instead of
            // returning an empty result.
            if (TaskControl == null)
                throw new InvalidOperationException(global::StringTable.GetString(157816523));

            // Held under the instance lock, so task creation does not overlap Start/Stop.
            lock (this)
                return TaskControl.AsyncAppendTasks(parameters, taskType, _params);
        }

        #endregion

        #region Отмена регистрации точек и объектов

        #region PointNode

        /// <summary>
        /// Удаление регистрации точку учета
        /// </summary>
        /// <param name="pointNode">Узел точку учета</param>
        /// <param name="configRead">Опрашиваемый объект</param>
        /// <returns>Регистрационная информация для подсистемы опроса точки удаленная из считывателя</returns>
        public PointInfo UnregisterPointNode(PointNode pointNode, ConfigConnectRead configRead, bool force = false)
        {
            PointInfo pointInfo = null;
            int pointId = (pointNode.ResourceParameter != null && !pointNode.ResourceParameter.IsNew) ? pointNode.ResourceParameter.id : -1;

            // An unsaved parameter or an unregistered id returns null and changes nothing.
            if (pointId < 0 || !_pointInfoByPointId.TryGetValue(pointId, out pointInfo))
                return null;

            _pointInfoByPointId.Remove(pointId);
            _configReaderByPointId.Remove(pointId);
            // The point's Locked flags are cleared before the device check below, so the device's
            // SubLockedCount no longer counts this point.
            pointNode.ResourceParameter.Locked = false;
            pointNode.Deviceparametr.Locked = false;
            // With force the caller removes all point ids from the reader in one call, so the
            // single removal is skipped.
            if (!force)
            {
                configRead.Rem_id_InfoRead(new[] { pointId });
            }

            //Снимаем флаг показывающий, что машина опрашиваемого объекта используется
            var deviceNode = pointNode.Deviceparametr.Device;
            // The device is released only when none of its sub-nodes are still locked, so a device
            // shared by several points stays registered until the last one goes.
            if (deviceNode.SubLockedCount <= 0)
            {
                deviceNode.Locked = false;
                htDeviceProperties.Remove(deviceNode);
            }

            //Шлем событие о Сворачивании опроса на последней точке
            if (_configReaderByPointId.Count == 0 && PointsMissingDelegate != null)
            {
                //Шлем событие о пропаже точки опроса
                try
                {
                    // Fires once the point map becomes empty, that is, when the last polled point
                    // is removed. Handler exceptions are logged.
                    PointsMissingDelegate.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    Logger.Error(e, global::StringTable.GetString(157816554));
                }
            }

            return pointInfo;
        }
        #endregion

        #region ConnectConfigNode
        /// <summary>
        /// Удаление регистрации объекта опроса
        /// </summary>
        /// <param name="configNode">Узел объекта опроса</param>
        /// <param name="connectRead">Узел опрашиваемого соединения</param>
        /// <returns>Класс описывающий создание и состояние удаленного из считывателя опроса объекта</returns>
        public ConfigConnectRead UnregisterConnectConfig(ConnectConfigNode configNode, ConnectRead connectRead, bool force = false)
        {
            ConfigConnectRead configRead;
            // Only a locked and mapped config node can be unregistered. Anything else returns
            // null.
            if (!configNode.Locked || !_configReaderByConfigNode.TryGetValue(configNode, out configRead))
                return null;

            // Forced removal first unregisters each of the object's points without per-point
            // reader calls, then removes all their ids from the reader at once.
            if (force)
            {
                foreach (var pointInfo in configRead.Points)
                    UnregisterPointNode(pointInfo.Node, configRead, true);
                configRead.Rem_id_InfoRead(configRead.PointIds);
            }

            configNode.Locked = false;
            // The polled object is removed from its connection reader and from the map, while the
            // connection itself stays registered.
            connectRead.Remov(configRead);
            _configReaderByConfigNode.Remove(configNode);
            return configRead;
        }
        #endregion

        #region ConnectNode
        /// <summary>
        /// Удаление регистрации соединения для считывателя
        /// </summary>
        /// <param name="connectNode">Узел соединения</param>
        /// <returns>Класс описывающий создание и состояние опроса соединения удаленного из считывателя</returns>
        public ConnectRead UnregisterConnect(ConnectNode connectNode, bool force = false)
        {
            USPDNode uspdNode;
            USPDNode2 uspd2Node = connectNode.ParentConnects as USPDNode2;
            ConnectRead connectRead = null;
            // Mirrors RegisterUspdConnect. Only an auto-loading USPD node with a priority address,
            // or any USPD2 node, uses the shared USPD map. Everything else is looked up as an
            // ordinary connection.
            if ((uspdNode = connectNode.ParentConnects as USPDNode) != null && uspdNode.AutoLoad && uspdNode.PriorityIP != null)
            {
                if (!_usrdReadByConnectNode.TryGetValue(uspdNode, out connectRead))
                    return null;
            }
            else if (uspd2Node != null)
            {
                if (!_usrdReadByConnectNode.TryGetValue(uspd2Node, out connectRead))
                    return null;
            }
            else
            {
                // Set to null so that a USPD node without auto-load is handled by the ordinary
                // branch further down.
                uspdNode = null;
                if (!_connectReadByConnectNode.TryGetValue(connectNode, out connectRead))
                    return null;
            }


            // Forced removal first unregisters every child polled object and their points.
            if (force)
            {
                for (int i = 0; i < connectNode.Count; i++)
                    UnregisterConnectConfig(connectNode[i], connectRead, true);
            }


            connectNode.Locked = false;

            //Приемщик обратного вызова об отмене соединения
            Action disconect = () =>
            {
                ((ConnectRead)connectRead).stop();
            };
            // A USPD reader is shared by all connections of its node. It is stopped and forgotten
            // only when none of the node's sub-nodes are still locked.
            if (uspdNode != null)
            {
                if (uspdNode.SubLockedCount <= 0)
                {
                    disconect.Invoke();
                    _listUSPDReads.Remove(connectRead);
                    _usrdReadByConnectNode.Remove(uspdNode);
                    uspdNode.Locked = false;
                }
            }
            else if (uspd2Node != null)
            {
                if (uspd2Node.SubLockedCount <= 0)
                {
                    disconect.Invoke();
                    _listUSPD2Reads.Remove(connectRead);
                    _usrdReadByConnectNode.Remove(uspd2Node);
                    uspd2Node.Locked = false;
                }
            }
            else
            {
                // An ordinary reader is stopped and dropped at once, together with its GSM place
                // id if it is a GSM reader.
                disconect.Invoke();
                _listConnects.Remove(connectRead);

                //Убираем соединение из списка GSM контроллеров
                var gsmRead = connectRead as GSMConnectRead;
                if (gsmRead != null)
                    _portNumberGSMToConnect.Remove(gsmRead);
                _connectReadByConnectNode.Remove(connectNode);
            }
            return connectRead;
        }
        #endregion

        #region ConnectsNode
        /// <summary>
        /// Удаление регистрации набора соединений
        /// </summary>
        /// <param name="connectsNode">Корневой узел набора соединений</param>
        /// <returns>Безопасно удаленные соединения из считывателя</returns>
        public ConnectRead[] UnregisterConnects(ConnectsNode connectsNode)
        {
            List<ConnectRead> connReads = new List<ConnectRead>();

            // Each connection is unregistered with force, and connections with no registration are
            // left out of the result.
            foreach (ConnectNode connectNode in connectsNode.ChildNod.OfType<ConnectNode>())
            {
                ConnectRead connectRead = UnregisterConnect(connectNode, true);
                if (connectRead != null)
                    connReads.Add(connectRead);
            }

            return connReads.ToArray();
        }
        #endregion

        #region ConnectConfigNode
        /// <summary>
        /// Удаление регистрации объекта опроса
        /// </summary>
        /// <param name="configNode">Узел объекта опроса</param>
        /// <returns>Результат операции</returns>
        public bool UnregisterConnectConfigSafe(ConnectConfigNode configNode)
        {
            // The polled object still has locked points, so it stays registered, and true reports
            // that nothing needed removing.
            if (configNode.SubLockedCount > 0)
                return true;

            var connectNode = configNode.ParentConnect;
            var uspdNode = (connectNode.ParentConnects as IUSPDNode);

            // For connections under a USPD node, the shared USPD reader is tried first, then the
            // ordinary map.
            var connectRead = ((uspdNode != null) ? GetUSPDClientByUSPDNode(uspdNode) : null) ?? GetConnectReadByConnectNode(connectNode);
            if ((connectRead == null) || (UnregisterConnectConfig(configNode, connectRead) == null))
                return false;

            // The connection is kept while other polled objects under it are still locked.
            // Otherwise it is unregistered too, and success depends on finding it.
            return connectNode.SubLockedCount > 0 ||
                   UnregisterConnect(connectNode) != null;
        }
        #endregion

        #region ResourceParameter
        /// <summary>
        /// Отмена регистрации точек учета
        /// </summary>
        /// <param name="parameter">точка учета</param>
        /// <returns>Стстус операции</returns>
        public bool UnregisterParameter(ResourceParameter parameter)
        {
            // Only locked parameters, that is, registered ones, can be unregistered.
            if (!parameter.Locked)
                return false;

            // The owning polled object is found through the point id map filled at registration.
            var configRead = GetConfigConnectReadByPointID(parameter.id);
            if ((configRead == null) || (UnregisterPointNode(parameter.PointNod, configRead) == null))
                return false;

            // Clears the now unused polled object and connection above the point, and stops at the
            // first level that is still in use.
            return UnregisterConnectConfigSafe(parameter.PointNod.Deviceparametr.Device.ParentConfigNode);
        }

        /// <summary>
        /// Отмена регистрации точек учета безопасным способом
        /// (регистрируются только связанные узлы, если отсутствует необходимое соединение и опрашиваемый объект то они также регистрируются)
        /// </summary>
        /// <param name="parameters">набор точек учета</param>
        /// <returns>Отмененные точки учета</returns>
        public ResourceParameter[] UnregisterParameters(IEnumerable<ResourceParameter> parameters)
        {
            var currentActive = new List<ResourceParameter>();
            // Returns only the parameters that were really unregistered, in input order.
            foreach (var param in parameters)
                if (UnregisterParameter(param))
                    currentActive.Add(param);
            return currentActive.ToArray();
        }
        #endregion

        #endregion

        #region Работа с тасками в БД
        /// <summary>
        /// Асинхронное уничтожение задач из таблицы конфигурации точек 
        /// </summary>
        public void AsyncCancelTasks(IEnumerable<ResourceParameter> parameters, TaskType taskType)
        {
            // Task cancellation needs a task controller, and the call throws without one.
            if (TaskControl == null)
                throw new InvalidOperationException(global::StringTable.GetString(157816523));

            lock (this)
                TaskControl.AsyncCancelTasks(parameters, taskType);
        }

        #endregion

        #region Методы Reader
        /// <summary>
        /// Поиск читателя считывателя по базе данных
        /// </summary>
        /// <param name="db">узел базы данных</param>
        /// <returns>возвращает читатель считывателя</returns>
        public static DirectReador FindReader(BDConfigTepl.BDNode db)
        {
            DirectReador reader;
            // Looks up the reader currently bound to a database node in the static map kept by the
            // DbNode setter.
            return (DbReaders.TryGetValue(db, out reader)) ? reader : null;
        }
        #endregion

        #region Cache methods
        /// <summary>
        /// Сброс кеша
        /// </summary>
        public void ClearCache()
        {
            // Forgets all registrations and the connection root without stopping any reader. Close
            // stops polling first for that reason.
            SetConnectsNode(null);
            _portNumberGSMToConnect.Clear();
            _activeCurrentTasks.Clear();
            _listUSPDReads.Clear();
            _listUSPD2Reads.Clear();
            _listConnects.Clear();
            _pointInfoByPointId.Clear();
            _configReaderByPointId.Clear();
            _configReaderByConfigNode.Clear();
            _connectReadByConnectNode.Clear();
            _usrdReadByConnectNode.Clear();
            _pollModemPool.Clear();
            htDeviceProperties.Clear();
        }

        #endregion

        /// <summary>
        /// удаляет записи из таблицы BIO_DEVICE_TIME_DIFF, сделанные ранее чем за days
        /// </summary>
        public void UpdateTimeDiffTable(int days)
        {
            // Deletes rows older than now minus days. For example, days = 7 removes everything
            // timed before this moment a week ago. A negative value, or a closed connection, does
            // nothing.
            if (days >= 0 && Connection.Connected)
                Connection.DeleteDeviceTimeDiff(DateTime.Now.Subtract(new TimeSpan(days, 0, 0, 0)));
        }

        #region Map methods

        /// <summary>
        /// Читатель соединения по узлу соединения
        /// </summary>
        public ConnectRead GetConnectReadByConnectNode(ConnectNode connectNode)
        {
            ConnectRead connectRead;
            // Returns null for an unregistered connection node.
            return _connectReadByConnectNode.TryGetValue(connectNode, out connectRead) ? connectRead : null;
        }

        /// <summary>
        /// Читатель объекта соединения по узлу
        /// </summary>
        public ConfigConnectRead GetConfigReadByConfigNode(ConnectConfigNode nodeConfig)
        {
            ConfigConnectRead configRead;
            return _configReaderByConfigNode.TryGetValue(nodeConfig, out configRead) ? configRead : null;
        }

        /// <summary>
        /// Читатель клиента USPD соединения по узлу
        /// </summary>
        public ConnectRead GetUSPDClientByUSPDNode(IUSPDNode uspdNode)
        {
            ConnectRead usrdRead;
            return _usrdReadByConnectNode.TryGetValue(uspdNode, out usrdRead) ? usrdRead : null;
        }

        /// <summary>
        /// Читатель объекта соединения по узлу объекта
        /// </summary>
        public ConfigConnectRead GetConfigConnectReadByConnectConfigNode(ConnectConfigNode configNode)
        {
            ConfigConnectRead connectRead;
            return _configReaderByConfigNode.TryGetValue(configNode, out connectRead) ? connectRead : null;
        }

        /// <summary>
        /// Читатель объекта соединения по идентификатору точки учета
        /// </summary>
        public ConfigConnectRead GetConfigConnectReadByPointID(int id)
        {
            ConfigConnectRead connectRead;
            return _configReaderByPointId.TryGetValue(id, out connectRead) ? connectRead : null;
        }

        /// <summary>
        /// Информация о зарегистрированной точке опроса
        /// </summary>
        public PointInfo GetPointInfoByPointID(int id)
        {
            PointInfo pointInfo;
            return _pointInfoByPointId.TryGetValue(id, out pointInfo) ? pointInfo : null;
        }

        #endregion

        #region CurrTasks
        /// <summary>
        /// Получить словарь с <Задачами, Словарь чтения> по массиву точек
        /// </summary>
        private Dictionary<ConfigConnectRead, List<ITaskIdent>> GetTasksGroupByRead(IEnumerable<ITaskIdent> points)
        {
            // A null sequence throws, while points without a registered reader are skipped, so the
            // result may hold fewer points than were given.
            if (points == null)
                throw new ArgumentNullException(global::StringTable.GetString(157816355));

            var configByTask = new Dictionary<ConfigConnectRead, List<ITaskIdent>>();
            // Monitor locks can be re-entered, so the Add* methods that already hold _locker can
            // call this safely.
            lock (_locker)
            {
                foreach (var point in points)
                {
                    var configRead = GetConfigConnectReadByPointID(point.idPoint);
                    if (configRead != null)
                    {
                        List<ITaskIdent> tasks;
                        if (!configByTask.TryGetValue(configRead, out tasks))
                        {
                            tasks = new List<ITaskIdent>();
                            configByTask.Add(configRead, tasks);
                        }
                        tasks.Add(point);
                    }
                }
            }
            return configByTask;
        }

        /// <summary>
        /// Добавить текущую задачу
        /// </summary>
        private void AddCurrentTask(DirectPointTask readTask)
        {
            lock (_locker)
                _activeCurrentTasks.Add(readTask);
        }

        /// <summary>
        /// Удалить текущую задачу
        /// </summary>
        private void RemCurrentTask(DirectPointTask readTask)
        {
            // Matches by point id and by the same main task, so the shared task is removed even if
            // a distinct but equal-looking object is passed.
            lock (_locker)
                foreach (var task in _activeCurrentTasks)
                    if (task.idPoint == readTask.idPoint && task.GetMainTask() == readTask.GetMainTask())
                    {
                        // break is needed because removing from a List during foreach would make
                        // the next MoveNext throw InvalidOperationException.
                        _activeCurrentTasks.Remove(task);
                        break;
                    }
        }

        /// <summary>
        /// Найти текущую задачу
        /// </summary>
        private DirectPointTask InCurrentTask(ITaskIdent currentTask, int period)
        {
            if (currentTask == null)
                return null;

            DirectPointTask taskId = null;
            lock (_locker)
                foreach (var task in _activeCurrentTasks)
                    if (task.idPoint == currentTask.idPoint && task.Period == period)
                    {
                        // The first shared task with the same point id and period is used, so at
                        // most one is reused per request.
                        taskId = task;
                        break;
                    }
            return taskId;
        }
        #endregion

        #region TimerRetestConnect
        /// <summary>
        /// Таймер присутствия сесиии Starter
        /// </summary>
        private void Loop(object state)
        {
            // Timer callback. Exceptions are swallowed because an unhandled exception on a
            // thread-pool timer thread would end the process.
            try
            {
                Connection.count_sesion_starter();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Обработка узлов структуры конфигурации в ходе загрузки структуры
        /// </summary>
        /// <param name="node">узел конфигурации</param>
        private void CreateConnAndReader(NodeConfig node)
        {
            // Message source nodes are added to StartInfo so they sit beside the connections.
            if (node.typ == NodeConfig.TypeNodeConfig.SourceMessage)
            {
                // The original parent is restored after AddChild, so the node still points to its
                // place in the database tree while also being listed under StartInfo.
                var parent = node.ParentNode;
                StartInfo.AddChild(node);
                node.ParentNode = parent;

                return;
            }

            if (node.typ == NodeConfig.TypeNodeConfig.Connects)
            {
                // Every connection node is copied under the new connection root, and its parent is
                // restored the same way.
                foreach (var child in node.ChildNod)
                {
                    var parent = child.ParentNode;
                    ConnectNodes.AddChild(child);
                    child.ParentNode = parent;
                }
            }

        }

        #region DirectPointTask

        /// <summary>
        /// Обработчик завершения общей задачи текущего опроса точки
        /// </summary>
        private delegate void PointTaskHandler(DirectPointTask task);

        /// <summary>
        /// Общая задача текущего опроса точки с заданным периодом
        /// </summary>
        private sealed partial class DirectPointTask : TaskIdent
        {
            /// <summary>
            /// The last value received from the main task. New subscribers get it at once in
            /// CreateTask.
            /// </summary>
            private object _sendState;

            /// <summary>
            /// Обработчик завершения задачи
            /// </summary>
            private readonly PointTaskHandler _completed;

            /// <summary>
            /// Период опроса
            /// </summary>
            private int _period;

            /// <summary>
            /// Основная задача опроса
            /// </summary>
            private ICancelEx _mainTask;

            /// <summary>
            /// Подписанные задачи
            /// </summary>
            private readonly Dictionary<int, ITaskIdent> _subTasks = new Dictionary<int, ITaskIdent>();

            /// <summary>
            /// The base identifier gets the point id and owner. The reader delivers data through
            /// the SendData callback set below.
            /// </summary>
            public DirectPointTask(int idPoint, object owner, int period, PointTaskHandler completed)
                : base(idPoint, owner, null)
            {
                // Values produced for the main task arrive here and are fanned out to all
                // subscribers.
                SendData = new SendDataProc(OnSendData);
                Period = period;
                _completed = completed;
            }

            /// <summary>
            /// Период опроса
            /// </summary>
            public int Period
            {
                get { return _period; }
                set { _period = value; }
            }

            public void SetMainTask(ICancel mainTask)
            {
                // A task that is not ICancelEx is stored as null. RemoveTask then cancels nothing,
                // and the handle's cancel-handler calls are skipped.
                _mainTask = mainTask as ICancelEx;
            }

            public ICancelEx GetMainTask()
            {
                return _mainTask;
            }

            /// <summary>
            /// Подписать задачу на значения общей задачи; последнее полученное значение она
            /// получает сразу (следующие приходят, только когда значение меняется)
            /// </summary>
            public ICancel CreateTask(ITaskIdent task)
            {
                object last;
                lock (_subTasks)
                {
                    // Subscribers are keyed by hash code, so the same task subscribed twice takes
                    // one slot, and two tasks with equal hash codes replace each other.
                    _subTasks[task.GetHashCode()] = task;
                    last = _sendState;
                }
                // The cached value is sent outside the lock, so a subscriber callback that
                // subscribes or cancels does not run inside the locked block.
                if (last != null)
                    task.SendData?.Invoke(task.ownner, last);
                return new CancelHandle(this, task);
            }

            /// <summary>
            /// Отписать задачу; с последней подпиской общая задача отменяется
            /// </summary>
            public void RemoveTask(ITaskIdent task)
            {
                lock (_subTasks)
                {
                    // Stops here when the task was not subscribed or other subscribers remain.
                    // Only the last removal ends the shared read.
                    if (!_subTasks.Remove(task.GetHashCode()) || _subTasks.Count > 0)
                        return;
                }
                // With no subscribers left, the reader's task is cancelled, and the completion
                // callback takes this shared task out of the reader's active list.
                if (_mainTask != null)
                    _mainTask.Cancel();
                _completed?.Invoke(this);
            }

            /// <summary>
            /// Раздача значения общей задачи подписанным
            /// </summary>
            private void OnSendData(object owner, object data)
            {
                ITaskIdent[] subs;
                lock (_subTasks)
                {
                    // The subscriber list is copied and the value cached under the lock. The
                    // callbacks then run on the copy, so a subscriber that cancels during delivery
                    // does not change the collection being enumerated.
                    subs = new List<ITaskIdent>(_subTasks.Values).ToArray();
                    _sendState = data;
                }
                foreach (var sub in subs)
                    sub.SendData?.Invoke(sub.ownner, data);
            }

            /// <summary>
            /// Отмена подписанной задачи
            /// </summary>
            protected sealed class CancelHandle : ICancelEx, ICancel
            {
                /// <summary>
                /// Each handle ties one subscriber to its shared task.
                /// </summary>
                private readonly DirectPointTask _owner;
                private readonly ITaskIdent _task;

                public CancelHandle(DirectPointTask owner, ITaskIdent task)
                {
                    _owner = owner;
                    _task = task;
                }

                /// <summary>
                /// Cancelling one handle only unsubscribes its own task. The shared read stops when
                /// the last handle is cancelled.
                /// </summary>
                public void Cancel()
                {
                    if (_owner != null)
                        _owner.RemoveTask(_task);
                }

                /// <summary>
                /// Cancel handlers are attached to the shared main task, so they run when the
                /// shared read is cancelled, not when this handle unsubscribes.
                /// </summary>
                public void AddCancelHandler(EventHandler handler)
                {
                    if (_owner != null && _owner.GetMainTask() != null)
                        _owner.GetMainTask().AddCancelHandler(handler);
                }

                public void RemoveCancelHandler(EventHandler handler)
                {
                    if (_owner != null && _owner.GetMainTask() != null)
                        _owner.GetMainTask().RemoveCancelHandler(handler);
                }
            }
        }

        #endregion
    }
}
