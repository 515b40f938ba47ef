/*
 * Runs one TCP device listener per Pulsar-M server configuration and passes current-period read
 * tasks to it. NewConfig registers a configuration and subscribes to its current-read event. The
 * first start from the stopped state creates a listener for every registered configuration and
 * keys it by that configuration object in the controllers table. Later starts, and a resume from
 * pause, restart only the listeners that report themselves stopped. Pause stops running listeners
 * through CloseConnect, and CancelAll empties their task lists before the base cancel. Tasks are
 * handed to a listener whatever its running state, and cancelling a task asks every listener to
 * remove it.
 */
using BDConfigTepl;
using Logging;
using System;
using System.Collections;
using System.IO.Ports;


namespace ReaderTepl
{
    public class PulsarTCPServerNSConfigConnect : ConfigConnectRead
    {
        public PulsarTCPServerNSConfigConnect(object connectinfo, ConnectConfigNode connectConf) : base(connectinfo, connectConf) { }
    }
    public class PulsarTCPServerNSConnectRead : ConnectRead
    {
        /// <summary>
        /// Maps each configuration object to its TcpDeviceListener. It is filled only when a start
        /// from the stopped state finds it empty, and entries are never removed here.
        /// </summary>
        private Hashtable controllers = new Hashtable();
        public PulsarTCPServerNSConnectRead(DirectReador reader) : base(reader) { }
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            PulsarTCPServerNSConfigConnect config = new PulsarTCPServerNSConfigConnect(configInfo, connectConf);
            // Subscribing before the configuration is stored means its current-read tasks are
            // routed by the same object that later keys the listener.
            config.OnAddReadCurrent += Config_OnAddReadCurrent;
            _configs.Add(config);
            return config;
        }
        public override void Readed() { }
        public override bool start()
        {
            SerialTepl.PulsarTCPServerNSInfo info;
            bool ok = false;
            TcpDeviceListener controller, controller2;
            // Only the stopped and paused states act; from any other state false is returned and
            // the listeners are untouched.
            if (State == StateConnectRead.Stoped)
            {
                State = StateConnectRead.Starting;
                // Listeners built by an earlier start are reused and restarted rather than created
                // again.
                if (controllers.Count > 0)
                {
                    foreach (DictionaryEntry de in controllers)
                    {
                        try
                        {
                            controller = (TcpDeviceListener)de.Value;
                            if (controller != null)
                            {
                                try
                                {
                                    // A running listener is not started a second time.
                                    if (controller.IsStopped())
                                        controller.Start();
                                }
                                catch (Exception ex) { Logger.AddMessage(ex); }
                            }
                        }
                        catch (Exception ex) { Logger.AddMessage(ex); }
                    }
                }
                else
                {
                    foreach (ConfigConnectRead conf in _configs)
                    {
                        try
                        {
                            // NetConfigInfo must hold a PulsarTCPServerNSInfo; a failed cast is
                            // logged and that configuration gets no listener, while the loop goes
                            // on with the rest.
                            info = (SerialTepl.PulsarTCPServerNSInfo)conf.NetConfigInfo;
                            TcpDeviceListener pc = new TcpDeviceListener(info);
                            // The listener enters the table before Start is tried, so one that
                            // fails to start is kept and gets another Start on a later start if it
                            // reports itself stopped.
                            controllers.Add(conf, pc);
                            Logger.AddMessage("Запуск Pulsar-M сервера на порту: " + info.Port.ToString());
                            if (pc.Start())
                            {
                                Logger.AddMessage("Pulsar-M сервер запущен на порту: " + info.Port.ToString());
                            }
                            else
                            {
                                Logger.AddMessage("Pulsar-M сервер не запустился на порту: " + info.Port.ToString());
                            }
                        }
                        catch (Exception ex) { Logger.AddMessage(ex); }
                    }
                }
                // Listener failures are only logged; the result and the Started state come from
                // the base start alone.
                ok = base.start();
                if (ok)
                    State = StateConnectRead.Started;
            }
            else if (State == StateConnectRead.Paused)
            {
                // Resuming from pause restarts stopped listeners and sets Started without calling
                // the base start.
                State = StateConnectRead.Starting;
                foreach (DictionaryEntry de in controllers)
                {
                    try
                    {
                        controller2 = (TcpDeviceListener)de.Value;
                        if (controller2 != null)
                        {
                            try
                            {
                                if (controller2.IsStopped())
                                    controller2.Start();
                            }
                            catch (Exception ex) { Logger.AddMessage(ex); }
                        }
                    }
                    catch (Exception ex) { Logger.AddMessage(ex); }
                }
                State = StateConnectRead.Started;
            }
            return ok;
        }
        public override void Pause()
        {
            // A start still in progress can be paused too.
            if (State == StateConnectRead.Started ||
                State == StateConnectRead.Starting)
            {
                CloseConnect();
                State = StateConnectRead.Paused;
            }
        }
        protected override void CloseConnect()
        {
            // Each listener is stopped inside its own try, so one that throws does not keep the
            // others running.
            foreach (DictionaryEntry de in controllers)
            {
                try
                {
                    TcpDeviceListener controller = (TcpDeviceListener)de.Value;
                    if (controller != null)
                    {
                        try
                        {
                            if (!controller.IsStopped())
                                controller.Stop();
                        }
                        catch (Exception ex) { Logger.AddMessage(ex); }
                    }
                }
                catch (Exception ex) { Logger.AddMessage(ex); }
            }
        }
        public override void CancelAll()
        {
            foreach (DictionaryEntry de in controllers)
            {
                try
                {
                    TcpDeviceListener controller = (TcpDeviceListener)de.Value;
                    if (controller != null)
                    {
                        try
                        {
                            // Queued tasks are dropped from every listener before the base class
                            // cancels its own work.
                            controller.ClearTasks();
                        }
                        catch (Exception ex) { Logger.AddMessage(ex); }
                    }
                }
                catch (Exception ex) { Logger.AddMessage(ex); }
            }
            base.CancelAll();
        }
        private void Config_OnAddReadCurrent(object sender, EventArgs e)
        {
            int i;
            // Tasks and Cancels are indexed together, so Cancels must be at least as long as
            // Tasks.
            ConfigConnectRead.EventArgAddTask task = (ConfigConnectRead.EventArgAddTask)e;
            for (i = 0; i < task.Tasks.Length; i++)
            {
                ICancelEx ic;
                TcpDeviceListener controller2;
                PulsarTCPServerNSConfigConnect config;
                ConfigConnectRead.TaskBase task2 = task.Tasks[i];
                ic = task.Cancels[i];
                // The cancel handler is attached even if the task is never handed to a listener
                // below.
                if(ic != null)
                    ic.AddCancelHandler(Cancel_Handler);
                config = (PulsarTCPServerNSConfigConnect)sender;
                if (config != null)
                {
                    // The sender configuration is the table key; before the first start there is
                    // no listener and the task is skipped.
                    controller2 = (TcpDeviceListener)controllers[config];
                    if (controller2 != null)
                    {
                                // No running check is made here, so tasks reach a listener even
                                // while it is stopped or paused.
                                ConfigConnectRead.TaskCurrentPeriod ta = task2 as ConfigConnectRead.TaskCurrentPeriod;
                                controller2.AddTask(ta);
                    }
                }
            }
        }
        /// <summary>
        /// Detaches itself first so it runs once per registration, then removes the cancelled task
        /// from the listeners.
        /// </summary>
        private void Cancel_Handler(object sender, EventArgs e)
        {
            ConfigConnectRead.TaskBase tb;
            ICancelEx ic = sender as ICancelEx;
            if (ic != null)
                ic.RemoveCancelHandler(Cancel_Handler);
            // The sender is treated as the task to remove: RemoveTask gets it as a TaskBase, or
            // null when the sender is not one.
            tb = sender as ConfigConnectRead.TaskBase;
            try
            {
                // Every listener is asked to remove the task, because the handler does not know
                // which configuration queued it; a failure on one is logged and the rest are still
                // tried.
                foreach (DictionaryEntry de in controllers)
                {
                    try
                    {
                        TcpDeviceListener controller = de.Value as TcpDeviceListener;
                        if (controller != null)
                        {
                            controller.RemoveTask(tb);
                        }
                    }
                    catch (Exception ex) { Logger.AddMessage(ex); }
                }
            }
            catch (Exception ex) { Logger.AddMessage(ex); }
        }
    }
}
