/*
 * Runs one UDP receiver per Pulsar server configuration and passes archive-gap read tasks to it.
 * NewConfig registers each configuration and subscribes to its archive-gap event. The first start
 * from the stopped state builds a receiver for every registered configuration and keys it by that
 * configuration object in the controllers table. Later starts, and a resume from pause, restart
 * only the receivers that report themselves stopped. Pause and CloseConnect stop running
 * receivers, and CancelAll clears their task lists before the base cancel. A configuration's tasks
 * reach its own receiver only while that receiver is running.
 */
using BDConfigTepl;
using Logging;
using System;
using System.Collections;
using System.IO.Ports;

namespace ReaderTepl
{
    public class PulsarServerConfigConnect : ConfigConnectRead
    {
        public PulsarServerConfigConnect(object connectinfo, ConnectConfigNode connectConf) : base(connectinfo, connectConf) { }
    }
    public class PulsarServerConnectRead : ConnectRead
    {
        /// <summary>
        /// Maps each configuration object to the UdpReceiver built for it. It is filled only when a
        /// start from the stopped state finds it empty, and this class never removes entries.
        /// </summary>
        private Hashtable controllers = new Hashtable();
        public PulsarServerConnectRead(DirectReador reader) : base(reader) { }
        /// <summary>
        /// The archive-gap event is wired before the configuration is stored, so tasks it raises
        /// later are routed to the receiver keyed by this same configuration.
        /// </summary>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            PulsarServerConfigConnect config = new PulsarServerConfigConnect(configInfo, connectConf);
            config.OnAddReadArhLacking += Config_OnAddReadArhLacking;
            _configs.Add(config);
            return config;
        }
        public override void Readed() { }
        public override bool start()
        {
            SerialTepl.PulsarServerInfo info;
            bool ok = false;
            UdpReceiver controller, controller2;
            // Only the stopped and paused states do anything; from any other state the method
            // returns false without touching the receivers.
            if (State == StateConnectRead.Stoped)
            {
                State = StateConnectRead.Starting;
                // A non-empty table means receivers were built by an earlier start, so they are
                // restarted instead of being created again.
                if (controllers.Count > 0)
                {
                    foreach (DictionaryEntry de in controllers)
                    {
                        try
                        {
                            controller = (UdpReceiver)de.Value;
                            if (controller != null)
                            {
                                try
                                {
                                    // Receivers that already run are left alone, so a repeated
                                    // start does not start a receiver twice.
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
                            // NetConfigInfo must hold a PulsarServerInfo. A failed cast is logged,
                            // that configuration gets no receiver, and the loop goes on with the
                            // rest.
                            info = (SerialTepl.PulsarServerInfo)conf.NetConfigInfo;
                            UdpReceiver pc = new UdpReceiver(info);
                            // The receiver is stored before Start is tried, so one that fails to
                            // start stays in the table and gets another Start on a later start if
                            // it reports itself stopped.
                            controllers.Add(conf, pc);
                            Logger.AddMessage("Запуск Pulsar сервера на порту: " + info.Port.ToString());
                            if (pc.Start())
                            {
                                Logger.AddMessage("Pulsar сервер запущен на порту: " + info.Port.ToString());
                            }
                            else
                            {
                                Logger.AddMessage("Pulsar сервер не запустился на порту: " + info.Port.ToString());
                            }
                        }
                        catch (Exception ex) { Logger.AddMessage(ex); }
                    }
                }
                // Receiver failures are only logged; the result and the Started state depend on
                // the base start alone.
                ok = base.start();
                if (ok)
                    State = StateConnectRead.Started;
            }
            else if(State == StateConnectRead.Paused)
            {
                // Resuming from pause restarts stopped receivers and sets Started directly,
                // without calling the base start.
                State = StateConnectRead.Starting;
                foreach (DictionaryEntry de in controllers)
                {
                    try
                    {
                        controller2 = (UdpReceiver)de.Value;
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
            // Pause also applies while a start is still in progress.
            if (State == StateConnectRead.Started ||
                State == StateConnectRead.Starting)
            {
                CloseConnect();
                State = StateConnectRead.Paused;
            }
        }
        protected override void CloseConnect()
        {
            // Each receiver is stopped inside its own try, so an exception from one is logged and
            // the others are still stopped.
            foreach (DictionaryEntry de in controllers)
            {
                try
                {
                    UdpReceiver controller = (UdpReceiver)de.Value;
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
                    UdpReceiver controller = (UdpReceiver)de.Value;
                    if (controller != null)
                    {
                        try
                        {
                            // Pending tasks are dropped from every receiver before the base class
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
        private void Config_OnAddReadArhLacking(object sender, EventArgs e)
        {
            int i;
            // Tasks and Cancels are read with the same index, so Cancels must be at least as long
            // as Tasks.
            ConfigConnectRead.EventArgAddTask task = (ConfigConnectRead.EventArgAddTask)e;
            for (i = 0; i < task.Tasks.Length; i++)
            {
                UdpReceiver controller2;
                ICancelEx ic;
                PulsarServerConfigConnect config;
                ConfigConnectRead.TaskBase task2 = task.Tasks[i];
                ic = task.Cancels[i];
                if (ic != null)
                    ic.AddCancelHandler(Cancel_Handler);
                config = (PulsarServerConfigConnect)sender;
                if (config != null)
                {
                    // The sender configuration is the table key, so a configuration with no
                    // receiver yet yields null and its tasks are skipped.
                    controller2 = (UdpReceiver)controllers[config];
                    if (controller2 != null)
                        if (!controller2.IsStopped())
                        {
                            // Tasks are forwarded only while the receiver runs; the task is cast
                            // with as to TaskArhLacking before AddTask.
                            ConfigConnectRead.TaskArhLacking ta = task2 as ConfigConnectRead.TaskArhLacking;
                            controller2.AddTask(ta);
                        }
                }
            }
        }
        /// <summary>
        /// Only detaches itself from the cancelled object, so it runs once per cancel registration.
        /// </summary>
        private void Cancel_Handler(object sender, EventArgs e)
        {
            ICancelEx ic = sender as ICancelEx;
            if (ic != null)
                ic.RemoveCancelHandler(Cancel_Handler);
        }
    }
}
