/*
 * Holds the settings for a modem pool link, taking the GSM timeouts and repeat limit from the
 * config node. GsmInfo only reads, casting the base NetConfigInfo to GSMInfo.
 */
using BDConfigTepl;
using SerialTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Конфигурация сети пула модемов
    /// </summary>
    public class ModemPoolConfigConnect : ConfigConnectRead
    {
        public ModemPoolConfigConnect(object connectinfo, ConnectConfigNode connectConf) :
            base(connectinfo, connectConf)
        {
            NetAfterTimeout = connectConf.TimeOutAnswerGSM;
            NetBeforeTimeout = connectConf.TimeOutAfterGSM;
            NetMaxRepeat = connectConf.MaxRepeatGSM;
        }

        public GSMInfo GsmInfo
        {
            get
            {
                return (GSMInfo)NetConfigInfo;
            }
        }

    }
}
