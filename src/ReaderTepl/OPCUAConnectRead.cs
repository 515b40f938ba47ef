/*
 * Polls archive data from OPC UA servers, with one client per configuration, on a loop that wakes
 * every second. start creates the clients from each configuration's connection info the first time
 * (later it reconnects the existing ones) and then calls the base start. The Readed loop walks the
 * config-to-client table and, for each client on each pass, serves one regular archive task and
 * all lacking-archive tasks. Pause and resume only switch State, which Readed checks on every
 * pass; CloseConnect disconnects the clients but keeps them in the table for the next start. The
 * task event handlers attach a self-removing end handler to each new task, and FillDiagnostics
 * reports each client's settings with the password masked.
 */
using BDConfigTepl;
using DeviceWork;
using Logging;
using ReaderTepl.Diagnostics;
using SerialTepl;
using System;
using System.Collections;
using System.Threading;
using TeplClientOPC_UA;

namespace ReaderTepl
{
    /// <summary>
    /// Adds no members of its own. It is the config type that NewConfig creates and that
    /// FillDiagnostics casts table keys back to.
    /// </summary>
    public class OPCUAConfigConnect : ConfigConnectRead
    {
        public OPCUAConfigConnect(object connectinfo, ConnectConfigNode connectConf) : base(connectinfo, connectConf)
        {
        }
    }

    public class OPCUAConnectRead : ConnectRead
    {

        /// <summary>
        /// Maps each ConfigConnectRead to its OPCUAClient. Entries are added only in start, and
        /// CloseConnect disconnects clients without removing them.
        /// </summary>
        private readonly Hashtable OPCUAClients = new Hashtable();

        public OPCUAConnectRead(DirectReador reader) : base(reader)
        {
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            var con = new OPCUAConfigConnect(configInfo, connectConf
            );

            // All four task events attach the same end handler to new tasks; see
            // ConEventOnEndTask.
            con.OnAddReadArh += ConOnOnAddReadArh;
            con.OnAddReadArhLacking +=  ConOnOnAddReadArhLacking;
            con.OnAddReadCurrent += ConOnOnAddReadCurrent;
            con.OnAddWrite += ConOnOnAddWrite;
            _configs.Add(con);


            return con;
        }


