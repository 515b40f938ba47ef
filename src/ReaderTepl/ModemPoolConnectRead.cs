/*
 * Runs one polling thread per configured GSM modem port, and those threads share the tasks of the
 * GSM connections registered through AddGsmConnectRead. NewConfig adds a port to the pool: it
 * creates the port's serial connector, seeds every per-port state map with the port name as key,
 * and builds a thread named after the port; start then launches all those threads. The state
 * properties that the base class reads and writes are routed to per-thread entries by the current
 * thread's name, so each modem keeps its own connect, config, error and device state.
 * GetNextConfigConnectRead hands out tasks round-robin under one lock, keeps two threads from
 * calling the same subscriber number at once, and moves each task onto the serial settings of the
 * asking thread's own port.
 */
using BDConfigTepl;
using DeviceWork;
using Logging;
using SerialTepl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ReaderTepl
{
    /// <summary>
    /// Подключение через пул моделемов.
    /// </summary>
    public class ModemPoolConnectRead : RSConnectRead
    {
        // Потоковые переменные
        Dictionary<string, bool> fConnecs = new Dictionary<string, bool>();
        protected override bool fConnect
        {
            // The key is the current thread's name, which NewConfig sets to the port name. If that
            // name was never registered, or the thread has no name, First finds no match and
            // throws InvalidOperationException.
            get { lock (fConnecs) return fConnecs.First(x => x.Key == Thread.CurrentThread.Name).Value; }
            // Writes from an unnamed thread are dropped. A named thread that is not in the pool
            // adds a new entry through the indexer.
            set { lock (fConnecs) if (Thread.CurrentThread.Name != null) fConnecs[Thread.CurrentThread.Name] = value; }
        }

        /// <summary>
        /// Same per-thread scheme as fConnecs: one entry per port name, seeded with false by
        /// NewConfig and reset to false by CloseConnect.
        /// </summary>
        Dictionary<string, bool> fSetConfigs = new Dictionary<string, bool>();
        protected override bool fSetConfig
        {
            get { lock (fSetConfigs) return fSetConfigs.First(x => x.Key == Thread.CurrentThread.Name).Value; }
            set { lock (fSetConfigs) if (Thread.CurrentThread.Name != null) fSetConfigs[Thread.CurrentThread.Name] = value; }
        }

        /// <summary>
        /// Per-port flag, keyed and seeded like the others. CloseConnect does not reset it.
        /// </summary>
        Dictionary<string, bool> breakByGSMConnectErrors = new Dictionary<string, bool>();
        protected override bool breakByGSMConnectError
        {
            get { lock (breakByGSMConnectErrors) return breakByGSMConnectErrors.First(x => x.Key == Thread.CurrentThread.Name).Value; }
            set { lock (breakByGSMConnectErrors) if (Thread.CurrentThread.Name != null) breakByGSMConnectErrors[Thread.CurrentThread.Name] = value; }
        }
        /// <summary>
        /// Public per-port counter behind GSMConnectErrorCount. It starts at 0 for each port in
        /// NewConfig.
        /// </summary>
        public readonly Dictionary<string, int> breakByGSMConnectErrorsCount = new Dictionary<string, int>();
        protected override int GSMConnectErrorCount
        {
            get { lock (breakByGSMConnectErrorsCount) return breakByGSMConnectErrorsCount.First(x => x.Key == Thread.CurrentThread.Name).Value; }
            set { lock (breakByGSMConnectErrorsCount) if (Thread.CurrentThread.Name != null) breakByGSMConnectErrorsCount[Thread.CurrentThread.Name] = value; }
        }


        /// <summary>
        /// Keyed by port name like the other maps, but no property routes to it. This class only
        /// seeds each entry with false.
        /// </summary>
        public readonly Dictionary<string, bool> noATanswers = new Dictionary<string, bool>();

        /// <summary>
        /// Per-port device slot behind Device. It starts as null for every port, so a getter call
        /// before any set returns null rather than throwing.
        /// </summary>
        Dictionary<string, DeviceBase> devicesDic = new Dictionary<string, DeviceBase>();
        protected override DeviceBase Device
        {
            get { lock (devicesDic) return devicesDic.First(x => x.Key == Thread.CurrentThread.Name).Value; }
            set { lock (devicesDic) if (Thread.CurrentThread.Name != null) devicesDic[Thread.CurrentThread.Name] = value; }
        }


        /// <summary>
        /// Serializes GetNextConfigConnectRead across all pool threads, and with it the shared
        /// index and gsmTelNumbers.
        /// </summary>
        object lockRead = new object();
        /// <summary>
        /// Maps a thread (port) name to the subscriber number that thread last took. It is used to
        /// keep two modems from dialling the same number at once.
        /// </summary>
        Dictionary<string, string> gsmTelNumbers = new Dictionary<string, string>();

        /// <summary>
        /// Round-robin cursor into gsmReads, shared by all threads. It is read and advanced only
        /// under lockRead.
        /// </summary>
        int index = 0;
        readonly List<GSMConnectRead> gsmReads = new List<GSMConnectRead>();
        /// <summary>
        /// Each config created by NewConfig, paired with its polling thread.
        /// GetNextConfigConnectRead finds a thread's own port settings here by the thread's name.
        /// </summary>
        readonly Dictionary<GSMConfigConnect, Thread> gsmConfigConnects = new Dictionary<GSMConfigConnect, Thread>();
        Dictionary<string, IConnectorSerial> gsmPool = new Dictionary<string, IConnectorSerial>();

        public ModemPoolConnectRead(DirectReador reader) : base(reader)
        {
        }
        /// <summary>
        /// A pool thread gets its own port. Any other thread, such as one calling Pause or stop,
        /// gets the first port in the pool; with an empty pool First throws.
        /// </summary>
        protected override IConnectorSerial ConnectorSerial =>
            Thread.CurrentThread.Name != null && gsmPool.TryGetValue(Thread.CurrentThread.Name, out var own)
                ? own
                : gsmPool.First(x => true).Value;

        /// <summary>
        /// A polling thread closes its own port; Pause and stop close every port of the pool.
        /// </summary>
        protected override void CloseConnect()
        {
            // A polling thread closes only its own port through the base logic, so it never closes
            // the modems of other threads.
            if (Thread.CurrentThread.Name != null && gsmPool.ContainsKey(Thread.CurrentThread.Name))
            {
                base.CloseConnect();
                return;
            }
            foreach (var port in gsmPool)
            {
                // The config is cleared and both flags are set to false, so fSetConfig and
                // fConnect read false for every port afterwards.
                port.Value.SetConfig(null);
                port.Value.Close();
                lock (fSetConfigs) fSetConfigs[port.Key] = false;
                lock (fConnecs) fConnecs[port.Key] = false;
            }
        }
        /// <summary>
        /// Доавление GSM подключения.
        /// </summary>
        /// <param name="cnRead">Подключение</param>
        public void AddGsmConnectRead(GSMConnectRead cnRead)
        {
            // Tasks from connections added here are drawn round-robin by the pool threads in
            // GetNextConfigConnectRead.
            gsmReads.Add(cnRead);
        }

        /// <summary>
        /// Создегние новой конфигурации общего подключения и запись ее в список.
        /// </summary>
        /// <param name="configInfo">Конфигурация подключения</param>
        /// <param name="connectConf">Конфигурация подключения</param>
        /// <returns>Подключение созданное</returns>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            // Port names must be unique. A repeated name makes gsmPool.Add throw ArgumentException
            // after the config is already in _configs.
            GSMConfigConnect cn = new GSMConfigConnect(configInfo, connectConf);

            _configs.Add(cn);
            var config = cn;
            var portName = config.GsmInfo.PortName.ToString(CultureInfo.InvariantCulture);
            gsmPool.Add(portName, new SerialGSM());
            fSetConfigs.Add(portName, false);
            fConnecs.Add(portName, false);
            breakByGSMConnectErrors.Add(portName, false);
            breakByGSMConnectErrorsCount.Add(portName, 0);
            noATanswers.Add(portName, false);
            devicesDic.Add(portName, null);
            // The thread is only created here; start launches it. Its Name is the key that every
            // per-thread property looks up.
            gsmConfigConnects.Add(config, new Thread(Readed) { Name = portName });

            return cn;
        }

        public override ConfigConnectRead GetNextConfigConnectRead()
        {
            ConfigConnectRead ccr = null;
            string ms = null;
            lock (lockRead)
            {
                string name = Thread.CurrentThread.Name;

                // An unnamed thread, or a pool with no GSM connections, skips everything and gets
                // null.
                if (name != null &&
                    gsmReads.Count > 0)
                {
                    // Wraps the cursor. With 3 connections and index 3, the call reads
                    // gsmReads[0], and the finally block leaves index at 1.
                    if (index > gsmReads.Count - 1)
                        index = 0;
                    try
                    {
                        ccr = gsmReads[index].GetNextConfigConnectRead();
                        // The return still runs the finally block, so an empty connection still
                        // moves the cursor to the next one.
                        if (ccr == null)
                            return null;
                        if (ccr is GSMConfigConnect gsm)
                        {
                            ms = gsm.GsmInfo.Tel_Number;

                            // The number is already claimed by some thread. The task goes ahead
                            // only if that thread is the current one.
                            if (gsmTelNumbers.ContainsValue(ms))
                            {
                                Logger.AddMessage("Поток " + name + ". Номер удаленного абонента занят: " + ms);
                                if (gsmTelNumbers.ContainsKey(name))
                                {
                                    Logger.AddMessage("Поток " + name + ". Текущий: " + gsmTelNumbers[name]);

                                    if (gsmTelNumbers[name] != ms)
                                    {
                                        string subname = "не найден";
                                        foreach (var gsm1 in gsmTelNumbers)
                                        {
                                            if (gsm1.Value == ms)
                                                subname = gsm1.Key;
                                        }

                                        Logger.AddMessage("Поток " + name + ". Ожидаем номер: " + ms + " в потоке " + subname);
                                        return null;
                                    }

                                    Logger.AddMessage("Поток " + name + ". Номер: " + ms + " потока оставлять");
                                }
                                else
                                {
                                    Logger.AddMessage("Поток " + name + ". Ожидаем следующий");
                                    return null;
                                }
                            }


                            // From here on the current thread owns ms. Its previous number, if
                            // any, is replaced.
                            if (gsmTelNumbers.ContainsKey(name))
                            {
                                gsmTelNumbers[name] = ms;
                                Logger.AddMessage("Поток " + name + ". Новый номер абонента: " + ms);
                            }
                            else
                            {
                                gsmTelNumbers.Add(name, ms);
                                Logger.AddMessage("Поток " + name + ". Добавлен номер: " + ms);
                            }
                        }
                        {
                            // Finds this thread's own config by the thread name. If no thread has
                            // that name, First throws, and the catch below logs it.
                            var c = gsmConfigConnects.First(x => x.Value.Name == name).Key;
                            if (c != null && (ccr is GSMConfigConnect gsm1))
                            {
                                var s = gsm1.GsmInfo.Tel_Number;
                                Logger.AddMessage("Поток " + name + ". Настройка потока " + name + " в настройку для следующего подключения " + s);
                                History.Debug(string.Format("Выполняем измення из конфигурации потока [{0}] подключения по телефону [{1}]", name, s));
                                // The task gets a copy of its GSMInfo that keeps the subscriber
                                // number but takes this thread's data bits, parity, speed, stop
                                // bits and port name, so the call goes through this thread's
                                // modem.
                                gsm1.GsmInfo = new GSMInfo(gsm1.GsmInfo)
                                {
                                    Tel_Number = s,
                                    DataBit = c.GsmInfo.DataBit,
                                    Parity = c.GsmInfo.Parity,
                                    Speed = c.GsmInfo.Speed,
                                    StopBit = c.GsmInfo.StopBit,
                                    PortName = c.GsmInfo.PortName
                                };
                            }
                        }

                        return ccr;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddMessage(ex);
                    }
                    finally
                    {
                        index++;
                    }

                    // Reached only after an exception. It returns whatever task was fetched before
                    // the failure, possibly null.
                    return ccr;
                }
            }

            return null;
        }

        public override void CancelAll()
        {
            // Delegates to every registered GSM connection; the pool keeps no task queue of its
            // own.
            foreach (GSMConnectRead gsmConnectRead in gsmReads)
            {
                gsmConnectRead.CancelAll();
            }

            History.Warning("У всех GSM подключений очищенны запросы");
        }

        public override ArrayList GetAllTasks()
        {
            ArrayList allTask = new ArrayList();

            foreach (GSMConnectRead gsmConnectRead in gsmReads)
            {
                allTask.AddRange(gsmConnectRead.GetAllTasks());
            }

            return allTask;
        }

        public override void Pause()
        {
            // CloseConnect runs before the state change. Called from a thread outside the pool, it
            // closes every port.
            CloseConnect();
            State = StateConnectRead.Paused;

            History.Warning("Пулл  GSM подключений переведен в состояние ожидания");
        }

        public override bool start()
        {
            try
            {
                State = StateConnectRead.Starting;

                foreach (var gCr in gsmConfigConnects)
                {
                    // A Thread can be started only once. A second start makes Start throw
                    // ThreadStateException, which the catch turns into a false result.
                    gCr.Value.Start();
                }

                State = StateConnectRead.Started;

                History.Info("Пулл  GSM подключений запущен");

                return true;
            }
            catch (Exception ex)
            {
                History.Error("При запуске пола GSM модемов произошла ошибка " + ex.Message);
                return false;
            }
        }

        public override void stop()
        {
            try
            {
                State = StateConnectRead.Stoping;

                foreach (var gsmConnectRead in gsmConfigConnects)
                {
                    try
                    {
                        // Each thread is aborted in its own try, so one failure does not keep the
                        // other threads running. Queued tasks are cancelled and ports closed only
                        // after all threads have been asked to stop.
                        gsmConnectRead.Value.Abort();
                    }
                    catch (Exception ex)
                    {
                        Logger.AddMessage(ex);
                    }
                }
                CancelAll();
                CloseConnect();


                State = StateConnectRead.Stoped;
                History.Info("Пулл  Общих подключений остановлен");
            }
            catch (Exception ex)
            {
                History.Error("При остановке пулла GSM моделей произошла ошибка " + ex.Message);
                Logger.AddMessage(ex);
            }
        }

        protected override void FillDiagnostics()
        {
        }
    }
}
