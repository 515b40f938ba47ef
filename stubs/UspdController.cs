// Replacement for the UspdController library (the binary USPD controller protocol; a protocol
// host that is not in the repository and is not rebuilt): the members UspdConnectRead calls.
// The connection keeps its endpoint and settings and never connects, so the reader reports the
// USPD as not connected.
using System;
using System.Net;

namespace UspdController.USPD
{
    public enum LogLevel
    {
        Error,
        Warning,
        Debug
    }

    public enum Level
    {
        Error,
        Warning,
        Info,
        Debug
    }

    public enum MessageState
    {
        Sending,
        Success
    }

    public enum ConnectionState
    {
        Disconnected,
        Connected,
        Identified
    }

    public class BaseRequestMessage
    {
        public MessageState State { get; set; }
    }

    /// <summary>
    /// Запись журнала контроллера
    /// </summary>
    public class JournalMessage
    {
        public string Text { get; private set; }
        public Level Level { get; private set; }
        public DateTime Date { get; private set; }

        public static JournalMessage Create(string text, Level level)
        {
            return new JournalMessage { Text = text, Level = level, Date = DateTime.Now };
        }
    }

    public class Connection
    {
        public delegate void DataHandler(byte[] data);

        public static event Action<LogLevel, string> OnLogMessage;

        public event DataHandler OnSendData;
        public event DataHandler OnReceiveData;

        /// <summary>
        /// Подключение к контроллеру по адресу
        /// </summary>
        public Connection(IPEndPoint endPoint)
        {
            RemoteAddress = endPoint.Address.ToString();
            RemotePort = endPoint.Port;
        }

        /// <summary>
        /// Ожидание контроллера на порту
        /// </summary>
        public Connection(int port)
        {
            RemotePort = port;
        }

        public int ResendMaximum { get; set; }
        public int AckTimeout { get; set; }
        public ConnectionState State { get; private set; }
        public string RemoteAddress { get; private set; }
        public int RemotePort { get; private set; }
        public string ConnectionID { get; private set; } = string.Empty;
        public DateTime? LastMessageTime { get; private set; }

        public void WakeUpEventLoop()
        {
            OnLogMessage?.Invoke(LogLevel.Debug, "USPD: нет соединения с контроллером " + RemoteAddress + ":" + RemotePort);
        }

        public void ExternalDisconnect()
        {
            State = ConnectionState.Disconnected;
        }
    }
}
