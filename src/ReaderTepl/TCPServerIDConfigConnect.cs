using System.IO.Ports;
using System.Net.Sockets;

namespace ReaderTepl
{
    /// <summary>
    /// Конфигурация подключения к серверу по TCP ServerID
    /// </summary>
    public class TCPServerIDConfigConnect : ConfigConnectRead
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="connectinfo">Информация о подключении</param>
        public TCPServerIDConfigConnect(object connectinfo, BDConfigTepl.ConnectConfigNode connectConf) : base(connectinfo, connectConf)
        {
            
        }

        /// <summary>
        /// Метод сброса времени последнего опроса.
        /// Метод генерит событие сброса времени последнего опроса всем опрашиваемым УСПД
        /// </summary>
        public void Reset_LastTimeRead()
        {
            // Forwards to shed, which raises the reset event for every polled device, so the next
            // poll is not held back by earlier read times.
            shed.Reset_LastTimeRead();
        }
    }
}
