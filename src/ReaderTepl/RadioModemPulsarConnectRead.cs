/*
 * A serial reader for Pulsar radio modems that uses a Pulsar serial connector and creates one
 * config per connection.
 */
using Logging;
using BDConfigTepl;
using SerialTepl;

namespace ReaderTepl
{
    public class RadioModemPulsarConnectRead : RSConnectRead
    {
        public RadioModemPulsarConnectRead(DirectReador reader) : base(reader) 
        { 
            ConnectorSerial = new SerialRadioModemPulsar();            
        }
        public override ConfigConnectRead NewConfig(object configInfo, BDConfigTepl.ConnectConfigNode connectConf) 
        {
            var net = new RadioModemPulsarConfigConnect(configInfo, connectConf);
            // The new config is added to the inherited _configs list, and the caller gets that
            // same instance back.
            _configs.Add(net);
            return net;
        }
    }
}
