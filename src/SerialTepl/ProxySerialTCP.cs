/*
 * Lets outside code set or read the TcpClient that the SerialTCP base uses, with no config
 * callbacks and the property hidden from property grids.
 */
using System.ComponentModel;
using System.Net.Sockets;

namespace SerialTepl
{
    public sealed class ProxySerialTCP : SerialTCP
    {
        public ProxySerialTCP():base(null,null) { }
        [Browsable(false)]
        public TcpClient InnerClient
        {
            get
            {
                return tcp_client;
            }
            set
            {
                tcp_client = value;
            }
        }
    }
}
