/*
 * Builds Pulsar radio modem connection settings, taking network timeouts and the repeat limit from
 * the configuration's GSM fields.
 */
using SerialTepl;
using BDConfigTepl;

namespace ReaderTepl
{
    public class RadioModemPulsarConfigConnect : ConfigConnectRead
    {
        public RadioModemPulsarConfigConnect(object connectinfo, BDConfigTepl.ConnectConfigNode connectConf) : base(connectinfo, connectConf)
        {
            // The answer timeout feeds NetAfterTimeout, while the after timeout feeds
            // NetBeforeTimeout.
            NetAfterTimeout = connectConf.TimeOutAnswerGSM;
            NetBeforeTimeout = connectConf.TimeOutAfterGSM;
            NetMaxRepeat = connectConf.MaxRepeatGSM;
        }
        /// <summary>
        /// A direct cast, so a NetConfigInfo of another type throws InvalidCastException.
        /// </summary>
        public RadioModemPulsarInfo RadioModemPulsarinfo { get { return (RadioModemPulsarInfo)(NetConfigInfo); } }
    }
}
