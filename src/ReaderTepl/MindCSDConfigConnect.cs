/*
 * Holds the settings for a CSD link. The constructor copies the GSM answer timeout, the pause
 * timeout and the repeat limit from the config node into the base network fields. MindCSDInfo
 * reads and writes the base NetConfigInfo as MindCSDInfo.
 */
using BDConfigTepl;
using SerialTepl;
using System;

namespace ReaderTepl
{
    /// <summary>
    /// Конфигурация соединения CSD
    /// </summary>
    public class MindCSDConfigConnect : ConfigConnectRead
    {
        public MindCSDConfigConnect(object connectinfo, ConnectConfigNode connectConf) :
            base(connectinfo, connectConf)
        {
            NetAfterTimeout = connectConf.TimeOutAnswerGSM;
            NetBeforeTimeout = connectConf.TimeOutAfterGSM;
            NetMaxRepeat = connectConf.MaxRepeatGSM;
        }

        public MindCSDInfo MindCSDInfo
        {
            get
            {
                // The cast throws if NetConfigInfo holds an object of another type; setting null
                // is refused below.
                return (MindCSDInfo)NetConfigInfo;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Для соеденения CSD должны быть Установлены параметры соеденения с модулем CSD");
                }

                NetConfigInfo = value;
            }
        }

    }
}
