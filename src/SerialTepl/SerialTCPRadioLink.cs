/*
 * Adapts the TCP client to RadioLinkInfo settings and adds raw stream reads and writes. These
 * report copies of the transferred bytes through ReadBytesEvent and WriteBytesEvent.
 */
using System;
using System.Net.Sockets;
using Logging;
namespace SerialTepl
{
    public class SerialTCPRadioLInk : SerialTCPClient, IConnectionStream
    {
        string Con;
        public override bool Connect(object ConInf)
        {
            // Any input that is not RadioLinkInfo yields false without calling the base; only the
            // nested _tcp_info is passed on.
            if (ConInf as RadioLinkInfo == null)
                return false;
            RadioLinkInfo Info = ConInf as RadioLinkInfo;

                return base.Connect( Info._tcp_info);
        }

        public override bool SetConfig(object ConfigInfo)
        {
            if (ConfigInfo as RadioLinkInfo == null)
                return false;
            RadioLinkInfo Info = ConfigInfo as RadioLinkInfo;

            return base.SetConfig( Info._tcp_info);
        }

        public int ReadStream(byte[] dest, int count, int offset = 0)
        {
            // Returns 0 when no bytes are waiting, so the read does not wait on an idle socket; -1
            // means the client is not connected.
            if (tcp_client.Available == 0) return 0;
                var stream = tcp_client.GetStream();
                int vl =  (Connected) ? stream.Read(dest, offset, count) : -1;
            if (vl > 0)
            {
                // Only the vl bytes actually read are copied, so handlers get exactly the received
                // data, e.g. 5 bytes at offset 2 of dest.
                byte[] trl = new byte[vl];
                Array.Copy(dest,offset, trl, 0, vl);
                    ReadBytesEvent(trl);
                
            }
            return vl;
        }

        public int WriteStream(byte[] dest, int count, int offset = 0)
        {
            // Returns -1 when there is no stream or no connection, and also when Write throws.
            if (stream == null || !Connected) return -1;
            try
            {
                stream.Write(dest, offset, count);
                byte[] trl = new byte[count];
                Array.Copy(dest, offset, trl, 0, count);
                    WriteBytesEvent(trl);
                
                return count;
            }
            catch
            {
                return -1;
            }
        }
    }
}
