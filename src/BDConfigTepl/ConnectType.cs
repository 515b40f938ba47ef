/*
 * Lists the connection types as an enum and gives one check that separates a container connection
 * from every other type. The enum members take default values from 0 upward in declaration order.
 */
namespace BDConfigTepl
{
    /// <summary>
    /// Типы соединений ("Tepl"."ConnectType".typ_con_id)
    /// </summary>
    public static class ConnectType
    {
        /// <summary>
        /// Values follow position, from RS = 0 to Teleofis = 21, with ContainerConnect at 9.
        /// Inserting or reordering members changes the number of every later member.
        /// </summary>
        public enum enTypeConnect
        {
            RS,
            BACNET_IP,
            TCP,
            GSM,
            TcpMoxaConnect,
            TcpPulsarConnect,
            MindServer,
            CSD_MIND_Connect,
            OPC_UA,
            ContainerConnect,
            PULSAR_SERVER,
            PULSAR_NS2_SERVER,
            UDP_CONNECT,
            TFTP_VZLIOT,
            TvHook,
            modemPool,
            RadioModemPulsar,
            TCP_Pulsar_Modem_4k,
            RADIUSB,
            RadioModemLink,
            LoraOrion,
            Teleofis
        }

        /// <summary>
        /// Реальное соединение - любое, кроме контейнера, который сам составлен из соединений объекта
        /// </summary>
        public static bool IsRealConnection(enTypeConnect type)
        {
            // Only ContainerConnect gives false. An integer cast to the enum that matches no
            // member also counts as real.
            return type != enTypeConnect.ContainerConnect;
        }
    }
}
