/*
 * Connects a reading service to a controller through a protocol `Connection` and routes the
 * controller's values to configured tasks. Configuration events wrap each new task and store it in
 * `_lockAllTasks` under a process-wide ID, then wake the connection's event loop. `Readed` runs on
 * the read thread and wakes that loop once per test-connection period until a Disconnect command
 * is queued. `stop` and `Pause` queue that command, wait for the thread to end, and then push a
 * quality value to plain, write and current-period tasks. Every access to the task, cancel and
 * command collections happens under `_lockObj`, because several threads share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UspdController.USPD;
using BDConfigTepl;
using DeviceWork;
using Logging;
using ReaderTepl.Diagnostics;
using SerialTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Connection reader for the controller protocol; the nested wrappers pair each configured task
    /// with the protocol message that carries it.
    /// </summary>
    public class UspdConnectRead : ConnectRead
    {
        /// <summary>
        /// Task state as reported by `BaseWrapper.State`, combining the message's own state with a
        /// local failure flag.
        /// </summary>
        public enum TaskState
        {
            Initial = 0,
            Sending = 1,
            ConfirmFail = 2,
            ConfirmSuccess = 3
        }

        /// <summary>
        /// Holds the current protocol message of a task together with a failure flag that belongs
        /// to that message only.
        /// </summary>
        public class BaseWrapper
        {
            private bool _confirmFail;
            private BaseRequestMessage _message;

            public int ID { get; protected set; }

            public BaseRequestMessage Message
            {
                get { return _message; }
                set
                {
                    // Assigning the same message again keeps the failure flag; only a different
                    // instance, or null, clears it.
                    if (ReferenceEquals(value, _message))
                        return;
                    _confirmFail = false;
                    _message = value;
                }
            }

            /// <summary>
            /// Precedence: with no message the state is Initial; a set failure flag wins over the
            /// message's state; Sending maps to Sending and Success to ConfirmSuccess; any other
            /// message state falls back to Initial.
            /// </summary>
            public TaskState State
            {
                get
                {
                    if (Message != null)
                    {
                        if (_confirmFail)
                            return TaskState.ConfirmFail;
                        switch (Message.State)
                        {
                            case MessageState.Sending:
                                return TaskState.Sending;
                            case MessageState.Success:
                                return TaskState.ConfirmSuccess;
                        }
                    }
                    return TaskState.Initial;
                }
            }

            /// <summary>
            /// Marking a failure requires a message and throws `InvalidOperationException` without
            /// one; the flag stays set until a different message is assigned.
            /// </summary>
            public void Fail()
            {
                if (Message == null)
                    throw new InvalidOperationException(StringTable.GetString(157871220));
                _confirmFail = true;
            }
        }

        /// <summary>
        /// Cancel entry whose ID is supplied by the caller instead of the shared counter; negative
        /// IDs throw, and zero is accepted.
        /// </summary>
        public sealed class CancelWrapper : BaseWrapper
        {
            public CancelWrapper(int taskID)
            {
                if (taskID < 0)
                    throw new ArgumentOutOfRangeException(StringTable.GetString(157871214));
                ID = taskID;
            }
        }

        public abstract class BaseTaskWrapper : BaseWrapper
        {
            /// <summary>
            /// Counter shared by every task wrapper type; `Interlocked.Increment` returns the new
            /// value, so the first wrapper gets ID 2, then 3, and so on, without repeats across
            /// threads.
            /// </summary>
            private static int _idCurrent = 1;

            public ConfigConnectRead.TaskBase Task { get; protected set; }

            /// <summary>
            /// Returns 0 when the task has no point.
            /// </summary>
            public int NodeID
            {
                get { return Task.Point == null ? 0 : Task.Point.idPoint; }
            }

            public abstract void ProcessValue(UspdConnectRead sender, ParametrValue PV);

            public abstract void ProcessValues(UspdConnectRead sender, ParametrValue[] PV);

            /// <summary>
            /// A wrapper compares equal to its own task object, and the hash comes from the task,
            /// so a wrapper and its task hash alike; other comparisons fall back to reference
            /// equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ConfigConnectRead.TaskBase)
                    return Task.Equals(obj);
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return Task.GetHashCode();
            }

            protected BaseTaskWrapper(ConfigConnectRead.TaskBase task)
            {
                if (task == null)
                    throw new ArgumentNullException(StringTable.GetString(157871169));
                Task = task;
                ID = Interlocked.Increment(ref _idCurrent);
            }

            /// <summary>
            /// Runs a task callback and logs any exception with the given text, so a failing task
            /// cannot end the caller; stack-overflow and thread-abort exceptions are swallowed
            /// without logging.
            /// </summary>
            protected static void SafeCallTaskMethod(Action method, string errorMessage = null)
            {
                try
                {
                    method();
                }
                catch (StackOverflowException)
                {
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exp)
                {
                    Logger.Error(exp, errorMessage);
                }
            }
        }

        /// <summary>
        /// Wraps an archive-gap task: filters incoming batches by quality, rounds their times, and
        /// when the task uses rounded dates holds batches back until one starts at the task's next
        /// expected time.
        /// </summary>
        public sealed class ArchiveTaskWrapper : BaseTaskWrapper
        {
            /// <summary>
            /// Batches held back because none of their values matched the expected time yet; oldest
            /// batches come first in the list.
            /// </summary>
            private List<List<ParametrValue>> _suspenseData = new List<List<ParametrValue>>();
            /// <summary>
            /// Moment the buffer was first found stuck; once more than five minutes have passed,
            /// the next pass restarts from the earliest buffered time.
            /// </summary>
            private DateTime? _timeResetSuspense = null;

            public ConfigConnectRead.TaskArhLacking Task
            {
                get { return (ConfigConnectRead.TaskArhLacking)base.Task; }
                private set { base.Task = value; }
            }

            public ArchiveTaskWrapper(ConfigConnectRead.TaskArhLacking task) : base(task)
            {}

            public override void ProcessValue(UspdConnectRead sender, ParametrValue value)
            {
                // A quality of exactly 4 or 24 cancels the task, but the value is still handed to
                // it afterwards.
                int qMask = value.Qualit;
                if (qMask == 4 || qMask == 24)
                    Task.Cancel();
                
                SafeCallTaskMethod(() => Task.SendDat(value), StringTable.GetString(157872901));
            }

            public override void ProcessValues(UspdConnectRead sender, ParametrValue[] values)
            {
                List<ParametrValue> valuesNew = new List<ParametrValue>(values);
                Action<ParametrValue[]> sendValues = array => SafeCallTaskMethod(() => Task.SendDat(array));
                
                // Writes to this connection's history through the sender.
                Action<string, UspdController.USPD.LogLevel> logError = (s, l) => sender.OnLogMessage(JournalMessage.Create(s, Level.Error));

                try { SafeCallTaskMethod(() => Task.SendDat(valuesNew.ToArray()), StringTable.GetString(157873014)); }
                catch (Exception exp)
                {
                    // If the call throws, the message and then every value's time go to both the
                    // history and the common log; a time that cannot be printed logs a fixed text
                    // instead.
                    logError(StringTable.GetString(157872293) + exp.Message, UspdController.USPD.LogLevel.Error);
                    Logger.Error(StringTable.GetString(157872293) + exp.Message);

                    foreach (ParametrValue v in valuesNew)
                    {
                        try
                        {
                            logError(v.Time.ToString(), UspdController.USPD.LogLevel.Debug);
                            Logger.Error(v.Time.ToString());
                        }
                        catch
                        {
                            logError(StringTable.GetString(157872368), UspdController.USPD.LogLevel.Debug);
                            Logger.Error(StringTable.GetString(157872368));
                        }
                    }
                }

                // A value passes when its low byte is 192, when bit 2097152 is set, or when all
                // bits of 20000 are set. Values before the first passing one are dropped at once;
                // after that every failing one is removed. Example: qualities [0, 0, 192, 5, 192]
                // lose the first two (warning with count 2), then the 5, leaving two values with
                // rounded times. With no passing value nothing is removed and the batch goes out
                // unchanged at the end.
                bool validPrefix = false;

                for (int i = 0; i < valuesNew.Count; i++)
                {
                    if ((valuesNew[i].Qualit & 255) == 192
                        || (valuesNew[i].Qualit & 2097152) == 2097152
                        || (valuesNew[i].Qualit & 20000) == 20000)
                    {
                        if (!validPrefix)
                        {
                            if (i > 0)
                                logError(string.Format(StringTable.GetString(157872355), i), UspdController.USPD.LogLevel.Warning);
                            valuesNew.RemoveRange(0, i);
                            // Restarting at 0 points `i` at the first passing value after the
                            // prefix is removed, so its time is rounded just below.
                            i = 0;
                        }
                        validPrefix = true;
                        valuesNew[i].Time = Task.RoundDate(valuesNew[i].Time);
                    }
                    else if (validPrefix)
                    {
                        logError(string.Format(StringTable.GetString(157872172), i, valuesNew[i].Time, valuesNew[i].Qualit), UspdController.USPD.LogLevel.Warning);
                        // The post-decrement keeps `i` on the same slot after removal, so the next
                        // value is not skipped.
                        valuesNew.RemoveAt(i--);
                    }
                }

                // Buffered path: the new batch joins the others, and the loop sends every batch it
                // can line up with the expected time.
                if (validPrefix && Task.RoundableDate)
                {
                    _suspenseData.Add(valuesNew);
                    bool resetSuspense = false;
                    int i = 0;
                    bool deleteSuspense;
                    while (_suspenseData.Count > 0)
                    {
                        DateTime expectedTime;
                        if (resetSuspense)
                        {
                            // After a reset the expected time becomes the earliest first time
                            // among the buffered batches, so sending resumes from the oldest data
                            // instead of waiting.
                            expectedTime = DateTime.MaxValue;
                            foreach (List<ParametrValue> vs in _suspenseData)
                                if (vs.Count > 0 && vs[0].Time < expectedTime)
                                    expectedTime = vs[0].Time;
                        }
                        else
                            expectedTime = Task.NextExpectedDate;

                        int expectedIndx = -1;
                        // Scans batches newest first and each batch from its end: values earlier
                        // than the expected time are removed with an error, and the scan of a
                        // batch stops at the first exact match.
                        for (int j = _suspenseData.Count - 1; j >= 0; j--)
                        {
                            List<ParametrValue> vs = _suspenseData[j];
                            for (int k = vs.Count - 1; k >= 0; k--)
                            {
                                if (vs[k].Time < expectedTime)
                                {
                                    logError(string.Format(StringTable.GetString(157872545), vs[k].Time, expectedTime, k, vs.Count), UspdController.USPD.LogLevel.Error);
                                    vs.RemoveAt(k);
                                }
                                else if (vs[k].Time == expectedTime)
                                {
                                    expectedIndx = k;
                                    break;
                                }
                            }
                            // A batch emptied by the scan is dropped with an error.
                            if (vs.Count <= 0)
                            {
                                logError(string.Format(StringTable.GetString(157871773), j), UspdController.USPD.LogLevel.Error);
                                _suspenseData.RemoveAt(j);
                            }
                            else if (expectedIndx >= 0)
                            {
                                // Values before the match are cut off, so the batch sent starts
                                // exactly at the expected time; the batch leaves the buffer before
                                // it is sent.
                                if (expectedIndx != 0)
                                {
                                    logError(string.Format(StringTable.GetString(157871628), j, expectedIndx, vs.Count), UspdController.USPD.LogLevel.Warning);
                                    vs.RemoveRange(0, expectedIndx);
                                }
                                _suspenseData.RemoveAt(j);
                                sendValues(vs.ToArray());
                                break;
                            }
                        }
                        // A match was sent, so the loop runs again to look for the next batch; `i`
                        // counts these passes for the warning below.
                        deleteSuspense = expectedIndx < 0;
                        if (!deleteSuspense)
                        {
                            i++;
                            continue;
                        }

                        if (valuesNew.Count > 0)
                        {
                            logError(string.Format(StringTable.GetString(157872123), expectedTime, valuesNew[0].Time, i, valuesNew.Count), UspdController.USPD.LogLevel.Warning);
                        }
                        // Nothing matched while data remains: the first time this happens only the
                        // time is noted and the method returns; once more than five minutes have
                        // passed since then, the wait clock is cleared and the loop restarts in
                        // reset mode.
                        if (valuesNew.Count > 0 || _suspenseData.Count > 0)
                        {
                            if (!_timeResetSuspense.HasValue)
                            {
                                _timeResetSuspense = DateTime.Now;
                                break;
                            }
                            if (DateTime.Now.Subtract(_timeResetSuspense.Value).TotalMinutes > 5)
                            {
                                logError(string.Format(StringTable.GetString(157871298), _suspenseData.Count), UspdController.USPD.LogLevel.Error);
                                _timeResetSuspense = null;
                                resetSuspense = true;
                                continue;
                            }
                        }
                        break;
                    }
                    // Buffered batches are sent only from inside the loop, never by the direct
                    // send below.
                    return;
                }

                // Direct path, taken when no value passed the quality check or the task does not
                // round dates.
                sendValues(valuesNew.ToArray());
            }
        }

        /// <summary>
        /// Connection counters read by `FillDiagnostics`; as a struct held in a field, it is
        /// changed in place only through `_counters`.
        /// </summary>
        public struct Counters
        {
            public int sendedTestConnection;
            public int receivedTestConnection;
            public int disconnectTrap;
            public int nonAckMessageCount;
            public DateTime? disconnectTime;
            public DateTime? lastSendTestConnection;
            public int connectionChanged;
            public int mainThreadTickCount;
            public void Reset()
            {
                this.connectionChanged = 0;
                this.mainThreadTickCount = 0;
                this.sendedTestConnection = 0;
                this.receivedTestConnection = 0;
                this.disconnectTrap = 0;
                this.nonAckMessageCount = 0;
                this.disconnectTime = null;
                this.lastSendTestConnection = null;
            }
        }

        /// <summary>
        /// Commands queued for the read thread; `Readed` consumes Disconnect.
        /// </summary>
        public enum ExternalCommand
        {
            ChangeID = 0,
            Disconnect = 1
        }

        /// <summary>
        /// Passes values straight to the task without filtering, logging any exception thrown by
        /// the task.
        /// </summary>
        public sealed class DefaultTaskWrapper : BaseTaskWrapper
        {
            public DefaultTaskWrapper(ConfigConnectRead.TaskBase task) : base(task)
            {}

            public override void ProcessValue(UspdConnectRead sender, ParametrValue value)
            {
                SafeCallTaskMethod(() => Task.SendDat(value), StringTable.GetString(157871488));
            }

            public override void ProcessValues(UspdConnectRead sender, ParametrValue[] values)
            {
                SafeCallTaskMethod(() => Task.SendDat(values), StringTable.GetString(157871577));
            }
        }

        /// <summary>
        /// Counters cleared by the constructor and shown by `FillDiagnostics`.
        /// </summary>
        private Counters _counters;
        /// <summary>
        /// Period in milliseconds for waking the event loop in `Readed`; zero means a wake on every
        /// 100 ms cycle.
        /// </summary>
        private readonly int _testConnectionPeriod;
        private readonly Connection _qConnection;
        /// <summary>
        /// The three `_lock` collections are shared between threads and touched only while holding
        /// `_lockObj`.
        /// </summary>
        private readonly HashSet<ExternalCommand> _lockCommands;
        private readonly Dictionary<int, BaseTaskWrapper> _lockAllTasks;
        private readonly List<CancelWrapper> _lockCancels;
        private readonly object _lockObj;
        
        public UspdConnectRead(DirectReador reader, TCPInfo connectionParams, int resendMaximum, int ackTimeout, int testConnectionPeriod) : base(reader)
        {
            // Negative periods are rejected; zero is allowed.
            if (testConnectionPeriod < 0)
                throw new ArgumentOutOfRangeException(StringTable.GetString(157871390));
            _testConnectionPeriod = testConnectionPeriod;
            // Server mode builds the connection from an IP endpoint, otherwise from a port number.
            _qConnection = connectionParams.ServerMode ? new Connection(connectionParams.IPEnd) : new Connection(connectionParams.nPort);
            _qConnection.ResendMaximum = resendMaximum;
            _qConnection.AckTimeout = ackTimeout;
            // Sent and received bytes are forwarded to the port handlers, so the exchange can be
            // traced.
            _qConnection.OnSendData += this.OnSendBytesPort;
            _qConnection.OnReceiveData += this.OnGetBytesPort;
            _counters.Reset();
            _lockObj = new object();
            _lockCancels = new List<CancelWrapper>();
            _lockCommands = new HashSet<ExternalCommand>();
            _lockAllTasks = new Dictionary<int, BaseTaskWrapper>();
        }

        static UspdConnectRead()
        {
            // This handler is attached once per type, so every instance shares it and writes to the
            // common log. The string ID is offset by the level value, so IDs must run
            // consecutively per level. PadRight(17) pads the prefix to at least 17 characters.
            Connection.OnLogMessage +=
                (lvl, msg) => Logger.Info(((StringTable.GetString(157870780) + DateTime.Now.ToString(StringTable.GetString(157870119)) + StringTable.GetString(157871418 + (int)lvl))).PadRight(17) + StringTable.GetString(157871333) + msg);
        }

        /// <summary>
        /// Запись контроллера - в историю соединения
        /// </summary>
        private void OnLogMessage(JournalMessage message)
        {
            // Each controller message becomes one history line: level, a space, then the text.
            History.Add(message.Level + " " + message.Text);
        }

        /// <summary>
        /// Новое задание: обертка по виду задания, контроллер будится для его отправки
        /// </summary>
        private void SetTask(ConfigConnectRead.TaskBase task)
        {
            // Archive-gap tasks get the buffering wrapper; every other task type is passed through
            // unchanged. The wrapper ID is unique, so `Add` does not hit a duplicate key.
            BaseTaskWrapper wrapper = task is ConfigConnectRead.TaskArhLacking arh ? (BaseTaskWrapper)new ArchiveTaskWrapper(arh) : new DefaultTaskWrapper(task);
            lock (_lockObj)
                _lockAllTasks.Add(wrapper.ID, wrapper);
            // Waking the event loop after the lock is released lets the connection pick up the new
            // task without waiting for the next test period.
            _qConnection.WakeUpEventLoop();
        }

        private void FireDiagnosticChanged(DiagnosticMessage message)
        {
            diagnosticMessages.Add(message);
        }

        public override string FriendlyName
        {
            get { return StringTable.GetString(157870834); }
        }

        /// <summary>
        /// Canceled tasks are counted only as canceled, whatever their state, so the five totals
        /// add up to the number of stored tasks.
        /// </summary>
        private void GetLockTasksStatesCount(out int initial, out int sending, out int confirmSuccess, out int confirmFail, out int cancel)
        {
            initial = sending = confirmSuccess = confirmFail = cancel = 0;
            lock (_lockObj)
                foreach (int id in _lockAllTasks.Keys)
                    if (_lockAllTasks[id].Task.Canceled)
                        cancel++;
                    else
                        switch (_lockAllTasks[id].State)
                        {
                            case TaskState.Initial:
                                initial++;
                                break;
                            case TaskState.Sending:
                                sending++;
                                break;
                            case TaskState.ConfirmFail:
                                confirmFail++;
                                break;
                            case TaskState.ConfirmSuccess:
                                confirmSuccess++;
                                break;
                        }
        }

        /// <summary>
        /// Поток обмена: связь с контроллером ведет цикл событий соединения (библиотека протокола);
        /// поток будит его раз в период проверки связи, пока не придет команда отключения
        /// </summary>
        public override void Readed()
        {
            // Checks for a Disconnect every 100 ms and wakes the event loop once per period;
            // `wake` starts at `MinValue`, so the first pass wakes it at once. Example: a period
            // of 5000 gives a wake about every 5 s. Removing the command consumes it, so one
            // request ends one loop.
            for (DateTime wake = DateTime.MinValue; ; Thread.Sleep(100))
            {
                lock (_lockObj)
                    if (_lockCommands.Remove(ExternalCommand.Disconnect))
                        return;
                if (DateTime.Now - wake >= TimeSpan.FromMilliseconds(_testConnectionPeriod))
                {
                    wake = DateTime.Now;
                    _qConnection.WakeUpEventLoop();
                }
            }
        }

        private void AddLockCommand(ExternalCommand externalCommand)
        {
            lock (_lockObj)
                _lockCommands.Add(externalCommand);
            // The wake makes the connection's loop see the command without waiting; the set
            // ignores repeated commands.
            _qConnection.WakeUpEventLoop();
        }

        /// <summary>
        /// Returns a snapshot of the task objects (not their wrappers) taken under the lock, so
        /// callers can iterate it freely.
        /// </summary>
        public override ArrayList GetAllTasks()
        {
            ArrayList result = new ArrayList();
            lock (_lockObj)
                foreach (int id in _lockAllTasks.Keys)
                    result.Add(_lockAllTasks[id].Task);
            return result;
        }

        public override bool start()
        {
            // Clearing the commands first keeps a Disconnect left by an earlier stop from ending
            // the new read loop at once.
            lock (_lockObj)
                _lockCommands.Clear();

            bool isPaused = this.State == StateConnectRead.Paused;
            // Starts only from Stopped or Paused; a running reader returns false. The state
            // becomes Started only if the base start succeeds, and the history line tells a resume
            // from a first start.
            if ((this.State == StateConnectRead.Stoped) || isPaused)
            {
                bool resultOfBase = base.start();
                if (resultOfBase)
                {
                    this.State = StateConnectRead.Started;
                    History.Info(isPaused ? StringTable.GetString(157870644) : (StringTable.GetString(157870821)));
                    return resultOfBase;
                }
                History.Error(StringTable.GetString(157870671));
                return resultOfBase; 
            }

            return false;
        }

        private void StopReadData()
        {
            // Acts only when the read thread exists and has been started. The Disconnect is queued
            // again before each one-second join, so the thread gets up to 60 s to end; a
            // `ThreadStateException` from `Join` is taken as already stopped.
            if (ThreadReadData != null && (ThreadReadData.ThreadState & System.Threading.ThreadState.Unstarted) != System.Threading.ThreadState.Unstarted)
            {
                if (_qConnection.State == ConnectionState.Connected)
                    _qConnection.ExternalDisconnect();
                for (int i = 0; i < 60; i++)
                {
                    AddLockCommand(ExternalCommand.Disconnect);
                    try
                    {
                        if (ThreadReadData.Join(1000))
                            return;
                    }
                    catch (ThreadStateException) { return; }
                }
                History.Error(StringTable.GetString(157871394));
            }

            return;
        }

        /// <summary>
        /// Sends one shared value (now, the given quality, value 0) to tasks whose exact runtime
        /// type is `TaskBase`, `TaskWrite` or `TaskCurrentPeriod`; subclasses, such as archive-gap
        /// tasks, are not matched. Each send happens under the lock and its exceptions are ignored,
        /// so one task cannot block the rest.
        /// </summary>
        private void ChangeBitTasks(int newBit)
        {
            List<ConfigConnectRead.TaskBase> tasks = new List<ConfigConnectRead.TaskBase>();
            ParametrValue parametr = new ParametrValue { Time = DateTime.Now, Qualit = newBit, Value = 0 };
            lock (_lockObj)
            {
                foreach (int id in _lockAllTasks.Keys)
                {
                    BaseTaskWrapper task = _lockAllTasks[id];
                    Type typeOfTheTask = task.Task.GetType();
                    if (typeOfTheTask == typeof(ConfigConnectRead.TaskBase) || (typeOfTheTask == typeof(ConfigConnectRead.TaskWrite)) || typeOfTheTask == typeof(ConfigConnectRead.TaskCurrentPeriod))
                        tasks.Add(task.Task);
                }

                foreach (ConfigConnectRead.TaskBase task in tasks)
                    try
                    {
                        task.SendDat(parametr);
                    }
                    catch
                    {
                        //ignored
                    }
            }

            // The debug history line is written only when at least one task received the value.
            if (tasks.Count > 0)
                History.Debug(string.Format(StringTable.GetString(157870733), Tasker.GetQualityDescription(newBit), tasks.Count));
        }

        public override void stop()
        {
            // Only a running reader logs, stops the read thread and marks its tasks with quality
            // 20; `base.stop` runs in every state.
            if (State == StateConnectRead.Started)
            {
                History.Info(StringTable.GetString(157870990));
                StopReadData();
                ChangeBitTasks(20);
            }
            base.stop();
        }

        public override void Pause()
        {
            if (State == StateConnectRead.Started)
            {
                // The state becomes Paused before the thread is stopped, so `start` can resume it
                // later; tasks are then marked with quality 216, and `base.stop` is not called.
                State = StateConnectRead.Paused;
                History.Info(StringTable.GetString(157871067));
                StopReadData();
                ChangeBitTasks(216);
            }
        }
        
        protected override void CloseConnect()
        {}
        
        /// <summary>
        /// Builds a configuration whose five add-task events all route new tasks into `SetTask`,
        /// and registers it in `_configs`.
        /// </summary>
        public override ConfigConnectRead NewConfig(object configInfo, BDConfigTepl.ConnectConfigNode connectConfNode)
        {
            ConfigConnectRead config = new ConfigConnectRead(configInfo, connectConfNode);

            EventHandler action = (sender, args) =>
                                  {
                                      // All five add events share this handler; each carries the
                                      // added tasks in its EventArgAddTask.
                                      foreach (ConfigConnectRead.TaskBase task in ((ConfigConnectRead.EventArgAddTask) args).Tasks)
                                          SetTask(task);
                                  };

            config.OnAddReadArh += action;
            config.OnAddReadArhLacking += action;
            config.OnAddReadCurrent += action;
            config.OnAddWrite += action;
            config.OnAddReadJournal += action;

            _configs.Add(config);
            return config;
        }

        protected override void FillDiagnostics()
        {
            // Formats a time span as whole days plus a `DateTime` built from the absolute tick
            // difference.
            Func<DateTime, DateTime, string> dateFormatter =
                (now, dateTime) => string.Format(StringTable.GetString(157870847), Math.Floor(now.Subtract(dateTime).TotalDays), new DateTime(Math.Abs(now.Subtract(dateTime).Ticks)));
            // Prefixes each message text with the formatted span between the message's date and
            // the current time before adding it.
            Action<DiagnosticMessage> add =
                message => FireDiagnosticChanged(new DiagnosticMessage(message.Prefix, dateFormatter(message.Date, DateTime.Now) + message.MessageS));
            Func<DateTime, string> elapsed = date => dateFormatter(date, DateTime.Now);

            int initial, sending, confirmSuccess, confirmFail, cancel;
            // State totals are taken under one lock and the task and cancel counts under a later
            // one, so the two groups may describe different moments.
            GetLockTasksStatesCount(out initial, out sending, out confirmSuccess, out confirmFail, out cancel);
            
            add(new DiagnosticMessage(StringTable.GetString(157870862), string.Format(StringTable.GetString(157870885), _qConnection.RemoteAddress, _qConnection.RemotePort)));
            add(new DiagnosticMessage(StringTable.GetString(157870935), _qConnection.ConnectionID));
            add(new DiagnosticMessage(StringTable.GetString(157814776), this.State));
            add(new DiagnosticMessage(StringTable.GetString(157870964), _counters.disconnectTrap));
            if (_counters.disconnectTime.HasValue)
            {
                add(new DiagnosticMessage(StringTable.GetString(157870209), _counters.disconnectTime.Value));
                add(new DiagnosticMessage(StringTable.GetString(157870272), elapsed(_counters.disconnectTime.Value)));
            }
            else
            {
                add(new DiagnosticMessage(StringTable.GetString(157870209), StringTable.GetString(157870141)));
                add(new DiagnosticMessage(StringTable.GetString(157870272), StringTable.GetString(157870141)));
            }
            // The last message time is read only in the Identified state; otherwise both lines
            // show the same placeholder text.
            if (_qConnection.State == ConnectionState.Identified)
            {
                add(new DiagnosticMessage(StringTable.GetString(157870126), _qConnection.LastMessageTime.Value));
                add(new DiagnosticMessage(StringTable.GetString(157870487), elapsed(_qConnection.LastMessageTime.Value)));
            }
            else
            {
                add(new DiagnosticMessage(StringTable.GetString(157870126), StringTable.GetString(157870141)));
                add(new DiagnosticMessage(StringTable.GetString(157870487), StringTable.GetString(157870141)));
            }
            // Empty messages serve as blank separator lines between groups.
            add(new DiagnosticMessage());
            lock (_lockObj)
            {
                add(new DiagnosticMessage(StringTable.GetString(157870582), _lockAllTasks.Count));
                add(new DiagnosticMessage(StringTable.GetString(157870365), _lockCancels.Count));
            }
            add(new DiagnosticMessage());
            add(new DiagnosticMessage(StringTable.GetString(157870420), confirmSuccess));
            add(new DiagnosticMessage(StringTable.GetString(157869713), initial));
            add(new DiagnosticMessage(StringTable.GetString(157869764), sending));
            add(new DiagnosticMessage(StringTable.GetString(157869569), confirmFail));
            add(new DiagnosticMessage(StringTable.GetString(157869632), cancel));
            add(new DiagnosticMessage());
            add(new DiagnosticMessage(StringTable.GetString(157869967), _counters.nonAckMessageCount));
            add(new DiagnosticMessage(StringTable.GetString(157869884), _counters.mainThreadTickCount));
            add(new DiagnosticMessage());
            if (_counters.lastSendTestConnection.HasValue)
            {
                add(new DiagnosticMessage(StringTable.GetString(157869941), _counters.lastSendTestConnection.Value));
                add(new DiagnosticMessage(StringTable.GetString(157869218), elapsed(_counters.lastSendTestConnection.Value)));
            }
            else
            {
                add(new DiagnosticMessage(StringTable.GetString(157869941), StringTable.GetString(157870141)));
                add(new DiagnosticMessage(StringTable.GetString(157869218), StringTable.GetString(157870141)));
            }
            add(new DiagnosticMessage(StringTable.GetString(157869069), _counters.sendedTestConnection));
            add(new DiagnosticMessage(StringTable.GetString(157869164), _counters.receivedTestConnection));
            add(new DiagnosticMessage());
            // The period is stored in milliseconds and shown in whole seconds by integer division,
            // so 2500 shows as 2.
            add(new DiagnosticMessage(StringTable.GetString(157869511), _testConnectionPeriod / 1000));
            add(new DiagnosticMessage(StringTable.GetString(157869406), _counters.connectionChanged));
            add(new DiagnosticMessage());
        }
    }
}
