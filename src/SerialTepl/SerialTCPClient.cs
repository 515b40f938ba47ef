/*
 * Opens an outgoing TCP connection to the endpoint in tcp_info once the base class accepts the
 * connection info, and logs each attempt. Reconnection reuses this path: when the base allows it,
 * Connect runs again with the stored tcp_info.
 */
using System;
using System.Net.Sockets;
using Logging;

namespace SerialTepl
{
    public class SerialTCPClient : SerialTCP
    {
        public SerialTCPClient(SetConfigEvent setConfigEvent,GetConfigEvent getConfigEvent) : base(setConfigEvent,getConfigEvent)
        {

        }
        public SerialTCPClient():this(null,null)
        {
            
        }
        public override bool Connect(object ConInf)
        {
            // tcp_info is read only after the base call returns true; otherwise nothing is logged
            // and false is returned.
            if (base.Connect(ConInf))
            {
                try
                {
                    History.Info("Устанавливаем соединение с клиентом по адресу " + tcp_info.IPEnd?.ToString());
                    Logger.AddMessage("Устанавливаем соединение с клиентом по адресу " + tcp_info.IPEnd?.ToString());
                    // Each attempt creates a new TcpClient and replaces the tcp_client reference.
                    tcp_client = new TcpClient();
                    tcp_client.Connect(tcp_info.IPEnd);
                    History.Info("Соединение с клиентом по адресу " + tcp_info.IPEnd?.ToString() + " успешно установлено");
                    return true;
                }
                
				catch(SocketException SockExc)
                {
                    History.Error("Не удалось устанавливить соединение с клиентом по адресу " + tcp_info.IPEnd?.ToString());
                    // Socket errors with code 10060 go only to History, while other codes also
                    // reach Logger; either way control falls through to return false.
                    if (SockExc.ErrorCode != 10060)
                        Logger.AddMessage(SockExc);
                }
				catch(Exception ex)
                {
                    Logger.AddMessage(ex);
					return false;
				}
			}
			return false;
		}
        protected override bool TryReconnect()
        {
            if (!base.TryReconnect())
                return false;
            return Connect(tcp_info);
        }
    }
}
