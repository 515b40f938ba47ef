/*
 * Builds USB radio connection settings. A missing port number is filled in beforehand by searching
 * serial ports for one of three driver names.
 */
using SerialTepl;
using BDConfigTepl;
using System;
using System.Collections.Generic;
using System.Text;

namespace ReaderTepl
{
    public class RadioUSBConfigConnect : ConfigConnectRead
    {
        static object ResolveConnectInfo(object connectInfo)
        {
            string[] n = new string[] {StringTable.GetString(157813536), StringTable.GetString(157813588), StringTable.GetString(157813594)};
            RadioUSBInfo rn = connectInfo as RadioUSBInfo;
            // Non-RadioUSBInfo input, and any positive PortName, pass through unchanged.
            if (rn == null || rn.PortName > 0) return connectInfo;
            int port = SerialPort.FindPortByDriverName(n);
            // If no port is found, the original info goes on with its non-positive port.
            if (port <= 0) return rn;
            var d = new RadioUSBInfo();
            // Only the copy d gets the found port, and rn is left untouched here.
            rn.CopyTo(d);
            d.PortName = port;
            return d;
        }
        public RadioUSBConfigConnect(object connectinfo, BDConfigTepl.ConnectConfigNode connectConf) : base(ResolveConnectInfo(connectinfo), connectConf)
        {
        }
    }
}
