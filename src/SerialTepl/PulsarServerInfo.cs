using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Порт, на котором сервер Пульсар ждёт входящие подключения приборов.
    /// </summary>
    [Serializable]
    public class PulsarServerInfo
    {
        [DisplayName("Порт")]
        public int Port { get; set; }
    }

    /// <summary>
    /// Порт TCP-сервера Пульсар NS.
    /// </summary>
    [Serializable]
    public class PulsarTCPServerNSInfo
    {
        [DisplayName("Порт")]
        public int Port { get; set; }
    }
}
