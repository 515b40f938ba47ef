/*
 * Serial reader for CSD links: it plugs a SerialMindCSD connector into the RS reading logic and
 * registers every new config as a MindCSDConfigConnect in the reader's config list.
 */
using BDConfigTepl;
using Logging;
using SerialTepl;

namespace ReaderTepl
{
    public class MindCSDConnectRead : RSConnectRead
    {
        public MindCSDConnectRead(DirectReador reader) :
            base(reader)
        {
            ConnectorSerial = new SerialMindCSD();
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            MindCSDConfigConnect config = new MindCSDConfigConnect(configInfo, connectConf);
            _configs.Add(config);
            return config;
        }
    }
}