        public override bool start()
        {
            bool rs = false;
            // Only a stopped reader goes through client setup and base.start; a paused one just
            // switches back to Started.
            if (State == StateConnectRead.Stoped)
            {
                State = StateConnectRead.Starting;
                // Clients are created only while the table is empty. Once it holds any entry,
                // later starts just reconnect those entries, and configs added after that get no
                // client here.
                if (OPCUAClients.Count > 0)
                {
                    foreach (DictionaryEntry cl in OPCUAClients)
                    {
                        try
                        {
                            OPCUAClient OPCUAClient = (OPCUAClient)cl.Value;
                            if (OPCUAClient != null)
                            {
                                try
                                {
                                    // A client that is already connected is left as it is; a
                                    // failed reconnect is logged and the remaining clients are
                                    // still tried.
                                    if (!OPCUAClient.Connected)
                                        OPCUAClient.Connect();
                                }
                                catch (Exception ex)
                                {
                                    Logger.AddMessage(ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.AddMessage(ex);
                        }
                    }
                }
                else
                {
                    foreach (ConfigConnectRead config in _configs)
                    {
                        try
                        {
                            // A config whose NetConfigInfo is not an OPCUAInfo throws here and is
                            // logged. It gets no table entry, so Readed never polls it.
                            var orionInfo = (OPCUAInfo)config.NetConfigInfo;
                            // открытие соединения
                            OPCUAClient OPCUAClient = new OPCUAClient(orionInfo.URL,orionInfo.Username,orionInfo.Password);

                            // The client is stored before Connect, so a server that refuses the
                            // first connection keeps its entry and is retried by the next start
                            // from Stoped.
                            OPCUAClients.Add(config, OPCUAClient);

                            Logger.AddMessage(" Открытие соединения " + orionInfo.URL);
                            if (OPCUAClient.Connect())
                                Logger.AddMessage(" OPCUA соединение открыто " + orionInfo.URL);
                            else
                                Logger.AddMessage(" OPCUA соединение не открыто " + orionInfo.URL);
                        }
                        catch (Exception ex)
                        {
                            Logger.AddMessage(ex);
                        }
                    }
                }

                // State becomes Started only if the base start succeeds; otherwise it stays at
                // Starting.
                rs = base.start();
                if (rs)
                    State = StateConnectRead.Started;
            }
            else if (State == StateConnectRead.Paused)
            {
                // Resuming from Paused leaves rs false, so the method returns false on this path
                // as well.
                State = StateConnectRead.Starting;
                State = StateConnectRead.Started;
            }
            return rs;
        }



        public override void Pause()
        {
            // Only a started connection is paused, so a stopped one still takes the full start
            // path that creates clients and calls base.start.
            if (State == StateConnectRead.Started)
                State = StateConnectRead.Paused;
        }

        protected override void CloseConnect()
        {
            // Every failure is caught per client, so one broken client does not keep the others
            // connected.
            foreach (DictionaryEntry cl in OPCUAClients)
            {
                try
                {
                    OPCUAClient OPCUAClient = (OPCUAClient)cl.Value;
                    if (OPCUAClient != null)
                    {
                        try
                        {
                            if (OPCUAClient.Connected)
                                OPCUAClient.Disconnect();
                        }
                        catch (Exception ex)
                        {
                            Logger.AddMessage(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }

            }
        }

        public override void Readed()
        {

            // Runs until the thread is aborted. Each pass handles all clients and then sleeps one
            // second, whether or not the state is Started.
            while (true)
            {
                try
                {
                    // While Paused or Stoped nothing is read, but connections stay open and the
                    // loop keeps polling the state.
                    if (StateConnectRead.Started == State)
                    {
                        foreach (DictionaryEntry cl in OPCUAClients)
                        {
                            try
                            {
                                var OPCUAClient = (OPCUAClient)cl.Value;
                                var con = (ConfigConnectRead)cl.Key;
                                if (OPCUAClient != null && con != null)
                                {
                                    // A disconnected client is skipped for this pass. Its tasks
                                    // stay queued, and nothing here reconnects it.
                                    if (OPCUAClient.Connected)
                                    {
                                        if (con.CountReadArh > 0)
                                        {
                                            // Resetting the cursor before GetNextArh means each
                                            // pass takes one task from the head of the queue, not
                                            // the next one after the last pass.
                                            con.ResetArhCursor();
                                            // получаем следующее задание чтение архива
                                            var execute = con.GetNextArh();
                                            if (execute != null)
                                            {
                                                try
                                                {
                                                    ParametrValue paramValue;
                                                    // Executing stays true for the whole read and is
                                                    // cleared in finally even if ReadArhiv or SendDat
                                                    // throws.
                                                    execute.Executing = true;

                                                    if (OPCUAClient.Connected)
                                                    {
                                                        var info = con.GetReadInfo(execute.Point.idPoint);

                                                        // The task's own start and end dates and archive
                                                        // type are passed unchanged. Only lacking-archive
                                                        // tasks adjust their range below.
                                                        var values = OPCUAClient.ReadArhiv(info.ParametrRead,  execute.DateStart,
                                                            execute.DateEnd, execute.ArchiveType);

                                                        // A null result is sent as a single value with no
                                                        // data, the current time and quality 24, and
                                                        // LastErrorDate is set. The task is not cancelled,
                                                        // so it stays queued for a later pass.
                                                        if (values == null)
                                                        {

                                                            paramValue = new ParametrValue();
                                                            paramValue.Time = DateTime.Now;
                                                            paramValue.Value = null;
                                                            paramValue.Qualit = 24;

                                                            execute.LastErrorDate = DateTime.Now;

                                                            execute.SendDat(paramValue);

                                                        }

                                                        else
                                                        {
                                                            // отправка принятых данных 
                                                            execute.SendDat((ParametrValue[])((ArrayList)values).ToArray(typeof(ParametrValue)));
                                                            // Only a successful read cancels the task, which
                                                            // ends it; a failed one remains queued.
                                                            execute.Cancel();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Same empty value with quality 24 as a failed read,
                                                        // sent when the client dropped between the outer
                                                        // check and the read.
                                                        paramValue = new ParametrValue();
                                                        paramValue.Time = DateTime.Now;
                                                        paramValue.Value = null;
                                                        paramValue.Qualit = 24;
                                                        execute.SendDat(paramValue);
                                                    }
                                                }
                                                finally
                                                {
                                                    execute.Executing = false;
                                                }
                                            }

                                        }

                                        if (con.CountReadArhLacking > 0)
                                        {
                                            // Unlike the regular queue, every lacking-archive task
                                            // is visited on each pass: the loop keeps calling
                                            // GetNextArhLacking until it returns null.
                                            con.ResetArhLackingCursor();
                                            // получаем следующее задание чтение архива
                                           var execute = con.GetNextArhLacking();
                                            if (execute != null)
                                            {
                                                while (execute != null)
                                                {
                                                    execute.Executing = true;
                                                    try
                                                    {
                                                        // The reference point now lies three hours before
                                                        // DateTime.Now. It is both the upper limit of every
                                                        // read and the base for the "enough time has passed"
                                                        // checks below.
                                                        var now = DateTime.Now.AddHours(-3);
                                                        // A task whose start is not before now is skipped on
                                                        // this pass: withArchiv stays false and no switch
                                                        // case runs.
                                                        var withArchiv = execute.DateStart < now;

                                                        // Reading resumes one second after the last
                                                        // successful point, unless that point is older than
                                                        // the task's own start.
                                                        var dStart = (execute.LastSuccessDate < execute.DateStart) ? execute.DateStart : execute.LastSuccessDate.AddSeconds(1);
                                                        var dEnd = now;

                                                        if (withArchiv)
                                                        {
                                                            switch (execute.ArchiveType)
                                                            {
                                                                // Base archives need no whole period to pass and are
                                                                // always read once DateStart is before now.
                                                                case ST_ArhivData.SH_BASE:
                                                                    withArchiv = true;
                                                                    break;
                                                                case ST_ArhivData.SH_HOUR:

                                                                    // Both ends are cut to the whole hour. For example,
                                                                    // now 10:40 and last success 09:15:00 give dStart
                                                                    // 09:00; 1.67 hours is more than 1.003, so the range
                                                                    // is read. A last success of 10:05 gives 10:00 and
                                                                    // 0.67 hours, so the task waits.
                                                                    dStart = new DateTime(dStart.Year, dStart.Month, dStart.Day, dStart.Hour, 0, 0, 0);
                                                                    dEnd = new DateTime(dEnd.Year, dEnd.Month, dEnd.Day, dEnd.Hour, 0, 0, 0);

                                                                    var hr = new TimeSpan(now.Ticks - dStart.Ticks);
                                                                    withArchiv = (hr.TotalHours > 1.003);
                                                                    break;
                                                                case ST_ArhivData.SH_DAY:
                                                                    // dStart.Hour is never negative, so the test only
                                                                    // checks the hour against 12. Hours 0 to 12 round
                                                                    // down to that day's midnight, and hours 13 to 23
                                                                    // round up to the next midnight.
                                                                    if (dStart.Hour >= 0 && dStart.Hour <= 12)
                                                                    {
                                                                        dStart = new DateTime(dStart.Year, dStart.Month, dStart.Day);
                                                                    }
                                                                    else
                                                                    {
                                                                        dStart = new DateTime(dStart.Year, dStart.Month, dStart.Day);
                                                                        dStart = dStart.AddDays(1);

                                                                    }
                                                                    dEnd = new DateTime(dEnd.Year, dEnd.Month, dEnd.Day);

                                                                    var dy = new TimeSpan(now.Ticks - dStart.Ticks);
                                                                    // For example, a resume point of 14:00 becomes
                                                                    // midnight of the next day. If now is 01:00 the day
                                                                    // after that, 1.04 days have passed, which is more
                                                                    // than 1.0001, so the read goes ahead.
                                                                    withArchiv = (dy.TotalDays > 1.0001);
                                                                    break;
                                                                case ST_ArhivData.SH_MONTH:
                                                                    dStart = new DateTime(dStart.Year, dStart.Month, 1);
                                                                    dEnd = new DateTime(dEnd.Year, dEnd.Month, 1);

                                                                    var m = new TimeSpan(now.Ticks - dStart.Ticks);
                                                                    // Reads only when the resume month is earlier than
                                                                    // now's month, by year or by month; for example,
                                                                    // March against April, or December against the next
                                                                    // January. The 10-second check is measured from the
                                                                    // truncated start.
                                                                    withArchiv = ((dStart.Year < dEnd.Year || dStart.Month < dEnd.Month) && m.TotalSeconds > 10);
                                                                    break;
                                                                case ST_ArhivData.SH_30_MIN:
                                                                    dStart = new DateTime(dStart.Year, dStart.Month, dStart.Day, dStart.Hour, dStart.Minute, 0, 0);
                                                                    // Here dStart is cut to the minute but dEnd keeps
                                                                    // its seconds, so the gap must exceed 30.2 minutes;
                                                                    // 30 minutes 30 seconds passes, 30 minutes 6 seconds
                                                                    // does not.
                                                                    dEnd = new DateTime(dEnd.Year, dEnd.Month, dEnd.Day, dEnd.Hour, dEnd.Minute, dEnd.Second, 0);

                                                                    var m30 = new TimeSpan(dEnd.Ticks - dStart.Ticks);
                                                                    withArchiv = (m30.TotalMinutes > 30.2);

                                                                    break;
                                                                case ST_ArhivData.SH_1_MIN:
                                                                    // Both ends keep whole seconds, and the read goes
                                                                    // ahead only after more than one full minute.
                                                                    dStart = new DateTime(dStart.Year, dStart.Month, dStart.Day, dStart.Hour, dStart.Minute, dStart.Second, 0);
                                                                    dEnd = new DateTime(dEnd.Year, dEnd.Month, dEnd.Day, dEnd.Hour, dEnd.Minute, dEnd.Second, 0);

                                                                    var m1 = new TimeSpan(dEnd.Ticks - dStart.Ticks);
                                                                    withArchiv = (m1.TotalMinutes > 1);
                                                                    break;
                                                                default:
                                                                    // Any other archive type is never read by this loop.
                                                                    withArchiv = false;
                                                                    break;
                                                            }

                                                        }


                                                        if (withArchiv)
                                                        {
                                                            if (OPCUAClient.Connected)
                                                            {
                                                                var info = con.GetReadInfo(execute.Point.idPoint);

                                                                // dStart is recomputed here, so the truncation above
                                                                // only decides whether to read. The request starts
                                                                // at the untruncated resume point and ends at the
                                                                // truncated dEnd.
                                                                dStart = (execute.LastSuccessDate < execute.DateStart) ? execute.DateStart : execute.LastSuccessDate.AddSeconds(1);

                                                                var values = OPCUAClient.ReadArhiv(info.ParametrRead, dStart, dEnd, execute.ArchiveType);

                                                                if (values == null)
                                                                {

                                                                    var paramValue = new ParametrValue();
                                                                    paramValue.Time = DateTime.Now;
                                                                    paramValue.Value = null;
                                                                    paramValue.Qualit = 24;
                                                                    execute.LastErrorDate = DateTime.Now;
                                                                    execute.SendDat(paramValue);

                                                                    // A null result marks the task in the config's error
                                                                    // list; the next success clears that mark. Lacking
                                                                    // tasks are not cancelled either way.
                                                                    con.AddErrorTask(execute);
                                                                    Logger.AddMessage("ОРС " + GetHashCode() + " ошибка чтения архива для " + execute.Info.prp_id + " архив " + execute.ArchiveType );
                                                                }
                                                                else
                                                                {
                                                                    // отправка принятых данных 
                                                                    execute.SendDat((ParametrValue[])((ArrayList)values).ToArray(typeof(ParametrValue)));

                                                                    con.ClearErrorTask(execute);
                                                                    Logger.AddMessage("ОРС " + GetHashCode() + " чтение архива для " + execute.Info.prp_id + " архив " + execute.ArchiveType);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                var paramValue = new ParametrValue();
                                                                paramValue.Time = DateTime.Now;
                                                                paramValue.Value = null;
                                                                paramValue.Qualit = 24;
                                                                execute.SendDat(paramValue);
                                                                Logger.AddMessage("ОРС " + GetHashCode() + " нет связи");
                                                                // Once the client drops, this client's remaining
                                                                // lacking tasks are left for a later pass instead of
                                                                // each getting an error value.
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        execute.Executing = false;
                                                    }

                                                    // Taking the next task even after a skipped or
                                                    // failed one lets one pass walk the whole lacking
                                                    // queue.
                                                    execute = con.GetNextArhLacking();
                                                }
                                            }
                                            else
                                                Logger.AddMessage("ОРС " + GetHashCode() + " нет заданий для выполнения");
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure for one client is logged here, so the remaining
                                // clients are still polled on the same pass.
                                Logger.AddMessage(ex);
                            }

                        }


                        // перерыв сеанса опроса
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (ThreadAbortException)
                {
                    // Leaving the loop on abort is the only way Readed ends; any other exception
                    // is logged and the loop goes on.
                    break;
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
        }

        public override void CancelAll()
        {
            try
            {
                // Cancellation is left to each client; the configs' task queues are not touched
                // here. A failing client is logged, and the rest are still asked.
                foreach (OPCUAClient OPCUAClient in OPCUAClients.Values)
                {
                    if (OPCUAClient != null)
                    {
                        try
                        {
                            OPCUAClient.CanсelAllTasks();
                        }
                        catch (Exception ex)
                        {
                            Logger.AddMessage(ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
            }
        }



        private void ConOnOnAddReadCurrent(object sender, EventArgs e)
        {
            var arg = (ConfigConnectRead.EventArgAddTask)e;
            // Cancels is read with the same index as Tasks, so it must be at least as long as
            // Tasks. Tasks without a cancel object get no handler.
            for (var index = 0; index < arg.Tasks.Length; index++)
            {
                var cancel = arg.Cancels[index];
                if (cancel != null)
                {
                    // The end handler removes itself when it runs; see ConEventOnEndTask.
                    cancel.AddCancelHandler(ConEventOnEndTask);
                }
            }

        }

        private void ConOnOnAddWrite(object sender, EventArgs e)
        {
            var arg = (ConfigConnectRead.EventArgAddTask)e;
            for (var index = 0; index < arg.Tasks.Length; index++)
            {
                // Same attachment as for current reads; written tasks get the same self-removing
                // end handler.
                var cancel = arg.Cancels[index];
                if (cancel != null)
                {
                    cancel.AddCancelHandler(ConEventOnEndTask);
                }
            }

        }

        private void ConOnOnAddReadArh(object sender, EventArgs e)
        {
            var arg = (ConfigConnectRead.EventArgAddTask)e;
            for (var index = 0; index < arg.Tasks.Length; index++)
            {
                // Same attachment as for current reads, for regular archive tasks.
                var cancel = arg.Cancels[index];
                if (cancel != null)
                {
                    cancel.AddCancelHandler(ConEventOnEndTask);
                }
            }
        }

        private void ConOnOnAddReadArhLacking(object sender, EventArgs e)
        {
            var arg = (ConfigConnectRead.EventArgAddTask)e;
            for (var index = 0; index < arg.Tasks.Length; index++)
            {
                // Same attachment as for current reads, for lacking-archive tasks.
                var cancel = arg.Cancels[index];
                if (cancel != null)
                {
                    cancel.AddCancelHandler(ConEventOnEndTask);
                }
            }
        }


        private void ConEventOnEndTask(object sender, EventArgs e)
        {
            // Detaching here drops the task's reference to this handler once the task ends. A
            // sender that is not an ICancelEx is ignored.
            if (sender is ICancelEx task)
                task.RemoveCancelHandler(ConEventOnEndTask);
        }

        protected override void FillDiagnostics()
        {
            foreach (DictionaryEntry cl in OPCUAClients)
            {

                try
                {

                    // Both casts throw if a key is not an OPCUAConfigConnect or its info is not an
                    // OPCUAInfo; the catch logs it and the next client is still reported.
                    var con = (OPCUAInfo)((OPCUAConfigConnect)cl.Key).NetConfigInfo;
                    var OPCUAClient = (OPCUAClient)cl.Value;

                    if (OPCUAClient != null && con != null)
                    {
                        diagnosticMessages.Add(new DiagnosticMessage("Настройки OPCUA: URL", con.URL));
                        // State is the reader's shared state, so every client's block shows the
                        // same value.
                        diagnosticMessages.Add(new DiagnosticMessage("Состояние", State));
                        diagnosticMessages.Add(new DiagnosticMessage("Username", con.Username));
                        // The password text never reaches the diagnostics: an empty or null one
                        // shows as empty, and any other as eight asterisks.
                        diagnosticMessages.Add(new DiagnosticMessage("Password", string.IsNullOrEmpty(con.Password) ? string.Empty : "********"));
                        // The empty message separates one client's block from the next.
                        diagnosticMessages.Add(new DiagnosticMessage());
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }

            }


        }

     

    }
}
