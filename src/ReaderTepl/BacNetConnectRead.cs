using BDConfigTepl;
using SerialTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Подключение для чтения по протоколу BACnet (UDP)
    /// </summary>
    public class BacNetConnectRead : ConnectRead
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="reader"></param>
        public BacNetConnectRead(DirectReador reader) : base(reader)
        {
            ConnectorSerial = new BacNetUDP();
            // Bytes the BACnet UDP connector receives and sends are passed to this connection's
            // OnGetBytesPort and OnSendBytesPort handlers.
            ConnectorSerial.InfoGetBytes = new SerialBytes(OnGetBytesPort);
            ConnectorSerial.InfoSendBytes = new SerialBytes(OnSendBytesPort);
        }

        /// <summary>
        /// Создание новой конфигурации
        /// </summary>
        /// <param name="configInfo"></param>
        /// <param name="connectConf"></param>
        /// <returns></returns>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            var config = new ConfigConnectRead(configInfo, connectConf);
            // Each call adds a new config, even for arguments already added, since nothing checks
            // _configs for duplicates.
            _configs.Add(config);
            return config;
        }
    }
}
