using System;
using System.Threading.Tasks;
using SerialTepl;


namespace ReaderTepl
{
    /// <summary>
    /// Класс для работы через TCP сокет (как сервер)
    /// </summary>
    public class TCPConnectRead : ConnectRead
    {
        /// <param name="ServerMode">Может запустить как на подключение, так и на прослушивание TCP (false - на подключение)</param>
        public TCPConnectRead(bool ServerMode, DirectReador reader, SerialTCP.SetConfigEvent setConfigEvent, SerialTCP.GetConfigEvent getConfigEvent)
            : base(reader)
        {
            // True listens for incoming TCP connections, false connects out.
            if (ServerMode)
                ConnectorSerial = new SerialTCPServer(setConfigEvent, getConfigEvent);
            else
                ConnectorSerial = new SerialTCPClient(setConfigEvent, getConfigEvent);
        }
        /// <summary>
        /// This overload passes no config event handlers.
        /// </summary>
        public TCPConnectRead(bool ServerMode, DirectReador reader) : this(ServerMode, reader, null, null) { }

        public override ConfigConnectRead NewConfig(object configInfo, BDConfigTepl.ConnectConfigNode connectConf)
        {
            ConfigConnectRead crc = new ConfigConnectRead(configInfo, connectConf);
            // Every config created here is kept in _configs.
            _configs.Add(crc);
            return crc;
        }

        /// <summary>
        /// An action of 0 pauses the server and 1 stops it. Any other value only runs after. For a
        /// connector that is not a server, after runs directly.
        /// </summary>
        public void CheckServerAction(int action, Action after)
        {
            var tcp = this.ConnectorSerial as SerialTCPServer;
            if (tcp == null)
                after();
            else
            {
                Action onUI = () =>
                            {
                                if (action==0)
                                tcp.Server.Pause();
                                if (action == 1)
                                    tcp.Server.Stop();
                            };
                // With no synchronization context, the server action and after run inline before
                // this method returns. Otherwise they run on a pool task through the caller's
                // context: the caller returns first, and after runs only once Send has finished.
                var context = System.Threading.SynchronizationContext.Current;
                if (context == null)
                {
                    onUI();
                    after();
                }
                else 
                    new Task(() => { context.Send(_ => onUI(), null); after(); }).Start();
            }

        }
        /// <summary>
        /// Ставит соединение на паузу (останавливает приём и опрос)
        /// </summary>
        public override void Pause()
        {
            CheckServerAction(0, base.Pause);
        }
        /// <summary>
        /// Полностью останавливает соединение (закрывает интерфейс)
        /// </summary>
        public override void stop()
        {
            CheckServerAction(1, base.stop);
        }
    }
}
