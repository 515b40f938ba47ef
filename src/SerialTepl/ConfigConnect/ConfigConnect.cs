/*
 * Keeps one settings object and one connector for each connection kind, and opens or closes the
 * pair chosen by TypeConnect on a worker thread. The constructor fills both dictionaries in the
 * same switch, so ConnectInfo and ConnectSerial return a matching pair for every kind that switch
 * handles. Connect runs Connecting on a new thread. Connecting dispatches by kind and raises
 * ConnectEvent when it ends. CancelConnecting sets a flag that the wait loops poll, and also
 * closes or aborts from another thread. SaveSettings and LoadSettings write and read the settings
 * objects as XML child nodes in dictionary order, so a load expects the node order a save
 * produced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Logging;
using System.Xml.XPath;
using LocalizedTepl;

namespace SerialTepl.ConfigConnect
{
    /// <summary>
    /// The attribute makes TypeDescriptor return ConfigConnectEditor's merged property list for
    /// this class, both in property grids and in ToString below.
    /// </summary>
    [TypeConverter(typeof(ConfigConnectEditor))]
    public class ConfigConnect
    {
        public delegate void LogEvent(string message);

        /// <summary>
        /// Raised through Log from the connect thread and from the listener's accept and client
        /// threads, so subscribers run on those threads, not on the caller's.
        /// </summary>
        public event LogEvent OnLog;

        /// <summary>
        /// Backing field of TypeConnect; the property reads and writes it under lock(this).
        /// </summary>
        private EnTypeConnect typconn;

        /// <summary>
        /// Settings object per connection kind. The values are of different classes, so code that
        /// reads ConnectInfo casts it to the class that matches the current kind.
        /// </summary>
        private Dictionary<EnTypeConnect, object> ConnectInfos;

        /// <summary>
        /// Connector per kind, keyed exactly like ConnectInfos because both are filled in the same
        /// constructor case.
        /// </summary>
        private Dictionary<EnTypeConnect, IConnectorSerial> connectserial;

        /// <summary>
        /// Thread from the most recent Connect call; CancelConnecting aborts it for every kind
        /// except TCPServer.
        /// </summary>
        private Thread ThreadConnect;

        /// <summary>
        /// Delegate handed to every new connect thread.
        /// </summary>
        private ThreadStart mConnect;

        /// <summary>
        /// End-of-reply finder given to the GSM connector in Connecting after its configuration is
        /// applied.
        /// </summary>
        private FindEnd fendgsm;

        /// <summary>
        /// Set by CancelConnecting and cleared at the start of each Connecting run; the TCPServer
        /// and TCPServerID wait loops check it on every pass.
        /// </summary>
        private bool IsCancelConnected;

        /// <summary>
        /// Builds default settings and a connector for each enum value the switch handles. A value
        /// with no case gets neither entry, and ConnectInfo and ConnectSerial would throw
        /// KeyNotFoundException while that kind is selected.
        /// </summary>
        public ConfigConnect()
        {
            // Combining with the null field yields the other delegate unchanged, so mConnect is
            // simply Connecting.
            mConnect = (ThreadStart)Delegate.Combine(mConnect, new ThreadStart(Connecting));

            ConnectInfos = new Dictionary<EnTypeConnect, object>();

            connectserial = new Dictionary<EnTypeConnect, IConnectorSerial>();

            foreach (EnTypeConnect ztp in Enum.GetValues(typeof(EnTypeConnect)))
            {
                switch (ztp)
                {
                    case EnTypeConnect.GSM:
                        //создаем настройки GSM
                        GSMInfo info1 = new GSMInfo(1, 9600, "1", false, "8X", 6000, 50, 3, 8);

                        //добавляем в список настроект
                        ConnectInfos.Add(ztp, info1);

                        //создаем коннектор
                        SerialGSM sg = new SerialGSM();
                        // The GSM connector starts with the timing and repeat values of its
                        // settings: AfteTime from TimeOutAnswer and BefoTime from TimeOutAfter.
                        // Connecting copies them back the same way after a successful connect.
                        sg.AfteTime = info1.TimeOutAnswer;
                        sg.BefoTime = info1.TimeOutAfter;
                        sg.MaxRepeat = info1.MaxRepeat;

                        //поиск конца в коннекторе
                        fendgsm = FEndgsm;

                        //добавляем в словарь коннекторов
                        connectserial.Add(ztp, sg);
                        break;
                    case EnTypeConnect.RS232:

                        //создаем настройки
                        RS232Info info2 = new RS232Info(1, 9600, "1", "1", 8);
                        ConnectInfos.Add(ztp, info2);

                        //создаем коннектор
                        SerialPort sp = new SerialPort();
                        connectserial.Add(ztp, sp);
                        break;
                    case EnTypeConnect.TCPClient:
                        //создаем настройки
                        TCPInfo info3 = new TCPInfo("192.168.1.1", 3000, false);
                        ConnectInfos.Add(ztp, info3);

                        //создаем коннектор
                        SerialTCPClient sst = new SerialTCPClient();
                        connectserial.Add(ztp, sst);
                        break;
                    case EnTypeConnect.TCPServer:
                        //создаем настройки
                        TCPInfo info4 = new TCPInfo("192.168.1.1", 3000, true);
                        ConnectInfos.Add(ztp, info4);

                        //создаем коннектор
                        SerialTCPServer sstc = new SerialTCPServer(null, null);
                        connectserial.Add(ztp, sstc);
                        break;
                    case EnTypeConnect.TCPServerID:
                        //создаем настройки
                        TCPServerIDInfo info30 = new TCPServerIDInfo(4000, "0");
                        ConnectInfos.Add(ztp, info30);

                        //создаем коннектор
                        connectserial.Add(ztp, new ProxySerialTCP());
                        break;
                    case EnTypeConnect.TFTPVzliot:
                        //создаем настройки
                        TCPInfo info5 = new TCPInfo("192.168.1.1", 3000, false);
                        ConnectInfos.Add(ztp, info5);

                        //создаем коннектор
                        SerialTFTPVzliot sttft = new SerialTFTPVzliot();
                        connectserial.Add(ztp, sttft);
                        break;
                    case EnTypeConnect.UDP:
                        //создаем настройки
                        TCPInfo info6 = new TCPInfo("192.168.1.1", 3000, false);
                        ConnectInfos.Add(ztp, info6);

                        //создаем коннектор
                        SerialUDP ssttR = new SerialUDP();
                        connectserial.Add(ztp, ssttR);
                        break;
                    case EnTypeConnect.BacNetUdp:
                        //создаем настройки
                        BacNetUDPInfo info7 = new BacNetUDPInfo();
                        info7.IpАdr = "";
                        info7.port = 47808;
                        BacNetUDP baci = new BacNetUDP();
                        ConnectInfos.Add(ztp, info7);
                        connectserial.Add(ztp, baci);
                        break;
                    case EnTypeConnect.ChirpStack:
                        //создаем настройки
                        SerialChirpStackInfo info8 = new SerialChirpStackInfo();
                        info8.Chirpstack_Point = "192.168.2.193:8080";
                        info8.Chirpstack_Application = "pulsar";
                        info8.Chirpstack_Login = "admin";
                        info8.Chirpstack_Password = "<password>";
                        SerialChirpStack serSpub = new SerialChirpStack();
                        ConnectInfos.Add(ztp, info8);
                        connectserial.Add(ztp, serSpub);
                        break;
                }

                // The check skips enum values that had no case. Each created connector gets its
                // own EventsHistory(3).
                if (connectserial.ContainsKey(ztp))
                {
                    connectserial[ztp].History = new ReaderTepl.EventsHistory(3);
                }
            }

            // Default kind is RS232. The value goes through the property setter, but no
            // TypeConnectChange handler can be attached yet inside the constructor.
            TypeConnect = EnTypeConnect.RS232;
        }

        /// <summary>
        /// Selects which entry of both dictionaries ConnectInfo and ConnectSerial return. The
        /// setter raises TypeConnectChange with null args while still holding the lock, and it
        /// swallows any exception from the handler, so the new value stays set even if a subscriber
        /// fails.
        /// </summary>
        [LocalizedDisplayName("TypeConnectName", typeof(ConfigConnect))]
        [LocalizedCategory("TypeConnectCategory", typeof(ConfigConnect))]
        public EnTypeConnect TypeConnect
        {
            get
            {
                lock (this)
                {
                    return typconn;
                }
            }
            set
            {
                lock (this)
                {
                    typconn = value;

                    if (TypeConnectChange != null)
                    {
                        try
                        {
                            TypeConnectChange(this, null);
                        }
                        catch { };
                    }
                }
            }
        }

        /// <summary>
        /// Settings of the current kind; only the TypeConnect read is locked, and the dictionary
        /// lookup is not.
        /// </summary>
        public object ConnectInfo
        {
            get
            {
                return ConnectInfos[TypeConnect];
            }
        }

        /// <summary>
        /// Connector of the current kind, looked up under the same lock TypeConnect uses.
        /// </summary>
        public IConnectorSerial ConnectSerial
        {
            get
            {
                lock (this)
                {
                    return connectserial[TypeConnect];
                }
            }
        }

        /// <summary>
        /// Returns at once; the result is reported only through ConnectEvent. Each call replaces
        /// ThreadConnect, so CancelConnecting acts on the most recent thread.
        /// </summary>
        public void Connect()
        {
            ThreadConnect = new Thread(mConnect);
            ThreadConnect.Start();
        }

        /// <summary>
        /// The flag is set first, so the TCPServer and TCPServerID wait loops end on their next
        /// check. The close or abort then runs on a separate thread, so the caller does not block
        /// on it.
        /// </summary>
        public void CancelConnecting()
        {
            IsCancelConnected = true;

            new Thread(
                delegate ()
                {
                    switch (TypeConnect)
                    {
                        case EnTypeConnect.TCPServer:
                            // For TCPServer the connector is closed instead of aborting the
                            // thread; the thread's polling loop ends through the flag.
                            SerialTCPServer sst = ConnectSerial as SerialTCPServer;
                            sst.Close();
                            break;
                        default:
                            // Abort raises ThreadAbortException inside Connecting. Its handler
                            // calls Disconnect and its finally raises ConnectEvent, so subscribers
                            // are notified by both.
                            ThreadConnect.Abort();
                            break;
                    }                    

                }).Start();
        }

        /// <summary>
        /// Invoked without a null check by Disconnect and by Connecting's finally, with the current
        /// connector as sender and null args, so it must be set before either runs.
        /// </summary>
        public EventHandler ConnectEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Raised by the TypeConnect setter. ConfigConnectEditor also attaches it to the ServerMode
        /// settings property, so editing that property raises it too.
        /// </summary>
        public EventHandler TypeConnectChange
        {
            get;
            set;
        }

        /// <summary>
        /// TCPServer uses Shutdown. Other kinds first clear the connector's configuration with
        /// SetConfig(null) and then Close it. ConnectEvent is raised in both cases.
        /// </summary>
        public void Disconnect()
        {
            switch (TypeConnect)
            {
                case EnTypeConnect.TCPServer:
                    SerialTCPServer sst = ConnectSerial as SerialTCPServer;
                    sst.Shutdown();
                    break;
                default:
                    ConnectSerial.SetConfig(null);
                    ConnectSerial.Close();
                    break;
            }

            ConnectEvent(ConnectSerial, null);
        }

        /// <summary>
        /// Returns 0 whatever either text holds.
        /// </summary>
        private int FEndgsm(string sbIn, string sbOut)
        {
            return 0;
        }

        /// <summary>
        /// Drops the message when nobody subscribed to OnLog.
        /// </summary>
        private void Log(string message)
        {
            if (OnLog != null)
                OnLog(message);
        }

        /// <summary>
        /// Runs on the thread started by Connect and dispatches by the kind current at that moment.
        /// The outer finally raises ConnectEvent once the case finishes, fails or is aborted, and
        /// an abort also triggers Disconnect.
        /// </summary>
        private void Connecting()
        {
            try
            {
                try
                {
                    // Cleared here, so a cancel left over from an earlier run does not end this
                    // one at once.
                    IsCancelConnected = false;
                    switch (TypeConnect)
                    {
                        case EnTypeConnect.GSM:
                            //выполняем подключение
                            if (ConnectSerial.Connect(ConnectInfo))
                            {
                                //сохраняем настройки из подключения
                                GSMInfo info = ConnectInfo as GSMInfo;
                                // Runs only when Connect returned true. The connector's repeat and
                                // timeout values are written back into the GSM settings, so a
                                // later SaveSettings stores the values the connector actually
                                // used.
                                info.MaxRepeat = ConnectSerial.MaxRepeat;
                                info.TimeOutAfter = ConnectSerial.BefoTime;
                                info.TimeOutAnswer = ConnectSerial.AfteTime;

                                //применяем настройки 
                                if (ConnectSerial.SetConfig(ConnectInfo))
                                {
                                    SerialGSM sg = ConnectSerial as SerialGSM;
                                    // The end finder is assigned before SendArray, which sends a
                                    // one-byte zero array as the step that brings up the GSM link;
                                    // GSMConnect then decides whether the port stays open.
                                    sg.FindE = fendgsm;

                                    //устанавливаем соединение 
                                    sg.SendArray(new byte[1]);

                                    //если соединие не установлено то закрываем порт
                                    if (!sg.GSMConnect)
                                    {
                                        // The port is closed when the link did not come up;
                                        // ConnectEvent is still raised by the finally.
                                        sg.ClosePort();
                                    }
                                }
                            }
                            break;

                        // Connect's result is not checked here. The thread then polls once a
                        // second until the connector reports Connected or a cancel is requested.
                        case EnTypeConnect.TCPServer:
                            //выполняем подключение
                            ConnectSerial.Connect(ConnectInfo);

                            //ждем пока установится соединение или отработает другое событие
                            while (!ConnectSerial.Connected && !IsCancelConnected)
                                Thread.Sleep(1000);
                            break;

                        // Listens on every local address at the configured port. AccessThread
                        // accepts clients on its own thread, while this thread polls every 100 ms
                        // until a client with the expected ID has been handed to the proxy
                        // connector, or a cancel is requested.
                        case EnTypeConnect.TCPServerID:
                            Listener listener = new Listener();
                            listener.dh = this;
                            listener.info = ConnectInfo as TCPServerIDInfo;
                            listener.listen = new TcpListener(IPAddress.Any, listener.info.Port);
                            listener.active_threads = new List<Thread>();
                            listener.serial = ConnectSerial as ProxySerialTCP;
                            // The proxy connector gets a new TCPInfo as its configuration before
                            // any client is accepted.
                            listener.serial.SetConfig(new TCPInfo());
                            listener.suspendig = false;
                            try
                            {

                                //ждем пока установится соединение или отработает другое событие
                                listener.listen.Start();
                            }
                            catch (SocketException err)
                            {
                                // If the port cannot be opened, the case ends without starting the
                                // accept thread, and the finally still raises ConnectEvent.
                                Log("Не удалось открыть порт! " + err.Message);
                                break;
                            }

                            try
                            {
                                Thread ClientThread = new Thread(listener.AccessThread);
                                ClientThread.Start();
                            }
                            finally
                            {
                                // Placed in finally, so the wait and the cleanup also run if
                                // starting the accept thread throws.
                                while (true)
                                {
                                    lock (listener.active_threads)
                                    {
                                        // Checked under the lock a client thread holds while it
                                        // sets InnerClient, so a handed-over client is seen either
                                        // completely or not at all.
                                        if (IsCancelConnected || listener.serial.InnerClient != null)
                                            listener.suspendig = true;
                                    }

                                    if (listener.suspendig)
                                    {
                                        // After Stop, AccessThread's SocketException handler stays
                                        // silent because suspendig is already true.
                                        listener.listen.Stop();
                                        lock (listener.active_threads)
                                        {
                                            // Goes from the newest thread to the oldest. The
                                            // threads remove themselves from the list only while
                                            // suspendig is false, so the aborted ones leave the
                                            // list unchanged while this loop walks it.
                                            for (int i = listener.active_threads.Count - 1; i >= 0; i--)
                                            {
                                                try { listener.active_threads[i].Abort();}
                                                catch { }
                                            }
                                        }
                                        break;
                                    }
                                    Thread.Sleep(100);
                                }
                            }

                            break;

                        // Connect's result is ignored, and no SetConfig follows for this kind.
                        case EnTypeConnect.BacNetUdp:
                            ConnectSerial.Connect(ConnectInfo);
                            break;

                        default:
                            //выполняем подключение
                            if (ConnectSerial.Connect(ConnectInfo))
                            {
                                // The configuration is applied only when Connect returned true.
                                ConnectSerial.SetConfig(ConnectInfo);
                            }
                            break;
                    }
                }
                catch (ThreadAbortException)
                {
                    // Reached when CancelConnecting aborts this thread; Disconnect raises
                    // ConnectEvent, and the finally raises it again.
                    Disconnect();
                }
            }
            finally
            {
                ConnectEvent(ConnectSerial, null);
            }
        }

        /// <summary>
        /// Builds "DisplayName = value; " for each property in the editor's merged list of
        /// connector, settings and kind properties. A null value leaves nothing after "= ".
        /// </summary>
        public override string ToString()
        {
            TypeConverter conv = TypeDescriptor.GetConverter(this);
            PropertyDescriptorCollection cols = conv.GetProperties(null, this, null);
            string strv = "";

            //перебираем свойства
            foreach (PropertyDescriptor pd in cols)
            {
                strv += pd.DisplayName + " = " + pd.GetValue(this)?.ToString() + "; ";
            }

            return strv;
        }

        /// <summary>
        /// Appends one element per serializable settings object under parentNode, in dictionary
        /// order. The empty prefix mapping keeps XmlSerializer from writing its default xsi and xsd
        /// namespace declarations. Each element is named after its type unless the type overrides
        /// its root name, and LoadSettings matches on that name.
        /// </summary>
        public void SaveSettings(XmlNode parentNode)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            XPathNavigator nav = parentNode.CreateNavigator();
            foreach (KeyValuePair<EnTypeConnect, object> ob in ConnectInfos)
            {
                //проверяем сериализуемость
                if (ob.Value.GetType().IsSerializable)
                {
                    //сохраняем данные в узел
                    using (XmlWriter xw = nav.AppendChild())
                    {
                        XmlSerializer xml = new XmlSerializer(ob.Value.GetType());
                        xw.WriteWhitespace("");
                        xml.Serialize(xw, ob.Value, ns);
                        xw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Walks parentNode's children in step with the dictionary. Each serializable settings
        /// object takes the next node only if the node's name equals the type name. The first
        /// mismatch or missing node ends the whole load. Example: nodes GSMInfo, RS232Info, TCPInfo
        /// load the first three objects; if the second node had another name, only GSMInfo would
        /// load and the rest would keep their current values.
        /// </summary>
        public void LoadSettings(XmlNode parentNode)
        {
            XmlNode nd = parentNode.FirstChild;
            foreach (KeyValuePair<EnTypeConnect, object> ob in ConnectInfos)
            {
                //проверяем сериализуемость
                if (ob.Value.GetType().IsSerializable)
                {
                    //выбираем следующий узел
                    if (nd != null && ob.Value.GetType().Name.Equals(nd.Name))
                    {
                        //загружаем данные из узла
                        using (XmlReader xr = new XmlNodeReader(nd))
                        {
                            XmlSerializer xml = new XmlSerializer(ob.Value.GetType());
                            object val = xml.Deserialize(xr);
                            //проверяем на  not serializable на совместимость 
                            if (val is GSMInfo)
                            {
                                var gv = val as GSMInfo;
                                gv.CopyTo(ob.Value as GSMInfo);
                            }
                            else if (val is RS232Info)
                            {
                                var rv = val as RS232Info;
                                rv.CopyTo(ob.Value as RS232Info);
                            }
                            else if (val is TCPInfo)
                            {
                                var tv = val as TCPInfo;
                                tv.CopyTo(ob.Value as TCPInfo);
                            }
                            else if (val is RadioLinkInfo)
                            {
                                var rlv = val as RadioLinkInfo;
                                rlv.CopyTo(ob.Value as RadioLinkInfo);
                            }
                            else if (val is RadioUSBInfo)
                            {
                                var rlv = val as RadioUSBInfo;
                                rlv.CopyTo(ob.Value as RadioUSBInfo);
                            }
                            else
                            {
                                // Any other type gets each of its serializable fields copied from
                                // the new object by reflection.
                                MemberInfo[] mif = FormatterServices.GetSerializableMembers(ob.Value.GetType());
                                FormatterServices.PopulateObjectMembers(ob.Value, mif, FormatterServices.GetObjectData(val, mif));
                            }
                        }
                        // The node advances only after a match, so each node is used at most once.
                        nd = nd.NextSibling;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// State shared by the TCPServerID wait loop in Connecting, the accept thread and one
        /// thread per accepted client. active_threads is both the list that Connecting aborts and
        /// the lock for the client handoff and the suspendig decision.
        /// </summary>
        private class Listener 
        {
            public List<Thread> active_threads;
            public TcpListener listen;
            public TCPServerIDInfo info;
            public ProxySerialTCP serial;
            public bool suspendig;
            public ConfigConnect dh;

            /// <summary>
            /// Registers its own thread, then accepts clients until suspendig is set. For each
            /// client it starts a thread that reads an ID and either hands the connection to serial
            /// or holds it until shutdown.
            /// </summary>
            public void AccessThread()
            {
                lock (active_threads)
                {
                    active_threads.Add(Thread.CurrentThread);
                }
                try {
                    while (!suspendig)
                    {

                        // Blocks until a client arrives or the listener is stopped.
                        TcpClient cli = listen.AcceptTcpClient();
                        NetworkStream cli_stream = cli.GetStream();
                        string rem_addr = cli.Client.RemoteEndPoint.ToString();

                        // cli and cli_stream are declared inside the loop, so each client thread
                        // captures its own pair.
                        Thread t = new Thread(delegate () {
                            // запуск асинхронной задачи
                            lock (active_threads)
                            {
                                active_threads.Add(Thread.CurrentThread);
                            }
                            dh.Log("Новое соединение с адреса " + rem_addr);
                            try
                            {
                                String client_id = null;
                                try
                                {
                                    // Polls every 500 ms. Once data is available it reads up to
                                    // 128 bytes, decodes them as ASCII and trims them, and that
                                    // first read is taken as the whole ID.
                                    do
                                    {
                                        Thread.Sleep(500);
                                        if (cli_stream.DataAvailable)
                                        {
                                            Byte[] bytes = new Byte[128];
                                            client_id = System.Text.Encoding.ASCII.GetString(bytes, 0, cli_stream.Read(bytes, 0, bytes.Length)).Trim();
                                        }
                                    } while (client_id == null);
                                    dh.Log("Получено ID " + client_id + " с адреса " + rem_addr);
                                    // On a match the client goes to the proxy connector, and the
                                    // local references are cleared under the lock, so the finally
                                    // below leaves the handed-over connection open. Connecting's
                                    // loop then sees InnerClient and shuts the listener down.
                                    if (client_id == info.ClientID)
                                    {
                                        lock (active_threads)
                                        {
                                            serial.InnerClient = cli;
                                            cli_stream = null;
                                            cli = null;
                                        }
                                        return;
                                    }
                                    // A client with a different ID stays open until shutdown or
                                    // abort, and is then closed in the finally.
                                    while (!suspendig)
                                        Thread.Sleep(500);
                                }
                                catch (ThreadAbortException) { }
                                catch (Exception err)
                                {
                                    dh.Log("Ошибка работы с соединением " + rem_addr + "! " + err.Message);
                                }
                            }
                            finally
                            {
                                if (cli != null)
                                {
                                    try { cli.Close(); }
                                    catch { }
                                }
                                if (cli_stream != null)
                                {
                                    try { cli_stream.Close(); }
                                    catch { }
                                }
                                dh.Log("Завершено соединение с адреса " + rem_addr);
                                // During shutdown the thread stays in the list, because Connecting
                                // is walking that list to abort each thread.
                                if (!suspendig)
                                {
                                    lock (active_threads)
                                    {
                                       active_threads.Remove(Thread.CurrentThread);
                                    }
                                }
                            }
                        });
                        t.Start();
                    }
                }
                catch (ThreadAbortException) { }
                catch (SocketException err)
                {
                    // A SocketException after shutdown comes from stopping the listener and is not
                    // logged.
                    if (!suspendig)
                        dh.Log("Не удалось прослушать новое соединение! " + err.Message);
                }
                finally
                {
                    if (!suspendig)
                    {
                        lock (active_threads)
                        {
                            active_threads.Remove(Thread.CurrentThread);
                        }
                    }
                }
            }
        }
    }
}
