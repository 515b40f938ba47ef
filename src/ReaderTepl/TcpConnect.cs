/*
 * Runs a TCP listener for devices that dial in and identify themselves with an ID string.
 * TCPServerIDConnectRead.Readed opens the listener on the port of its first config only while some
 * config needs data, and passes each accepted socket to readTcp on its own thread. readTcp waits
 * for the handshake ID, replaces any existing reader for that ID, and starts a
 * TCPServerSpecificIDConnectRead bound to the matching config. That reader talks to the device
 * through a TCPServerIDConnector that wraps the accepted socket. The specificConnects dictionary
 * is shared by these classes under its own lock, and each specific reader removes itself from it
 * when stopped.
 */
using BDConfigTepl;
using DeviceWork;
using SerialTepl;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReaderTepl
{
    /// <summary>
    /// Host = TCP.ClientID, Port = Server.Port
    /// </summary>
    public class TCPServerIDConnectRead : ConnectRead
    {
        /// <summary>
        /// Guarded by lock(this) in Readed and stop, so stop can end a blocking accept by stopping
        /// the listener.
        /// </summary>
        private TcpListener tcpServer;
        /// <summary>
        /// Active per-device readers keyed by handshake client ID. There is at most one per ID,
        /// because readTcp stops the old entry before adding a new one.
        /// </summary>
        public readonly Dictionary<string, TCPServerSpecificIDConnectRead> specificConnects = new Dictionary<string, TCPServerSpecificIDConnectRead>();

        public TCPServerIDConnectRead(DirectReador reader) : base(reader)
        {
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            TCPServerIDConfigConnect conf = new TCPServerIDConfigConnect(configInfo, connectConf);
            _configs.Add(conf);
            return conf;
        }

        public override void stop()
        {
            // Stopping the listener makes a pending AcceptTcpClient in Readed throw; the exception
            // is caught there and ends that accept loop.
            lock (this)
                if (tcpServer != null)
                {
                    try { tcpServer.Stop(); }
                    catch { }
                    finally { tcpServer = null; }
                }
            // Each specific stop removes its own key from this dictionary. The foreach therefore
            // breaks after one call, so the collection is not changed during enumeration, and the
            // while repeats until the dictionary is empty. The lock taken again inside stop is
            // re-entrant for this thread.
            lock (specificConnects)
                while (specificConnects.Count > 0)
                    foreach (string key in specificConnects.Keys)
                    {
                        specificConnects[key].stop();
                        break;
                    }
            base.stop();
        }

        /// <summary>
        /// Returns true as soon as one config qualifies: it has pending current, archive, write or
        /// virtual reads, is due for its current period or timed read, or is in priority use. It
        /// then resets that config's last read time. With no qualifying config, or no configs at
        /// all, it returns false.
        /// </summary>
        private bool IsConfigNeedReadTCPServerIDConfigConnect()
        {
            bool isTimeForRead = false;
            foreach (TCPServerIDConfigConnect conf in _configs)
            {
                isTimeForRead = conf.IsTimeForRead();
                if (conf.CountReadCurr > 0 || conf.CountWrite > 0 || conf.CountReadArh > 0 || IsTimeForReadCurrentPeriod(conf) || conf.CountVirtual > 0 || isTimeForRead || conf.PriorityUsed)
                {
                    isTimeForRead = true;
                    conf.Reset_LastTimeRead();
                    break;
                }
            }
            return isTimeForRead;
        }

        public override void Readed()
        {
            // The port comes from the first config only, so at least one config must be registered
            // before this runs.
            TCPServerIDInfo infoServer = (TCPServerIDInfo)((TCPServerIDConfigConnect)_configs[0]).NetConfigInfo;
            while (true)
            {
                // Polls every 500 ms until the reader is started and some config needs data, and
                // keeps the port closed while idle.
                if (State != StateConnectRead.Started)
                {
                    System.Threading.Thread.Sleep(500);
                    continue;
                }

                if (IsConfigNeedReadTCPServerIDConfigConnect() == false)
                {
                    System.Threading.Thread.Sleep(500);
                    continue;
                }

                try
                {
                    lock (this)
                    {
                        tcpServer = new TcpListener(IPAddress.Any, infoServer.Port);
                        tcpServer.Start();
                    }
                    Logging.Logger.AddMessage("Start TCP Server " + infoServer.Port.ToString());
                    try
                    {
                        // AcceptTcpClient blocks, so the need check is repeated only after each
                        // accepted client, not while waiting for one.
                        while (IsConfigNeedReadTCPServerIDConfigConnect())
                        {
                            TcpClient tcpClient = tcpServer.AcceptTcpClient();
                            History.Info("Подключение клиена по порту: " + tcpClient.Client.RemoteEndPoint?.ToString());
                            Logging.Logger.AddMessage("Подключился клиент " + tcpClient.Client.RemoteEndPoint?.ToString());
                            // Each client gets its own thread, so the handshake wait in readTcp
                            // does not hold up further accepts.
                            Thread thread = new Thread(new ParameterizedThreadStart(readTcp), THREAD_STACK_SIZE);
                            thread.Start(tcpClient);
                            Logging.Logger.AddMessage("Создали thread для обработки клиента " + tcpClient.Client.RemoteEndPoint?.ToString());
                        }
                        tcpServer.Stop();

                    }
                    catch (Exception x) { Logging.Logger.AddMessage(x); }
                    Logging.Logger.AddMessage("Stop TCP Server " + infoServer.Port.ToString());
                }
                catch (Exception x)
                {
                    // A failure to open the port is logged, and the outer loop tries again on its
                    // next pass.
                    Logging.Logger.AddMessage("Ошибка Запуска TCP Server " + infoServer.Port.ToString());
                    Logging.Logger.AddMessage(x);
                    History.Error("Ошибка Запуска TCP Server на порту " + infoServer.Port.ToString() + ": " + x.Message);
                }
            }
        }

        private void readTcp(object ob)
        {
            string clientID;
            TcpClient tcpClient = (TcpClient)ob;
            if (tcpClient != null)
            {
                string remoteEndPoint = tcpClient.Client.RemoteEndPoint.ToString();
                History.Info("Клиент1: " + remoteEndPoint);
                Thread.CurrentThread.Name = "TCP Server Reader: " + remoteEndPoint;
                Logging.Logger.AddMessage("Ждем хендшейк " + remoteEndPoint);
                History.Debug("Ждем хендшейк " + remoteEndPoint);
                clientID = string.Empty;
                // хендшейк
                for (int i = 0; i < 30; i++)
                {
                    // Handshake: polls once a second for up to 30 seconds. The first received
                    // chunk, at most 1024 bytes, is decoded as ASCII and cut at the first NUL to
                    // form the client ID. If nothing arrives, the ID keeps its initial value and
                    // the lookup below still runs with it.
                    Thread.Sleep(1000);
                    if (tcpClient.Available > 0)
                    {
                        byte[] buffer = new byte[1024];
                        Int32 bytes = tcpClient.Client.Receive(buffer);
                        clientID = System.Text.Encoding.ASCII.GetString(buffer, 0, bytes);
                        int ind = clientID.IndexOf('\0');
                        if (ind >= 0) clientID = clientID.Substring(0, ind);
                        History.Info("Подключился клиент " + tcpClient.Client.RemoteEndPoint?.ToString() + " с ID " + clientID);
                        Logging.Logger.AddMessage("clientID:" + clientID);
                        break;
                    }
                }
                // Held for the whole replace-and-register step, so two connections with the same
                // ID cannot both be added. Stopping the old reader removes its key under this same
                // re-entrant lock, so the later Add does not meet a duplicate.
                lock (specificConnects)
                {
                    // принудительно закрываем старый коннект
                    if (specificConnects.ContainsKey(clientID))
                    {
                        TCPServerSpecificIDConnectRead oldReader = specificConnects[clientID];
                        Logging.Logger.AddMessage("Закрываем соединение с " + clientID);
                        try
                        {
                            oldReader.stop();
                            Logging.Logger.AddMessage("Соединение " + clientID + " закрыто");

                        }
                        catch (Exception x) { Logging.Logger.AddMessage(x); }
                    }
                    // ищем конфиг с нужным идентификатором
                    ConfigConnectRead tcpserverIDconfig = null;
                    // The first config with a matching ClientID decides the outcome. It is used
                    // only if the need check passes, and that check looks at every config of this
                    // listener, not only the matching one.
                    foreach (ConfigConnectRead conf in _configs)
                    {
                        TCPServerIDInfo info = conf.NetConfigInfo as TCPServerIDInfo;
                        if (info != null && info.ClientID == clientID) // в этом конфиге указан идентификатор нужного счетчика
                        {
                            if (IsConfigNeedReadTCPServerIDConfigConnect())
                            {
                                tcpserverIDconfig = conf;
                                break;
                            }
                            else
                            {
                                Logging.Logger.AddMessage("Configuration for " + clientID + " not needs any data");
                                History.Warning("Соединение не установлено. С устройством " + clientID + " c удаленного устройства " + remoteEndPoint + " более не требуется обмена данными с системой");
                                break;
                            }
                        }
                    }
                    if (tcpserverIDconfig != null)
                    {
                        // The specific reader takes over the socket through its connector. This
                        // method returns after registration without reading from the socket
                        // itself.
                        TCPServerSpecificIDConnectRead Reader = new TCPServerSpecificIDConnectRead(clientID, this, reader, tcpClient, tcpserverIDconfig);
                        specificConnects.Add(clientID, Reader);
                        Reader.start();
                        if (tcpClient.Client == null || tcpClient.Client.RemoteEndPoint == null)
                        {
                            Logging.Logger.Debug("ZHMT53_Client Client disconnected.");
                        }
                        Logging.Logger.AddMessage("Created Reader for device. Client ID is " + clientID);
                        History.Info("Создан обработчик канала связи для обмена данными с устройством " + clientID + " Удаленный адреса " + remoteEndPoint);
                    }
                    else // не нашли конфига с таким идентификатором
                    {
                        Logging.Logger.AddMessage("Configuration not found for " + clientID);
                        History.Warning("Соединение не установлено. Для устройства " + clientID + " c удаленного устройства " + remoteEndPoint + " не найдена конфигурация");
                        // Without a usable config the socket is closed and no reader is
                        // registered.
                        try { tcpClient.Close(); }
                        catch (Exception x) { Logging.Logger.AddMessage(x); }
                    }
                }
                History.Info("Закрываем соединение с " + remoteEndPoint);
            }
            else
            {
                Logging.Logger.AddMessage("Worked thread without client object");
            }
        }
    }

    /// <summary>
    /// Wraps an already accepted socket as a SerialTCP connection. The delegate passed to the base
    /// maps a TCPServerIDInfo to a TCPInfo built from the socket's local endpoint, passes a TCPInfo
    /// through unchanged, and returns null for anything else.
    /// </summary>
    public class TCPServerIDConnector : SerialTCP
    {
        private TCPInfo infoTCP;
        private TCPServerSpecificIDConnectRead owner;
        public TCPServerIDConnector(TCPServerSpecificIDConnectRead owner, TcpClient tcpClient) : base(null, delegate (SerialTCP b, object c)
        {
            if (c == null) return null;
            if (c is TCPServerIDInfo)
                return (b as TCPServerIDConnector).infoTCP;
            else if (c is TCPInfo) return c as TCPInfo;
            return null;
        })
        {
            this.owner = owner;
            tcp_client = tcpClient;
            infoTCP = new TCPInfo((IPEndPoint)tcp_client.Client.LocalEndPoint, true);
        }

        protected override bool TryReconnect()
        {
            // Always reports failure, so this connector never tries to reopen the link itself.
            return false;
        }

        public override void Close()
        {
            // The socket is closed only when the owner is stopping itself (internal_close) or the
            // socket is already disconnected. A Close from any other caller on a live socket
            // leaves it open.
            if (owner.internal_close || (tcp_client != null && !tcp_client.Connected))
            {
                base.Close();
            }
            // A dropped link on a running reader triggers the owner's stop on a separate thread,
            // so Close returns without waiting for that shutdown. Exceptions from that stop are
            // discarded.
            if (!owner.internal_close && !Connected && owner.State == ConnectRead.StateConnectRead.Started)
            {
                new Thread(delegate (object b)
                {
                    try
                    {
                        owner.stop();
                    }
                    catch { }
                }).Start();
            }
        }
    }


    /// <summary>
    /// Обработчик соединения с определенным идентификатором после хендшейка 
    /// </summary>
    public class TCPServerSpecificIDConnectRead : ConnectRead
    {
        private TCPServerIDConnectRead owner;
        private string clientID;
        /// <summary>
        /// True only while stop runs base.stop. It tells the connector's Close to really close the
        /// socket and not to start another stop.
        /// </summary>
        public bool internal_close = false;
        public TCPServerSpecificIDConnectRead(string id, TCPServerIDConnectRead owner, DirectReador reader, TcpClient tcpClient, ConfigConnectRead config) : base(reader)
        {
            this.clientID = id;
            this.owner = owner;
            // Each specific reader holds exactly one config, the one matched in readTcp.
            ConnectorSerial = new TCPServerIDConnector(this, tcpClient);
            _configs.Add(config);
        }

        public override void stop()
        {
            // Removing the key here lets the owner's stop loop finish and lets readTcp register a
            // replacement. A second stop only logs that the entry is already gone.
            lock (owner.specificConnects)
            {
                if (owner.specificConnects.ContainsKey(clientID))
                {
                    owner.specificConnects.Remove(clientID);
                    Logging.Logger.AddMessage("Corresponding Specific Reader Stoped " + clientID);
                }
                else
                {
                    Logging.Logger.AddMessage("Stoping Specific Reader. Owner Reader does not contains for client ID " + clientID + " (Already Stopped)");
                }
            }
            internal_close = true;
            try
            {
                base.stop();
            }
            finally
            {
                // Reset in finally so a failing base.stop does not leave the flag set.
                internal_close = false;
            }
        }

        public override void Readed()
        {
            // Logs the worker thread and client, then runs the inherited read loop.
            Logging.Logger.AddMessage("SERCON " + Thread.CurrentThread.ManagedThreadId.ToString() + " client:" + clientID + " connected");
            base.Readed();
        }

        // 25.05.2015 запрет общего прерывания. Чтобы один счетчик не обрывал опрос другого
        public override void CancelAll()
        {
        }

    }
}
