/*
 * Runs a TCP server that takes data pushed by devices, decodes it with the protocol for model 187,
 * and delivers archive values to registered reading tasks. Start opens the listener and a thread
 * that accepts clients. Each accepted client gets a new handler thread, and a newer connection
 * replaces the one being handled. The handler reads bytes, logs them as hex, parses packets, and
 * finds the matching task by device type, address and parameter name before pushing each value to
 * it. The shared counter _newConnectionAcceptedCount tells the handler when to quit, either for a
 * new connection or for Stop. Tasks are added, found and cleared under _lockTasks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceWork;
using DeviceTools;
using SerialTepl;
using System.Collections.Generic;
using System.Text;
using Logging;
using ReaderTepl;

/// <summary>
/// Сервер для принятия данных от устройств по протоколу PulsarNS (по TCP)
/// </summary>
internal sealed class TcpDeviceListener
{
    /// <summary>
    /// Only its Port is used, read once in Start.
    /// </summary>
    private readonly PulsarTCPServerNSInfo _ppXStreemInfo;

    /// <summary>
    /// Серверный сокет
    /// </summary>
    private TcpListener _tcpListner;

    /// <summary>
    /// Поток принятия входящих соединений
    /// </summary>
    private Thread _threadListner;

    /// <summary>
    /// Счётчик принятых соединений
    /// </summary>
    private int _newConnectionAcceptedCount;

    /// <summary>
    /// Поток обработки входящего соединения
    /// </summary>
    private Thread _threadParsingData;

    /// <summary>
    /// Текущее обрабатываемое соединение
    /// </summary>
    private TcpClient _currentClient;

    /// <summary>
    /// Работа с протоколом
    /// </summary>
    private readonly DeviceBase _deviceBase = DeviceInitializer.Init(187);

    /// <summary>
    /// Сервис не выполняется
    /// </summary>
    private bool _serviceState = true;

    /// <summary>
    /// Синхронный доступ к списку задач
    /// </summary>
    private readonly object _lockTasks = new object();

    /// <summary>
    /// Список задач
    /// </summary>
    private readonly List<ConfigConnectRead.TaskCurrentPeriod> _taskCurrent =
        new List<ConfigConnectRead.TaskCurrentPeriod>();

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="pulsarTCPServerInfo">Информация о сервере</param>
    public TcpDeviceListener(PulsarTCPServerNSInfo pulsarTCPServerInfo)
    {
        _ppXStreemInfo = pulsarTCPServerInfo;
        try
        {
            // Sets the same model number passed to Init. A failure is logged and construction
            // continues.
            _deviceBase.Model = 187;
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
        }
    }

    /// <summary>
    /// Проверка состояния сервера
    /// </summary>
    /// <returns></returns>
    public bool IsStopped()
    {
        // True until Start succeeds, and set back to true by Stop.
        return _serviceState;
    }

    /// <summary>
    /// Очистка списка задач
    /// </summary>
    public void ClearTasks()
    {
        lock (_lockTasks)
        {
            _taskCurrent.Clear();
        }
    }

    /// <summary>
    /// Добавление задачи на получение текущих значений
    /// </summary>
    /// <param name="task"></param>
    public void AddTask(ConfigConnectRead.TaskCurrentPeriod task)
    {
        lock (_lockTasks)
        {
            _taskCurrent.Add(task);
        }
    }

    /// <summary>
    /// Поиск задачи
    /// </summary>
    /// <param name="typeDevice"></param>
    /// <param name="deviceNumber"></param>
    /// <param name="parameterName"></param>
    /// <returns></returns>
    private ConfigConnectRead.TaskCurrentPeriod FindTask(int typeDevice, string deviceNumber, string parameterName)
    {
        lock (_lockTasks)
        {
            // Returns the first task matching device type, device number and parameter name, or
            // null when none matches.
            return _taskCurrent.Find(x =>
                typeDevice == x.Info.typ_dev &&
                deviceNumber == x.Info.NumbeDev &&
                parameterName == x.Info.ParametrRead);
        }
    }

    /// <summary>
    /// Удаление задачи
    /// </summary>
    /// <param name="task"></param>
    public void RemoveTask(ConfigConnectRead.TaskBase task)
    {
        // Only current-period tasks are held, so other task kinds are ignored. Removal compares by
        // reference.
        if (task is ConfigConnectRead.TaskCurrentPeriod taskCurrent)
        {
            _taskCurrent.RemoveAll(x => x == taskCurrent);
        }
    }

    /// <summary>
    /// Запуск сервера
    /// </summary>
    /// <returns></returns>
    public bool Start()
    {
        try
        {
            // Listens on all local interfaces, using the configured port.
            _tcpListner = new TcpListener(IPAddress.Any, (int)_ppXStreemInfo.Port);
            _tcpListner.Start();
            // The flag is cleared before the accept thread starts, so IsStopped reports running at
            // once.
            _serviceState = false;
            BeginListen();
            return true;
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
            return false;
        }
    }

    /// <summary>
    /// Остановка сервера
    /// </summary>
    public void Stop()
    {
        try
        {
            // Stopping the listener first makes the blocking AcceptTcpClient throw, which ends the
            // accept loop through its catch.
            _tcpListner.Stop();
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
        }

        try
        {
            _serviceState = true;
            StopListen();
        }
        catch (Exception e)
        {
            Logger.AddMessage(e);
        }
    }

    /// <summary>
    /// Установка времени оставления соединения
    /// </summary>
    /// <param name="socket">Соединение</param>
    /// <param name="time">Интервал через который начинает отправлять keep-alive пакеты (в мсек)</param>
    /// <param name="interval">Интервал отправки последующих keep-alive пакетов (по умолчанию 1 сек)</param>
    private static void SetKeepAliveValues(Socket socket, ulong time, ulong interval)
    {
        try
        {
            // Builds the Windows tcp_keepalive structure, three 32-bit little-endian values:
            // on/off, time and interval. For example, a time of 5000 ms is written as bytes 88 13
            // 00 00. Bits above 32 are dropped, and any failure is swallowed.
            var keepAliveValues = new byte[12];
            ulong[] tmp = { 0, 0, 0 };

            // Keep-alive is switched on only when both intervals are non-zero.
            if (time != 0 && interval != 0)
            {
                tmp[0] = 1;
            }
            else
            {
                tmp[0] = 0;
            }

            tmp[1] = time;
            tmp[2] = interval;

            for (var i = 0; i < tmp.Length; i++)
            {
                keepAliveValues[i * 4 + 3] = (byte)(tmp[i] >> 24);
                keepAliveValues[i * 4 + 2] = (byte)(tmp[i] >> 16);
                keepAliveValues[i * 4 + 1] = (byte)(tmp[i] >> 8);
                keepAliveValues[i * 4] = (byte)tmp[i];
            }

            var outValues = BitConverter.GetBytes(0);
            // outValues is a 4-byte buffer for the call's output.
            socket.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, outValues);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Обработчик входящего соединения
    /// </summary>
    /// <param name="objectTcp">Объект TCP</param>
    private void ConnectionHandling(object objectTcp)
    {
        Logger.AddMessage(@"Пакет #tcpResponceHandler" +
                          Thread.CurrentThread.ManagedThreadId.ToString());
        // Null or non-TcpClient arguments are ignored.
        if (objectTcp == null)
        {
            return;
        }

        if (!(objectTcp is TcpClient client))
        {
            return;
        }

        var networkStream = client.GetStream();
        try
        {
            var data = new byte[2048];
            while (true)
            {
                // A count above 1 means a newer connection or Stop has raised the counter. For
                // example, the first client sets it to 1, a second accept raises it to 2, and this
                // loop then exits.
                if (_newConnectionAcceptedCount > 1)
                {
                    break;
                }

                if (!client.Connected)
                {
                    break;
                }

                // Polls every 100 ms while nothing is waiting, so the exit checks above keep
                // running.
                if (!networkStream.DataAvailable)
                {
                    Thread.Sleep(100);
                    continue;
                }

                try
                {
                    int bytes;
                    // Read blocks until data arrives and returns 0 when the peer closes the
                    // connection.
                    while ((bytes = networkStream.Read(data, 0, data.Length)) != 0)
                    {
                        var paket = string.Empty;
                        for (var i = 0; i < bytes; i++)
                        {
                            // Builds the hex dump for the log; bytes 0x01 and 0xA0 become "01 A0
                            // ".
                            paket += data[i].ToString(@"X2");
                            paket += @" ";
                        }

                        Logger.AddMessage("Pulsar.Server.TCP(remoteIP: " +
                                          ((IPEndPoint)client.Client.RemoteEndPoint).Address +
                                          @" remotePort: " +
                                          ((IPEndPoint)client.Client.RemoteEndPoint).Port +
                                          " Data: " +
                                          paket);

                        ParametrsValuesRecieved readPapket = null;
                        try
                        {
                            // The whole 2048-byte buffer is passed by reference, whatever the byte
                            // count read.
                            readPapket = _deviceBase.ParsePacket(ref data);
                        }
                        catch (Exception e)
                        {
                            Logger.AddMessage(e);
                        }

                        // Packets that fail to parse, or that carry no archive list, are skipped
                        // while reading continues.
                        if (readPapket == null || readPapket.ParsingError)
                        {
                            continue;
                        }

                        if (readPapket.ArhivList == null)
                        {
                            continue;
                        }

                        Logger.AddMessage($@"Пакет не содержит архивных данных #{readPapket.NetAdress}");

                        foreach (var arhiv in readPapket.ArhivList)
                        {
                            // Entries with a negative archive type, no values or an empty
                            // parameter name cannot be matched, so they are skipped.
                            if (arhiv.typearh < 0)
                            {
                                continue;
                            }

                            if (arhiv.Arhivs == null)
                            {
                                continue;
                            }

                            if (arhiv.ParametrRead == string.Empty)
                            {
                                continue;
                            }

                            // Leading zeros are trimmed from the address, so 00123 is looked up as
                            // 123.
                            var task =
                                FindTask(
                                    readPapket.TypeDevice,
                                    readPapket.NetAdress.TrimStart('0'),
                                    arhiv.ParametrRead);

                            if (task == null)
                            {
                                continue;
                            }

                            try
                            {
                                // Executing stays true while values are delivered and is reset in
                                // finally, even when delivery fails.
                                task.Executing = true;
                                var logger = new StringBuilder();
                                foreach (var parametrValue in arhiv.Arhivs)
                                {
                                    logger.AppendFormat(
                                        @" Time: {0}, Qualit: {1}, Value: {2} ",
                                        parametrValue.Time,
                                        parametrValue.Qualit,
                                        parametrValue.Value);
                                    try
                                    {
                                        // Each value is sent on its own, so one failure does not
                                        // stop the rest.
                                        task.SendDat(parametrValue);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.AddMessage(e);
                                    }
                                }

                                Logger.AddMessage(@" #MESSAGE FROM DEVICE NAME:" +
                                                  arhiv.ParametrRead +
                                                  @", TYPE:" +
                                                  arhiv.typearh +
                                                  @", SOME VALUES:" +
                                                  logger);
                            }
                            finally
                            {
                                task.Executing = false;
                            }
                        }
                    }
                    // Reached when Read returns 0, meaning the peer closed; this leaves the outer
                    // loop.
                    break;
                }
                catch (System.IO.IOException)
                {
                    // A read error, for example after the client was closed for a replacement,
                    // reports a connection error to every task. The outer loop then checks its
                    // exit conditions again.
                    NotCommunicationTask(DeviceWork.Gui.ErrorTable.ERRORS.NOTCONNECTSERVER);
                }
                catch (Exception e)
                {
                    Logger.AddMessage(e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.AddMessage(@"Пакет #" + e.Message);
            NotCommunicationTask(DeviceWork.Gui.ErrorTable.ERRORS.NOTCONNECTSERVER);
        }
        finally
        {
            try
            {
                // Shuts down both directions before closing the socket and the client.
                client.Client.Shutdown(SocketShutdown.Both);
                client.Client.Close();
                client.Close();
            }
            catch (Exception e)
            {
                Logger.AddMessage(e);
            }
        }

        Logger.AddMessage(@"Пакет #endPaket" +
                          Thread.CurrentThread.ManagedThreadId.ToString());
        // Balances the increment made when this connection was accepted or replaced.
        Interlocked.Decrement(ref _newConnectionAcceptedCount);
    }

    private void NotCommunicationTask(DeviceWork.Gui.ErrorTable.ERRORS errorType)
    {
        // Error marker: current time, quality set to the error code, and value 0.
        var emptyData = new DeviceWork.ParametrValue()
        {
            Time = DateTime.Now,
            Qualit = (int)errorType,
            Value = 0,
        };

        // Every registered task gets the error, whatever its device.
        foreach (var task in _taskCurrent)
        {
            task.Executing = true;
            try
            {
                task.SendDat(emptyData);
            }
            catch (Exception e)
            {
                Logger.AddMessage(e);
            }
            finally
            {
                task.Executing = false;
            }
        }
    }

    #region service TCP

    /// <summary>
    /// Поток получения входящих соединений
    /// </summary>
    private void TcpListenerThread()
    {
        try
        {
            while (true)
            {
                // Принятие входящих соединений
                var newConnection = _tcpListner.AcceptTcpClient();
                // On the first accept the count goes from 0 to 1. Later accepts replace the
                // running handler, but only once its thread has started.
                if (_newConnectionAcceptedCount == 0)
                    Interlocked.Increment(ref _newConnectionAcceptedCount); //New connection has been accepted
                else if (_threadParsingData != null &&
                    _threadParsingData.ThreadState != System.Threading.ThreadState.Unstarted)

                {
                    // Raising the count makes the old handler exit its loop. Closing its client
                    // unblocks a pending Read, and Join waits until the handler has decremented
                    // the count, so it settles back at 1.
                    Interlocked.Increment(ref _newConnectionAcceptedCount); //New connection has been accepted
                    _currentClient?.Close();
                    _threadParsingData.Join();
                    try
                    {
                        _threadParsingData.Abort();
                    }
                    catch
                    {
                        // ignored
                    }
                }
                // Each connection gets a fresh handler thread, and the client is recorded so the
                // next accept or Stop can close it.
                _threadParsingData = new Thread(ConnectionHandling);
                _threadParsingData.Start(newConnection);
                _currentClient = newConnection;
            }
        }
        catch (Exception e)
        {
            // Any exception ends the accept loop, including the one raised when Stop closes the
            // listener.
            Logger.AddMessage(e);
        }
    }

    /// <summary>
    /// Начало открытия соединения
    /// </summary>
    private void BeginListen()
    {
        // Accepting runs on its own thread, so Start returns immediately.
        var start = new ThreadStart(TcpListenerThread);
        _threadListner = new Thread(start);
        _threadListner.Start();
    }

    /// <summary>
    /// Остановка сервера
    /// </summary>
    private void StopListen()
    {
        if (_threadListner != null)
        {
            // The temporary increment makes the handler loop exit. Closing the client unblocks its
            // Read, and Join waits for it before the count is restored.
            Interlocked.Increment(ref _newConnectionAcceptedCount);
            _threadListner.Abort();
            _currentClient?.Close();
            _threadParsingData?.Join();
            Interlocked.Decrement(ref _newConnectionAcceptedCount);
        }
    }
    #endregion
}
