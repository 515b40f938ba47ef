/*
 * Builds a radio link configuration whose serial port is filled in automatically when none is set.
 */
using System;
using System.Collections.Generic;

namespace ReaderTepl
{
    public class RadioLinkConfigConnect : ConfigConnectRead
    {
        public RadioLinkConfigConnect(object connectinfo, BDConfigTepl.ConnectConfigNode connectConf)
            : base(GetSerConf(connectinfo), connectConf)
        {
        }

        /// <summary>
        /// Метод проверяет порт, если он указан &lt;= 0, то ищет порт по имени драйвера
        /// </summary>
        private static object GetSerConf(object conf)
        {
            SerialTepl.RadioLinkInfo rs;
            SerialTepl.RadioLinkInfo rs2;
            int port;
            rs = conf as SerialTepl.RadioLinkInfo;
            if(rs == null || rs.PortName > 0)
                return conf;
            // Searches by the three given driver names; a result of zero or less means no port was
            // found, and the info is passed on unchanged.
            port = SerialTepl.SerialPort.FindPortByDriverName("FTDIBUS\\VID_0403", "FTDIBUS\\VID_10C4", "FTDIBUS\\VID_067B");
            if (port <= 0)
                return rs;
            // The found port is written only to this new copy, not to the caller's info object.
            rs2 = new SerialTepl.RadioLinkInfo();
            rs.CopyTo(rs2);
            rs2.PortName = port;
            return rs2;
        }
    }
}
