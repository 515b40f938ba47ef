/*
 * Polls heat-meter readings through a USPD concentrator over JSON-RPC on HTTP. Readed loops once a
 * second: it picks the next connection configuration and keeps a logged-in USPD session alive. It
 * then submits read jobs for that configuration's tasks through PreparedWorkTask and polls the
 * running jobs in UspdTaskMonitor. Three collections carry state between passes: the USPD job id
 * to task map, the set of tasks with running jobs, and the set of tasks that could not be
 * submitted. When the session is lost they are cleared together. Results go back to the tasks
 * through SendDat, and journal events go into the database through the reader's connection.
 */
namespace ReaderTepl
{
    using BDConfigTepl;
    using DeviceTools;
    using DeviceWork;
    using Logging;
    using SerialTepl;
    using Fensavo;
    using System;    
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using static ReaderTepl.ConfigConnectRead;

    public class Uspd2ConnectRead : ConnectRead
    {
        private readonly string _login;
        private readonly string _password;
        /// <summary>
        /// Replaced on every loop pass by GetNextConfigConnectRead and also by NewConfig;
        /// PreparedWorkTask and GetTasksInfo take their tasks from whichever configuration was
        /// assigned last.
        /// </summary>
        private ConfigConnectRead _configCR;
        private readonly Pulsar.USPD.Clients.IUspdClient _uspdClient;
        /// <summary>
        /// Indexed by an area node id to get the USPD address string that a task's jobs are sent
        /// to.
        /// </summary>
        private readonly Districts.TrackCommonCompany _routes;
        /// <summary>
        /// Key is the job id returned by the USPD when a job is accepted. One journal task can sit
        /// under several keys, one per journal number it submitted.
        /// </summary>
        private readonly Dictionary<int, TaskBase> _activeTask;
        /// <summary>
        /// Tasks with an accepted job. PreparedWorkTask skips them so a task is not submitted again
        /// while its job is still listed here.
        /// </summary>
        private readonly HashSet<TaskBase> _executingTasks;
        /// <summary>
        /// Tasks that had no route, were rejected by the USPD or threw while submitting.
        /// PreparedWorkTask skips them until a session reset clears the set.
        /// </summary>
        private readonly HashSet<TaskBase> _failedTasks;

        public Uspd2ConnectRead(DirectReador reador, string uri, string userName, string password) : base(reador)
        {
            // The two delegates set on the client receive the text of each JSON-RPC request and
            // response for logging.
            var client = new Pulsar.JsonRpc.Implementation.HttpJsonRpcClient(new System.Net.Http.HttpClient(), uri);
            _uspdClient = new Pulsar.USPD.Clients.UspdClient(client) { log_request = UspdClient_log_request, log_response = UspdClient_log_response };
            _routes = new Districts.TrackCommonCompany(reador.DbNode.ChildNod);
            _activeTask = new Dictionary<int, TaskBase>();
            _executingTasks = new HashSet<TaskBase>();
            _failedTasks = new HashSet<TaskBase>();
            _login = userName;
            _password = password;
        }

        /// <summary>
        /// Writes the outgoing request text to both the debug log and the history log.
        /// </summary>
        private void UspdClient_log_request(object sender, EventArgs e)
        {
            var x = e as Pulsar.JsonRpc.Implementation.EvetArgsMetod;
            Logger.Debug("USPD: " + x.data);
            History.Debug("USPD: " + x.data);
        }

        /// <summary>
        /// Same as the request handler, but the history entry carries a reply prefix so requests
        /// and replies can be told apart.
        /// </summary>
        private void UspdClient_log_response(object sender, EventArgs e)
        {
            var x = e as Pulsar.JsonRpc.Implementation.EvetArgsMetod;
            Logger.Debug("USPD: " + x.data);
            History.Debug("Ответ USPD: " + x.data);
        }

        /// <summary>
        /// The reader's database connection, used here to find the last stored journal record and
        /// to insert journal events.
        /// </summary>
        private ConnectBDConfig GetConnectBDConfig()
        {
            return reader.Connection;
        }

        /// <summary>
        /// Copies quality, timestamp and value one to one into the format the tasks accept in
        /// SendDat.
        /// </summary>
        private ParametrValue UspdValue2ParametrValue(Pulsar.USPD.Output.TaskValueInfo taskValueInfo)
        {
            return new ParametrValue
            {
                Qualit = taskValueInfo.Quality,
                Time = taskValueInfo.DateTime,
                Value = taskValueInfo.Value,
            };
        }

