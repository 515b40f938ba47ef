using System.IO.Ports;
using System.Net.Sockets;
using Logging;

namespace ReaderTepl
{   
    /// <summary>
    /// Конфигурация подключения к серверу по TCP Mind
    /// </summary>
    public class TCPMindConfigConnect : ConfigConnectRead
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="connectinfo">Информация о подключении</param>
        public TCPMindConfigConnect(object connectinfo, BDConfigTepl.ConnectConfigNode connectConf) : base(connectinfo, connectConf)
        {
        }
    }
}
