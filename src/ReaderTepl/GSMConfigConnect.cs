/*
 * Holds the settings for a GSM link. The constructor copies the GSM answer timeout, the pause
 * timeout and the repeat limit from the config node into the base network fields. GsmInfo reads
 * and writes the base NetConfigInfo as GSMInfo.
 */
using BDConfigTepl;
using SerialTepl;
using System;

namespace ReaderTepl
{
    /// <summary>
    /// Конфигурация сети GSM
    /// </summary>
    public class GSMConfigConnect : ConfigConnectRead
    {
        public GSMConfigConnect( object connectinfo,  ConnectConfigNode connectConf):
            base( connectinfo,  connectConf)
        {
            NetAfterTimeout = connectConf.TimeOutAnswerGSM;
            NetBeforeTimeout = connectConf.TimeOutAfterGSM;
            NetMaxRepeat = connectConf.MaxRepeatGSM;
        }   

        public GSMInfo GsmInfo
        {
            get
            {
                // The cast throws if NetConfigInfo holds an object of another type; setting null
                // is refused below.
                return (GSMInfo)NetConfigInfo;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Для соеденения GSM должны быть Установлены параметры соеденения с модулем GSM");
                }
                NetConfigInfo = value;
            }
        }

    }
}