        /// <summary>
        /// Turns one USPD journal record into an event. The raw bytes are copied whole and their
        /// used length is computed from the trailing zeros.
        /// </summary>
        private ParamValueEvent UspdValue2ParamValueEvent(Pulsar.USPD.Output.TaskJournalValueInfo taskJournalValueInfo)
        {
            ParamValueEvent paramValueEvent = new ParamValueEvent();
            paramValueEvent.TimeStart = taskJournalValueInfo.TimeStart;
            paramValueEvent.EventData = taskJournalValueInfo.Value.ToArray();
            // Scans from index 63 down to the last non-zero byte and sets the used length to its
            // index plus one. If bytes 0 and 4 are non-zero and the rest are zero, the length is
            // 5. If all 64 are zero, the loop finds nothing and EventDataUsed keeps its default.
            // Value must hold at least 64 elements.
            for (int i = 63; i >= 0; i--)
            {
                if (paramValueEvent.EventData[i] != 0)
                {
                    paramValueEvent.EventDataUsed = i + 1;
                    break;
                }
            }
            // The end time arrives as text. Text that does not parse, including an empty string,
            // becomes DateTime.MinValue.
            if (DateTime.TryParse(taskJournalValueInfo.TimeEnd, out DateTime result))
            {
                paramValueEvent.TimeEnd = result;
            }
            else
            {
                paramValueEvent.TimeEnd = DateTime.MinValue;
            }
            return paramValueEvent;
        }

        /// <summary>
        /// Classifies the USPD reply to a submitted job. Only OK registers the job so that
        /// UspdTaskMonitor polls it. Every other status puts the task in the failed set, which
        /// stops PreparedWorkTask from resubmitting it until the next session reset.
        /// </summary>
        private void HandlingSetTask(Pulsar.USPD.Output.SetTaskInfo uspdSetTask, TaskBase task)
        {
            switch (uspdSetTask.Status)
            {
                case Pulsar.USPD.Output.Types.SetTaskStatus.OK: // выполняется
                    task.Executing = true;
                    // Dictionary.Add throws if this job id is already registered.
                    _activeTask.Add(uspdSetTask.Id, task);
                    _executingTasks.Add(task);
                    History.Info($"{GetResourcePath(task.Info.id)}");
                    Logger.Info($"USPD: Задача выполняется {task.Info}");
                    break;
                case Pulsar.USPD.Output.Types.SetTaskStatus.BAD_PLACE_ADDRESS:
                    _failedTasks.Add(task);
                    // Of the failure statuses, only a bad address pushes the error quality 24 to
                    // the task through CancelAllTaskInit and leaves it not executing. The other
                    // failure statuses only log.
                    CancelAllTaskInit(task, 24, false);
                    History.Warning($"{GetResourcePath(task.Info.id)}, адрес IP назначения указан не корректно");
                    Logger.Warn($"USPD: TCP/IP адрес указан не корректно {task.Info.id}");
                    break;
                case Pulsar.USPD.Output.Types.SetTaskStatus.NO_VALID_REQUEST_PARAMS:
                    _failedTasks.Add(task);
                    History.Warning($"{GetResourcePath(task.Info.id)}, нет необходимых для выполнения данных.");
                    Logger.Warn($"USPD: отсутствуют задачи для запроса из УСПД {task.Info}");
                    break;
                case Pulsar.USPD.Output.Types.SetTaskStatus.NO_VALID_ARCHIVE:
                    _failedTasks.Add(task);
                    History.Warning($"{GetResourcePath(task.Info.id)}, отсутствует необходимый архив в УСПД.");
                    Logger.Warn($"USPD: отсутствует необходимый архив в УСПД {task.Info}");
                    break;
                default:
                    _failedTasks.Add(task);
                    // The exception object is only passed to the logger; nothing is thrown, so the
                    // loop carries on.
                    Logger.Fatal(new ArgumentOutOfRangeException(), "USPD: Дефолтное значение метода HandlingSetTask");
                    break;
            }
        }

