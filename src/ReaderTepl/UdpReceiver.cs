/*
 * Listens for UDP packets on the port taken from the server info. Start binds the socket and runs
 * a background thread that receives packets and logs their size and sender. Stop closes the
 * socket, and that ends the thread. Archive tasks can be added and cleared from other threads
 * while the listener runs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Logging;

namespace ReaderTepl
{
    /// <summary>
    /// UDP-сервер приёма пакетов приборов Пульсар на порту объекта (TCP-аналог - TcpDeviceListener).
    /// Держит задания чтения архивов объекта; разбор пакетов протокола Пульсар в исходниках
    /// отсутствует, поэтому принятые пакеты только учитываются в журнале.
    /// </summary>
    public class UdpReceiver
    {
        private readonly SerialTepl.PulsarServerInfo info;
        /// <summary>
        /// Accessed only under lock(tasks), because AddTask and ClearTasks can be called from
        /// threads other than the receiver thread.
        /// </summary>
        private readonly List<ConfigConnectRead.TaskArhLacking> tasks = new List<ConfigConnectRead.TaskArhLacking>();
        private UdpClient client;
        private Thread thread;

        public UdpReceiver(SerialTepl.PulsarServerInfo info)
        {
            this.info = info;
        }

        public bool Start()
        {
            try
            {
                // Binding throws SocketException if the port is taken; the catch below turns that
                // into false.
                client = new UdpClient(info.Port);
                // As a background thread, it does not keep the process alive once the foreground
                // threads finish.
                thread = new Thread(Receive) { IsBackground = true, Name = "UDP " + info.Port };
                thread.Start();
                return true;
            }
            catch (SocketException ex)
            {
                Logger.Error(ex, "Не удалось открыть UDP-порт " + info.Port);
                client = null;
                return false;
            }
        }

        public void Stop()
        {
            // Closing the client makes a blocked Receive throw, which ends the receiver thread.
            // Setting the field to null makes IsStopped return true.
            client?.Close();
            client = null;
        }

        public bool IsStopped()
        {
            return client == null;
        }

        public void ClearTasks()
        {
            lock (tasks)
                tasks.Clear();
        }

        public void AddTask(ConfigConnectRead.TaskArhLacking task)
        {
            lock (tasks)
                tasks.Add(task);
        }

        private void Receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Reads the client field again on each pass, so after Stop sets it to null the loop
            // ends even without an exception.
            for (UdpClient udp = client; udp != null; udp = client)
            {
                try
                {
                    byte[] packet = udp.Receive(ref from);
                    Logger.Debug(string.Format("UDP {0}: пакет {1} байт от {2}", info.Port, packet.Length, from));
                }
                catch (Exception)
                {
                    // Any failure ends the thread, including the exception thrown when Stop closes
                    // the socket. The thread is not restarted here.
                    return;
                }
            }
        }
    }
}
