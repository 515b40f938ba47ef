using System.IO.Ports;
using System.Net.Sockets;


namespace ReaderTepl
{
    /// <summary>
    /// Конфиг по TCP-соединению
    /// </summary>
    public class TCPConfigConnect : ConfigConnectRead
    {
        /// <summary>
        /// Конструктор конфига TCP-соединения
        /// </summary>
        /// <param name="connectinfo">Информация о TCP-соединении</param>
        public TCPConfigConnect(object connectinfo, BDConfigTepl.ConnectConfigNode connectConf) : base(connectinfo, connectConf)
        {

        }
    }
}
