using System;

namespace SerialTepl
{
    /// <summary>
    /// Информация о конфигурации TCP сервера с требованием идентификации подключения
    /// </summary>
    [Serializable()]
    public class TCPServerIDInfo
    {
        /// <summary>
        /// Port 20000 applies until it is set, both when deserialized and when built with the
        /// parameterless constructor.
        /// </summary>
        private ushort _port = 20000;
        /// <summary>
        /// Номер порта
        /// </summary>
        [LocalizedTepl.LocalizedDisplayName("IPPortName", typeof(TCPServerIDInfo))]
        [LocalizedTepl.LocalizedCategory("TypeConnectCategory", typeof(TCPServerIDInfo))]
        public ushort Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// An empty ID is the default; the constructor stores whatever it is given, including null.
        /// </summary>
        private string _clientId = string.Empty;
        /// <summary>
        /// ID прибора
        /// </summary>
        [LocalizedTepl.LocalizedDisplayName("ClientIDName", typeof(TCPServerIDInfo))]
        [LocalizedTepl.LocalizedCategory("TypeConnectCategory", typeof(TCPServerIDInfo))]
        public string ClientID
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        public TCPServerIDInfo()
        {
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="port"></param>
        /// <param name="clientID"></param>
        public TCPServerIDInfo(ushort port, string clientID)
        {
            _port = port;
            _clientId = clientID;
        }
    }
}
