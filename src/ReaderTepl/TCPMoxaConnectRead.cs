using SerialTepl;
using Logging;

namespace ReaderTepl
{
    /// <summary>
    /// Реализация подключения TCP как физического компонента
    /// </summary>
    public class TCPMoxaConnectRead : ConnectRead
    {
        /// <summary>
        /// Конструктор подключения
        /// </summary>
        /// <param name="reader">Опрашивающий объект</param>
        public TCPMoxaConnectRead(DirectReador reader)
            : base(reader)
        {
            // This connector carries Moxa converter traffic; the class takes no server-mode flag.
            ConnectorSerial = new SerialTepl.SerialTCPClientMoxa();
        }

        /// <summary>
        /// Создание конфигурации соединения
        /// </summary>
        /// <param name="configInfo">Информация конфигурации соединения</param>
        public override ConfigConnectRead NewConfig(object configInfo, BDConfigTepl.ConnectConfigNode connectConf)
        {
            // Each call adds a new config to _configs, so calling it twice for the same source
            // adds two entries.
            var NewC = new TCPMoxaConfigConnect(configInfo, connectConf);
            _configs.Add(NewC);
            return NewC;
        }

    }
}