        /// <summary>
        /// Climbs ParentNode recursively until a parent is an assessment node, and returns that
        /// parent. The starting node itself is never returned, so the chain above it must contain
        /// such a node.
        /// </summary>
        private BDConfigTepl.Assessment.Node GetAreaNode(NodeConfig childNode)
        {
            if (childNode.ParentNode is BDConfigTepl.Assessment.Node ParentNode)
            {                
                return ParentNode;
            }

            return GetAreaNode(childNode.ParentNode);
        }

        /// <summary>
        /// Returns null when the resource parameter has no parent, and the submit methods treat
        /// null as a failed task. Otherwise it returns the route stored for the enclosing area
        /// node.
        /// </summary>
        public string ExtractRoute(TaskBase task)
        {
            var resourceParameter = task.Info.Node.ResourceParameter;

            if (resourceParameter.ParentNode == null)
            {
                return null;
            }

            var areaNode = GetAreaNode(resourceParameter);

            return _routes[areaNode.id];
        }

        /// <summary>
        /// Called when the USPD reports a job as created but not running. It drops that job and
        /// submits a fresh one of the same kind. The type tests run in order, the first match wins,
        /// and the last branch takes any other task as a current read.
        /// </summary>
        private void FinishTask(TaskBase task)
        {
            // First throws InvalidOperationException if the task has no entry. When a task sits
            // under several keys, only the first key found is removed.
            var key = _activeTask.First(x => x.Value == task).Key;
            _activeTask.Remove(key);
            _executingTasks.Remove(task);
            task.Executing = false;

            if (task is TaskArhLacking arhLack)
            {
                FinishArhLacking(arhLack);
            }
            else if (task is TaskCurrentPeriod taskPer)
            {
                FinishTaskCurrPeriod(taskPer);
            }
            else if (task is TaskArhInterval taskInter)
            {
                FinishTaskArhInterval(taskInter);
            }
            else if (task is TaskJournal taskJrn)
            {
                FinishTaskArhInterval(taskJrn);
            }
            else if (task is TaskBase taskCurr)
            {
                FinishTaskCurrent(taskCurr);
            }
        }

        #region Обработчики результата опроса
        /// <summary>
        /// Returns at once when nothing is registered. Otherwise it asks the USPD for the state of
        /// every registered job in two calls and hands the replies to the two processors.
        /// </summary>
        private void UspdTaskMonitor()
        {
            if (_activeTask.Count == 0)
            {
                return;
            }

            // Journal jobs are queried through the journal status call, and current, periodic and
            // archive jobs through the plain status call.
            var idListArh = (from x in _activeTask
                             where x.Value is TaskJournal
                             select x.Key).ToList();

            // A job whose task is neither a journal task nor one of these four types is polled by
            // neither call.
            var idListCurr = (from x in _activeTask
                              where x.Value is TaskCurrent || x.Value is TaskCurrentPeriod || x.Value is TaskArhInterval || x.Value is TaskArhLacking
                              select x.Key).ToList();

            var taskCurrIds = new Pulsar.USPD.Input.TasksIdsParameters
            {
                Ids = idListCurr
            };

            var taskArhIds = new Pulsar.USPD.Input.TasksIdsParameters
            {
                Ids = idListArh
            };

            IEnumerable<Pulsar.USPD.Output.GetTaskInfo> currTasks;
            IEnumerable<Pulsar.USPD.Output.GetTaskInfoJournal> journalTasks;

            try
            {
                // Both calls are made even when one id list is empty. A null reply or null items
                // become an empty list, so the processors always get a sequence.
                var currResult = _uspdClient.GetTasks(new[] { taskCurrIds });
                var journalResult = _uspdClient.GetTasksJournal(new[] { taskArhIds });
                currTasks = currResult?.Where(x => x is not null)?.ToList() ?? new List<Pulsar.USPD.Output.GetTaskInfo>();
                journalTasks = journalResult?.Where(x => x is not null)?.ToList() ?? new List<Pulsar.USPD.Output.GetTaskInfoJournal>();
            }
            catch(Pulsar.USPD.Exceptions.RpcException)
            {
                return;
            }
            catch (AggregateException)
            {
                return;
            }

            // Both processors get the shared job map itself and remove entries from it directly.
            ProcessingCurrentTask(currTasks, _activeTask);
            ProcessingJournalTask(journalTasks, _activeTask);
        }

