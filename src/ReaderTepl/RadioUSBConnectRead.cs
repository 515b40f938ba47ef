/*
 * Polls radio devices through a USB serial modem. Each pass of Readed picks the next due config,
 * applies its connection and, after a wake-up, answers the modem. It then reads the modem output,
 * cuts the payload between an RX or TX header and its end marker, and parses it with a model-196
 * device parser. Each archive list in the parsed packet is matched to a lacking-archive task by
 * device type, numeric address, parameter and archive type, and its values are handed to that
 * task. The reader object locks the task list, and endReedDevs is shared with FillDiagnostics
 * under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using BDConfigTepl;
using DeviceWork;
using Logging;
using ReaderTepl.Diagnostics;
using SerialTepl;

namespace ReaderTepl
{
    public sealed class RadioUSBConnectRead : RadioWakeableConnectRead
    {
        /// <summary>
        /// Sent back to the modem once after a wake-up; FindEndReed returns 0 at once for a command
        /// with this same text.
        /// </summary>
        private static readonly byte[] answerWakeUp = Encoding.ASCII.GetBytes("WAKE_ON_RADIO_OK\r\n");

        /// <summary>
        /// Empty payload passed to SendArray on every poll; the bytes that call returns are the
        /// modem output parsed in Readed.
        /// </summary>
        private static readonly byte[] arrayAnswerRead = new byte[0];

        /// <summary>
        /// Used here only for ParsePacket; it is initialised with a null serial connector.
        /// </summary>
        private readonly DeviceBase DevUsoWriteRead;

        /// <summary>
        /// Incremented before each parse and decremented only after the packet passes the address,
        /// parse-error and archive-list checks, so it grows only with answers rejected or throwing
        /// before that point.
        /// </summary>
        private int devReadCount;

        /// <summary>
        /// Last answer time per device, written in Readed and read in FillDiagnostics, both under a
        /// lock on this dictionary.
        /// </summary>
        private Dictionary<DeviceNode, DateTime> endReedDevs;

        /// <summary>
        /// Reset when Readed starts; FillDiagnostics reports it and the time elapsed since.
        /// </summary>
        private DateTime timeStart;

        /// <summary>
        /// The serial port gets FindEndReed as its end-of-answer test plus send and receive hooks;
        /// connection settings are applied later through TryConnectConfig in Readed.
        /// </summary>
        public RadioUSBConnectRead(DirectReador reader) : base(reader)
        {
            this.DevUsoWriteRead = DeviceTools.DeviceInitializer.Init(196, (IConnectorSerial)null);
            this.DevUsoWriteRead.Model = 196;
            this.timeStart = DateTime.Now;
            this.endReedDevs = new Dictionary<DeviceNode, DateTime>();
            this.ConnectorSerial = new SerialPort();
            this.ConnectorSerial.FindE = new FindEnd(FindEndReed);
            this.ConnectorSerial.InfoGetBytes = OnGetBytesPort;
            this.ConnectorSerial.InfoSendBytes = OnSendBytesPort;
        }

        /// <summary>
        /// Every config created here joins _configs, the list Readed draws from through
        /// GetNextConfigConnectRead.
        /// </summary>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            var newConn = new RadioUSBConfigConnect(configInfo, connectConf);
            _configs.Add(newConn);
            return newConn;
        }

        /// <summary>
        /// Linear search under the reader lock that returns the first match or null. Each task's
        /// NumbeDev is parsed once and cached in Tag, with int.MinValue for text that is not an
        /// integer, so later calls compare integers only.
        /// </summary>
        private ConfigConnectRead.TaskArhLacking FindTask(int typ_dev, int swg_num, string cmd, int typearh)
        {
            lock (reader)
            {
                foreach (ConfigConnectRead.TaskBase task in GetAllTasks())
                {
                    if (task is ConfigConnectRead.TaskArhLacking arhLack)
                    {
                        if (arhLack.Tag == null)
                        {
                            if (!int.TryParse(task.Info.NumbeDev, out int num))
                                num = int.MinValue;
                            arhLack.Tag = num;
                        }
                        // All four keys must match: device type, cached address, parameter name
                        // and archive type.
                        if (arhLack.Info.typ_dev == typ_dev && (int)arhLack.Tag == swg_num
                            && arhLack.Info.ParametrRead == cmd && arhLack.ArchiveType == typearh)
                        {
                            return arhLack;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the start time, the run time and the counter, then an empty separator message. It
        /// then adds one line for each locked device under a locked connection, with its last
        /// answer time or an empty string if none was recorded.
        /// </summary>
        protected override void FillDiagnostics()
        {
            Action<DiagnosticMessage> writeDiagnostic = WriteDiagnostic;

            writeDiagnostic(new DiagnosticMessage("Время запуска", timeStart));

            writeDiagnostic(new DiagnosticMessage("время работы опроса, сек", DateTime.Now.Subtract(timeStart)));

            writeDiagnostic(new DiagnosticMessage("Опрошено устр.", devReadCount));

            writeDiagnostic(new DiagnosticMessage());

            // Held while walking the tree, so Readed cannot change endReedDevs during the read.
            lock (endReedDevs)
            {
                foreach (ConnectConfigNode connect in ((NodeConfig)OwnerConnect).ChildNod)
                {
                    if (((NodeConfig)connect).Locked)
                    {
                        foreach (NodeConfig dev in ((NodeConfig)connect).ChildNod)
                        {
                            DeviceNode d = (DeviceNode)dev;
                            if (((NodeConfig)d).Locked)
                            {
                                string dop_inf = string.Empty;
                                if (endReedDevs.TryGetValue(d, out DateTime last))
                                    dop_inf = last.ToString();
                                writeDiagnostic(new DiagnosticMessage(d.DisplayName, dop_inf));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for the wake-up command and for a buffer that holds a header and ends with the
        /// matching end marker; it returns 1 for an empty buffer, a buffer without an RX or TX
        /// header, or a tail that is not the end marker. Example: "\r\nRX,OK,LEN=...\r\nRX,End\r\n"
        /// gives 0, and the same text without the final line gives 1.
        /// </summary>
        private static int FindEndReed(string command, string buffASC)
        {
            if (command == "WAKE_ON_RADIO_OK\r\n")
                return 0;
            else if (buffASC.Length <= 0)
                return 1;
            else if (buffASC.IndexOf("\r\nRX,OK,LEN=") >= 0)
            {
                if (!buffASC.EndsWith("\r\nRX,End\r\n"))
                    return 1;
                return 0;
            }
            else
            {
                StringComparison use = StringComparison.InvariantCultureIgnoreCase;

                if (buffASC.IndexOf("\r\nTX,OK,LEN=", use) < 0)
                    return 1;

                if (!buffASC.EndsWith("\r\nTX,End\r\n", use))
                    return 1;

                return 0;
            }
        }

        private void WriteDiagnostic(DiagnosticMessage dm)
        {
            diagnosticMessages.Add(dm);
        }

        /// <summary>
        /// Runs until the state becomes Stop or StopTime. In NotConnected it waits a second and
        /// rechecks. A connected pass sleeps 100 ms unless the previous pass got data or found no
        /// config.
        /// </summary>
        public override void Readed()
        {
            timeStart = DateTime.Now;
            bool pause = false;
            while (true)
            {
                switch (State)
                {
                    case StateConnectRead.Stop:
                    case StateConnectRead.StopTime:
                        return;
                    case StateConnectRead.NotConnected:
                        Thread.Sleep(1000);
                        continue;
                    case StateConnectRead.Connected:
                        if (pause)
                            Thread.Sleep(100);
                        break;
                }

                // The pass counts as idle until data arrives; the flag is cleared below once an
                // answer is read.
                pause = true;

                if (_configs.Count > 0)
                {
                    // Null means no config is available now, so the next pass runs without the 100
                    // ms pause.
                    ConfigConnectRead conf = GetNextConfigConnectRead();
                    if (conf == null)
                        pause = false;
                    else if (conf.IsTimeForRead())
                    {
                        try
                        {
                            // The pass ends here unless fSetConfig is set after this call.
                            TryConnectConfig(conf);
                            if (!fSetConfig)
                                continue;

                            // After a wake-up the modem is answered once and every task status is
                            // cleared under the reader lock. The thread then waits until 15 s have
                            // passed since the timer started, with the wait clamped at zero if
                            // clearing took longer.
                            if (Wakeup)
                            {
                                Wakeup = false;
                                ConnectorSerial.SendArray(answerWakeUp);
                                History.Error("Wakeup");
                                Stopwatch timer = new Stopwatch();
                                timer.Start();

                                lock (reader)
                                {
                                    foreach (ConfigConnectRead.TaskBase task in GetAllTasks())
                                    {
                                        task.Status = null;
                                    }
                                }

                                Thread.Sleep(Math.Max(0, 15000 - (int)timer.ElapsedMilliseconds));
                            }

                            // Null means no answer, and the pass ends with pause still set.
                            byte[] data = ConnectorSerial.SendArray(arrayAnswerRead);
                            if (data == null)
                                continue;

                            pause = false;

                            // ASCII decoding gives one char per byte, so the string indices found
                            // below are also byte offsets into data.
                            string s_data = Encoding.ASCII.GetString(data);
                            int start_l = -1;
                            // An RX header takes precedence, and the TX header is searched only
                            // when none is present. Each payload ends at the last occurrence of
                            // its own end marker.
                            int start = s_data.IndexOf("\r\nRX,OK,LEN=");
                            if (start < 0)
                            {
                                start = s_data.IndexOf("\r\nTX,OK,LEN=");
                                if (start >= 0)
                                {
                                    start += 5;

                                    start_l = s_data.LastIndexOf("\r\nTX,End\r\n");
                                }
                            }
                            else
                            {
                                start += 35;
                                start_l = s_data.LastIndexOf("\r\nRX,End\r\n");
                            }

                            // Neither header was found, or the end marker is missing: nothing to
                            // parse.
                            if (start_l < 0)
                                continue;

                            // Copies the bytes from offset start up to, but not including, the end
                            // marker.
                            byte[] answer = new byte[start_l - start];
                            Array.Copy(data, start, answer, 0, answer.Length);
                            ParametrsValuesRecieved pack;
                            try
                            {
                                ++devReadCount;

                                pack = DevUsoWriteRead.ParsePacket(ref answer);
                                // A packet without an address, with a parse error or without an
                                // archive list is logged and skipped, and the counter stays
                                // raised.
                                if (pack == null || string.IsNullOrWhiteSpace(pack.NetAdress))
                                {
                                    History.Warning("Неопознанный ответ USO/USPD.");
                                    continue;
                                }

                                if (pack.ParsingError)
                                {
                                    History.Warning(string.Format("Ответ от {0} не верный!", pack.NetAdress));
                                    continue;
                                }

                                if (pack.ArhivList == null)
                                {
                                    History.Warning(string.Format("Нет разбора по архивам в ответе от {0}!", pack.NetAdress));
                                    continue;
                                }

                                --devReadCount;

                                History.Info(string.Format("Опрос {0} {1} выполнен.", reader.DbNode.Dictionaries.TypesDevice.GetDevName(pack.TypeDevice), pack.NetAdress));

                                Logger.Info(string.Format("Опрос адреса {0} выполнен.", pack.NetAdress));

                                // Tasks are matched by integer address, so a non-numeric address
                                // ends this packet.
                                if (!int.TryParse(pack.NetAdress, out int swg))
                                {
                                    Logger.Warn(string.Format("Не верный тип адреса {0}", pack.NetAdress));
                                    continue;
                                }

                                // Entries with a negative archive type, no values or no parameter
                                // name are logged and skipped; the rest go to their tasks one by
                                // one.
                                foreach (ParametrValueArhivs par in pack.ArhivList)
                                {
                                    if (par.typearh < 0 || par.Arhivs == null || string.IsNullOrWhiteSpace(par.ParametrRead))
                                    {
                                        Logger.Error(string.Format("Ошибка парсинга ответа с адреса {0}", pack.NetAdress));
                                        continue;
                                    }

                                    // The search first uses the packet's own device type. If that
                                    // finds nothing, it falls back to tasks with device type 132
                                    // for the same address, parameter and archive type.
                                    ConfigConnectRead.TaskArhLacking task = FindTask(pack.TypeDevice, swg, par.ParametrRead, par.typearh);
                                    if (task == null)
                                    {
                                        task = FindTask(132, swg, par.ParametrRead, par.typearh);
                                        if (task == null)
                                        {
                                            Logger.Info(string.Format("Адрес {0} не обрабатывается {1}:{2}", pack.NetAdress, par.ParametrRead, par.typearh));
                                            continue;
                                        }
                                    }

                                    // Executing is true only while this entry is delivered; the
                                    // finally resets it even when SendDat throws.
                                    task.Executing = true;
                                    try
                                    {
                                        if (task.Info.Device != null)
                                        {
                                            // Records now as the device's last answer, adding the
                                            // device the first time it answers.
                                            lock (endReedDevs)
                                            {
                                                if (endReedDevs.ContainsKey(task.Info.Device))
                                                    endReedDevs[task.Info.Device] = DateTime.Now;
                                                else
                                                    endReedDevs.Add(task.Info.Device, DateTime.Now);
                                            }                                            
                                        }

                                        // The array length is shown in the task status before the
                                        // values are sent.
                                        ParametrValue[] arhs = par.Arhivs.ToArray();

                                        lock (reader)
                                        {
                                            task.Status = string.Format(Resources.QtyArhsStatus, arhs.Length);
                                        }

                                        // A failure in SendDat is logged, and the loop moves on to
                                        // the next archive entry.
                                        try
                                        {
                                            task.SendDat(arhs);
                                        }
                                        catch (ThreadAbortException)
                                        {}
                                        catch (Exception ex)
                                        {
                                            Logger.Error(ex, Resources.ErrorRead);
                                        }
                                    }
                                    finally
                                    {
                                        task.Executing = false;
                                    }
                                }
                            }
                            catch (ThreadAbortException)
                            {}
                            catch (Exception ex)
                            {
                                // Errors while parsing or dispatching end this packet only; the
                                // connection stays open.
                                Logger.Error(ex, "");
                            }
                        }
                        catch (ThreadAbortException)
                        {}
                        catch (Exception ex)
                        {
                            // Any other failure in the pass clears the serial settings and closes
                            // the connection, so the next due config connects afresh.
                            ConnectorSerial.SetConfig(null);
                            CloseConnect();
                            Logger.Error(ex, "КАРАУЛ!");
                        }
                    }
                }
            }
        }
    }
}
