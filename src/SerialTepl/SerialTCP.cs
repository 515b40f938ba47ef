/*
 * Sends requests to a device over a TcpClient and collects the reply until the FindE delegate
 * reports it complete or AfteTime runs out. Connect and SetConfig only store a TCPInfo, which may
 * first pass through the getConfigEvent hook. Nothing in this class creates tcp_client, and its
 * TryReconnect only closes the client and counts attempts. The stream property configures the
 * socket and caches its NetworkStream per client, and SendArray, the stream getter and CloseClient
 * all lock on the instance. reconnectCount and tryCount limit how many reconnects and retries
 * SendArray makes before it returns null.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SerialTepl
{
    public class SerialTCP : SerialPortBase
    {
        #region События SerialTCP

        /// <summary>
        /// Hook that may replace the object given to Connect or SetConfig; the result must be
        /// exactly a TCPInfo to be accepted.
        /// </summary>
        public delegate TCPInfo GetConfigEvent(SerialTCP sender, object conf_info);

        /// <summary>
        /// Hook called by SetConfig after a TCPInfo is stored, with the original ConfigInfo; its
        /// result becomes SetConfig's result.
        /// </summary>
        public delegate bool SetConfigEvent(SerialTCP sender, object conf_info);

        #endregion

        /// <summary>
        /// Send timeout applied to the socket, in milliseconds (20 s).
        /// </summary>
        private const int MAX_WRITE_TIME = 20000;
        private readonly SetConfigEvent setConfigEvent;

        private readonly GetConfigEvent getConfigEvent;

        /// <summary>
        /// Consecutive reconnect attempts; TryReconnect refuses once this passes MaxRepeat.
        /// SendArray resets it after each completed read cycle and sets it to MaxRepeat on errors
        /// it does not retry.
        /// </summary>
        private int reconnectCount;

        /// <summary>
        /// Retries within one SendArray call; reset at the start of that call and by TryReconnect.
        /// </summary>
        private int tryCount;

        protected TCPInfo tcp_info;

        protected TcpClient tcp_client;

        private NetworkStream tcp_stream;
        /// <summary>
        /// The client the cached tcp_stream came from. It is compared by reference, so a replaced
        /// tcp_client forces a new stream.
        /// </summary>
        private Object tcp_owner_stream;

        public SerialTCP(SetConfigEvent setConfigEvent, GetConfigEvent getConfigEvent)
        {
            this.setConfigEvent = setConfigEvent;
            this.getConfigEvent = getConfigEvent;
        }

        /// <summary>
        /// Copies tcp_client to a local first, so the null check and the Connected read see the
        /// same object even if CloseClient clears the field in between.
        /// </summary>
        public override bool Connected
        {
            get
            {
                TcpClient client = tcp_client;
                return (client != null) && client.Connected;
            }
        }

        /// <summary>
        /// Returns the cached stream while it belongs to the current client. Otherwise it turns
        /// Nagle off, sets the send timeout, a receive timeout of AfteTime, lingering off and a
        /// zero send buffer, then takes a new stream if the client is connected. It returns null
        /// when there is no client or when GetStream throws.
        /// </summary>
        protected NetworkStream stream
        {
            get
            {
                lock (this)
                {
                    if (tcp_stream != null && tcp_owner_stream == tcp_client)
                        return tcp_stream;
                    tcp_owner_stream = null;
                    if (tcp_client == null)
                    {
                        tcp_stream = null;
                        return null;
                    }
                    tcp_client.Client.NoDelay = true;
                    tcp_client.SendTimeout = MAX_WRITE_TIME;
                    tcp_client.ReceiveTimeout = AfteTime;
                    tcp_client.LingerState = new LingerOption(false, 0);
                    tcp_client.SendBufferSize = 0;
                    try
                    {
                        if (tcp_client.Connected)
                        {
                            tcp_stream = tcp_client.GetStream();
                            tcp_owner_stream = tcp_client;
                        }
                    }
                    catch
                    {
                        return null;
                    }
                    return tcp_stream;
                }
            }
        }

        /// <summary>
        /// Closes any open client and counts one more attempt, returning false and resetting the
        /// count once it exceeds MaxRepeat. With MaxRepeat 3, calls one to three return true and
        /// the fourth returns false. As a virtual method it can be overridden to open a new
        /// connection; this version opens none.
        /// </summary>
        protected virtual bool TryReconnect()
        {
            tryCount = 0;
            Logging.Logger.AddMessage("SerialTCP.TryReconnect");
            if (Connected) CloseClient();
            if (++reconnectCount > MaxRepeat)
            {
                reconnectCount = 0;
                return false;
            }
            History.Warning("Попытка переподключения #" + reconnectCount + "...");
            Logging.Logger.AddMessage("Попытка переподключенияz #" + reconnectCount + "...");
            return true;
        }

        /// <summary>
        /// Closes the given client and sets the reference to null. It returns the remote endpoint
        /// text read before closing, or null. Exceptions from reading the endpoint or from closing
        /// are swallowed.
        /// </summary>
        protected String CloseClient(ref TcpClient client)
        {
            if (client == null) return null;
            String addr = null;
            try
            {
                try
                {
                    EndPoint ep = client.Client.RemoteEndPoint;
                    if (ep != null) addr = ep.ToString();
                }
                finally
                {
                    client.Close();
                }
            }
            catch
            {
            }
            client = null;
            return addr;
        }

        /// <summary>
        /// Closes the stream and then the client, under the same lock that the stream getter and
        /// SendArray use.
        /// </summary>
        protected void CloseClient()
        {
            lock (this)
            {
                if (tcp_stream != null)
                {
                    try
                    {
                        tcp_stream.Close();
                    }
                    catch
                    {
                    }
                    tcp_stream = null;
                }
                Logging.Logger.AddMessage("CloseClient()");
                CloseClient(ref tcp_client);
            }
        }

        /// <summary>
        /// Stores the connection settings without opening a socket. A null ConInf, or anything
        /// other than exactly TCPInfo after the hook, gives false.
        /// </summary>
        public override bool Connect(object ConInf)
        {
            if (ConInf == null) return false;
            object conf_info = ConInf;
            if (getConfigEvent != null) conf_info = getConfigEvent(this, conf_info);
            if (conf_info != null && conf_info.GetType() == typeof (TCPInfo))
            {
                tcp_info = (TCPInfo) conf_info;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Close()
        {
            Logging.Logger.AddMessage("SerialTCP.Close");
            CloseClient();
        }

        /// <summary>
        /// Unlike Connect, a null ConfigInfo returns true; it still resets reconnectCount.
        /// setConfigEvent receives the original ConfigInfo, not the hook's result.
        /// </summary>
        public override bool SetConfig(object ConfigInfo)
        {
            reconnectCount = 0;
            if (ConfigInfo == null) return true;
            object conf_info = ConfigInfo;
            if (getConfigEvent != null) conf_info = getConfigEvent(this, conf_info);
            if (conf_info != null && conf_info.GetType() == typeof (TCPInfo))
            {
                tcp_info = (TCPInfo) conf_info;
                if (setConfigEvent != null) return setConfigEvent(this, ConfigInfo);
                return true;
            }
            return false;
        }

        public override object GetConfig()
        {
            return tcp_info;
        }

        public override int TypeConnect
        {
            get { return 2; }
        }

        /// <summary>
        /// Bytes the socket has received and not yet read; tcp_client must exist.
        /// </summary>
        public override int CanRead
        {
            get { return tcp_client.Available; }
        }

        /// <summary>
        /// Reads cnt bytes one at a time. Each ReadByte blocks up to the receive timeout (AfteTime)
        /// set by the stream getter; an end-of-stream result of -1 is stored as 255.
        /// </summary>
        public override byte[] ReadBytes(int cnt)
        {
            var buff = new byte[cnt];
            for (int i = 0; i < cnt; i++)
            {
                buff[i] = (byte) stream.ReadByte();
            }
            return buff;
        }

        /// <summary>
        /// Writes OutBytes and waits for the reply. It returns the bytes received once FindE
        /// returns 0, or null after all tries. Each pass drains stale input, waits BefoTime and
        /// writes, then polls every 10 ms until FindE says done or reports 2, or until AfteTime ms
        /// pass. A read timeout, a 2 result, a write timeout or a reset connection retries, up to
        /// MaxRepeat passes; other errors close the client and end the loop.
        /// </summary>
        public override byte[] SendArray(byte[] OutBytes)
        {
            var Soft_out = new StringBuilder();
            // The sent bytes as one char each, the form FindE compares replies against.
            foreach (byte v in OutBytes) Soft_out.Append(Convert.ToChar(v));

            // отправить запрос на прибор
            lock (this)
            {
                tryCount = 0;
                bool is_try = true;
                // пока есть коннетк
                while (is_try && (Connected || TryReconnect()))
                {
                    is_try = false;
                    bool write_done = false;
                    try
                    {
                        // очистить буфер
                        while (stream.DataAvailable) stream.ReadByte();
                        // ждать конца передачи
                        System.Threading.Thread.Sleep(BefoTime);
                        // записать в прибор
                        stream.Write(OutBytes, 0, OutBytes.Length);
                        // выдать событие для истории коммуникации
                        if (OutBytes.Length != 0) ChangePinState(Pin.TXD, PinState.Blink);
                        WriteBytesEvent(OutBytes);
                        // Tells the general catch below whether a failure came while sending or
                        // while receiving.
                        write_done = true;
                        bool ok = false;
                        int dataBufIndex = 0;

                        // выделить буфер для данных с прибора
                        var data_buf = new byte[4096];
                        //
                        // главный цикл
                        //
                        // проверить наличие данных из прибора
                        // вызывать до тех пор пока таймаут не закончится или данные дочитаются.
                        DateTime tstart = DateTime.Now;
                        // sb mirrors data_buf as text for FindE. data_buf caps a reply at 4096
                        // bytes, after which reading stops and only FindE or the timeout can end
                        // the wait.
                        StringBuilder sb = new StringBuilder();
                        int res;
                        do
                        {
                            bool DataAvailable = false;
                            // получить данные с прибора
                            while (dataBufIndex < data_buf.Length && stream.DataAvailable)
                            {
                                DataAvailable = true;
                                data_buf[dataBufIndex] = (byte) stream.ReadByte();
                                sb.Append(Convert.ToChar(data_buf[dataBufIndex++]));
                                byte[] rv_mass = new byte[dataBufIndex];
                                Array.Copy(data_buf, rv_mass, rv_mass.Length);
                            }
                            if (!DataAvailable)
                                System.Threading.Thread.Sleep(10);
                            else
                                ChangePinState(Pin.RXD, PinState.Blink);
                            // FindE returns 0 for a complete reply, 1 to keep reading and 2 for a
                            // CRC error. A 2 ends the wait early and then takes the same retry
                            // path as a timeout, because ok stays false.
                            res = FindE(Soft_out.ToString(), sb.ToString());
                            switch (res)
                            {
                                case 0:
                                    ok = true;
                                    break;
                                case 2:
                                    Log("SendArray", "CRCError! data_buf_index=" + dataBufIndex.ToString());
                                    var v = new byte[dataBufIndex];
                                    Array.Copy(data_buf, v, v.Length);
                                    Log("SendArray", "Принято при CRC ERROR");
                                    ReadBytesEvent(v);
                                    Log("SendArray", "CRC ERROR");
                                    History.Warning("CRC ERROR");
                                    reconnectCount = 0;
                                    break;
                                case 1:
                                    break;
                            }
                        } while (!ok
                                 && (DateTime.Now.Subtract(tstart).TotalMilliseconds < AfteTime) && (res != 2));
                        // Reached after every full read cycle, successful or not, so the reconnect
                        // count starts over.
                        reconnectCount = 0;

                        // получить данные из прибора
                        var ret_mass = new byte[dataBufIndex];
                        Array.Copy(data_buf, ret_mass, ret_mass.Length);
                        // Whatever arrived is reported to listeners, even on timeout.
                        ReadBytesEvent(ret_mass);
                        if (ok)
                        {
                            return ret_mass;
                        }
                        else
                        {
                            Log("SendArray", "Таймаут чтения данных из прибора превышен.");
                            History.Warning("Таймаут чтения данных из прибора превышен.");
                            is_try = true;
                        }
                    }
                    catch (System.IO.IOException e)
                    {
                        // Decides between retrying and giving up by socket error code. Network
                        // failures and unknown codes set reconnectCount to MaxRepeat, so the next
                        // call's TryReconnect refuses once. Timeouts and resets retry.
                        SocketError code = (e.InnerException as SocketException).SocketErrorCode;
                        switch (code)
                        {
                            case SocketError.NetworkDown:
                            case SocketError.NetworkUnreachable:
                            case SocketError.NetworkReset:
                                reconnectCount = MaxRepeat;
                                Log("SendArray", "Сеть не доступна");
                                History.Error("Сеть не доступна");
                                break;
                            case SocketError.TimedOut:
                                Log("SendArray", "Таймаут записи данных в прибор превышен..");
                                History.Error("Таймаут записи данных в прибор превышен.");
                                // Повторить неудачу
                                is_try = true;
                                break;
                            case SocketError.ConnectionAborted:
                            case SocketError.ConnectionReset:
                                History.Error("Соединение сброшено");
                                Log("SendArray", "Соединение сброшено или таймаут");
                                // Повторить неудачу
                                is_try = true;
                                break;
                            default:
                                reconnectCount = MaxRepeat;
                                Log("SendArray", "Неопределенная ошибка сокета " + code);
                                History.Error("Неопределенная ошибка сокета " + code);
                                break;
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        Log("SendArray", "Поток закрыт");
                    }
                    catch (Exception e)
                    {
                        if (write_done)
                            History.Warning(
                                "Сетевая ошибка при приеме! " + e.Message);
                        else
                            History.Warning(
                                "Сетевая ошибка при передаче! " + e.Message);
                        Logging.Logger.AddMessage(e);
                        reconnectCount = MaxRepeat;
                    }
                    //
                    if (is_try)
                    {
                        // With MaxRepeat 3, the third failed pass ends the loop and the call
                        // returns null.
                        if (++tryCount >= MaxRepeat) break;
                    }
                    else
                    {
                        // Errors that are not retried close the client, and the while loop ends
                        // because is_try is false.
                        Log("SendArray", "isTry=false");
                        // разорвать соединение
                        CloseClient();
                    }
                } // while
            }
            return null;
        }

        /// <summary>
        /// Runs the system ping with adr as its only argument. CheckHostName refuses strings that
        /// are not a host name or address. At the first output line containing adr it returns
        /// whether ping exited with code 0; otherwise it returns false when the output ends. Both
        /// paths wait for the process to exit.
        /// </summary>
        public bool Ping(String adr)
        {
            if (Uri.CheckHostName(adr) == UriHostNameType.Unknown)
            {
                return false;
            }
            Process p = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    FileName = "ping",
                    Arguments = adr,
                    CreateNoWindow = true
                }
            };
            p.Start();
            String line;
            do
            {
                line = p.StandardOutput.ReadLine();
                if (line == null)
                {
                    // A null line goes to the loop test, which then ends the loop.
                    continue;
                }
                // Matching is a plain substring search for adr in the line.
                if (line.IndexOf(adr) >= 0)
                {
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            while (line != null);
            p.WaitForExit();
            return false;
        }
    }
}