        /// <summary>
        /// Обработать данные опроса текущих значений
        /// </summary>
        /// <param name="data">данные из УСПД</param>
        /// <param name="taskInfo">выполняющиеся задачи</param>
        private void ProcessingCurrentTask(IEnumerable<Pulsar.USPD.Output.GetTaskInfo> data, Dictionary<int, TaskBase> taskInfo)
        {
            
            // First pass: each job reported as created but not running is dropped from the map and
            // from the executing set. That frees its task for PreparedWorkTask to submit again.
            foreach (var taskI in data)
            {
                switch (taskI.Status)
                {
                    case Pulsar.USPD.Output.Types.GetTaskStatus.IS_CREATED: // задача создана, но не выполняется
                        if (taskInfo.ContainsKey(taskI.Id))
                        {
                            _executingTasks.Remove(taskInfo[taskI.Id]);
                            taskInfo.Remove(taskI.Id);
                        }

                        continue; // не записывать в архив данные - задача создана но не выполнялась

                    default:
                        continue;
                }
            }

            // Second pass: ids that are not in the map, including those just dropped, are skipped.
            // A WORK_LOAD job stays registered and is polled again next time.
            foreach (var taskI in data)
            {
                if (!taskInfo.TryGetValue(taskI.Id, out var task))
                {
                    continue;
                }
                if (taskI.Status == Pulsar.USPD.Output.Types.GetTaskStatus.WORK_LOAD) // возможно эта задача не запустилась
                {                    
                    continue; // не записывать данные из памяти УСПД - задача создана но не выполнялась
                }
                else if (taskI.Status == Pulsar.USPD.Output.Types.GetTaskStatus.IS_CREATED) // задача создана, но не выполняется
                {
                    FinishTask(task);// завершить задачу
                    continue; // не записывать данные из памяти УСПД - задача создана но не выполнялась
                }
                else if (taskI.Values is not null) // если результат опроса вернул данные
                {
                    var newData = taskI.Values.Select(UspdValue2ParametrValue).ToArray(); // перепаковать значения в стандартный формат

                    // Archive tasks get the whole value array in one SendDat call. No map entry or
                    // executing flag is changed on this path.
                    if (task is TaskArhInterval || task is TaskArhLacking)
                    {
                        // сохранить данные в базе, класс задачи сам проверит
                        task.SendDat(newData);
                        History.Info($"Завершена задача архивного опроса: {GetResourcePath(task.Info.id)}");
                        continue;
                    }
                    else if (task is not TaskJournal)
                    {
                        // Each value is sent on its own and the task is cancelled after each one.
                        // Two values give SendDat, Cancel, SendDat, Cancel. The job entry stays in
                        // the map and in the executing set.
                        foreach (var item in newData) // новых данных может несколько
                        {
                            task.SendDat(item);
                            task.Cancel(); // для текущих данных
                            task.Executing = false; // для текущих данных
                            History.Info($"Завершена задача текущего опроса: {GetResourcePath(task.Info.id)}");
                        }
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Journal counterpart of ProcessingCurrentTask. The first pass drops created-but-idle
        /// jobs. The second pass turns returned records into journal rows in the database.
        /// </summary>
        private void ProcessingJournalTask(IEnumerable<Pulsar.USPD.Output.GetTaskInfoJournal> data, Dictionary<int, TaskBase> taskInfo)
        {

            foreach (var taskI in data)
            {
                switch (taskI.Status)
                {
                    case Pulsar.USPD.Output.Types.GetTaskStatus.IS_CREATED: // задача создана, но не выполняется
                        if (taskInfo.ContainsKey(taskI.Id))
                        {
                            _executingTasks.Remove(taskInfo[taskI.Id]);
                            taskInfo.Remove(taskI.Id);
                        }

                        continue; // не записывать в архив данные - задача создана но не выполнялась

                    default:
                        continue;
                }
            }

            foreach (var taskI in data)
            {                
                if (!taskInfo.TryGetValue(taskI.Id, out var task))
                {
                    continue;
                }
                string eDescr;
                var taskJ = task as TaskJournal;
                // The map on the task pairs each of its USPD job ids with the journal number that
                // job was submitted for. Jobs without a pair are ignored. Every id reaching here
                // must belong to a TaskJournal, because the result of the as cast is used without
                // a check.
                if (taskJ.uspdTaskJournalMap.TryGetValue(taskI.Id, out int count))
                {
                    if (taskI.Status == Pulsar.USPD.Output.Types.GetTaskStatus.WORK_LOAD) // возможно эта задача не запустилась
                    {
                        continue; // не записывать данные из памяти УСПД - задача создана но не выполнялась
                    }
                    else if (taskI.Status == Pulsar.USPD.Output.Types.GetTaskStatus.IS_CREATED) // задача создана, но не выполняется
                    {
                        FinishTask(task);// завершить задачу
                        continue; // не записывать данные из памяти УСПД - задача создана но не выполнялась
                    }
                    else if (taskI.Values is not null) // если результат опроса вернул данные
                    {
                        var newData = taskI.Values.Select(UspdValue2ParamValueEvent).ToArray(); // перепаковать значения в стандартный формат

                        // DeviceInitializer is given a UDP connector connected with a default
                        // TCPInfo. Here the resulting Device is used to name the journal and to
                        // turn each event into text.
                        IConnectorSerial device = new SerialUDP();
                        device.Connect(new TCPInfo());
                        Device = DeviceInitializer.Init(taskJ.Info.typ_dev, device);

                        if (task is TaskJournal)
                        {
                            for (int i = 0; i < newData.Count(); i++)
                            {
                                var start = newData[i].TimeStart;
                                var end = newData[i].TimeEnd;

                                // If the device gives an empty description, the event's ToString
                                // result is stored instead, behind a code prefix.
                                eDescr = Device.GetJournalEventText(count, newData[i]);
                                if (eDescr.Length == 0)
                                {
                                    eDescr = "код: " + newData[i].ToString();
                                }

                                // One database row per event: journal number, journal description,
                                // the task's prp_id, start and end times, and the text.
                                GetConnectBDConfig().InsertJournal(count, Device.GetJournalDescr(count), 
                                    task.Info.prp_id, start, end, eDescr);
                                History.Info($"Произошло событие {start}-{end}: {eDescr}");
                            }
                        }

                        // A job that returned data is removed from both maps. The task stops
                        // executing only when its last journal job has been handled. A task that
                        // submitted three journals is released after the third job returns data.
                        taskInfo.Remove(taskI.Id);
                        taskJ.uspdTaskJournalMap.Remove(taskI.Id);
                        if (taskJ.uspdTaskJournalMap.Count == 0)
                        {
                            _executingTasks.Remove(task);
                            task.Executing = false;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Submits a one-shot read of current values (Period 0) to the task's route, with the
        /// resource kind selected through the indexer by ResIndefer. Exceptions from SetTasks are
        /// not caught here and reach the try block in Readed.
        /// </summary>
        private void FinishTaskCurrent(TaskBase task)
        {
            var route = ExtractRoute(task);

            if (route == null)
            {
                _failedTasks.Add(task);
                return;
            }

            var dataKind = task.Info.Node.ResourceParameter.Type.ResIndefer;
            var uspdTask = new Pulsar.USPD.Input.ReadCurrentValuesParameters
            {
                Address = route,
                Lifetime = 3600,
                Period = 0,

            };
            uspdTask[dataKind] = true;
            // One job is sent, so First takes its single reply.
            var sendTask = _uspdClient.SetTasks(new[] { uspdTask }).First();
            HandlingSetTask(sendTask, task);
        }

        /// <summary>
        /// Same as a current read but repeating. The task period is divided by 1000 and truncated:
        /// 90500 gives 90.
        /// </summary>
        private void FinishTaskCurrPeriod(TaskCurrentPeriod task)
        {
            var route = ExtractRoute(task);

            if(route == null)
            {
                _failedTasks.Add(task);
                return;
            }

            var dataKind = task.Info.Node.ResourceParameter.Type.ResIndefer;
            var period = (int)(task.Period / 1000);
            var uspdTask = new Pulsar.USPD.Input.ReadCurrentValuesParameters
            {
                Address = route,
                Lifetime = 3600,
                Period = period,
            };
            uspdTask[dataKind] = true;
            var sendTask = _uspdClient.SetTasks(new[] { uspdTask }).First();
            HandlingSetTask(sendTask, task);
        }

        /// <summary>
        /// Archive read over an interval. If LastSuccessDate is later than DateStart, the read
        /// starts one second after it: DateStart 00:00 and LastSuccessDate 10:00:00 give 10:00:01.
        /// Otherwise it starts at DateStart. It always ends at DateEnd. The task's archive type
        /// number is cast straight to the USPD enum.
        /// </summary>
        private void FinishTaskArhInterval(TaskArhInterval task)
        {
            var route = ExtractRoute(task);

            if (route == null)
            {
                _failedTasks.Add(task);
                return;
            }

            var dataKind = task.Info.Node.ResourceParameter.Type.ResIndefer;
            var dateStart = task.LastSuccessDate > task.DateStart ? task.LastSuccessDate.AddSeconds(1) : task.DateStart;

            var uspdTask = new Pulsar.USPD.Input.ReadArchivesValuesFromUspdParameters
            {
                Address = route,
                Lifetime = 3600,
                Period = 5,
                DateStart = dateStart,
                DateEnd = task.DateEnd,
                ArchiveType = (Pulsar.USPD.Input.Types.ArchiveType)task.ArchiveType,
            };
            uspdTask[dataKind] = true;
            var sendTask = _uspdClient.SetTasks(new[] { uspdTask }).First();
            HandlingSetTask(sendTask, task);
        }

        /// <summary>
        /// Journal read. The highest journal id comes from a device object built for the task's
        /// device type with a null connector. Each accepted job is recorded in the task's
        /// job-to-journal map so that ProcessingJournalTask knows which journal the returned
        /// records belong to.
        /// </summary>
        private void FinishTaskArhInterval(TaskJournal task)
        {
            var route = ExtractRoute(task);

            if (route == null)
            {
                _failedTasks.Add(task);
                return;
            }

            var dataKind = task.Info.Node.ResourceParameter.Type.ResIndefer;
            var lastDate = task.LastSuccessDate;
            var deviceType = task.Info.Device.TypDev;
            var Point = task.Point.idPoint;

            var journalQuality = DeviceInitializer.Init(deviceType, null).GetJournalMaxID();

            var dateStart = task.DateStart;

            // Submits one read job per journal number, from 1 to the device's maximum journal id.
            // Each job starts one second after the latest stored record of that journal when that
            // record is newer than DateStart. Otherwise it starts at DateStart.
            for (int i = 1; i <= journalQuality; i++)
            {                
                // The last stored date is nullable. A missing value compares as false, so that
                // journal starts at DateStart.
                var dat = GetConnectBDConfig().GetLastDataJrn(Point, i);
                // Reset for each journal, so a later start found for one journal is not carried
                // over to the next.
                dateStart = task.DateStart;
                if (dat > task.DateStart)
                {
                    lastDate = dat.Value;
                    dateStart = lastDate.AddSeconds(1);
                }
                // Up to 500 records per journal job. The indexer selects journal number i, and the
                // options carry the resource kind.
                var uspdTask = new Pulsar.USPD.Input.ReadJournalValuesFromUspdParameters
                {
                    Address = route,
                    Lifetime = 3600,
                    DateStart = dateStart,
                    Count = 500,
                    Options = dataKind,
                };
                uspdTask[i] = true;

                try
                {
                    var sendTask = _uspdClient.SetTasksEvent(new[] { uspdTask }).First();
                    // Each reply passes through HandlingSetTask, so on OK the same task is
                    // registered once per accepted journal.
                    HandlingSetTask(sendTask, task);
                    if(sendTask.Status == Pulsar.USPD.Output.Types.SetTaskStatus.OK)
                    {
                        task.uspdTaskJournalMap.Add(sendTask.Id, i);
                    }
                }
                catch
                {
                    // Any exception marks the task failed and stops submitting the remaining
                    // journals. Journals already accepted stay registered and keep being polled.
                    _failedTasks.Add(task);
                    break;
                }
            }
        }

        /// <summary>
        /// Archive read for gaps. Unlike the interval read, it starts at LastSuccessDate itself,
        /// with no added second, and sets no end date. Submit exceptions are caught here and mark
        /// the task failed instead of reaching Readed.
        /// </summary>
        private void FinishArhLacking(TaskArhLacking task)
        {
            var route = ExtractRoute(task);

            if (route == null)
            {
                _failedTasks.Add(task);
                return;
            }

            var dataKind = task.Info.Node.ResourceParameter.Type.ResIndefer;
            var dateStart = task.LastSuccessDate > task.DateStart ? task.LastSuccessDate : task.DateStart;

            var uspdTask = new Pulsar.USPD.Input.ReadArchivesValuesFromUspdParameters
            {
                Address = route,
                Lifetime = 3600,
                Period = 5,
                DateStart = dateStart,
                ArchiveType = (Pulsar.USPD.Input.Types.ArchiveType)task.ArchiveType,
            };
            uspdTask[dataKind] = true;

            try
            {
                var sendTask = _uspdClient.SetTasks(new[] { uspdTask }).First();
                HandlingSetTask(sendTask, task);
            }
            catch
            {
                _failedTasks.Add(task);
            }
        }
        #endregion

        /// <summary>
        /// Подготавливает задачи для опроса
        /// </summary>
        private void PreparedWorkTask()
        {
            // Takes the next task of each of the five kinds from the current configuration. Each
            // one is submitted only if it is neither failed nor still executing.
            var taskCurr = _configCR.GetNextCurr();
            var taskCurrPer = _configCR.GetNextCurrPeriod();
            var taskArhInt = _configCR.GetNextArh();
            var taskArhLack = _configCR.GetNextArhLacking();
            var taskJrn = _configCR.GetNextJornal();

            if (taskCurr is not null)
                if (!_failedTasks.Contains(taskCurr) && !_executingTasks.Contains(taskCurr))
                    FinishTaskCurrent(taskCurr);

            if (taskCurrPer is not null)
                if (!_failedTasks.Contains(taskCurrPer) && !_executingTasks.Contains(taskCurrPer))
                    FinishTaskCurrPeriod(taskCurrPer);

            if (taskArhInt is not null)
                if (!_failedTasks.Contains(taskArhInt) && !_executingTasks.Contains(taskArhInt))
                    FinishTaskArhInterval(taskArhInt);

            if (taskArhLack is not null)
                if (!_failedTasks.Contains(taskArhLack) && !_executingTasks.Contains(taskArhLack))
                    FinishArhLacking(taskArhLack);

            if (taskJrn is not null)
                if (!_failedTasks.Contains(taskJrn) && !_executingTasks.Contains(taskJrn))
                    FinishTaskArhInterval(taskJrn);
        }

        /// <summary>
        /// Runs until the process stops. It waits a second each pass and skips the pass while
        /// paused, when no configuration is returned, or when the configuration has no tasks. Then
        /// it ensures the session and finally submits and polls.
        /// </summary>
        public override void Readed()
        {
            while (true)
            {
                Thread.Sleep(1000);
                if (Paused)
                {
                    continue;
                }

                _configCR = GetNextConfigConnectRead();

                if (_configCR is null)
                {
                    continue;
                }

                if (_configCR.CountAllTasks <= 0) // задачи не требуют опроса
                {
                    continue;
                }

                if (_uspdClient.IsSession) // если активна сессия
                {
                    var i = 0;
                    // CheckSession is called before the counter test, so up to six checks are made
                    // about 5 seconds apart. The reset below depends only on the counter reaching
                    // 5.
                    while (!_uspdClient.CheckSession() && (i < 5)) // проверяем сессию
                    {
                        i++;
                        Thread.Sleep(5000);
                    }
                    if (i == 5) // отвалилась и не смогла переподключиться
                    {
                        History.Info("Прошло 5 секунд, сеанс с УСПД не создан. Пытаемся создать новый сеанс.");
                        // The pending tasks get the error quality 8 before the session is closed
                        // and all three collections are emptied. The next pass then creates a new
                        // session.
                        CancelAllTask(8);
                        _uspdClient.CloseSession(); // закрыть сеанс
                        _activeTask.Clear(); // очистить хеш задач
                        _executingTasks.Clear(); // очистить хеш задач
                        _failedTasks.Clear(); // очистить хеш задач
                        continue;
                    }
                }

                // создать новый сеанса
                if (!_uspdClient.IsSession) // в сеанс не включен
                {
                    try
                    {
                        // A false reply sends the error quality 8 to the pending tasks but keeps
                        // the collections. The next pass tries to log in again.
                        if (!_uspdClient.CreateSession(_login, _password)) //  ответ пришел, но создание сеанса не удалось
                        {
                            History.Info("УСПД вернул ошибку при выполнении метода CreateSession.");
                            CancelAllTask(8);
                            continue;
                        }

                        History.Info("Сессия УСПД создана. Авторизация выполнена успешно.");
                    }
                    catch (Pulsar.USPD.Exceptions.RpcException)
                    {
                        History.Info("Прошло 5 секунд, сеанс с УСПД не создан. Пытаемся создать новый сеанс.");
                        _uspdClient.CloseSession(); // закрыть сеанс
                        _activeTask.Clear(); // очистить хеш задач
                        _executingTasks.Clear(); // очистить хеш задач
                        _failedTasks.Clear(); // очистить хеш задач
                        // попробовать переподключиться
                        continue;
                    }
                    catch (AggregateException)
                    {
                        History.Info("Ошибка при выполнении метода CreateSession. UPSPD не доступен.");
                        CancelAllTask(8);
                        _uspdClient.CloseSession(); // закрыть сеанс
                        _activeTask.Clear(); // очистить хеш задач
                        _executingTasks.Clear(); // очистить хеш задач
                        _failedTasks.Clear(); // очистить хеш задач
                        // попробовать переподключиться
                        continue;
                    }
                }

                try
                {
                    // New jobs are submitted before the poll, so jobs accepted in this pass are
                    // already polled in the same pass. An RPC error here leaves the session and
                    // collections untouched, and the next pass checks the session again.
                    PreparedWorkTask(); // подготовить задачи для опроса, запуск
                    UspdTaskMonitor(); // проверить статус выполняющихся задач
                }
                catch (Pulsar.USPD.Exceptions.RpcException)
                {
                    History.Info("Ошибка отправки задачи, сеанс УСПД не существует. Пытаемся заново установить сеанс с УСПД.");
                    continue; // заново установить сеанс
                }
                catch (AggregateException)
                {
                    History.Info("Ошибка при выполнении метода CreateSession. UPSPD не доступен.");
                    CancelAllTask(8);
                    continue; // заново установить сеанс
                }
                catch (Exception ex)
                {
                    // Any other error is only logged. The loop continues with the next pass and
                    // its state unchanged.
                    Logger.Error(ex, "Ошибка выполнения цикла опроса тепловычислителей");
                }
            }
        }

        /// <summary>
        /// Pushes an error quality to the next current, periodic, archive and gap-read tasks of the
        /// current configuration and leaves each one not executing. A journal task is not part of
        /// the list.
        /// </summary>
        private void CancelAllTask(short errorResult)
        {
            var tasks = GetTasksInfo();
            foreach(var task in tasks)
            {
                CancelAllTaskInit(task, errorResult, executing:false);
            }
        }

        /// <summary>
        /// Executing is set to true before the error value is sent and set to the requested value
        /// after it. The error therefore reaches SendDat with the task marked executing.
        /// </summary>
        private void CancelAllTaskInit(TaskBase task, short errorResult, bool executing)
        {            
            task.Executing = true;
            task.SendDat(new ParametrValue { Qualit = errorResult });
            task.Executing = executing;            
        }

        /// <summary>
        /// Returns the next task of each of the four non-journal kinds, skipping kinds that return
        /// null. With no tasks the list is empty.
        /// </summary>
        private List<TaskBase> GetTasksInfo()
        {
            var tasks = new List<TaskBase>();
            var taskCurr = _configCR.GetNextCurr();
            if (taskCurr is not null)
                tasks.Add(taskCurr);

            var taskCurrPer = _configCR.GetNextCurrPeriod();
            if (taskCurrPer is not null)
                tasks.Add(taskCurrPer);

            var taskArhInt = _configCR.GetNextArh();
            if (taskArhInt is not null)
                tasks.Add(taskArhInt);

            var taskArhLack = _configCR.GetNextArhLacking();
            if (taskArhLack is not null)
                tasks.Add(taskArhLack);

            return tasks;
        }


        /// <summary>
        /// The new configuration is added to the base class list and also becomes the current one
        /// until Readed replaces it.
        /// </summary>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConfNode)
        {
            _configCR = new ConfigConnectRead(configInfo, connectConfNode);
            _configs.Add(_configCR);
            return _configCR;
        }
    }


}
