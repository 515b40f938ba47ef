/*
 * Defines Baude, which pairs a speed with a byte parameter. Also defines SerialHttpLora, a TCP
 * server variant that accepts RadioLinkInfo and can check whether a local port can be bound.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using Logging;
using Newtonsoft.Json;
using System.Web;

namespace SerialTepl
{
    public struct Baude
    {
        public int Speed;
        public byte MoxaParam;

        public Baude(int speed,byte param)
        {
            Speed = speed;
            MoxaParam = param;
        }
    }
    public class SerialHttpLora : SerialTCPServer, IConnectionStream
    {

        

        public override bool Connect(object ConInf)
        {
            // Input that is not RadioLinkInfo yields false; only its inner _tcp_info reaches the
            // server base.
            if (ConInf as RadioLinkInfo == null)
                return false;
            RadioLinkInfo Info = ConInf as RadioLinkInfo;

            return base.Connect(Info._tcp_info);
        }

        public bool IsPortAvailable(int port)
        {
            try
            {
                // Binds a listener on all interfaces and releases it at once; any exception, such
                // as the port being in use, gives false.
                TcpListener l = new TcpListener(System.Net.IPAddress.Any, port);
                l.Start();
                l.Stop();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int ReadStream(byte[] dest, int count, int offset)
        {
            throw new NotImplementedException();
        }

        public int WriteStream(byte[] dest, int count, int offset)
        {
            throw new NotImplementedException();
        }

        public SerialHttpLora():base(null,null)
        {
            ;
        }
    }
}
