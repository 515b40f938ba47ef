/*
 * Keeps, per task type, the polling and writing jobs for measuring points, hands them to the
 * device reader and stores what the reader returns in the configuration database. Public calls
 * such as AsyncAppendTasks, AsyncCancelTasks, LoadAllTask and StartAllTasks fill the per-type task
 * lists, keep a count of tasks per point and register or unregister the point's parameter with the
 * reader. Groups of tasks to connect, single tasks to remove and a null stop marker are put in a
 * shared queue, and a dedicated worker thread drains that queue after each signal. The worker
 * either connects a group to the reader or removes tasks whose reader handles were canceled.
 * Results come back through per-type delegates that write current values, archives, journal
 * records and contingency messages to the database, each under a lock on this object. Start must
 * run before queued work is processed, and Stop sends the stop marker and joins the worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading;

namespace ReaderTepl
{
    public partial class Tasker
    {
        /// <summary>
        /// Reader given to the constructor, cast to DirectReador; point registration and read and
        /// write requests go through it, and most changes to the task lists run while holding a
        /// lock on it.
        /// </summary>
        private readonly DirectReador prd;
        /// <summary>
        /// One flag per TaskType index, set from the database log settings; CheckDataQuality
        /// records quality only for types whose flag is true.
        /// </summary>
        private bool[] tasksWork;
        /// <summary>
        /// Result handler per TaskType index, built in the constructor; types with no case there
        /// keep null here.
        /// </summary>
        private readonly DeviceWork.SendDataProc[] proc;
        /// <summary>
        /// Registered tasks grouped by TaskType index; a task stays here until CancelTask removes
        /// it.
        /// </summary>
        private List<TaskInfo>[] tasks;
        /// <summary>
        /// Extra current reads that WriteCurrentToDB starts after a bad-quality periodic value,
        /// keyed by task identity; an entry is canceled and removed when a good value arrives for
        /// that identity.
        /// </summary>
        private readonly Dictionary<ITaskIdent, ICancel> taskHourLocal = new Dictionary<ITaskIdent, ICancel>();
        /// <summary>
        /// Table from task id to the last quality code, loaded once from the database by
        /// GetArhivErrors and updated by CheckDataQuality; both access it under lock(this).
        /// </summary>
        private Hashtable hp = null;
        /// <summary>
        /// Cached contingency patterns; filled on the first successful load and reused after that.
        /// </summary>
        private Fensavo.DSPatternContingencies.PatternContingenciesDataTable patCont;
        /// <summary>
        /// Number of live tasks for each point id; AddTask raises it, and CancelTask lowers it and
        /// unregisters the point's parameter when it reaches zero.
        /// </summary>
        private Dictionary<int, TaskCounter> countTask;
        /// <summary>
        /// Worker thread created by Start and cleared by Stop; a non-null value means the worker is
        /// running.
        /// </summary>
        private Thread threadTasker;
        /// <summary>
        /// Queue shared with the worker thread, guarded by locking the list itself: a TaskInfo[] is
        /// a group to connect, a single TaskInfo is a task to remove, and null tells the worker to
        /// stop.
        /// </summary>
        private List<object> _tasksToStart = new List<object>();
        /// <summary>
        /// Wakes the worker; as an auto-reset event, several Set calls before one WaitOne wake it
        /// only once, which loses nothing because the worker drains the whole queue on each wake.
        /// </summary>
        private AutoResetEvent _signalStartTask = new AutoResetEvent(false);
        /// <summary>
        /// Binds to the reader, sets itself as the reader's task control and builds one task list,
        /// work flag and result handler per TaskType value.
        /// </summary>
        public Tasker(IProvidReador reader)
        {
            // A null reader throws at once; a reader that is not a DirectReador makes the cast
            // below throw InvalidCastException.
            if (reader == null) throw new ArgumentNullException("reader");
            countTask = new Dictionary<int, TaskCounter>();
            prd = (DirectReador)reader;
            prd.TaskControl = this;

            // Array positions are cast back to TaskType everywhere, so the arrays match the enum
            // only while its values run from 0 up to the count minus one.
            tasks = new List<TaskInfo>[Enum.GetValues(typeof(TaskType)).Length];
            for (int i = 0; i < tasks.Length; i++)
                tasks[i] = new List<TaskInfo>();
            tasksWork = new bool[tasks.Length];

            proc = new DeviceWork.SendDataProc[tasks.Length];

            for (int indexTaskType = 0; indexTaskType < tasks.Length; indexTaskType++)
            {

                // Only the read types listed below get a database writer; any other type, such as
                // WriteCurrent, keeps no handler.
                DeviceWork.SendDataProc delProc = null;

                TaskType taskType = (TaskType)indexTaskType;
                switch (taskType)
                {
                    case TaskType.ReadCurrent:
                    case TaskType.ReadCurrentPeriod:
                        delProc += WriteCurrentToDB;
                        break;
                    case TaskType.ReadHourArhLacking:
                    case TaskType.ReadDayArhLacking:
                    case TaskType.ReadMonthArhLacking:
                    case TaskType.ReadHalfHourArhLacking:
                    case TaskType.ReadVariantArhLacking:
                        delProc += WriteArchiveToDB;
                        break;
                    case TaskType.ReadJournal:
                        delProc += WriteJournalToDB;
                        break;
                }

                // Stored even when null, so AddTask can hand a null handler to types such as
                // WriteCurrent.
                proc[indexTaskType] = delProc;
            }
        }

        /// <summary>
        /// Every database call in this class goes through the reader's connection returned here.
        /// </summary>
        private BDConfigTepl.ConnectBDConfig GetConnection()
        {
            return prd.Connection;
        }
        /// <summary>
        /// True while the worker thread is handling a batch from the queue; set and reset by
        /// startTasks.
        /// </summary>
        public bool AsyncLoadWorking { get; private set; }
        private void asyncLoadWorking(bool b)
        {
            AsyncLoadWorking = b;
        }


        #region PatternContingencies
        //Коллекция для хранения
        private Fensavo.DSPatternContingencies.PatternContingenciesDataTable GetPatternContingencies()
        {
            // A failed or disconnected load leaves the cache null, so the next call tries again.
            if (patCont == null)
            {
                try
                {
                    // Loads only while the connection is up; otherwise this returns null without
                    // an error.
                    if (GetConnection().Connected) patCont = GetConnection().GetPatternContingencies();
                    if (patCont != null) Logging.Logger.Info("Паттерны аварий загружены.");
                }
                catch (Exception e)
                {
                    Logging.Logger.Error(e, "Не удалось загрузить паттерны аварий.");
                }
            }
            return patCont;
        }

        #endregion

        #region Старт Стоп

        /// <summary>
        /// Returns false when a worker thread already exists, so a second Start has no effect.
        /// </summary>
        public bool Start()
        {
            if (threadTasker != null) return false;
            // Work flags are loaded before the worker starts so CheckDataQuality sees them from
            // the first result.
            LoadLogSettings();
            threadTasker = new Thread(startTasks);
            threadTasker.Name = "Поток заданий";
            threadTasker.Start();
            return true;
        }

        /// <summary>
        /// Returns false when not started; otherwise cancels everything, stops the worker and waits
        /// for it to end.
        /// </summary>
        public bool Stop()
        {
            if (threadTasker == null) return false;
            // Canceling first lets removals queued by cancel handlers land ahead of the stop
            // marker in the same queue.
            CancelAllTask();
            // A null array queues the stop marker and signals the worker.
            AsyncStartTasks(null);
            // Blocks the caller until the worker has handled the batch that holds the stop marker.
            threadTasker.Join();
            threadTasker = null;
            // Drops anything queued after the stop marker, since the worker has already ended.
            _tasksToStart.Clear();
            return true;

        }
        #endregion
        /// <summary>
        /// Worker loop: waits for the signal, takes a snapshot of the queue under its lock,
        /// connects each group, removes single tasks and ends the thread after a batch that held
        /// the stop marker.
        /// </summary>
        private void startTasks()
        {
            // ReSharper disable once InfiniteLoopStatement
            while (true)
            {
                // Blocks until AsyncStartTasks or AsyncStartTask signals.
                _signalStartTask.WaitOne();
                asyncLoadWorking(true);
                try
                {
                    bool cancel = false;
                    List<TaskInfo> nextTasks = null;
                    List<TaskInfo[]> rangeTasks = null;
                    // The queue is copied and cleared under its own lock, so producers are held
                    // only for the copy and not during reader calls.
                    lock (_tasksToStart)
                    {
                        foreach (object obj in _tasksToStart)
                        {
                            // The stop marker does not skip the rest of this batch; every group
                            // and removal in it is still handled before the loop ends.
                            if (obj == null) cancel = true;
                            else if (obj is TaskInfo taskInfo)
                            {
                                if (nextTasks == null) nextTasks = new List<TaskInfo>();
                                nextTasks.Add(taskInfo);
                            }
                            else if (obj is TaskInfo[] tasks)
                            {
                                if (rangeTasks == null) rangeTasks = new List<TaskInfo[]>();
                                rangeTasks.Add(tasks);
                            }
                        }
                        _tasksToStart.Clear();
                    }

                    if (rangeTasks != null)
                    {
                        foreach (TaskInfo[] taskInfos in rangeTasks)
                        {
                            // An empty group is skipped because GetConnectedTasks reads the type
                            // from its first element.
                            if (taskInfos.Length == 0) continue;
                            // Asks the reader to start the group and gets back the tasks that
                            // received a handle.
                            TaskInfo[] connectedTasks = GetConnectedTasks(taskInfos);
                            DirectReador d = prd;
                            lock (d)
                            {
                                // Tasks of the group that did not get a handle are removed from
                                // the lists and their point counts are lowered.
                                foreach (TaskInfo task in taskInfos)
                                {
                                    //Если задания нет в уже запущенных заданиях
                                    if (connectedTasks.FirstOrDefault(t => t == task) == null)
                                        CancelTask(task);
                                }
                            }
                        }

                    }
                    // Single tasks come from OnCancelTask after the reader canceled their handle;
                    // removing them here under the reader lock keeps list changes on this thread.
                    if (nextTasks != null)
                    {
                        DirectReador d = prd;
                        lock (d)
                        {
                            foreach (TaskInfo task in nextTasks)
                                CancelTask(task);
                        }
                    }
                    // Leaving the loop still runs the finally block, so AsyncLoadWorking goes back
                    // to false.
                    if (cancel) break;
                }
                finally
                {
                    asyncLoadWorking(false);
                }
            }
        }

        /// <summary>
        /// Queues a batch for the worker: null queues the stop marker, and any other array is split
        /// into groups that are each queued as one array.
        /// </summary>
        private void AsyncStartTasks(TaskInfo[] taskInfos)
        {
            try
            {
                lock (_tasksToStart)
                {
                    if (taskInfos == null)
                    {
                        _tasksToStart.Add(null);
                        return;
                    }
                    // Tasks that TaskInfo.TaskComparer treats as alike go into one group, so each
                    // group can be sent to the reader in one request.
                    ArrayList[] separate = Utils.Navigator.SplitArray(taskInfos, new TaskInfo.TaskComparer());

                    foreach (ArrayList arrayList in separate)
                    {
                        _tasksToStart.Add((TaskInfo[])arrayList.ToArray(typeof(TaskInfo)));
                    }
                }
            }
            finally
            {
                // Signals in finally so the worker wakes even if the split throws.
                _signalStartTask.Set();
            }
        }

        /// <summary>
        /// Queues one task for removal by the worker and wakes it.
        /// </summary>
        private void AsyncStartTask(TaskInfo taskInfo)
        {
            lock (_tasksToStart)
            {
                _tasksToStart.Add(taskInfo);
            }
            _signalStartTask.Set();
        }

        /// <summary>
        /// Returns the live list, not a copy; callers that add or remove change the stored tasks.
        /// </summary>
        private List<TaskInfo> GetTasks(TaskType taskType)
        {
            return tasks[(int)taskType];
        }
        private bool GetTaskWorkingStatus(TaskType taskType)
        {
            return tasksWork[(int)taskType];
        }


        /// <summary>
        /// Finds a pattern row by id with a DataTable filter such as "&lt;id column&gt;=5"; returns
        /// the first match or null when there is none.
        /// </summary>
        private Fensavo.DSPatternContingencies.PatternContingenciesRow GetPatternContingency(int patternID)
        {
            // GetPatternContingencies must return a table here; a null from a failed load makes
            // the Select call throw.
            Fensavo.DSPatternContingencies.PatternContingenciesRow[] drSltt =
                (Fensavo.DSPatternContingencies.PatternContingenciesRow[])
                GetPatternContingencies().Select(
                    $"{GetPatternContingencies().IDColumn.ColumnName}={patternID}");
            return drSltt.Length == 0 ? null : drSltt[0];
        }


        /// <summary>
        /// Removes read-error log records older than the given number of days; for example 30 gives
        /// a cutoff of now minus 30 days, and nothing runs while disconnected.
        /// </summary>
        private void DeleteJournalOldData(uint countDays)
        {
            DateTime dt = DateTime.Now.AddDays(-countDays);
            if (prd.Connection.Connected)
                prd.Connection.RemoveOldLogsErrorRead(dt);
        }

        /// <summary>
        /// Reads the log settings node and turns each background-log flag into the work flag of the
        /// matching archive or periodic type, then trims the error log to the configured depth.
        /// </summary>
        private void LoadLogSettings()
        {
            // With no connection the work flags stay as they were, all false after construction.
            if (!prd.Connection.Connected) return;
            try
            {
                BDConfigTepl.LogSettingsNode ls = new BDConfigTepl.LogSettingsNode(prd.Connection);
                Action<TaskType, bool> setTask = SetTaskWorkStatus;
                setTask(TaskType.ReadCurrentPeriod, ls.PeriodicalLog);
                setTask(TaskType.ReadHalfHourArhLacking, ls.HalfHourlyLog);
                setTask(TaskType.ReadHourArhLacking, ls.HourlyLog);
                setTask(TaskType.ReadDayArhLacking, ls.DailyLog);
                setTask(TaskType.ReadMonthArhLacking, ls.MonthlyLog);
                setTask(TaskType.ReadVariantArhLacking, ls.CustomLog);
                DeleteJournalOldData(ls.DepthLog);
            }
            catch (Exception ex)
            {
                // Any failure is logged and the flags keep whatever values were already set before
                // the exception.
                Logging.Logger.Error(ex, "Не удалось загрузить состояние фоновых опросов.");
            }
        }

        /// <summary>
        /// Loads the stored per-task quality table once and marks each given task whose stored code
        /// is not 192 as having a last quality that is not good.
        /// </summary>
        private void GetArhivErrors(IEnumerable<TaskInfo> ti)
        {
            lock (this)
            {
                // The table is fetched only once; after the first non-null result, later calls
                // reuse it without going to the database.
                if (hp == null && prd.Connection.Connected) hp = prd.Connection.GetArhivErrors();
                if (hp == null) return;
                foreach (var task in ti)
                {
                    // The stored value is unboxed as int, so the table must hold int codes; tasks
                    // with no entry keep their current flag.
                    if (hp.ContainsKey(task.Id) && (int)hp[task.Id] != 192)
                        task.LastQualitGood = false;
                }
            }
        }

        /// <summary>
        /// Applies the stored quality table to every registered task of one type; LoadAllTask calls
        /// it after each type's tasks are loaded.
        /// </summary>
        private void UpdateArhivErrors(TaskType taskType)
        {
            GetArhivErrors(GetTasks(taskType));
        }

        /// <summary>
        /// Records the quality of one archive value for a task, both in the in-memory table and in
        /// the database error log, but only when the task's type is enabled, the connection is up
        /// and the value exists.
        /// </summary>
        private void CheckDataQuality(TaskInfo ti, DeviceWork.ParametrValue val)
        {
            if (ti == null || !GetTaskWorkingStatus(ti.Type) || !prd.Connection.Connected || val == null) return;
            // The in-memory table is updated only after GetArhivErrors has loaded it; before that
            // the value goes to the database alone.
            if (hp != null)
            {
                #region Save hash table

                lock (this)
                {
                    if (hp.Contains(ti.Id)) hp[ti.Id] = val.Qualit;
                    else hp.Add(ti.Id, val.Qualit);
                }
                #endregion
            }

            // Retries every two seconds until the insert succeeds, so the calling result handler
            // stays here, holding lock(this), for as long as the database refuses it.
            while (!prd.Connection.InsertArhivError(ti.Id, val.Time, val.Qualit))
            {
                Thread.Sleep(2000);
            }


        }

        /// <summary>
        /// Builds the TaskInfo subclass for a type from a positional value array, counts it against
        /// its point and appends it to the type's list; the array layout differs per type, and an
        /// unknown type returns null without counting.
        /// </summary>
        private TaskInfo AddTask(int id, int prp, TaskType task, object[] value)
        {
            TaskInfo ret = null;
            switch (task)
            {
                case TaskType.ReadCurrent:
                    // A handler in value[0] replaces the stored ReadCurrent handler; an empty
                    // array uses the stored one.
                    ret = new TaskInfo(id, prp, value.Length > 0 ? (DeviceWork.SendDataProc)value[0] : proc[(int)task], task);
                    break;
                case TaskType.ReadCurrentPeriod:
                    // value[0] is the period, unboxed as int.
                    ret = new TaskInfoCurrentPeriod(id, prp, (int)value[0], proc[(int)task]);
                    break;
                case TaskType.ReadDayArhLacking:
                    // Layout is start, optional end, mask as int, a bool flag and, for day
                    // archives only, a day number in value[4] that may be DBNull and then becomes
                    // 0.
                    ret = new TaskInfoAppendArchives(id, prp, (DateTime)value[0], (DateTime?)value[1], proc[(int)task],
                        task, (int)value[2], (bool)value[3], Convert.IsDBNull(value[4]) ? 0 : (int)value[4]);
                    break;
                case TaskType.ReadHourArhLacking:
                case TaskType.ReadMonthArhLacking:
                case TaskType.ReadHalfHourArhLacking:
                case TaskType.ReadVariantArhLacking:
                    ret = new TaskInfoAppendArchives(id, prp, (DateTime)value[0], (DateTime?)value[1], proc[(int)task],
                        task, (int)value[2], (bool)value[3], 0);
                    break;
                case TaskType.WriteCurrent:
                    // Write tasks carry the value to write in value[0]; the id argument is not
                    // passed on.
                    ret = new TaskInfoWriteCurrents(prp, proc[(int)task], (DeviceWork.ParametrValue)value[0]);
                    break;
                case TaskType.ReadJournal:
                    // Journal tasks take a start time and an optional end time.
                    ret = new TaskInfoJournal(id, prp, proc[(int)task], (DateTime)value[0], (DateTime?)value[1]);
                    break;
            }

            if (ret != null)
            {
                // TaskCounter is a class, so the instance found here is changed in place and the
                // dictionary needs no store after the increment.
                if (!countTask.TryGetValue(prp, out var count))
                {
                    count = new TaskCounter();
                    countTask.Add(prp, count);
                }
                count.value++;

                GetTasks(task).Add(ret);
            }
            return ret;
        }

        /// <summary>
        /// Removes a task from its type list, marks it canceled, lowers its point's count and
        /// unregisters the point's parameter when no task for that point is left; returns false
        /// when nothing was removed or no count was found.
        /// </summary>
        private bool CancelTask(TaskInfo ti)
        {

            // A task already marked canceled is left alone, so repeated calls lower the count at
            // most once.
            if (ti.Canceled) return false;
            // A task missing from its list is not marked and does not change any count.
            if (!GetTasks(ti.Type).Remove(ti)) return false;
            ti.Canceled = true;

            // удалять регистрацию параметра если таймаут грохнулся
            int prp = ti.TaskIdnt.idPoint;
            if (!countTask.TryGetValue(prp, out var count))
            {
                // Reached for tasks added to the lists without AddTask, such as the contingency
                // tasks in LoadAllTask; the task stays removed and marked canceled but no count
                // changes.
                Logging.Logger.Warn($"При удалении задания {ti.Type} ID={ti.Id} PRP={prp}:Не достигается определение количества заданий,т.е не удается определить,есть ли еще задания запрашивающие опрос точки.");
                return false;
            }

            TaskCounter c = count;
            --c.value;
            // When the count for a point drops to zero or below, its entry is removed and its
            // parameter is unregistered, if the reader still knows the point.
            if (c.value <= 0)
            {
                countTask.Remove(prp);
                PointInfo con = prd.GetPointInfoByPointID(prp);
                if (con != null)
                    prd.UnregisterParameter(con.Node.ResourceParameter);
            }

            return true;
        }

        // ReSharper disable InconsistentNaming
        private void OnCancelTask(object sender, EventArgs e)
        {
            // Cancel handler attached to reader handles: it detaches itself, then unregisters a
            // virtual task's connection config, or queues the owning TaskInfo of an ordinary
            // handle for removal by the worker thread.
            lock (prd)
            {
                ICancelEx _tsk = sender as ICancelEx;
                if (_tsk != null)
                {
                    // ReSharper disable once DelegateSubtraction
                    _tsk.RemoveCancelHandler(OnCancelTask);
                }
            }

            // Virtual tasks belong to no TaskInfo, so only their connection config is unregistered
            // here.
            ConfigConnectRead.VirtualTask _vtask = sender as ConfigConnectRead.VirtualTask;
            if (_vtask != null)
            {
                lock (prd)
                {
                    prd.UnregisterConnectConfigSafe(_vtask.Config.ConnectConfNode);
                }
            }
            else
            {
                ConfigConnectRead.TaskBase taskBase = sender as ConfigConnectRead.TaskBase;
                // Senders that are neither a virtual task nor a TaskBase are ignored after the
                // handler is detached.
                if (taskBase == null)
                    return;
                // Removal goes through the queue rather than CancelTask here, so list changes
                // happen on the worker thread under the reader lock.
                if (taskBase.Point.ownner is TaskInfo ti)
                    AsyncStartTask(ti);
            }
        }

        // ReSharper restore InconsistentNaming

        public ConfigConnectRead.VirtualTask StartVirtualTask(BDConfigTepl.ConnectConfigNode configNode, Action action)
        {
            // Registers the connection config under the reader lock, adds a virtual task that runs
            // the given action and hooks OnCancelTask so canceling it unregisters the config.
            ConfigConnectRead ret;
            lock (prd)
            {
                ret = prd.RegisterConnectConfigSafe(configNode);
            }
            ConfigConnectRead.VirtualTask virtTask = ret.AddVirtualTask(action);
            ((ICancelEx)virtTask).AddCancelHandler(OnCancelTask);
            return virtTask;
        }

        /// <summary>
        /// Starts archive reads for tasks of one type, first moving the start of open-ended tasks
        /// past the last stored date, then sending each group that shares an end date as one reader
        /// request; returns the tasks that got a handle.
        /// </summary>
        private TaskInfo[] AddReadArchiveTask(TaskInfoAppendArchives[] ti)
        {
            if (ti.Length == 0)
                return new TaskInfo[] { };
            TaskInfoAppendArchives[] part;
            // The type number minus one is the archive kind passed to GetLastDates and the reader,
            // the same offset WriteArchiveToDB uses when storing.
            int taskCallType = (int)ti[0].Type - 1;

            List<int> prpList = new List<int>();
            for (int index = 0; index < ti.Length; index++)
            {
                // Only tasks without an end date are open-ended and need the last stored date;
                // tasks with a fixed range keep their start.
                if (!ti[index].DateEnd.HasValue)
                    prpList.Add(ti[index].TaskIdnt.idPoint);
            }

            DateTime[] dtLast = GetConnection().GetLastDates(prpList.ToArray(), taskCallType);
            // Without dates for open-ended tasks nothing is started and an empty array is
            // returned; if no task is open-ended, a null result is allowed because dtLast is never
            // read.
            if (dtLast == null && prpList.Count > 0)
                return new TaskInfo[] { };
            int pos = 0;
            for (int index = 0; index < ti.Length; index++)
            {
                if (!ti[index].DateEnd.HasValue)
                {
                    DateTime dTime = ti[index].DateStart;
                    // Resumes one second after the later of the last stored date and the task
                    // start; for example last 12:00 and start 10:00 gives 12:00:01, while last
                    // 09:00 and start 10:00 gives 10:00:01.
                    if (dtLast[pos] >= dTime)
                        dtLast[pos] = dtLast[pos].AddSeconds(1);
                    else
                        // ReSharper disable once PossibleInvalidOperationException
                        dtLast[pos] = ti[index].DateStart.AddSeconds(1);

                    // pos moves only for open-ended tasks, matching the order in which their
                    // points were put into prpList.
                    ti[index].DateStart = dtLast[pos++];
                }
            }

            List<TaskInfo> ret = new List<TaskInfo>();
            lock (prd)
            {
                // Tasks are grouped with DateEndComparer so every group can use the end date of
                // its first task.
                ArrayList[] separate = Utils.Navigator.SplitArray(ti, new TaskInfoAppendArchives.DateEndComparer());

                foreach (ArrayList arrayList in separate)
                {
                    part = (TaskInfoAppendArchives[])arrayList.ToArray(typeof(TaskInfoAppendArchives));

                    List<ITaskIdent> lid = new List<ITaskIdent>();
                    for (int i = 0; i < part.Length; ++i)
                    {
                        if (!part[i].Canceled)
                        {
                            lid.Add(part[i].TaskIdnt);
                        }
                    }
                    try
                    {
                        DateTime dStart = part[0].DateStart;

                        // A group with an end date gets a ranged read, otherwise a read of missing
                        // archives from the first task's start; the other tasks' starts are not
                        // sent separately.
                        ICancel[] _cancel = part[0].DateEnd.HasValue ?
                            prd.AddReadArh(lid.ToArray(), taskCallType, dStart, part[0].DateEnd.Value) :
                            prd.AddReadArhLacking(lid.ToArray(), taskCallType, dStart);

                        // Handles are matched to tasks only when the reader returns exactly one
                        // per task in the group; with any canceled task in the group, the shorter
                        // request no longer matches and the group is only logged.
                        if (_cancel != null && _cancel.Length == part.Length)
                        {
                            int j = 0;
                            for (int i = 0; i < part.Length; ++i)
                            {
                                if (!part[i].Canceled)
                                {
                                    part[i].Cancel = _cancel[j] as ICancelEx;
                                    if (part[i].Cancel != null)
                                    {
                                        // ReSharper disable once DelegateSubtraction
                                        part[i].Cancel.AddCancelHandler(OnCancelTask);
                                    }

                                    // j moves with every non-canceled task whether or not its
                                    // handle is null; only tasks with a handle are returned.
                                    if (_cancel[j++] != null)
                                        ret.Add(part[i]);
                                }

                            }

                        }
                        else
                        {
                            Logging.Logger.AddMessage("Не выполнен ни один опрос. Список групп опроса:");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception ends only the current group; later groups are still tried.
                        Logging.Logger.Error(ex, "Ошибка при выполнении AddReadArhLacking");
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Starts one journal read per non-canceled task from its start time and returns the tasks
        /// that got a reader result.
        /// </summary>
        private TaskInfo[] AddReadJournalTask(TaskInfoJournal[] ti)
        {
            if (ti.Length == 0)
                return new TaskInfo[] { };

            List<TaskInfo> ret = new List<TaskInfo>();
            lock (prd)
            {
                foreach (TaskInfoJournal taskInfoArch in ti)
                {
                    if (!taskInfoArch.Canceled)
                    {
                        try
                        {
                            DateTime dStart = taskInfoArch.DateStart;

                            // Each task is sent alone, so one failure does not stop the others.
                            ICancel[] _cancel = prd.AddReadJournal(new[] { taskInfoArch.TaskIdnt }, dStart);

                            if (_cancel != null)
                            {
                                // The task is checked again because a cancel can arrive while the
                                // reader call runs.
                                if (!taskInfoArch.Canceled)
                                {
                                    taskInfoArch.Cancel = _cancel[0] as ICancelEx;
                                    if (taskInfoArch.Cancel != null)
                                    {
                                        taskInfoArch.Cancel.AddCancelHandler(OnCancelTask);
                                    }
                                    ret.Add(taskInfoArch);
                                }
                            }
                            else
                            {
                                Logging.Logger.AddMessage("Не выполнен журнал опроса.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Error(ex, $"Ошибка при выполнении {nameof(AddReadJournalTask)}.");
                        }
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Sends a group of tasks of one type to the reader, attaches each returned handle and the
        /// cancel handler to its task and returns the tasks whose handle is not null; the type is
        /// taken from the first element.
        /// </summary>
        private TaskInfo[] GetConnectedTasks(TaskInfo[] ti)
        {
            if (ti.Length == 0)
                return new TaskInfo[] { };
            List<TaskInfo> ret = new List<TaskInfo>();
            switch (ti[0].Type)
            {
                case TaskType.ReadCurrent:
                    lock (prd)
                    {
                        var prpList = new List<ITaskIdent>();
                        for (int i = 0; i < ti.Length; ++i)
                        {
                            if (!ti[i].Canceled) prpList.Add(ti[i].TaskIdnt);
                        }

                        // Plain current reads are requested with period 0.
                        ICancel[] _cancel = prd.AddReadCurrent(prpList.ToArray(), 0);

                        if (_cancel == null)
                        {
                            Logging.Logger.Error("Не удалось поставить на опрос текущих значений по указанным точкам.");
                            break;
                        }

                        // Handles come back only for the non-canceled tasks, so j follows those
                        // and i follows the full group.
                        int j = 0;
                        for (int i = 0; i < ti.Length; ++i)
                        {
                            if (!ti[i].Canceled)
                            {
                                ti[i].Cancel = _cancel[j] as ICancelEx;
                                if (ti[i].Cancel != null)
                                {
                                    ti[i].Cancel.AddCancelHandler(OnCancelTask);
                                }
                                if (_cancel[j++] != null)
                                    ret.Add(ti[i]);
                            }
                        }
                    }
                    break;

                case TaskType.ReadCurrentPeriod:
                    lock (prd)
                    {
                        // Periodic reads are regrouped from the whole registered list of this
                        // type, not just the given group, so every registered periodic task is
                        // requested again with the period shared by its group.
                        ArrayList[] separateByPeriod = Utils.Navigator.SplitArray(GetTasks(ti[0].Type).ToArray(), new TaskInfoCurrentPeriod.PeriodComparer());
                        foreach (ArrayList arrayList in separateByPeriod)
                        {
                            var prpList = new List<ITaskIdent>();
                            // Создаем список параметров, которые отвечают одинаковому условию
                            for (int i = 0; i < arrayList.Count; ++i)
                            {
                                if (!((TaskInfoCurrentPeriod)arrayList[i]).Canceled)
                                {
                                    prpList.Add(((TaskInfoCurrentPeriod)arrayList[i]).TaskIdnt);
                                }
                            }


                            ICancel[] _cancel = prd.AddReadCurrent(prpList.ToArray(),
                                ((TaskInfoCurrentPeriod)arrayList[0]).Period);
                            if (_cancel == null)
                            {
                                Logging.Logger.Error("Не удалось поставить на опрос текущих значений по указанным точкам.");
                                // A failed request stops work on the remaining period groups;
                                // tasks already connected stay in the result.
                                break;
                            }

                            int j = 0;
                            for (int i = 0; i < arrayList.Count; ++i)
                            {
                                TaskInfoCurrentPeriod t1 = (TaskInfoCurrentPeriod)arrayList[i];
                                if (!t1.Canceled)
                                {
                                    t1.Cancel = _cancel[j] as ICancelEx;
                                    if (t1.Cancel != null)
                                    {
                                        t1.Cancel.AddCancelHandler(OnCancelTask);
                                    }

                                    if (_cancel[j++] != null)
                                        ret.Add(t1);
                                }
                            }
                        }
                    }
                    break;

                case TaskType.ReadHourArhLacking:
                case TaskType.ReadDayArhLacking:
                case TaskType.ReadMonthArhLacking:
                case TaskType.ReadHalfHourArhLacking:
                case TaskType.ReadVariantArhLacking:
                    // Every task of an archive type is a TaskInfoAppendArchives built by AddTask,
                    // so the cast holds.
                    TaskInfoAppendArchives[] tiaa = new TaskInfoAppendArchives[ti.Length];
                    for (int j = 0; j < tiaa.Length; ++j)
                        tiaa[j] = (TaskInfoAppendArchives)ti[j];
                    ret.AddRange(AddReadArchiveTask(tiaa));
                    break;

                case TaskType.WriteCurrent:
                    lock (prd)
                    {
                        var prpList = new List<ITaskIdent>();
                        var vals = new List<DeviceWork.ParametrValue>();
                        for (int i = 0; i < ti.Length; ++i)
                            if (!ti[i].Canceled)
                            {
                                prpList.Add(ti[i].TaskIdnt);
                                vals.Add(((TaskInfoWriteCurrents)ti[i]).Value);
                            }

                        // Values are paired with their points by position, in the same order as
                        // the non-canceled tasks.
                        ICancel[] cancel = prd.AddWrite(prpList.ToArray(), vals.ToArray());
                        if (cancel == null)
                        {
                            Logging.Logger.Error("Не удалось поставить на запись текущих значений по указанным точкам.");
                            break;
                        }

                        int j = 0;
                        for (int i = 0; i < ti.Length; ++i)
                        {
                            if (!ti[i].Canceled)
                            {
                                ti[i].Cancel = cancel[j] as ICancelEx;
                                if (ti[i].Cancel != null)
                                {
                                    ti[i].Cancel.AddCancelHandler(OnCancelTask);
                                }

                                if (cancel[j++] != null)
                                    ret.Add(ti[i]);
                            }
                        }
                    }

                    break;
                case TaskType.ReadJournal:
                    // Journal tasks are TaskInfoJournal instances created by AddTask, so the cast
                    // holds.
                    TaskInfoJournal[] tiA = new TaskInfoJournal[ti.Length];
                    for (int j = 0; j < tiA.Length; ++j)
                        tiA[j] = (TaskInfoJournal)ti[j];
                    ret.AddRange(AddReadJournalTask(tiA));
                    break;
            } // switch end

            return ret.ToArray();
        }

        /// <summary>
        /// Rebuilds every task list from the database: cancels current tasks, loads each
        /// serializable type's task table, adds periodic contingency tasks and refreshes quality
        /// flags; on any failure it cancels everything again and returns false.
        /// </summary>
        public bool LoadAllTask()
        {
            if (!prd.Connection.Connected) return false;
            // Existing tasks are canceled first so reloading does not leave duplicates in the
            // lists.
            CancelAllTask();
            DataTable dtLocal;
            TaskType taskType;
            int day;
            int indexTaskType;
            bool readers = true;
            lock (prd)
            {
                try
                {
                    for (indexTaskType = 0; indexTaskType < tasks.Length; indexTaskType++)
                    {
                        taskType = (TaskType)indexTaskType;
                        //Несериализуемые задания из базы не загружаются
                        if (Utils.EnumHelper<TaskType>.GetAttribute<System.NonSerializedAttribute>(taskType) != null) continue;

                        // The second argument is passed as true for every type; the table is read
                        // by column names Task_id, PRP_ID and, per type, Period, days, hours and
                        // mask.
                        dtLocal = GetConnection().GetTask($"{(int)taskType}", true);

                        // A missing table for any type stops the whole load, and the finally block
                        // cancels what was already added.
                        if (dtLocal == null)
                        {
                            readers = false;
                            return false;
                        }

                        // Contingency tasks get their own handler chain here, separate from the
                        // stored periodic handler.
                        DeviceWork.SendDataProc proc = null;
                        if (taskType == TaskType.ReadCurrentPeriod)
                        {
                            Logging.Logger.Info("Загрузка  текущих аварийных параметров.");
                            Fensavo.DSContingencies.ContingenciesDataTable dtContingencies =
                                GetConnection().GetContingencies(new[] { -1 });
                            Logging.Logger.Info("Аварийные параметры  загружены.");
                            if (GetPatternContingencies() != null && dtContingencies != null)
                            {
                                // The chain runs SaveResultAutoRead and then SkipResult for each
                                // value.
                                proc = (DeviceWork.SendDataProc)Delegate.Combine(proc, (DeviceWork.SendDataProc)(SaveResultAutoRead));
                                proc = (DeviceWork.SendDataProc)Delegate.Combine(proc, (DeviceWork.SendDataProc)(SkipResult));


                                foreach (Fensavo.DSContingencies.ContingenciesRow cont in dtContingencies)
                                {
                                    // Rows with any needed column null are skipped, as are rows
                                    // not set both to auto start and to logging.
                                    if (cont == null || cont.IsPatternIDNull() || cont.IsResourceParameterIDNull() || cont.IsIsLoggingNull() || cont.IsIsAutoStartNull() || cont.IsIDNull())
                                        continue;
                                    if (!cont.IsAutoStart || !cont.IsLogging) continue;

                                    Fensavo.DSPatternContingencies.PatternContingenciesRow patternRow =
                                        GetPatternContingency((int)cont.PatternID);
                                    if (patternRow == null || patternRow.IsCheckingIntervalNull() || patternRow.IsIDNull()) continue;
                                    // Added straight to the list with the pattern id as task id,
                                    // bypassing AddTask, so countTask gets no entry for these
                                    // points.
                                    GetTasks(taskType).Add(new TaskInfoCurrentPeriod(patternRow.ID, (int)cont.ResourceParameterID,
                                        patternRow.CheckingInterval, proc));
                                    Logging.Logger.Info($"Загружен  ID точки {cont.ResourceParameterID}.");
                                }
                            }
                        }

                        for (int i = 0; i < dtLocal.Rows.Count; i++)
                        {
                            switch (taskType)
                            {
                                case TaskType.ReadCurrent:
                                    AddTask(
                                        (int)dtLocal.Rows[i]["Task_id"],
                                        (int)dtLocal.Rows[i]["PRP_ID"],
                                        taskType, new object[] { });
                                    break;
                                case TaskType.ReadCurrentPeriod:
                                    try
                                    {
                                        // A null period in the database falls back to 1000.
                                        int period = 1000;
                                        if (dtLocal.Rows[i]["Period"] != DBNull.Value)
                                            period = Convert.ToInt32(dtLocal.Rows[i]["Period"]);
                                        AddTask(
                                            (int)dtLocal.Rows[i]["Task_id"],
                                            (int)dtLocal.Rows[i]["PRP_ID"],
                                            taskType, new object[] { period });
                                    }
                                    catch (Exception e)
                                    {
                                        Logging.Logger.Error(e, "Фоновый опрос из БД: " +
                                                                         "Период фонового опроса и/или id точки из БД невозможно привести к типу int");
                                    }
                                    break;

                                case TaskType.ReadDayArhLacking:
                                    try
                                    {
                                        // A DBNull days column counts as 0.
                                        int days = (int)(Convert.IsDBNull(dtLocal.Rows[i]["days"]) ? (object)0 : dtLocal.Rows[i]["days"]);
                                        if (days != 0)
                                        {
                                            // Each set bit from 1 to 31 makes its own task for
                                            // that day; for example days 6 has bits 1 and 2 set
                                            // and gives two tasks with day 1 and day 2, and bit 0
                                            // is never checked.
                                            BitArray field = new BitArray(new[] { days });
                                            for (day = 1; day < 32; day++)
                                            {
                                                if (field.Get(day))
                                                    AddTask((int)dtLocal.Rows[i]["Task_id"],
                                                        (int)dtLocal.Rows[i]["PRP_ID"], taskType, new object[]
                                                        {
                                                            dtLocal.Rows[i]["hours"],null, dtLocal.Rows[i]["mask"],
                                                            false, day
                                                        });
                                            }
                                        }
                                        else
                                        {
                                            // With no day bits the row gives one task with day 0.
                                            AddTask(
                                                (int)dtLocal.Rows[i]["Task_id"],
                                                (int)dtLocal.Rows[i]["PRP_ID"], taskType, new object[]
                                                {
                                                    dtLocal.Rows[i]["hours"],null, dtLocal.Rows[i]["mask"], false, days
                                                });
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logging.Logger.Error(e, "fail to obtain for load loader task");
                                    }
                                    break;
                                case TaskType.ReadHourArhLacking:
                                case TaskType.ReadMonthArhLacking:
                                case TaskType.ReadHalfHourArhLacking:
                                case TaskType.ReadVariantArhLacking:
                                    try
                                    {
                                        AddTask(
                                            (int)dtLocal.Rows[i]["Task_id"],
                                            (int)dtLocal.Rows[i]["PRP_ID"],
                                            taskType, new object[] { dtLocal.Rows[i]["hours"], null, dtLocal.Rows[i]["mask"], false });
                                    }
                                    catch (Exception e)
                                    {
                                        Logging.Logger.Error(e, "fail to obtain for load loader task");
                                    }
                                    break;
                                case TaskType.ReadJournal:
                                    AddTask((int)dtLocal.Rows[i]["Task_id"], (int)dtLocal.Rows[i]["PRP_ID"],
                                        taskType, new object[] { dtLocal.Rows[i]["hours"], null });
                                    break;
                            }
                        }

                        // Quality flags are refreshed for each type right after its tasks are
                        // added.
                        UpdateArhivErrors(taskType);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.Logger.AddMessage(@"Ошибка загрузки заданий: " + ex.StackTrace);
                    readers = false;
                    return false;
                }
                finally
                {
                    // Any failed path, whether an early return or an exception, clears all tasks
                    // loaded so far.
                    if (!readers)
                        CancelAllTask();
                }
            }
        }

        /// <summary>
        /// Starts archive reads for the registered archive tasks of the given points, type by type;
        /// returns false at the first type where fewer tasks got a handle than were selected.
        /// </summary>
        public bool StartArchiveTaskByPoints(int[] prpList)
        {
            for (int indTsk = 0; indTsk < tasks.Length; indTsk++)
            {
                TaskType taskType = (TaskType)indTsk;
                switch (taskType)
                {
                    case TaskType.ReadHourArhLacking:
                    case TaskType.ReadDayArhLacking:
                    case TaskType.ReadMonthArhLacking:
                    case TaskType.ReadHalfHourArhLacking:
                    case TaskType.ReadVariantArhLacking:
                        List<TaskInfoAppendArchives> localTasks = new List<TaskInfoAppendArchives>();
                        foreach (TaskInfo ti in GetTasks(taskType))
                        {
                            // A task is taken once even when its point appears several times in
                            // the list.
                            for (int j = 0; j < prpList.Length; ++j)
                            {
                                if (ti.TaskIdnt.idPoint == prpList[j])
                                {
                                    localTasks.Add((TaskInfoAppendArchives)ti);
                                    break;
                                }
                            }
                        }
                        if (AddReadArchiveTask(localTasks.ToArray()).Length != localTasks.Count)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Creates tasks of one type for the given parameters, skipping new parameters and points
        /// that already have a task of this type, registers each parameter with the reader unless
        /// it is locked and queues the new tasks for the worker; returns the tasks added.
        /// </summary>
        public TaskInfo[] AsyncAppendTasks(IEnumerable<BDConfigTepl.Assessment.ResourceParameter> resParams, TaskType taskType, params object[] _params)
        {
            BDConfigTepl.TaskItem currentTasksTaskItem;
            TaskInfo tis;
            List<TaskInfo> addedTasks = new List<TaskInfo>();
            List<TaskInfo> existedTasks = GetTasks(taskType);
            foreach (BDConfigTepl.Assessment.ResourceParameter rp in resParams)
            {
                // Parameters marked new are skipped.
                if (rp.IsNew)
                    continue;
                int prp = rp.id;
                bool found = false;
                // Only one task per point and type is created; an existing one makes the parameter
                // be skipped.
                foreach (TaskInfo t in existedTasks)
                {
                    if (t.TaskIdnt.idPoint == prp)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    continue;
                tis = null;
                currentTasksTaskItem = null;
                switch (taskType)
                {
                    case TaskType.ReadCurrent:
                        tis = AddTask(-1, prp, taskType, _params);
                        break;

                    case TaskType.ReadCurrentPeriod:
                        // Periodic tasks need an active, saved task item on the parameter; its id
                        // and period are used.
                        currentTasksTaskItem = rp.ParametrTasks.tsk[BDConfigTepl.TaskTypes.ReadCurrentPeriod];
                        if (currentTasksTaskItem.IsNew || !currentTasksTaskItem.Activ)
                            continue;

                        tis = AddTask(currentTasksTaskItem.id, prp, taskType, new object[] { currentTasksTaskItem.Period });
                        break;

                    case TaskType.ReadHourArhLacking:
                    case TaskType.ReadDayArhLacking:
                    case TaskType.ReadMonthArhLacking:
                    case TaskType.ReadHalfHourArhLacking:
                    case TaskType.ReadVariantArhLacking:
                        currentTasksTaskItem = rp.ParametrTasks.tsk[taskType];
                        if (currentTasksTaskItem.IsNew || !currentTasksTaskItem.Activ)
                            continue;
                        DateTime ds = currentTasksTaskItem.DateStart;
                        bool once = false;
                        DateTime? de = null;
                        // Two extra parameters replace the item's start with a start and end
                        // range; one extra parameter is the bool flag; otherwise the item's start
                        // is used with no end and the flag false.
                        if (_params.Length == 2)
                        {
                            ds = (DateTime)_params[0];
                            de = (DateTime?)_params[1];
                        }
                        else if (_params.Length == 1)
                        {
                            once = (bool)_params[0];
                        }
                        tis = AddTask(currentTasksTaskItem.id, prp, taskType, new object[] { ds, de, currentTasksTaskItem.MagnetTestMask, once, 0 });
                        break;

                    case TaskType.ReadJournal:
                        tis = AddTask(-1, prp, taskType, _params);
                        break;
                    case TaskType.WriteCurrent:
                        // Write tasks take the value to write from the first extra parameter.
                        tis = AddTask(-1, prp, taskType, new object[] { _params[0] });
                        break;
                }

                if (tis == null) continue;
                // A locked parameter is treated as already registered with the reader.
                if (!rp.Locked)
                {
                    if (!prd.RegisterParameter(rp))
                    {
                        // When registration fails the new task is removed again and its point
                        // count lowered.
                        CancelTask(tis);
                        continue;
                    }
                }

                // Marking the task item locked lets AsyncCancelTasks find it later.
                if (currentTasksTaskItem != null) currentTasksTaskItem.Locked = true;
                addedTasks.Add(tis);

            }
            TaskInfo[] result = addedTasks.ToArray();

            // Connection happens on the worker thread; the returned tasks may not yet have reader
            // handles.
            AsyncStartTasks(addedTasks.ToArray());
            return result;
        }

        /// <summary>
        /// Connects every registered task of every type; true only when, for each type, the number
        /// of tasks connected equals the number registered.
        /// </summary>
        public bool StartAllTasks()
        {
            bool result = true;
            lock (prd)
            {
                for (int taskIndex = 0; taskIndex < tasks.Length; ++taskIndex)
                {
                    result &= (GetConnectedTasks(GetTasks((TaskType)taskIndex).ToArray()).Length == GetTasks((TaskType)taskIndex).Count);
                }
            }
            return result;
        }

        /// <summary>
        /// Cancels the reader handle of the task of this type for each locked parameter; removing
        /// the task from the lists is left to the OnCancelTask handler attached to that handle.
        /// </summary>
        public void AsyncCancelTasks(IEnumerable<BDConfigTepl.Assessment.ResourceParameter> resParams, TaskType taskType)
        {
            List<TaskInfo> tasksCon = GetTasks(taskType);
            foreach (BDConfigTepl.Assessment.ResourceParameter par in resParams)
            {
                if (!par.Locked) continue;
                TaskInfo taskInfo1 = tasksCon.FirstOrDefault(tcon => tcon.TaskIdnt.idPoint == par.id);
                // Tasks with no handle are not touched here.
                if (taskInfo1?.Cancel != null)
                    taskInfo1.Cancel.Cancel();
            }
        }

        /// <summary>
        /// Cancels every task under the reader lock: tasks with a handle have it canceled, and
        /// tasks without one are removed at once.
        /// </summary>
        public void CancelAllTask()
        {
            lock (prd)
            {
                for (int taskIndex = 0; taskIndex < tasks.Length; ++taskIndex)
                {
                    // Runs backwards because CancelTask removes entries from the same list while
                    // it is walked.
                    for (int index = tasks[taskIndex].Count - 1; index >= 0; index--)
                    {
                        if (tasks[taskIndex][index].Cancel != null)
                        {
                            tasks[taskIndex][index].Cancel.Cancel();
                        }
                        else
                        {
                            CancelTask(tasks[taskIndex][index]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a quality code to its message; 192 gives an empty string, and any code not listed
        /// gets the number added, for example 99 gives "Без описания 99".
        /// </summary>
        public static string GetQualityDescription(int qualit)
        {
            switch (qualit)
            {
                case 192: return "";
                case 216: return "Перекрестный запрос, ошибка пары значений часы-минуты";
                case 80: return "Недостоверные данные. Последнее известное значение.";
                case 64: return "Резервирование полей данных";
                case 12: return "Выполняется инициализация данных по точке";
                case 4: return "Значения измеренных параметров ниже установленного максимума(вне диапазона)";
                case 8: return "Ошибка чтения по точке. Канал связи";
                case -8: return "Ошибка чтения по точке. Прибор";
                case 16: return "Связь по точке отключена";
                case 24: return "Устройство занято.Попробуйте позднее";
                case 20: return "Канал связи не используется";
                case 28: return "Неопределенная ошибка по точке";
                case 224: return "Ошибка запроса по точке.";
                case 225: return "Точка не зарегистрирована.";
                case 226: return "Неверный формат запроса.";
                case 227: return "Неверный тип запроса.";
                case 228: return "Неверное время запроса.";
                case 2097152: return "BAD: Нет связи";
                case 20000:
                case 32:
                    return "Без описания";
                default: return "Без описания " + qualit.ToString();
            }
        }

        /// <summary>
        /// Does nothing; LoadAllTask chains it after SaveResultAutoRead in the contingency handler.
        /// </summary>
        private void SkipResult(object o, object r)
        {

        }

        /// <summary>
        /// Turns a periodic contingency reading into a contingency record: finds the task's
        /// pattern, chooses the accident or normal comment by comparing the value with the
        /// pattern's action value, or the quality text for a bad reading, and inserts the record.
        /// </summary>
        private void SaveResultAutoRead(object o, object r)
        {
            lock (this)
            {
                try
                {
                    DeviceWork.ParametrValue pv = r as DeviceWork.ParametrValue;
                    if (pv == null)
                    {
                        Logging.Logger.Warn("r  не является типом DeviceWork.ParametrValue");
                        return;
                    }

                    // Code 20000 is stored as 2097152, the code GetQualityDescription maps to its
                    // no-connection text.
                    if (20000 == pv.Qualit) pv.Qualit = 2097152;

                    TaskInfo ti = o as TaskInfo;
                    if (ti == null)
                    {
                        Logging.Logger.Warn("o  не является типом TaskInfo");
                        return;
                    }

                    // Contingency tasks carry the pattern id as their task id, so the task id is
                    // used directly to find the pattern; with no pattern nothing is written.
                    var patIns = GetPatternContingency(ti.Id);
                    if (patIns == null)
                    {
                        return;
                    }

                    bool ac;
                    string s;

                    int prp = ti.TaskIdnt.idPoint;
                    DateTime timeQuery = DateTime.Now;
                    DateTime timeSample = pv.Time;

                    #region Создание сообщения
                    // Only a reading with quality 192 is compared with the pattern; any other
                    // quality is recorded as an accident with that quality's text.
                    if (pv.Qualit == 192)
                    {
                        if (Convert.ToBoolean(pv.Value) == patIns.ActionValue)
                        {
                            s = patIns.AccidentComment;
                            ac = true;
                        }
                        else
                        {
                            s = patIns.NormComment;
                            ac = false;
                        }
                    }
                    else
                    {
                        s = GetQualityDescription(pv.Qualit);
                        ac = true;
                    }
                    #endregion

                    // Retries every two seconds while the connection stays up; the loop ends on
                    // success or when the connection drops.
                    while (GetConnection().Connected &&
                           !GetConnection().InsertArhivContingency(prp, ti.Id, timeSample, timeQuery,
                               pv.Qualit, s, string.Empty, ac))
                    {
                        Logging.Logger.Warn($"Не удалось записать в базу опроса аварийных значений по point_id={prp}");
                        Thread.Sleep(2000);
                    }

                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, "Ошибка сохранения текущих значений в БД.");
                }
            }
        }
        /// <summary>
        /// Сохранение результата фонового опроса в базу данных.
        /// </summary>
        /// <param name="o">TaskInfo тип задачи.</param>
        /// <param name="r">DeviceWork.ParametrValue результат опроса.</param>
        private void WriteCurrentToDB(object o, object r)
        {

            // All result handlers lock this object, so writes from different reader threads to the
            // database and the quality table run one at a time.
            lock (this)
            {
                try
                {
                    DeviceWork.ParametrValue pv = r as DeviceWork.ParametrValue;
                    if (pv == null)
                    {
                        Logging.Logger.Warn("r  не является типом DeviceWork.ParametrValue" +
                                                         "\r\n Item=null");
                        return;
                    }

                    // Code 20000 is stored as 2097152, as in the other handlers.
                    if (20000 == pv.Qualit) 
                        pv.Qualit = 2097152;

                    var ti = o as TaskInfo;
                    if (ti == null)
                    {
                        Logging.Logger.Warn($"o  не является типом {nameof(TaskInfo)}");
                        return;
                    }

                    int prp = ti.TaskIdnt.idPoint;
                    PointInfo readInfo;
                    ConfigConnectRead t;
                    // The reader lock is held only while looking up the point's connection config
                    // and read info.
                    lock (prd)
                    {
                        t = prd.GetConfigConnectReadByPointID(prp);
                        if (t == null)
                            return;
                        readInfo = t.GetReadInfo(prp);
                    }

                    if (readInfo == null)
                        return;
                    if (pv.Qualit == 192)
                    {
                        // For an existing device polled for its event-registrator current time,
                        // the device time and the request time are saved as a time difference
                        // instead of an archive value.
                        if ((!readInfo.Device.IsNew) && readInfo.ParametrRead == BDConfigTepl.DefineKadrTime.TimeKadrParFill.ARCH_PARAMETR_EventRegistratorTimeCurrent)
                        {
                            DateTime datetimeDeviceRem = Convert.ToDateTime(pv.Value);
                            DateTime datetimeUtcRequestRem = pv.Time;
                            if (GetConnection().Connected)
                            {
                                try
                                {
                                    GetConnection().InsertDeviceTimeDiff(readInfo.dev_id, datetimeDeviceRem, datetimeUtcRequestRem);
                                }
                                catch (Exception ex)
                                {
                                    Logging.Logger.Error(ex, "Ошибка при записи времени устройства в базу.");
                                }
                            }
                        }
                        else
                        {
                            double val = Convert.ToDouble(pv.Value);
                            // Other good values are stored as archive kind 0; the value must
                            // convert to double.
                            if (!GetConnection().InsertArhiv(pv.Time, val, 0, ti.TaskIdnt.idPoint))
                            {
                                Logging.Logger.Warn($"Запись в таблицу Arhiv opc : {prp} не выполнена.");
                            }
                        }
                        // A good value ends any extra read started for this task identity after an
                        // earlier bad value.
                        if (taskHourLocal.ContainsKey(ti.TaskIdnt))
                        {
                            try
                            {
                                taskHourLocal[ti.TaskIdnt].Cancel();
                                taskHourLocal.Remove(ti.TaskIdnt);
                            }
                            catch (Exception e)
                            {
                                Logging.Logger.Error(e, "Ошибка отмены задания  ReadTime.");
                            }
                        }
                        return;
                    }
                    // The extra read below applies only to periodic tasks whose connection's
                    // parent node is exactly USPDNode.
                    if (ti.Type == TaskType.ReadCurrentPeriod && t.ConnectConfNode.ParentConnect.ParentNode.GetType() == typeof(BDConfigTepl.USPDNode))
                    {
                        //Если точка опрашивается с периодичностью больше часа
                        if (((TaskInfoCurrentPeriod)ti).Period > 3600000)
                        {
                            // At most one extra read is kept per point; an existing entry for the
                            // point stops a second one.
                            foreach (KeyValuePair<ITaskIdent, ICancel> ti2 in taskHourLocal)
                            {
                                if (ti2.Key.idPoint == prp)
                                    return;
                            }
                            TaskIdent ti3 = new TaskIdent(ti.TaskIdnt.idPoint, ti.TaskIdnt.ownner, ti.TaskIdnt.SendData);
                            // The extra read is added to the connection config with the fixed
                            // period 600001 and is stored so a later good value can cancel it.
                            ICancel[] cans = t.AddReadCurrent(new ITaskIdent[] { ti3 }, 600001);
                            if (cans != null)
                                taskHourLocal.Add(ti3, cans[0]);
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, "Ошибка сохранения текущих значений в БД.");
                }
            }
        }

        /// <summary>
        /// Сохранение архива, прочитанного по заданию недостающих архивов: качество каждого
        /// значения - в журнал ошибок чтения (CheckDataQuality), значения с хорошим качеством - в архив
        /// типа задания.
        /// </summary>
        /// <param name="o">TaskInfo тип задачи.</param>
        /// <param name="r">DeviceWork.ParametrValue или их массив.</param>
        private void WriteArchiveToDB(object o, object r)
        {
            // Holds lock(this) for the whole batch; CheckDataQuality takes the same lock again,
            // which the monitor allows for the same thread.
            lock (this)
            {
                try
                {
                    // Accepts either an array of values or a single value, which becomes an array
                    // of one.
                    var pvs = r as DeviceWork.ParametrValue[] ?? (r is DeviceWork.ParametrValue one ? new[] { one } : null);
                    var ti = o as TaskInfo;
                    if (pvs == null || ti == null)
                    {
                        Logging.Logger.Warn("Архив: r не является DeviceWork.ParametrValue или o не является TaskInfo");
                        return;
                    }

                    int prp = ti.TaskIdnt.idPoint;
                    foreach (DeviceWork.ParametrValue pv in pvs)
                    {
                        if (20000 == pv.Qualit)
                            pv.Qualit = 2097152;
                        CheckDataQuality(ti, pv);
                        // Младший байт качества 192 - значение достоверно; старшие байты несут события.
                        ti.LastQualitGood = (pv.Qualit & 0xFF) == 192;
                        // Only values with good quality are stored, as archive kind type number
                        // minus one, the same offset used in AddReadArchiveTask; a failed insert
                        // is logged and the loop goes on.
                        if (ti.LastQualitGood && !GetConnection().InsertArhiv(pv.Time, Convert.ToDouble(pv.Value), (int)ti.Type - 1, prp))
                            Logging.Logger.Warn($"Запись архива точки {prp} за {pv.Time} не выполнена.");
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, "Ошибка сохранения архивных значений в БД.");
                }
            }
        }

        private void WriteJournalToDB(object o, object r)
        {
            lock (this)
            {
                try
                {
                    // Checks that r is ParametrValueArhivContingency and o is a TaskInfo, logging
                    // a warning and returning otherwise.
                    if (!(r is DeviceWork.ParametrValueArhivContingency))
                    {
                        Logging.Logger.Warn("r  не является типом DeviceWork.ParametrValueJournal");
                        return;
                    }

                    var ti = o as TaskInfo;
                    if (ti == null)
                    {
                        Logging.Logger.Warn("o  не является типом TaskInfo");
                        return;
                    }

                    _ = ti.TaskIdnt.idPoint;
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, "Ошибка сохранения аварийных значений в БД.");
                }
            }
        }

        /// <summary>
        /// Stores the work flag of one type; LoadLogSettings sets the archive and periodic types
        /// through it.
        /// </summary>
        private void SetTaskWorkStatus(TaskType taskType, bool status)
        {
            tasksWork[(int)taskType] = status;
        }

        /// <summary>
        /// Reference-type counter, so the value held in countTask can be raised or lowered in place
        /// after a lookup.
        /// </summary>
        internal sealed class TaskCounter : WrapPrimitive<int>
        {
        }

        /// <summary>
        /// Wraps a single value in a class so it can be shared and changed through a reference.
        /// </summary>
        public class WrapPrimitive<T>
        {
            /// <summary>
            /// Внутренние значение
            /// </summary>
            public T value;
        }
    }
}
