/*
 * Serial reader for GSM links: it plugs a SerialGSM connector into the RS reading logic and
 * registers every new config as a GSMConfigConnect in the reader's config list.
 */
using BDConfigTepl;
using Logging;
using SerialTepl;

namespace ReaderTepl
{
    public class GSMConnectRead : RSConnectRead
    {
        public GSMConnectRead(DirectReador reader) :
            base(reader)
        {
            ConnectorSerial = new SerialGSM();
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            GSMConfigConnect config = new GSMConfigConnect(configInfo, connectConf);
            _configs.Add(config);
            return config;
        }
    }
}
