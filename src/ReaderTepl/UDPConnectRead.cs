/*
 * Polls devices over UDP by giving the shared ConnectRead logic a SerialUDP connector. Each new
 * config is registered in the base-class list and then returned.
 */
using BDConfigTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Опрос приборов через UDP-соединение
    /// </summary>
    public class UDPConnectRead : ConnectRead
    {
        public UDPConnectRead(DirectReador reader) : base(reader)
        {
            ConnectorSerial = new SerialTepl.SerialUDP();
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            ConfigConnectRead conf = new ConfigConnectRead(configInfo, connectConf);
            _configs.Add(conf);
            return conf;
        }
    }
}
