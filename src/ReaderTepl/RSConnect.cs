/*
 * Sets up a reader for RS-232 serial connections that owns one serial port connector and exposes
 * its configuration info typed as RS232Info.
 */
using BDConfigTepl;

namespace ReaderTepl
{
    public class RSConfigConnect : ConfigConnectRead
    {
        public RSConfigConnect(object connectinfo, ConnectConfigNode connectConf) : base (connectinfo, connectConf){ }
        /// <summary>
        /// Casts NetConfigInfo on every read, so it throws when the configuration was built from
        /// info of another type.
        /// </summary>
        public SerialTepl.RS232Info RsInfo
        {
            get { return (SerialTepl.RS232Info)NetConfigInfo; }
        }
    }
    public class RSConnectRead : ConnectRead
    {        
        public RSConnectRead(DirectReador reader):base(reader) 
        {
            ConnectorSerial = new SerialTepl.SerialPort();
        } 
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            RSConfigConnect config = new RSConfigConnect(configInfo, connectConf);
            _configs.Add(config);            
            return config;
        } 
    }
}
