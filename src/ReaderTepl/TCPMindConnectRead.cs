using Logging;
using SerialTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Реализация подключения TCP как физического компонента
    /// </summary>
    public class TCPMindConnectRead : TCPConnectRead
    {
        /// <summary>
        /// Конструктор подключения. Обязательным параметром является режим сервера
        /// </summary>
        /// <param name="ServerMode">Режим сервера</param>
        public TCPMindConnectRead(bool ServerMode, DirectReador reader)
            : base(ServerMode, reader)
        {
            // The Mind client replaces whatever serial connector the base constructor set, so the
            // server-mode flag passed to the base still applies.
            ConnectorSerial = new SerialTepl.SerialTCPMindClient();
        }

        /// <summary>
        /// Создание конфигурации соединения
        /// </summary>
        /// <param name="configInfo">Информация конфигурации соединения</param>
        public override ConfigConnectRead NewConfig(object configInfo, BDConfigTepl.ConnectConfigNode connectConf)
        {
      
            // Each created config is kept in _configs, so repeated calls add another entry rather
            // than reuse one.
            var NewC = new TCPMindConfigConnect(configInfo, connectConf);
            _configs.Add(NewC);
            return NewC;
        }

    }
}
