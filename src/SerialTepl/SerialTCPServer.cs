/*
 * Turns the TCP transport into a listening server: Connect starts a listener on the configured
 * port, and each accepted client lands in one cached slot. A cached client becomes the active
 * tcp_client at once when Connected is false, otherwise at the next SendArray or Close, which
 * first closes the old one. The accept callback runs on a pool thread, so listener, cachedClient
 * and tcp_client are only changed under lock(this). Pause stops accepting; Stop closes everything.
 */
using System;
using System.Net.Sockets;
using System.IO.Ports;
using System.Xml.Serialization;



namespace SerialTepl
{
    public class SerialTCPServer : SerialTCP
    {
        /// <summary>
        /// Binds to every local interface on tcpInfo.nPort, ignoring the configured IP address, and
        /// exposes the protected Active flag as Connected.
        /// </summary>
        class HookTcpListener : TcpListener
        {
            public HookTcpListener (TCPInfo tcpInfo)
                :base (System.Net.IPAddress.Any, tcpInfo.nPort)
            {}

            public bool Connected { get { return Active; }}

        }

        /// <summary>
        /// Created on first Connect and set to null by CloseServer, so a later Connect builds a
        /// fresh listener from the current tcp_info.
        /// </summary>
        HookTcpListener listener;

        public SerialTCPServer(SetConfigEvent setConfigEvent = null, GetConfigEvent getConfigEvent = null) :
            base(setConfigEvent, getConfigEvent)
        {} //пустой
        public override bool Connect(object ConInf)
        {
            if (!base.Connect(ConInf))
            {
                Log("Connect", "base.Connect returned false");
                return false;
            }

            if ( listener == null )
                listener = new HookTcpListener(tcp_info);

            lock (this)
            {
                // Starting only an inactive listener keeps repeated Connect calls from arming a
                // second pending accept.
                if ( !listener.Connected ) {
                    bool started = true;
                    try {
                        listener.Start();
                    }
                    catch (SocketException e) {
                        Log("Connect", string.Format("Listen failed, port: {0}, message: {1}", tcp_info.nPort, e.Message));
                        History.Error(string.Format("Не удалось начать прослушивание входящих подключений на порту {0}: {1}",
                                tcp_info.nPort, e.Message));
                        started = false;
                    }
                    if ( started )
                        listener.BeginAcceptTcpClient(ClientConnecting, listener);

                }
            }
            // Reports the inherited Connected value, not whether listening began.
            return Connected;
        }

        protected override bool TryReconnect() { return false; }

        public override void Close()
        {
            // Не закрываем соединение немедленно - ждём, пока клиент закроет его,
            // чтобы не закрывались одновременно оба канала
            CheckCacheConnection();
        }

        /// <summary>
        /// Promoting a waiting client first makes the request go over the newest connection.
        /// </summary>
        public override byte[] SendArray(byte[] OutBytes, Object fff)
        {
            CheckCacheConnection();
            return base.SendArray(OutBytes, fff);
        }

        public override byte[] SendArray(byte[] OutBytes)
        {
            CheckCacheConnection();
            return base.SendArray(OutBytes);
        }

        /// <summary>
        /// Moves cachedClient into tcp_client, closing a still-connected previous client first;
        /// does nothing when no client is waiting.
        /// </summary>
        private void CheckCacheConnection()
        {
            lock ( this ) {
                if ( cachedClient == null )
                    return;

                if ( Connected ) {
                    History.Info(string.Format("Закрыто предыдущее подключение с адреса {0}!", tcp_client.Client.RemoteEndPoint));
                    Log("CheckCacheConnection", string.Format("Закрыто предыдущее подключение с адреса {0}!", tcp_client.Client.RemoteEndPoint));
                    CloseClient();
                }
                tcp_client = cachedClient;
                cachedClient = null;
                var addr = tcp_client.Client.RemoteEndPoint.ToString();
                History.Info(string.Format("Новое входящее соединение с адреса {0}...", addr));
                Log("CheckCacheConnection", string.Format("New connection, port: {0}, address: {1}", tcp_info.nPort, addr));
            }
        }

        private TcpClient cachedClient;

        /// <summary>
        /// Accept callback: closes any client still waiting and stores the new one, then re-arms
        /// BeginAcceptTcpClient after a SocketException or after storing a client, as long as that
        /// listener is still the current one. An inactive listener returns at once without
        /// re-arming, and a client accepted by a listener that has since been replaced is dropped.
        /// </summary>
        private void ClientConnecting(IAsyncResult asyn) {
            if ( asyn == null )
                return;

            lock ( this ) {
                var server = asyn.AsyncState as HookTcpListener;
                if ( !server.Connected )
                    return;
                var prevClient = CloseClient(ref cachedClient);
                if ( prevClient != null )
                    Log("ClientConnecting", string.Format("Close cached client, port: {0}, address: {1}", tcp_info.nPort, prevClient));
                try {
                    cachedClient = server.EndAcceptTcpClient(asyn);
                }
                catch ( SocketException e ) {
                    Log("ClientConnecting", string.Format("Unknown socket exception, port: {0}, message: {1}", tcp_info.nPort, e.Message));
                    // The listener is still active: keep accepting new clients.
                    if ( listener == server )
                        listener.BeginAcceptTcpClient(ClientConnecting, listener);
                }
                catch ( ObjectDisposedException ) { }
                if ( listener != server )
                    cachedClient = null;
                if ( cachedClient != null ) {
                    // With no active client the new one is promoted immediately instead of waiting
                    // for a send.
                    if ( !Connected )
                        CheckCacheConnection();
                    // ...принимаем новых
                    listener.BeginAcceptTcpClient(ClientConnecting, listener);
                }
            }
        }

        /// <summary>
        /// Управление сервером соединения (TCPConnectRead): Pause - прекратить приём подключений,
        /// Stop - закрыть всё
        /// </summary>
        public SerialTCPServer Server { get { return this; } }

        public void Pause() {
            CloseServer();
        }

        public void Stop() {
            Shutdown();
        }

        /// <summary>
        /// Holding one lock throughout keeps the accept callback from changing either client until
        /// the listener is stopped.
        /// </summary>
        public void Shutdown() {
            lock ( this ) {
                Log("Shutdown()", "this=" + ToString());
                CloseClient();
                CloseClient(ref cachedClient);
                CloseServer();
            }
        }

        /// <summary>
        /// Stops only an active listener and forgets it; an exception from Stop is swallowed and
        /// leaves the field set.
        /// </summary>
        public void CloseServer()
        {
            lock ( this ) {
                if (listener != null && listener.Connected) {
                    try {
                        listener.Stop();
                        listener = null;
                    }
                    catch { }
                }
            }
        }

    }

}
