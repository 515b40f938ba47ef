/*
 * Holds the read configuration for one communication channel. It keeps the connection timings
 * copied from a ConnectConfigNode, a scheduler, point parameters keyed by id, and seven
 * synchronized task queues: current, periodic current, write, archive interval, lacking archive,
 * journal and virtual. The Add* methods build tasks, and each task's CancelExImpl constructor puts
 * it in its queue; the method then raises the matching event, and cancelling a task takes it back
 * out and notifies its cancel handlers. Callers check IsTimeForRead and pull work through the
 * GetNext* methods, which walk each queue backwards with a cursor and prefer raised priorities.
 * Results come back through TaskBase.SendDat, which rescales values with the point's coefficients
 * and passes them to the point's SendData callback; archive tasks also track the last archive time
 * received.
 */
using BDConfigTepl;
using BDConfigTepl.PropertysDevices;
using DeviceWork;
using Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ReaderTepl
{
    /// <summary>
    /// Конфигурация процесса чтения.
    /// </summary>
    public class ConfigConnectRead
    {
        // Есть задачи для перезапроса после ошибок
        private bool isErrors ;

        // Приоритет задачи
        private uint priority ;
        #region общие задачи
        /// <summary>
        /// Контроллер расписания опроса
        /// </summary>
        protected readonly Sheduler shed;
        /// <summary>
        /// Each queue is an ArrayList.Synchronized wrapper created in the constructor. Tasks are
        /// not added here directly: a task adds itself to the list passed to its constructor and
        /// removes itself when cancelled. AddReadCurrent is the only method here that moves entries
        /// around.
        /// </summary>
        private readonly ArrayList listReadCurrencyPeriod;
        private readonly ArrayList listReadCurrency;
        private readonly ArrayList listWrite;
        private readonly ArrayList listReadArhAll;
        private readonly ArrayList listReadArhLacking;
        private readonly ArrayList listVirtualTask;
        private readonly ArrayList listReadJornal;

        /// <summary>
        /// Cursors for the GetNext* methods. Each one counts down and holds how many items are
        /// still to be handed out in the current pass. The Reset*Cursor methods set a cursor back
        /// to its list's Count, and GetNextTask does the same at the end of a pass.
        /// </summary>
        private int readCurrencyIndex ;
        private int readCurrencyPeriodIndex ;
        private int writeIndex ;
        private int readArhLackingIndex ;
        private int readVirtualTaskIndex ;
        private int readArhAllIndex ;
        private int readJornalIndex ;

        #endregion

        #region параметры чтения
        /// <summary>
        /// Параметры опроса
        /// </summary>
        private readonly Dictionary<int, PointInfo> dictInfoRead;
        /// <summary>
        /// Задачи для перезапроса после ошибок
        /// </summary>
        private readonly Dictionary<int, TaskBase> dictSetErrors;
        #endregion
        #region События
        /// <summary>
        /// Событие о добавлении новых тегов для одноразового чтения текущих параметров
        /// </summary>
        public EventHandler OnAddReadCurrent ;
        /// <summary>
        /// Собрытие о добавлении новых тегов для записи
        /// </summary>
        public EventHandler OnAddWrite ;

        /// <summary>
        /// Событие о добавлении новых тегов для чтения недописанных архивов
        /// </summary>
        public EventHandler OnAddReadArhLacking;
        /// <summary>
        /// Событие о добавлении новых тегов для чтения
        /// </summary>
        public EventHandler OnAddReadArh ;
        /// <summary>
        /// Собтытие о добавлении новых тегов для чтения журнала
        /// </summary>
        public EventHandler OnAddReadJournal ;


        #endregion
        #region Конфигурация устройств
        /// <summary>
        /// Сравниваемые параметры
        /// </summary>
        /// <remarks>для сравнения тегов тз и тдл</remarks>
        private CompareParametrDevice dev_comparer;
        /// <summary>
        /// узел связи
        /// </summary>
        private ConnectConfigNode connectConfNode;
        /// <summary>
        /// История событий сервиса чтения.
        /// </summary>
        private EventsHistory history;
        /// <summary>
        /// Короткий таймаут при обмене
        /// </summary>
        private int netAfterTimeout;
        /// <summary>
        /// Таймаут перед обменом
        /// </summary>
        private int netBeforeTimeout;
        /// <summary>
        /// кол-во количество попыток при обращении по сети
        /// </summary>
        private int netMaxRepeat;
        /// <summary>
        /// Kept as given and only handed back through NetConfigInfo; nothing in this class reads
        /// its contents.
        /// </summary>
        private object netConfigInfo;
        #endregion
        #region Конструктор
        /// <summary>
        /// По конфигурации сети и указанному получить информацию
        /// </summary>
        /// <param name="configInfo">конфигурация связи config_cs, config_can, config_mdm</param>
        /// <param name="connectConf">конфигурация связи ConfigMaster</param>
        /// <exception cref="ArgumentNullException">ArgumentNullException</exception>
        public ConfigConnectRead(object configInfo, ConnectConfigNode connectConf )
        {
            if (configInfo == null)
                throw new ArgumentNullException("configInfo");

            NetConfigInfo = configInfo;

            if(connectConf == null )
                throw new ArgumentNullException("connectConf");
            
            ConnectConfNode = connectConf;

            // The timeouts and repeat count are copied into int properties once. Later changes on
            // the node object are not seen through these properties.
            NetAfterTimeout = connectConf.TimeOutAnswer;
            NetBeforeTimeout = connectConf.TimeOutAfter;
            NetMaxRepeat = connectConf.MaxRepeat;
            
            // The scheduler gets the node's ReadTimes and ReadPeriod, and it alone answers the
            // window and timing questions in IsTimeForRead and IsTimeWindow.
            shed = new Sheduler(ConnectConfNode.ReadTimes, ConnectConfNode.ReadPeriod);

            // Starting with isErrors set makes the first IsTimeForRead inside a window return true
            // without asking the scheduler. It stays set until a ClearErrorTask call finds no
            // pending error task.
            if (connectConf.RepeatErrorRead)
                isErrors = true;

            // Each single call on these wrappers is locked. A sequence of calls that must stay
            // together needs its own lock, as GetNextVirtualTask does with SyncRoot.
            listReadCurrencyPeriod = ArrayList.Synchronized(new ArrayList());
            listReadCurrency = ArrayList.Synchronized(new ArrayList());
            listReadArhAll = ArrayList.Synchronized(new ArrayList());
            listWrite = ArrayList.Synchronized(new ArrayList());
            listReadArhLacking = ArrayList.Synchronized(new ArrayList());
            listReadJornal = ArrayList.Synchronized(new ArrayList());
            listVirtualTask = ArrayList.Synchronized(new ArrayList());
            DeviceParamComparer = new CompareParametrDevice();

            // The history depth comes from the static Starter.settings, so that has to be assigned
            // before any instance is constructed.
            History = new EventsHistory(Starter.settings.HistoryDeep);

            // Both dictionaries are plain Dictionary instances and are used here without any
            // locking.
            dictInfoRead = new Dictionary<int, PointInfo>();
            dictSetErrors = new Dictionary<int, TaskBase>();
        }
        #endregion
        #region Конфигурация устройств
        /// <summary>
        /// Сравниваемые параметры
        /// </summary>
        public ConfigConnectRead.CompareParametrDevice DeviceParamComparer
        {
            get { return dev_comparer; }
            private set { dev_comparer = value; }
        }
        /// <summary>
        /// узел связи
        /// </summary>
        public ConnectConfigNode ConnectConfNode
        {
            get { return connectConfNode; }
            private set { connectConfNode = value; }
        }
        /// <summary>
        /// История событий сервиса чтения.
        /// </summary>
        public EventsHistory History
        {
            get { return history; }
            private set { history = value; }
        }
        /// <summary>
        /// Короткий таймаут при обмене
        /// </summary>
        public int NetAfterTimeout
        {
            get { return netAfterTimeout; }
            protected set { netAfterTimeout = value; }
        }
        /// <summary>
        /// Таймаут перед обменом
        /// </summary>
        public int NetBeforeTimeout
        {
            get { return netBeforeTimeout; }
            protected set { netBeforeTimeout = value; }
        }
        /// <summary>
        /// Максимальное кол-во количество попыток при обращении по сети
        /// </summary>
        public int NetMaxRepeat
        {
            get { return netMaxRepeat; }
            protected set { netMaxRepeat = value; }
        }

        /// <summary>
        /// Конфигурация интерфейса
        /// </summary>
        public object NetConfigInfo
        {
            get { return netConfigInfo; }
            protected set { netConfigInfo = value; }
        }

        #endregion
        #region priority
        /// <summary>
        /// В очереди есть задачи на чтение с приоритетом больше 0
        /// </summary>
        public bool PriorityUsed
        {
            // Copies six queues into a new list on every read, leaving out the virtual queue.
            // GetNextTask reads this on every call, so its cost grows with the total queue size.
            get { return GetAllTasks().Cast<TaskBase>().Any(t => t.Priority > 0); }
        }
        /// <summary>
        /// Текущий приоритет
        /// </summary>
        public uint Priority
        {
            get
            {
                // Locks the same object that TaskBase.UpPriority and DownPriority lock as
                // parentConfig. The counter is the sum of all priority raises still outstanding
                // across this configuration's tasks.
                lock (this)
                {
                    return priority;
                }
            }
        }
        #endregion
        #region Количество заданий в очереди

        /// <summary>
        /// Each count is read straight from its wrapper and can change as soon as it is returned.
        /// </summary>
        public int CountReadCurr { get { return listReadCurrency.Count; } }

        public int CountReadCurrPeriod { get { return listReadCurrencyPeriod.Count; } }

        public int CountReadArh { get { return listReadArhAll.Count; } }

        public int CountReadArhLacking { get { return listReadArhLacking.Count; } }

        public int CountReadJournal { get { return listReadJornal.Count; } }

        public int CountWrite { get { return listWrite.Count; } }

        public int CountVirtual
        {
            get { return listVirtualTask.Count; }
        }

        #endregion
        /// <summary>
        /// Points and PointIds return new arrays, so callers get a snapshot that later
        /// Set_id_InfoRead or Rem_id_InfoRead calls do not change.
        /// </summary>
        public int[] PointIds
        {
            get { return dictInfoRead.Keys.ToArray(); }
        }
        public PointInfo[] Points
        { 
            get { 
                return dictInfoRead.Values.ToArray(); 
            } 
        }

        public int PointCount
        { get { return dictInfoRead.Count; } }

		/// <summary>
		/// Unlike GetAllTasks and PriorityUsed, this total includes the virtual tasks.
		/// </summary>
		public int CountAllTasks
        {
            get 
            { return CountReadCurrPeriod + CountReadCurr + CountReadArh + this.CountReadArhLacking + CountWrite + CountVirtual + CountReadJournal; }


		}
        /// <summary>
        /// Добавляет код для перезапроса
        /// </summary>
        /// <param name="tsk"></param>
        public void AddErrorTask(ReaderTepl.ConfigConnectRead.TaskBase tsk)
        {
            // The key is the task's GetHashCode: the point id's hash for TaskBase, plus date,
            // type, period or value terms in the subclasses. Two tasks with equal hashes share one
            // slot, and the later call replaces the earlier task.
            if (dictSetErrors != null)
            {
                dictSetErrors[tsk.GetHashCode()] = tsk;
                isErrors = true;
            }
        }
        /// <summary>
        /// Снимает код с перезапроса
        /// </summary>
        /// <param name="tsk"></param>
        public void ClearErrorTask(ReaderTepl.ConfigConnectRead.TaskBase tsk)
        {
            if (dictSetErrors == null)
                return;

            // The entry is set to null instead of being removed, so the key stays. isErrors is
            // then recomputed by scanning every key for a non-null task. Example: add A and B,
            // clear A, and B keeps isErrors true; clear B and isErrors becomes false.
            dictSetErrors[tsk.GetHashCode()] = null;

            if (!dictSetErrors.Keys.Any(i => IsErr(i)))
                isErrors = false;
        }
        /// <summary>
        /// Used by ClearErrorTask's Any scan; the key is known to exist because the scan walks the
        /// dictionary's own keys.
        /// </summary>
        private bool IsErr( int i)
        {
            return dictSetErrors[i] != null;
         }
        /// <summary>
        /// Наступило время опроса?
        /// </summary>
        /// <returns>время опроса</returns>
        public bool IsTimeForRead()
        {
            // Outside the scheduler window the answer is always false, even with pending error
            // tasks. Inside it, pending errors win when RepeatErrorRead is on; otherwise the
            // scheduler decides.
            if (!shed.IsWindow())
                return false;

            if (ConnectConfNode.RepeatErrorRead && isErrors)
                return true;

            return shed.IsTimeForRead();
        }

        /// <summary>
        /// Наступило ли время для опроса
        /// </summary>
        public bool IsTimeWindow
        {
            // Checks only the window and ignores both pending errors and the scheduler's read
            // time.
            get { return shed.IsWindow(); }
        }
		
        /// <summary>
        /// Очередь задач на опрос 
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAllTasks()
        {
            // The queues are copied in the order periodic, current, archive, lacking archive,
            // write, journal, and virtual tasks are left out. The returned list is new, but the
            // task objects are the live ones.
            ArrayList lst = new ArrayList();
            lst.AddRange(listReadCurrencyPeriod);
            lst.AddRange(listReadCurrency);
            lst.AddRange(listReadArhAll);
            lst.AddRange(listReadArhLacking);
            lst.AddRange(listWrite);
            lst.AddRange(listReadJornal);
            return lst;
        }
        #region Отмена всех задач
        /// <summary>
        /// Метод вызываемый для иницитоваия отмены Assync запроса
        /// </summary>
        private void CancelTasks(ArrayList lst)
        {
            // Walks from the end because each ICancel call removes the item from the very list
            // being walked, which shifts the items after it. Going down keeps the indices still to
            // be visited valid.
            for (int i = lst.Count - 1; i >= 0; i--)
                (lst[i] as ICancel).Cancel();
        }
        /// <summary>
        /// Отменить все задания
        /// </summary>
        public void CancelAll()
        {
            // After each list is emptied, its cursor is reset to the new Count, so the next
            // GetNext* call starts a fresh pass. The virtual queue has no cursor reset because
            // GetNextVirtualTask wraps its own index. An exception stops the remaining lists and
            // skips the history warning; it is only logged.
            try
            {
                CancelTasks(listReadCurrency);
                ResetCurrCursor();

                CancelTasks(listReadCurrencyPeriod);
                ResetCurrPeriodCursor();

                CancelTasks(listWrite);
                ResetWriteCursor();

                CancelTasks(listReadArhAll);
                ResetArhCursor();

                CancelTasks(listReadArhLacking);
                ResetArhLackingCursor();

                CancelTasks(listReadJornal);
                ResetJournalCursor();

                CancelTasks(listVirtualTask);

                History.Warning("Завершение работы сервиса чтения для канала связи");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Аварийное завершение опроса");
            }
        }
        #endregion Отмена всех задач
        #region Работа с id - запросами
        /// <summary>
        /// Установить массив с текущими значениями
        /// </summary>
        /// <param name="pinfs"></param>
        public void Set_id_InfoRead(PointInfo[] pinfs, bool clear = true)
        {
            // With clear true (the default) the whole map is replaced. Dictionary.Add throws
            // ArgumentException on a prp_id already present, including a repeat inside pinfs
            // itself, and entries added before that point stay. Tasks copy their PointInfo when
            // they are built, so existing tasks keep their old entry.
            if (clear)
                dictInfoRead.Clear();

            foreach (PointInfo p in pinfs)
                dictInfoRead.Add(p.prp_id, p);
        }
        /// <summary>
        /// Удаляет массив с текущими значениями
        /// </summary>
        /// <param name="pinfs"></param>
        public void Rem_id_InfoRead(int[] pinfs)
        {
            // An id that is not present is skipped without error. Tasks already built keep the
            // PointInfo they copied.
            foreach (int p in pinfs)
                dictInfoRead.Remove(p);
        }

        /// <summary>
        /// Получить информацию о теге по его ид
        /// </summary>
        /// <param name="prp_id"></param>
        /// <returns></returns>
        public PointInfo GetReadInfo(int prp_id)
        {
            PointInfo pinf;
            // An unknown id gives null. A task built with it has a null Info, which turns off
            // RescallParamValue and makes CompareParametrDevice fall back to hash codes.
            if (!dictInfoRead.TryGetValue(prp_id, out pinf))
                return null;

            return pinf;
        }

        #endregion

        /// <summary>
        /// Взять  для выполнения
        /// </summary>
        /// <param name="lstTasks"></param>
        /// <param name="index"></param>
        private TaskBase GetNextTask(ArrayList lstTasks, ref int index)
        {
            // The cursor counts down through the list. Example with 3 tasks and index 3: calls
            // return items 2, 1 and 0, leaving index at 0. The next call sees index 0, sets it
            // back to 3 and returns null, so callers get exactly one null per pass. An empty list
            // returns null without touching index.
            if (lstTasks.Count <= 0)
                return null;

            if (index <= 0)
            {
                index = lstTasks.Count;
                return null;
            }

            // Tasks removed by cancellation can leave the cursor past the end; clamping makes the
            // next item the current last one.
            if (index > lstTasks.Count)
                index = lstTasks.Count;

            // PriorityUsed looks across every queue except the virtual one. While any task
            // anywhere has Priority above 0, this list only returns its own raised tasks. A list
            // with none returns null, and on the next call resets and returns null again, for as
            // long as the raised task exists.
            if (PriorityUsed)
            {
                lock (this)
                {
                    int ind = -1;
                    uint p = 0;

                    TaskBase ret = null;

                    // Picks the highest priority below the cursor; on a tie the one with the
                    // higher index wins because of the strict comparison. Example with priorities
                    // [0,2,0,2] and index 4: it returns item 3 (index 3), then item 1 (index 1),
                    // then null with index 0, then null with the reset to 4.
                    for (int i = index - 1; i >= 0; i--)
                    {
                        TaskBase tb = (TaskBase)lstTasks[i];

                        if (tb.Priority > p)
                        {
                            ind = i;
                            ret = tb;
                            p = ret.Priority;
                        }
                    }

                    if (ret != null)
                    {
                        index = ind;
                        return ret;
                    }
                    else
                    {
                        // No raised task remains below the cursor, so the pass ends here and the
                        // next call starts again from the end.
                        index = 0;
                        return null;
                    }
                }
            }

            // Plain mode: decrement first, so index is the position of the item just returned.
            return (TaskBase)lstTasks[--index];
        }

        /// <summary>
        /// Взять текущий тег для выполнения
        /// </summary>
        /// <returns>тег</returns>
        public TaskBase GetNextCurr()
        {
            return GetNextTask(listReadCurrency, ref readCurrencyIndex);
        }

        /// <summary>
        /// Взять следующую запись для выполнения
        /// </summary>
        /// <returns>задание</returns>
        public TaskWrite GetNextWrite()
        { 
            // The cast relies on listWrite holding only TaskWrite objects, which is the case for
            // tasks made through AddWrite. The other typed GetNext* methods depend on their lists
            // in the same way.
            return (TaskWrite)GetNextTask(listWrite, ref writeIndex);
        }
        /// <summary>
        /// Взять следующий архив для выполнения
        /// </summary>
        /// <returns>задание</returns>
        public TaskArhInterval GetNextArh()
        {
            return (TaskArhInterval)GetNextTask(listReadArhAll, ref readArhAllIndex);
        }

        /// <summary>
        /// Взять следующий архив недописанных записей для выполнения
        /// </summary>
        /// <returns>задание</returns>
        public TaskArhLacking GetNextArhLacking()
        {
            return (TaskArhLacking)GetNextTask(listReadArhLacking, ref readArhLackingIndex);
        }

        /// <summary>
        /// Взять следующую запись для чтения журнала событий.
        /// </summary>
        /// <returns>Задание на чтение журнала.</returns>
        public TaskJournal GetNextJornal()
        {
            return (TaskJournal)GetNextTask(listReadJornal, ref readJornalIndex);
        }

        /// <summary>
        /// Взять следующий тег для выполнения
        /// </summary>
        /// <returns>задание</returns>
        public TaskCurrentPeriod GetNextCurrPeriod()
        {
            return (TaskCurrentPeriod)GetNextTask(listReadCurrencyPeriod, ref readCurrencyPeriodIndex);
        }

        public ConfigConnectRead.VirtualTask GetNextVirtualTask()
        {
            // Unlike GetNextTask, this never returns null for a non-empty list and never ends a
            // pass. Example with 3 tasks and index 0: the decrement gives -1, which wraps to 2,
            // then 1, then 0, then 2 again. The whole step runs under SyncRoot, so Count and the
            // indexing agree.
            lock (listVirtualTask.SyncRoot)
            {
                if (listVirtualTask.Count <= 0)
                    return null;

                --readVirtualTaskIndex;

                if (readVirtualTaskIndex < 0 || readVirtualTaskIndex >= listVirtualTask.Count)
                    readVirtualTaskIndex = listVirtualTask.Count - 1;

                return (VirtualTask)listVirtualTask[readVirtualTaskIndex];
            }
        }
        #region Сброс курсоров
        internal void ResetCurrCursor()
        {
            // Setting a cursor to Count makes the next GetNext* call return the last item of its
            // list.
            readCurrencyIndex = listReadCurrency.Count;
        }
        internal void ResetCurrPeriodCursor()
        {
            readCurrencyPeriodIndex = listReadCurrencyPeriod.Count;
        }
        internal void ResetWriteCursor()
        {
            writeIndex = listWrite.Count;
        }
        internal void ResetArhLackingCursor()
        {
            readArhLackingIndex = listReadArhLacking.Count;
        }
        internal void ResetJournalCursor()
        {
            readJornalIndex = listReadJornal.Count;
        }
        internal void ResetArhCursor()
        {
            readArhAllIndex = listReadArhAll.Count;
        }
        #endregion
        /// <summary>
        /// Добавление записи
        /// </summary>
        /// <param name="points"></param>
        /// <param name="NewVal"></param>
        public ICancelEx[] AddWrite(ITaskIdent[] points, ParametrValue[] NewVal)
        {
            // NewVal is read by the same index as points, so it must be at least as long as
            // points; a shorter array throws IndexOutOfRangeException after some tasks are already
            // queued. Each TaskWrite constructor appends itself to listWrite.
            TaskBase[] tb = new TaskBase[points.Length];
            for (int i = 0; i < tb.Length; i++)
                tb[i] = new TaskWrite(this, this.listWrite, points[i], NewVal[i]);

            if (OnAddWrite == null)
                return tb;

            // The sort only happens when someone subscribes to OnAddWrite. It reorders the whole
            // queue with CompareParametrDevice, which groups tasks by device type and then by
            // device number.
            listWrite.Sort(DeviceParamComparer);

            try
            {
                // The same array is passed both as the tasks and as their cancel handles, since
                // every TaskBase is an ICancelEx.
                OnAddWrite(this, new EventArgAddTask(tb, tb));
            }
            catch (Exception ex)
            {
                
                Logger.Error(ex, "Ошибка обработки события создания задачи чтения тегов"); 
            }

            return tb;
        }


        /// <summary>
        /// Добавить список тегов для чтения архива
        /// </summary>
        /// <param name="points">теги</param>
        /// <param name="DateStart">дата начала</param>
        /// <param name="DateEnd">дата окончания</param>
        public  ICancelEx[] AddReadArh(ITaskIdent[] points, int TypeArh, DateTime DateStart, DateTime DateEnd)
        {
            // Unlike AddReadArhLacking and AddReadJournal, this method leaves the scheduler alone,
            // so new interval tasks wait for the next regular read time or window.
            ConfigConnectRead.TaskBase[] tt = new ConfigConnectRead.TaskBase[points.Length];

            for (int i = 0; i < points.Length; i++)
                tt[i] = new ConfigConnectRead.TaskArhInterval(this, listReadArhAll, points[i], DateStart, DateEnd, TypeArh);

            if (OnAddReadArh == null)
                return tt;

            try
            {
                OnAddReadArh(this, new EventArgAddTask(tt, tt));
            }
            catch (Exception ex)
            {
               Logger.Error(ex, "Ошибка обработки события создания задачи чтения архивов");
            }

            return tt;
        }

        /// <summary>
        /// Добавить список тегов для чтения архива
        /// </summary>
        /// <param name="points">теги</param>
        /// <param name="DateStart">дата начала</param>
        public ICancelEx[] AddReadArhLacking(ITaskIdent[] points, int TypeArh, DateTime DateStart )
        {
            ConfigConnectRead.TaskBase[] tt = new ConfigConnectRead.TaskBase[points.Length];

            for (int i = 0; i < tt.Length; i++)
            {
                bool autoCancel = false;
                // The auto-cancel flag is taken from the point's owner only when that owner is a
                // TaskInfoAppendArchives; otherwise it stays false.
                if (points[i].ownner is TaskInfoAppendArchives)
                    autoCancel = (points[i].ownner as TaskInfoAppendArchives).AutoCancel;

                TaskArhLacking tl = new TaskArhLacking(this, this.listReadArhLacking, points[i], DateStart,
                    TypeArh, autoCancel);
                tt[i] = tl;

            }
            // Reset_LastTimeRead runs after all tasks are queued and before the subscriber check,
            // so it happens whether or not anyone listens to OnAddReadArhLacking.
            shed.Reset_LastTimeRead();
            if (OnAddReadArhLacking == null)
                return tt;

            try
            {
                OnAddReadArhLacking(this, new EventArgAddTask(tt, tt));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка обработки события создания задачи чтения архивов");
            }

            return tt;
        }
        /// <summary>
        /// Добавить список указанных тегов для чтения с передачей обратного метода
        /// </summary>
        /// <param name="points">список тегов</param>
        /// <param name="Period">период, интервал между опросами в сикундах</param>
        public ICancelEx[] AddReadCurrent(ITaskIdent[] points, int Period)
        {
            ConfigConnectRead.TaskBase[] tt = new ConfigConnectRead.TaskBase[points.Length];

            // A positive Period sends every point to the periodic queue with no reordering. Zero
            // or a negative Period goes to the one-shot current queue.
            if (Period > 0)
            {
                for (int i = 0; i < tt.Length; i++)
                    tt[i] = new ConfigConnectRead.TaskCurrentPeriod(this, listReadCurrencyPeriod, points[i], Period);
            }
            else
            {
                lock (listReadCurrency)
                {
                    for (int i = 0; i < tt.Length; i++)
                    {
                        // The new task has already appended itself to the end of the list. The
                        // inner loop finds the first queued task on the same Device; removing the
                        // last item and inserting it at that position keeps tasks of one device
                        // together. Example: [A1, B1] plus A2 gives [A1, B1, A2], then [A2, A1,
                        // B1]. If the first match is the new task itself, it stays where it is.
                        tt[i] = new ConfigConnectRead.TaskBase(this, listReadCurrency, points[i]);
                        for (int j = 0; j < listReadCurrency.Count; j++)
                        {
                            ConfigConnectRead.TaskBase tb = listReadCurrency[j] as ConfigConnectRead.TaskBase;
                            if (tb != null && tb.Info.Device == tt[i].Info.Device)
                            {
                                listReadCurrency.RemoveAt(listReadCurrency.Count - 1);
                                listReadCurrency.Insert(j, tt[i]);
                                break;
                            }
                        }

                        // One info log line is written per tag, whichever position the tag ended
                        // up in.
                        Logging.Logger.Info(string.Format("Тег '{0}' добавлен для текущего чтения", tt[i].Info.prp_id));
                    }
                }
            }

           
            if (OnAddReadCurrent == null)
                return tt;

            try
            {
                OnAddReadCurrent(this, new EventArgAddTask(tt, tt));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка обработки события создания задачи текущего чтения");
            }
            return tt;
        }

        /// <summary>
        /// Добавить виртуальную задачу
        /// </summary>
        /// <param name="action">выполняемое действие</param>
        public VirtualTask AddVirtualTask(Action action)
        {
            // The VirtualTask constructor adds the task to listVirtualTask, and no event is
            // raised. GetNextVirtualTask cycles through such tasks until each is cancelled.
            return new VirtualTask(this, action);
        }

        /// <summary>
        /// Добавить список указанных тегов для чтения журнала с передачей обратного метода.
        /// </summary>
        /// <param name="points">Список тегов.</param>
        /// <param name="DateStart">Дата начала.</param>
        public ICancelEx[] AddReadJournal(ITaskIdent[] points, DateTime DateStart)
        {
            ConfigConnectRead.TaskBase[] tt = new ConfigConnectRead.TaskBase[points.Length];
            for (int i = 0; i < tt.Length; i++)
            {
                ConfigConnectRead.TaskJournal tl = new ConfigConnectRead.TaskJournal(this, listReadJornal, points[i], DateStart);
                tt[i] = tl;
            }

            // As in AddReadArhLacking, the scheduler's Reset_LastTimeRead is called whether or not
            // OnAddReadJournal has a subscriber.
            shed.Reset_LastTimeRead();
            if (OnAddReadJournal == null)
                return tt;

            try
            {
                OnAddReadJournal(this, new EventArgAddTask(tt, tt));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка обработки события создания задачи чтения журнала событий");
            }

            return tt;
        }

        #region классы
        #region Вычисление и сравнение
        /// <summary>
        /// Сравнение ТЗ приборов
        /// </summary>
        public class CompareParametrDevice : IComparer
        {
            #region IComparer Members
            /// <summary>
            /// Both arguments must be TaskBase objects, or the casts throw InvalidCastException.
            /// When either task has no PointInfo, ordering falls back to hash codes, which are the
            /// point id hashes for plain TaskBase.
            /// </summary>
            public int Compare(Object x, Object y)
            {
                TaskBase wtx = (TaskBase)x;
                TaskBase wty = (TaskBase)y;

                PointInfo pix = wtx.Info;
                PointInfo piy = wty.Info;
                if (pix == null || piy == null)
                    return wtx.GetHashCode().CompareTo(wty.GetHashCode());


                // The device type difference decides first. Example: typ_dev 3 against 5 gives -2,
                // so the first task sorts earlier; equal types fall through to the device number.
                int res = pix.typ_dev - piy.typ_dev;

                if (res != 0)
                    return res;

                // string.Compare here uses the current culture, and a null NumbeDev sorts before
                // any string.
                return string.Compare(pix.NumbeDev, piy.NumbeDev);
            }
         #endregion
        }
        #endregion
        #region Задачи 
        /// <summary>
        /// Задание на чтение архива данных с добавлением конечных ограничений для правильного ответа.
        /// Если после вычитки не получен архив отмена задачи
        /// </summary>
        public class TaskArhInterval : CustomArchiveTask
        {
            /// <summary>
            /// Upper bound of this task's interval, fixed at construction and compared in Equals
            /// and GetHashCode.
            /// </summary>
            private DateTime dateEnd;
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="point">теги</param>
            /// <param name="dateStart">дата начала</param>
            /// <param name="dateEnd">дата окончания</param>
            /// <exception cref="ArgumentNullException">при неверных параметрх генерируется исключение</exception>
            public TaskArhInterval(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point, 
                DateTime dateStart, DateTime dateEnd, int archiveType)
                : base( parentConfig, parentList, point, dateStart, archiveType)
            {
                DateEnd = dateEnd;
            }
            /// <summary>
            /// This property hides CustomArchiveTask.DateEnd. Code holding the task as a
            /// CustomArchiveTask gets the owner's DateEnd or the current time instead of this
            /// value.
            /// </summary>
            public DateTime DateEnd
            {
                get { return dateEnd; }
                private set { dateEnd = value; }
            }

            #region members
            /// <summary>
            /// Проверка эквивалентности
            /// </summary>
            /// <param name="obj">объект</param>
            /// <returns>проверка</returns>
            public override bool Equals(object obj)
            {
                // Two interval tasks are equal only when the point id, DateStart, ArchiveType and
                // DateEnd all match.
                if (!base.Equals(obj))
                    return false;

                TaskArhInterval tr = obj as TaskArhInterval;

                return tr != null && (tr.DateEnd == DateEnd);
            }
            /// <summary>
            /// Хэшировнаия
            /// </summary>
            /// <returns>хэндлер</returns>
            [SuppressMessage("Microsoft.Usage", "CA2303")]
            public override int GetHashCode()
            {
                // The hash adds DateEnd to the base sum, so tasks for the same point with
                // different ends get different AddErrorTask keys in most cases.
                return base.GetHashCode() + DateEnd.GetHashCode();
            }
            #endregion
        }

        /// <summary>
        /// Задание на чтение недописанного архива данных с добавлением конечных ограничений для правильного ответа.
        /// Если после вычитки не получен архив отмена задачи
        /// </summary>
        public class TaskArhLacking : CustomArchiveTask
        {
            private bool autoCancel;
            
            public TaskArhLacking(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point,
           DateTime dateStart, int archiveType, bool autoCancel)
                : base(parentConfig, parentList, point, dateStart, archiveType)
            {
                // Stored once from the value AddReadArhLacking reads off the point's owner, and
                // read-only from outside.
                AutoCancel = autoCancel;
              
            }
            /// <summary>
            /// Отменить после запроса 
            /// </summary>
            public bool AutoCancel
            {
                get { return autoCancel; }
                private set { autoCancel = value; }
            }

        }

        /// <summary>
        /// Задание на чтение арихва
        /// </summary>
        public class CustomArchiveTask : TaskBase
        {
            /// <summary>
            /// State shared by the archive task types. lastSuccessDate is the position that SendDat
            /// advances; date1 and date2 are only stored and returned in this class.
            /// </summary>
            private TimeSpan deviceTimeOffset;
            /// <summary>
            /// Дата последней ошибки сообщения
            /// </summary>
            private DateTime lastErrorDate;
            /// <summary>
            /// Дата со счётчика
            /// </summary>
            /// <remarks>ВСЕГДА МЕНЬШЕ DateStart</remarks>
            private DateTime lastSuccessDate;
            /// <summary>
            /// Дата начала запроса архива
            /// </summary>
            private DateTime dateStart;
            /// <summary>
            /// Тип архива
            /// </summary>
            private int archiveType;
            private DateTime date1;
            private DateTime date2;
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="point">теги</param>
            /// <param name="dateStart">дата начала</param>
            /// <exception cref="ArgumentNullException">при неверных параметрх генерируется исключение</exception>
            public CustomArchiveTask(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point, DateTime dateStart, int archiveType)
                : base(parentConfig, parentList, point)
            {
                // LastErrorDate starts at zero ticks and the offset at zero. LastSuccessDate
                // starts at a fixed early value, which the Year > 2000 checks in SendDat treat as
                // "nothing read yet".
                LastErrorDate = new DateTime(0);
                DeviceTimeOffset = new TimeSpan(0);

                LastSuccessDate = new DateTime(2000, 1, 1);
                ArchiveType = archiveType;
                DateStart = dateStart;

                // InitVirtualSum reads Info, which the TaskBase constructor has already filled
                // from GetReadInfo, so this call must stay after the base constructor.
                InitVirtualSum();
            }
            /// <summary>
            /// Конец интервала чтения: дата окончания задания точки, без нее - текущее время
            /// </summary>
            public DateTime DateEnd
            {
                // Evaluated on every read, so with no owner DateEnd the end moves forward with the
                // clock.
                get { return (Point.ownner as TaskInfoAppendArchives)?.DateEnd ?? DateTime.Now; }
            }

            protected void InitVirtualSum()
            {
                IsVirtualSum = false;

                // Every link of the chain can be null, Info too; the virtual sum needs the
                // SettingString property on the first sensor.
                if(Info?.Node != null && Info.Node.ResourceParameter != null && Info.Node.ResourceParameter.FirstSen !=null &&
                    Info.Node.ResourceParameter.FirstSen.PropertySensor.ContainsKey(PropertyDevBase.enAdditionPropDev.SettingString))
                {


                    string str = Info.Node.ResourceParameter.FirstSen.PropertySensor[PropertyDevBase.enAdditionPropDev.SettingString].StringValue;

                    // The marker search is case-sensitive, and only the first occurrence of the
                    // marker counts.
                    int ind = str.IndexOf("virtsum,");

                    if (ind >= 0 && str.Length > ind + 1)
                    {
                        // The whole remainder after the marker goes to DateTime.Parse with the
                        // current culture, so any text after the date makes parsing fail. A marker
                        // at the very end leaves an empty string, which throws and leaves
                        // IsVirtualSum false.
                        str = str.Substring(ind + "virtsum,".Length);
                        try
                        {
                            StartVirtualSum = DateTime.Parse(str);
                            IsVirtualSum = true;
                        }
                        catch
                        {
                            IsVirtualSum = false;
                        }
                    }
                }
            }
            /// <summary>
            /// Смещение времени для хранения таймаутов
            /// </summary>
            /// <remarks>будет перекрываться по первому запросу</remarks>
            public TimeSpan DeviceTimeOffset
            {
                get { return deviceTimeOffset; }
                set { deviceTimeOffset = value; }
            }
            /// <summary>
            /// Дата последней ошибки сообщения
            /// </summary>
            public DateTime LastErrorDate
            {
                get { return lastErrorDate; }
                set { lastErrorDate = value; }
            }
            /// <summary>
            /// Дата со счётчика
            /// </summary>
            /// <remarks>ВСЕГДА МЕНЬШЕ DateStart</remarks>
            public DateTime LastSuccessDate
            {
                get { return lastSuccessDate; }
                private set { lastSuccessDate = value; }
            }
            /// <summary>
            /// Дата следующего запроса В ТОМ ЖЕ ФОРМАТЕ, ЧТО И ТЕКУЩАЯ
            /// </summary>
            /// <remarks>ВСЕГДА МЕНЬШЕ DateStart</remarks>
            public DateTime NextExpectedDate
            {

                get {
                    // For an archive type that is not roundable, the value is just DateStart.
                    // Hourly example with LastSuccessDate below DateStart: a DateStart of 10:20
                    // rounds to 10:00, which differs, so the next slot is 11:00; a DateStart of
                    // 10:00 gives 10:00. Once LastSuccessDate reaches 12:00, the next slot is
                    // 13:00.
                    if (RoundableDate)
                    {
                        if (LastSuccessDate < DateStart)
                        {
                            DateTime date = RoundDate(DateStart);
                            if (date != DateStart)
                                return ShiftDate(date, 1);

                            return date;

                        }

                        return ShiftDate(RoundDate(LastSuccessDate), 1);
                    }

                    return DateStart;
                }
            }
            /// <summary>
            /// Дата начала запроса архива
            /// </summary>
            public DateTime DateStart
            {
                get { return dateStart; }
                set { dateStart = value; }
            }
            /// <summary>
            /// Тип архива
            /// </summary>
            public int ArchiveType
            {
                get { return archiveType; }
                private set 
                { 
                    archiveType = value; 
                }
            }
            /// <summary>
            /// Для одного дня будет соответствовать date1
            /// Для интервала будет соответствовать началу периода
            /// </summary>
            public DateTime Date1
            {
                get { return date1; }
                set { date1 = value; }
            }
            /// <summary>
            /// Для интервала будет соответствовать окончанию периода
            /// </summary>
            public DateTime Date2
            {
                get { return date2; }
                set { date2 = value; }
            }
            /// <summary>
            /// Посылает данные
            /// </summary>
            /// <param name="PVs"></param>
            public override void SendDat(ParametrValue[] PVs)
            {
                // The array is cut at the first value whose quality is 0x14, keeping only the
                // values before it. Example: qualities [C0, C0, 14, C0] leave two values. If the
                // first value is 0x14, the array becomes empty and the loop ends because its bound
                // shrank.
                for (int i = 0; i < PVs.Length; i++)
                {
                    if (PVs[i].Qualit == 0x14)
                    {
                        List<ParametrValue> args_ = new List<ParametrValue>(PVs);

                        args_.RemoveRange(i, PVs.Length - i);


                        PVs = args_.ToArray();
                        if (PVs.Length != 0)
                            break;
                    }
                }

                // An empty answer still goes through base.SendDat, which checks Executing, stamps
                // LastTransactionDate and hands the empty array to the callback.
                if (PVs.Length == 0)
                {
                    base.SendDat(PVs);
                    return;
                }




                // A copy of LastSuccessDate taken before any update below, so every comparison and
                // log line in this call uses the position from before this answer.
                DateTime lsd = LastSuccessDate;
                
                for (int i = 0; i < PVs.Length; i++)
                {
                    // Values with quality 0xC0 or 0x4E20 get their time rounded to the archive
                    // slot before it is compared against lsd or stored as LastSuccessDate.
                    if (PVs[i].Qualit == 0xC0 ||
                        PVs[i].Qualit == 0xC0 ||
                        PVs[i].Qualit == 0x4E20)
                    {
                        PVs[i].Time = RoundDate(PVs[i].Time);
                    }


                }

                TaskInfoAppendArchives tai = Point.ownner as TaskInfoAppendArchives;
                  // An answer whose last time does not pass the known position is dropped, not
                  // forwarded, when the owner's DateEnd is open or there is no such owner; with a
                  // DateEnd set it goes on.
                  if( PVs[PVs.Length-1].Time <= lsd )
                  {
                      if (tai?.DateEnd == null)
                      {
                          // The early return skips base.SendDat, so LastTransactionDate and
                          // LastParamValue keep their old values and the callback is not called.
                          Logger.Warn(string.Format("Задача '{0}' получила противоречивый ответ.'{1}'",
                             Info.prp_id, lsd));
                          return;                   
                      }
                  }
                  if (PVs.Length == 1)
                  {

                      // Only the low byte is switched on. 0x04 and 0x18 just log, 0xC0 moves
                      // LastSuccessDate to the value's time, and other low bytes change nothing
                      // here.
                      switch (PVs[0].Qualit & 0xFF)
                      {
                          case 0x04:
                          case 0x18:
                              Logger.Info(string.Format("Задача ответила {0} '{1}' LastSuccessDate '{2}' без изменения",
                                  PVs[0].Qualit.ToString("x2"),
                                 this.Info.prp_id, lsd));
                              break;
                          case 0xC0:
                              LastSuccessDate = PVs[PVs.Length - 1].Time;
                              break;
                      }

                      // Runs after the switch either way. A set 0x200000 bit, or every bit of the
                      // 0x4E20 mask being set, moves LastSuccessDate to the value's time even when
                      // the switch only logged.
                      if ((PVs[0].Qualit & 0x200000) == 0x200000 ||
                          (PVs[0].Qualit & 0x4E20) == 0x4E20)
                      {

                          LastSuccessDate = PVs[0].Time;
                      }

                  }
                else
                    {
                        // With several values, the last one first sets the new position. If the
                        // answer came newest-first, the block below moves LastSuccessDate to the
                        // first value's time and swaps the two dates for the gap check.
                        LastSuccessDate = PVs[PVs.Length - 1].Time;
                        DateTime dateNew = PVs[0].Time, dateLast = PVs[PVs.Length - 1].Time;

                        #region обработка случая несоотвествия архивов
                        if (dateNew > dateLast)
                        {
                            LastSuccessDate = dateNew;

                            // The year test keeps the warning quiet for the constructor's early
                            // starting value.
                            if (dateNew.Year > 2000)
                                Logger.Warn(string.Format("!!!!!!!! {4} Данные для {2} от '{0}' до '{1}' c '{3}' !!!",
                                      dateNew, dateLast, ArchiveType, LastSuccessDate, Info.prp_id));

                            //инвертируем
                            dateNew = PVs[PVs.Length - 1].Time;
                            dateLast = PVs[0].Time;
                            //ниже обработка случая правильного ответа
                        }
                        #endregion


                        #region  обработка случая правильного ответа
                        // dateNew is now the earliest time in the answer, so span is the gap since
                        // the previous position. Type 1 tests span.Hours and type 2 tests
                        // span.Days, which are TimeSpan components. Example: a 3-hour gap on type
                        // 1 gives Hours 3 and a warning. Other types are not checked.
                        if (dateNew > lsd)
                        {
                            TimeSpan span = dateNew - lsd;
                            switch (ArchiveType)
                            {
                                case 1:
                                    if (span.Hours > 1 && lsd.Year > 2000)
                                        Logger.Warn(string.Format("Данные для {2} от '{0}' до '{1}' c '{3}' !!!", dateNew, lsd, ArchiveType, Info.prp_id));
                                    break;
                                case 2:
                                    if (span.Days > 1 && lsd.Year > 2000)
                                        Logger.Warn(string.Format("Данные для {2} от '{0}' до '{1}' c '{3}' !!!", dateNew, lsd, ArchiveType, Info.prp_id));
                                    break;
                            }

                        }
                        else
                            Logger.Warn(string.Format("Задача получила противоречивый ответ для {2} от '{0}' до '{1}' c '{3}' !!!", dateNew, lsd, ArchiveType, Info.prp_id));

                        #endregion
                    }
                // Logs the LastSuccessDate after this call's updates.
                Logger.Info(string.Format("Тип {0} на {1} значений для {3} кончается датой {2}", archiveType, PVs.Length, LastSuccessDate, Info.prp_id));

                // base.SendDat throws InvalidOperationException unless the task is executing or
                // cancelled, then rescales the values in place and forwards them.
                base.SendDat(PVs);
             }

            /// <summary>
            /// Округлить до требуемых границ
            /// </summary>
            /// <param name="date"></param>
            /// <returns></returns>
            public DateTime RoundDate(DateTime date)
            {
                // Archive types map to TaskType by adding one. Only the four ...ArhLacking members
                // round; any other type returns the date unchanged. Rounded results are built
                // without a DateTimeKind, so they come back Unspecified.
                switch ((TaskType)(ArchiveType + 1))
                {

                    case TaskType.ReadHalfHourArhLacking : //полчаса
                        // Minutes 1 to 29 fall to 0 and 31 to 59 fall to 30. Example: 10:45:10
                        // gives 10:30:00, and 10:30:05 gives 10:30:00 because of the seconds. An
                        // exact 10:30:00 is returned unchanged.
                        int minutes = date.Minute;
                        if (minutes > 0 && minutes < 30)
                            minutes = 0;
                        if (minutes > 30)
                            minutes = 30;

                        if (minutes != date.Minute || date.Second > 0 || date.Millisecond > 0)
                            return new DateTime(date.Year, date.Month, date.Day, date.Hour, minutes, 0);

                        break;
                    case TaskType.ReadHourArhLacking://часовой
                        if (date.Minute > 0 || date.Second > 0 || date.Millisecond > 0)
                            return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);

                        break;
                    case TaskType.ReadDayArhLacking://сутки
                        if (date.Hour > 0 || date.Minute > 0 || date.Second > 0 || date.Millisecond > 0)
                            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);

                        break;

                    case TaskType.ReadMonthArhLacking://месяц
                        // Anything after the first instant of the month rounds down to the first
                        // day at midnight.
                        if (date.Day > 1 || date.Hour > 0 || date.Minute > 0 || date.Second > 0 || date.Millisecond > 0)
                            return new DateTime(date.Year, date.Month, 1, 0, 0, 0);

                        break;
                }

                return date;
            }

            /// <summary>
            /// Moves a date by offset archive slots of the same mapping RoundDate uses; other types
            /// return the date unchanged. NextExpectedDate calls it with 1 on a rounded date, so a
            /// month shift always starts from day 1.
            /// </summary>
            public DateTime ShiftDate(DateTime date, int offset)
            {
                switch ((TaskType)(ArchiveType + 1))
                {
                    case TaskType.ReadHalfHourArhLacking: //полчаса
                        return date.AddMinutes(offset * 30);

                    case TaskType.ReadHourArhLacking://часовой
                        return date.AddHours(offset);

                    case TaskType.ReadDayArhLacking ://сутки
                        return date.AddDays(offset);

                    case TaskType.ReadMonthArhLacking:
                    
                        return date.AddMonths(offset);

                    default: 
                        return date;
                }
            }

            /// <summary>
            /// True for the same four types that RoundDate and ShiftDate handle. NextExpectedDate
            /// only rounds when this is true.
            /// </summary>
            public bool RoundableDate
            {
                get
                {
                    switch ((TaskType)(ArchiveType + 1))
                    {
                        case TaskType.ReadHalfHourArhLacking://получасовой
                        case TaskType.ReadHourArhLacking:
                        case TaskType.ReadDayArhLacking:
                        case TaskType.ReadMonthArhLacking:
                            return true;
                    }

                    return false;
                }
            }
            #region members
            /// <summary>
            /// Проверка эквивалентности
            /// </summary>
            /// <param name="obj">объект</param>
            /// <returns>проверка</returns>
            public override bool Equals(object obj)
            {
                // Adds DateStart and ArchiveType to the point-id equality of TaskBase.
                if (!base.Equals(obj))
                    return false;

                CustomArchiveTask tr = obj as CustomArchiveTask;

                return tr != null && 
                        (tr.DateStart == DateStart) &&
                        (tr.ArchiveType == ArchiveType);
            }
            /// <summary>
            /// Хэшировнаия
            /// </summary>
            /// <returns>хэндлер</returns>
            [SuppressMessage("Microsoft.Usage", "CA2303")]
            public override int GetHashCode()
            {
                // The hash includes DateStart, which has a public setter, so changing it after the
                // task is used as an AddErrorTask key gives a different key.
                return base.GetHashCode() + DateStart.GetHashCode() + ArchiveType.GetHashCode();
            }
            #endregion
        }
        /// <summary>
        /// Task for a repeated read of current values. Period is only stored here, and it also
        /// changes how IsChangeValue decides.
        /// </summary>
        public class TaskCurrentPeriod : TaskBase
        {
            private int period ;
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="point">теги</param>
            /// <param name="period">Период опроса</param>
            /// <exception cref="ArgumentNullException">при неверных параметрх генерируется исключение</exception>
            public TaskCurrentPeriod(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point, int period)
                : base(parentConfig, parentList, point)
            {
                Period = period;
            }
            public  int Period
            {
                get { return period; }
                private set { period = value; }
            }


            protected override bool IsChangeValue(ParametrValue PV)
            {
                // Any Period above 1740000 makes every value count as changed, so SendDat forwards
                // repeated values as well as new ones.
                return base.IsChangeValue(PV) || (Period > 1740000);
            }


          
            #region members
            /// <summary>
            /// Проверка эквивалентности
            /// </summary>
            /// <param name="obj">объект</param>
            /// <returns>проверка</returns>
            public override bool Equals(object obj)
            {
                // Two periodic tasks are equal when the point id and the Period both match.
                if (!base.Equals(obj))
                    return false;

                TaskCurrentPeriod tc = obj as TaskCurrentPeriod;

                return tc != null && tc.Period == Period;
            }
            /// <summary>
            /// Хэшировнаия
            /// </summary>
            /// <returns>хэндлер</returns>
            [SuppressMessage("Microsoft.Usage", "CA2303")]
            public override int GetHashCode()
            {
                return base.GetHashCode() + Period.GetHashCode();
            }
            #endregion
        }

        /// <summary>
        /// Задание на чтение журнала событий.
        /// </summary>
        public class TaskJournal : TaskBase
        {
            /// <summary>
            /// Journal task state. Unlike CustomArchiveTask, LastSuccessDate here has a public
            /// setter and is not moved by any SendDat override in this class.
            /// </summary>
            private DateTime dateStart;
            private Dictionary<int, int> taskJournalMap;
            private bool autoCancel;
            private DateTime lastSuccessDate;
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="parentConfig">Конфигурация чтения</param>
            /// <param name="parentList">Очередь заданий</param>
            /// <param name="point">Тег.</param>
            /// <param name="dateStart">Дата начала.</param>
            /// <exception cref="ArgumentNullException">При неверных параметрх генерируется исключение.</exception>
            public TaskJournal(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point, DateTime dateStart)
                : base(parentConfig, parentList, point)
            {
                DateStart = dateStart;
                LastSuccessDate = new DateTime(2000, 1, 1);
                // The map starts empty and is only exposed through uspdTaskJournalMap; nothing
                // shown here fills it.
                this.taskJournalMap = new Dictionary<int, int>();
            }

            /// <summary>
            /// Дата начала запроса журнала.
            /// </summary>
            public DateTime DateStart
            {
                get { return dateStart; }
                set { dateStart = value; }
            }

            /// <summary>
            /// Словарь, который хранит соответствие между ID задачи журнала USPD и индексом записи в журнале событий,
            /// запрограммированную задачей с этим ID.
            /// </summary>
            public Dictionary<int, int> uspdTaskJournalMap
            {
                get { return this.taskJournalMap; }
            }

            /// <summary>
            /// Отменить после запроса.
            /// </summary>
            public bool AutoCancel
            {
                get { return autoCancel; }
                private set { autoCancel = value; }
            }
            /// <summary>
            /// Дата со счётчика
            /// </summary>
            /// <remarks>ВСЕГДА МЕНЬШЕ DateStart</remarks>
            public DateTime LastSuccessDate
            {
                get { return lastSuccessDate; }
                set { lastSuccessDate = value; }
            }


        }

        /// <summary>
        /// Задание на запись
        /// </summary>
        public class TaskWrite : TaskBase
        {
            /// <summary>
            /// Holds the value to write; WriteValue and its Value are never null after
            /// construction.
            /// </summary>
            private ParametrValue writeValue;
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="point">тег</param>
            /// <param name="writeValue">новое значение</param>
            public TaskWrite(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point, ParametrValue writeValue)
                : base(parentConfig, parentList, point)
            {
                // By the time this check runs, the base constructor has already appended the task
                // to parentList.
                if (writeValue == null || writeValue.Value == null)
                    throw new ArgumentNullException("writeValue");

                WriteValue = writeValue;
            }
            /// <summary>
            /// Записываемое значение
            /// </summary>
            public ParametrValue WriteValue
            {
                get { return writeValue; }
                private set { writeValue = value; }
            }
            #region members
            /// <summary>
            /// Проверка эквивалентности
            /// </summary>
            /// <param name="obj">объект</param>
            /// <returns>проверка</returns>
            public override bool Equals(object obj)
            {
                if (!base.Equals(obj))
                    return false;

                TaskWrite tr = obj as TaskWrite;

                // Values are compared through ToString, so values of different types with the same
                // text count as equal.
                return tr != null && tr.WriteValue.Value.ToString() == WriteValue.Value.ToString();
            }
            /// <summary>
            /// Хэшировнаия
            /// </summary>
            /// <returns>хэндлер</returns>
            [SuppressMessage("Microsoft.Usage", "CA2303")]
            public override int GetHashCode()
            {
                return base.GetHashCode() + WriteValue.Value.GetHashCode();
            }

            #endregion

            /// <summary>
            /// Unlike TaskBase.SendDat, this override does no change filtering and no rescaling.
            /// Every write answer goes to the callback as it arrived, once CheckExecuting passes.
            /// </summary>
            public override void SendDat(DeviceWork.ParametrValue PV)
            {
                CheckExecuting();
                LastTransactionDate = DateTime.Now;

                if (CallData == null)
                    return;

                try
                {
                    CallData(Point.ownner, PV);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка передачи записанных параметров");
                }

            }
        }

        /// <summary>
        /// Базовое задание на опрос Tag
        /// </summary>
        public class TaskBase : CancelExImpl
        {
            /// <summary>
            /// Per-task state. priority counts this task's raises, and its total over all tasks is
            /// kept in parentConfig.priority. The virtual-sum fields are filled only by
            /// CustomArchiveTask.InitVirtualSum.
            /// </summary>
            private readonly ConfigConnectRead parentConfig;
            private string status;
            private uint priority;
            private ParametrValue lastParamValue;
            private DateTime lastTransactionDate;
            private ITaskIdent point;
            private PointInfo info;
            private bool executing;
            private Object tag;
            private bool isVirtualSum;
            private DateTime startVirtualSum;
            private double virtualSum;

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="point">тег</param>
            /// <exception cref="ArgumentNullException">при неверных параметрх генерируется исключение</exception>
            public TaskBase(ConfigConnectRead parentConfig, ArrayList parentList, ITaskIdent point )
                : base(parentList)
            {
                // The CancelExImpl base has already tried to add the task to parentList before
                // these checks run.
                if (parentConfig == null || point == null || parentList == null)
                    throw new ArgumentNullException();

                this.Point = point;
                this.parentConfig = parentConfig;
                // Info is copied once from the parent configuration's point map and may be null
                // for an unknown id; later Set_id_InfoRead calls do not refresh it.
                this.Info = parentConfig.GetReadInfo(point.idPoint);
                LastTransactionDate = new DateTime(2000, 1, 1);
            }

            #region Приоритет
            /// <summary>
            /// Номер приоритет
            /// </summary>
            public uint Priority
            {
                get { return priority; }
                private set { priority = value; }
            }
            #endregion
            #region Статистика
            /// <summary>
            /// Последнее успешное значение
            /// </summary>
            public ParametrValue LastParamValue
            {
                get { return lastParamValue; }
                set { lastParamValue = value;}
            }

            /// <summary>
            /// Дата и время последнего успешного значения
            /// </summary>
            public DateTime LastTransactionDate
            {
                get { return lastTransactionDate; }
                set { lastTransactionDate = value;}
            }
            /// <summary>
            /// Кол-во миллисекунд прошло с момента последнего успешного опроса
            /// </summary>
            /// <remarks>сбрасывается при чтениии</remarks>
            public double LastTransactionSeconds
            {
                get
                {
                    // Despite the property name, the result is in milliseconds: the elapsed time
                    // since LastTransactionDate, which every SendDat call sets to now.
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - LastTransactionDate.Ticks);
                    return ts.TotalMilliseconds;
                }
            }
            #endregion

            /// <summary>
            /// Теги для чтения
            /// </summary>
            public ITaskIdent Point
            {
                get { return point; }
                private set { point = value; }
            }


            /// <summary>
            /// Параметры, связанные с точкой
            /// </summary>
            public PointInfo Info
            {
                get { return info; }
                private set { info = value; }
            }


            /// <summary>
            /// Код на стороне чтения
            /// </summary>
            protected DeviceWork.SendDataProc CallData
            {
                // Read from the point on every call, so changes to Point.SendData take effect
                // immediately. When it is null, the SendDat methods stamp the time and forward
                // nothing.
                get { return Point.SendData; }
            }
            /// <summary>
            /// Статус чтения
            /// </summary>
            /// <remarks>меняется внешними событиями</remarks>
            public string Status
            {
                get {
                                // An explicit status wins. Otherwise the status is empty when
                                // there is no value or when the quality is 192, and in every other
                                // case it is the Tasker description of the quality.
                                if (status != null)
                                    return status;
                                if(LastParamValue == null ) 
                                    return string.Empty;
                                if (LastParamValue.Qualit == 192) 
                                    return string.Empty;
                                return Tasker.GetQualityDescription(LastParamValue.Qualit); 
                }
                set
                {
                    // Whitespace-only text becomes null, which makes the getter fall back to the
                    // quality-based status.
                    if (value != null)
                    {
                        value = value.Trim();

                        if (string.IsNullOrEmpty(value))
                            value = null;
                    }
                    status = value;
                }
            }
            /// <summary>
            /// Статус выполнения
            /// </summary>
            /// <remarks>меняется внешними событиями</remarks>
            public virtual bool Executing
            {
                get { return executing; }
                set { executing = value; }
            }
            /// <summary>
            /// Внешний тег
            /// </summary>
            public object Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            #region Управление приоритетом 
            /// <summary>
            /// Сделать запрос обязательным
            /// </summary>
            public void UpPriority()
            {
                // The increment of Priority happens inside the log call's arguments, so the log
                // line cannot be removed without moving that increment. The lock is the same one
                // ConfigConnectRead.Priority takes, which keeps the task and parent counters in
                // step.
                lock (parentConfig)
                {
                    parentConfig.priority++;
                    Logging.Logger.Info(string.Format("Параметр тега {0} повышен до {1} (1 - вне очереди)",
                        Point.idPoint, ++Priority));
                }
            }

            /// <summary>
            /// Подождать
            /// </summary>
            /// <returns>успешность</returns>
            public bool DownPriority()
            {
                // A task at 0 returns false and leaves the parent counter alone. Otherwise the
                // parent and the task each drop by one, the task's decrement again happening
                // inside the log arguments. ClearPriority repeats this until false.
                lock (parentConfig)
                {
                    if (Priority <= 0)
                        return false;

                    parentConfig.priority--;
                    Logging.Logger.Info(string.Format("Параметр тега {0} понижен до {1} (0 - не приоритетный)",
                        Point.idPoint, --Priority));
                }
               return true;
            }
            /// <summary>
            /// Сбросить приоритет
            /// </summary>
            public void ClearPriority()
            {
                while (DownPriority()) ;
            }
            #endregion
            /// <summary>
            /// Проверка измененных значений 
            /// </summary>
            /// <returns></returns>
            protected virtual bool IsChangeValue(ParametrValue PV)
            {
                // Checked in this order: missing last value, missing new value, different quality,
                // then null values, and finally the two values compared as text. Example: 5 and
                // 5.0 give different text, so they count as changed.
                if (LastParamValue == null)
                    return PV != null;

                if (PV == null)
                    return true;

                if (LastParamValue.Qualit != PV.Qualit)
                    return true;

                if (LastParamValue.Value == null)
                    return PV.Value != null;

                if (PV.Value == null)
                    return true;

                return LastParamValue.Value.ToString() != PV.Value.ToString();
            }
            /// <summary>
            /// Посылает данные
            /// </summary>
            /// <param name="PV"></param>
            public virtual void SendDat(ParametrValue PV)
            {
                // Throws unless the task is executing or cancelled, and stamps the time before
                // filtering. A value equal to the last one is dropped; otherwise it is rescaled in
                // place and then handed to the callback.
                CheckExecuting();
                LastTransactionDate = DateTime.Now;

                if (CallData == null || !IsChangeValue(PV))
                    return;

                RescallParamValue(new ParametrValue[] { PV });

                try
                {
                    CallData(Point.ownner, PV);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка передачи записанных параметров");
                }
            }
            /// <summary>
            /// Посылает данные
            /// </summary>
            /// <param name="PVs"></param>
            public virtual void SendDat(ParametrValue[] PVs)
            {
                // Unlike the single-value overload, there is no change filter. The whole batch is
                // rescaled in place and passed on, and callback exceptions are only logged.
                CheckExecuting();
                LastTransactionDate = DateTime.Now;

                if (CallData == null )
                    return;

                RescallParamValue(PVs);

                try
                {
                    CallData(Point.ownner, PVs);
                }

                catch (Exception ex)
                {
                    Logger.Error(ex, "Ошибка передачи считанных параметров");
                }
            }




            /// <summary>
            /// Stays false on tasks that are not archive tasks, so their values get the plain Shift
            /// in RescallParamValue.
            /// </summary>
            public bool IsVirtualSum
            {
                get { return isVirtualSum; }
                set { isVirtualSum = value; }
            }
            public DateTime StartVirtualSum
            {
                get { return startVirtualSum; }
                set { startVirtualSum = value; }
            }
            public double VirtualSum
            {
                get { return virtualSum; }
                set { virtualSum = value; }
            }
            /// <summary>
            /// Мапинг
            /// </summary>
            /// <param name="pvs"></param>
            private void RescallParamValue(IEnumerable<ParametrValue> pvs)
            {
                // Changes the given values in place, so the caller's objects carry the scaled
                // numbers afterwards. LastParamValue ends on the last value processed, or stays
                // null when Info or pvs is null.
                if (Info == null || pvs == null)
                    return;

                LastParamValue = null;

                foreach (ParametrValue parametrValue in pvs)
                {
                    LastParamValue = parametrValue;

                    // In virtual-sum mode a missing value counts as zero, so the running sum still
                    // advances for that slot.
                    if (IsVirtualSum && parametrValue.Value == null)
                        parametrValue.Value = (double)0;

                    if (parametrValue.Value != null)
                    {
                        try
                        {
                            // A bool or byte value returns from the whole method. That value and
                            // every later one in the batch keep their raw content, and
                            // LastParamValue stays on it.
                            if (parametrValue.Value is bool)
                                return;


                            if (parametrValue.Value is byte)
                                return;


                            // InvariantCulture means a string value must use '.' as its decimal
                            // separator; a value that cannot be converted throws into the catch,
                            // which logs it and moves on to the next value.
                            double value = Convert.ToDouble(parametrValue.Value, System.Globalization.CultureInfo.InvariantCulture);

                            if (Info.OnKof)
                            {
                                // A quadratic correction. Example: with A 0, B 2 and C 1, a raw 5
                                // becomes 11.
                                value = (value * value * Info.A + value * Info.B + Info.C);
                                parametrValue.Value = value;
                            }

                            if (IsVirtualSum)
                            {
                                // A value stamped exactly at StartVirtualSum restarts the sum at
                                // Shift; later values add to it. Example: with Shift 100, the
                                // values 7 at the start, then 5, then 3 come out as 100, 105 and
                                // 108. Values stamped before the start keep their scaled value
                                // with no Shift added.
                                if (parametrValue.Time == StartVirtualSum)
                                {
                                    VirtualSum = Info.Shift;
                                    parametrValue.Value = VirtualSum;
                                    continue;
                                }
                                if (parametrValue.Time > StartVirtualSum)
                                {
                                    VirtualSum += value;
                                    parametrValue.Value = VirtualSum;
                                    continue;
                                }
                            }
                            else
                            {
                                // Without a virtual sum, Shift is added to every numeric value
                                // after the optional quadratic correction.
                                parametrValue.Value = value + Info.Shift;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Ошибка пересчета тегов разных типов");
                        }
                    }
                     
                   
                }
            }
            /// <summary>
            /// Проверка состояния выполнения
            /// </summary>
            protected void CheckExecuting()
            {
                // A task may report only while the caller marks it as executing, or after it has
                // been cancelled. Any other call throws, including calls from
                // CustomArchiveTask.SendDat through base.SendDat.
                if (!Executing && !Canceled)
                    throw new InvalidOperationException("Вызывающий Код должен удалить задание");
            }
            protected override void CancelHook()
            {
                // Clears Executing and removes all of this task's priority raises, so the parent's
                // Priority and PriorityUsed stop counting it.
                base.CancelHook();

                Executing = false;
                ClearPriority();
            }

            #region members
            /// <summary>
            /// Проверка эквивалентности
            /// </summary>
            /// <param name="obj">объект</param>
            /// <returns>проверка</returns>
            public override bool Equals(object obj)
            {
                // Tasks are equal when their point ids match; the subclasses add their own fields
                // on top of this check.
                TaskBase tr = obj as TaskBase;
                if (tr == null)
                    return false;
                return Point.idPoint == tr.Point.idPoint;
            }

            /// <summary>
            /// Хэшировнаия
            /// </summary>
            /// <returns>хэндлер</returns>
            [SuppressMessage("Microsoft.Usage", "CA2303")]
            public override int GetHashCode()
            {
                // AddErrorTask keys and the CompareParametrDevice fallback both rely on this
                // point-id hash.
                return Point.idPoint.GetHashCode();
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// Event data for the Add* events. Both properties are set once, and every Add* method
        /// passes the same array for both.
        /// </summary>
        public class EventArgAddTask : EventArgs
        {
            private TaskBase[] tasks;
            private ICancelEx[] callbacks;

            internal EventArgAddTask(TaskBase[] tasks, ICancelEx[] callbacks)
            {
                this.Tasks = tasks;
                this.Cancels = callbacks;
            }

            public TaskBase[] Tasks
            {
                get { return tasks; }
                private set { tasks = value; }
            }

            public ICancelEx[] Cancels
            {
                get { return callbacks; }
                private set { callbacks = value; }
            }

        }
        /// <summary>
        /// Объект задания
        /// </summary>
        public abstract class CancelExImpl : ICancelEx, ICancel
        {
            private int canceled;
            private EventHandler handler;
            private readonly ArrayList parentList;
            /// <summary>
            /// Construct
            /// </summary>
            /// <param name="parentList">parentList OR null</param>
            protected CancelExImpl(ArrayList parentList)
            {
                // A task enters its queue as soon as it is constructed, before any checks in
                // derived constructors run. A null list means the object belongs to no queue.
                this.parentList = parentList;
                //безопасно
                if (parentList != null)
                    parentList.Add(this);
            }
            public bool Canceled
            {
                get { return canceled > 0; }
            }
            protected virtual void CancelHook()
            {

            }
            public bool Cancel()
            {
                // Interlocked.Exchange lets only the first call go on. Repeated or concurrent
                // calls return false without running the hook, removal or notification again.
                if (System.Threading.Interlocked.Exchange(ref canceled, 1) != 0)
                    return false;

                // The hook runs before the item leaves its list and before handlers are told, so
                // handlers already see the cleared Executing flag and priority.
                CancelHook();

                if (parentList != null )
                    parentList.Remove(this);
                //безопасная отправка события
                try
                {
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Невозможно оповести об отмене задачи");
                }
                return true;
            }
            void ICancel.Cancel()  
            {
                // This ICancel path removes the item and notifies handlers without setting the
                // canceled flag or running CancelHook, so Canceled can stay false afterwards.
                // CancelAll reaches tasks through this path.
                if (Canceled)
                    return;

                if (parentList != null)
                    parentList.Remove(this);
                //безопасная отправка события
                try
                {
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Невозможно оповести об отмене задачи");
                }
            }

            void ICancelEx.AddCancelHandler(EventHandler h)
            {
                if (h == null)
                    throw new ArgumentNullException("h");

                // Handlers are combined into one multicast delegate, and Cancel calls them all in
                // order; one handler throwing stops the rest, and the exception is logged.
                handler += h;
            }
            void ICancelEx.RemoveCancelHandler(EventHandler h)
            {
                if (h == null)
                    throw new ArgumentNullException("h");

                handler -= h;
            }
        } 
        /// <summary>
        /// Wraps an Action so it can sit in the virtual queue and be cancelled like any other task;
        /// it is handed out by GetNextVirtualTask.
        /// </summary>
        public sealed class VirtualTask : CancelExImpl
        {
            private readonly Action action;
            private ConfigConnectRead config;

            /// <summary>
            /// The base constructor adds the task to the configuration's virtual queue before the
            /// action is checked.
            /// </summary>
            public VirtualTask(ConfigConnectRead config, Action action) : base(config.listVirtualTask)
            {
                if (action == null)
                    throw new ArgumentNullException();

                Config = config;
                this.action = action;
            }

            public ConfigConnectRead Config
            {
                get { return config; }
                private set { config = value; }
            }

            public void Execute()
            {
                // A cancelled task does nothing. Otherwise the action runs on the caller's thread,
                // and its exceptions are not caught here.
                if (Canceled)
                    return;

                action();
            }
        }
        #endregion
    }
}
