/*
 * Connection reader that uses a SerialTFTPVzliot connector for its link and adds each new plain
 * ConfigConnectRead to the inherited config list, where the base reader picks it up.
 */
using BDConfigTepl;
using DeviceWork;

namespace ReaderTepl
{
    public class TFTPVzliotConnectRead : ConnectRead
    {
        public TFTPVzliotConnectRead(DirectReador reader) : base(reader)
        {
            ConnectorSerial = new SerialTepl.SerialTFTPVzliot();
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            ConfigConnectRead conf = new ConfigConnectRead(configInfo, connectConf);
            _configs.Add(conf);
            return conf;
        }
    }
}
