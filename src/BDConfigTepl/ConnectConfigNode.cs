using System;
using System.Linq;
using SerialTepl;

namespace BDConfigTepl
{
    /// <summary>
    /// Опрашиваемый объект соединения ("Tepl"."ConfigConnect_cnt"): тайминги, расписание опроса и
    /// настройки связи (ObjectConnectConfig - Info-класс SerialTepl по типу соединения);
    /// дочерние узлы - приборы (DeviceNode)
    /// </summary>
    [Serializable]
    public class ConnectConfigNode : NodeConfig
    {
        /// <summary>
        /// Настройки связи (RS232Info, TCPInfo, GSMInfo ...)
        /// </summary>
        public object ObjectConnectConfig { get; set; }

        public ConnectNode ParentConnect
        {
            get { return ParentNode as ConnectNode; }
        }

        /// <summary>
        /// Ожидание ответа, мс
        /// </summary>
        public int TimeOutAnswer { get; set; }

        /// <summary>
        /// Пауза после ответа, мс
        /// </summary>
        public int TimeOutAfter { get; set; }

        public int MaxRepeat { get; set; }

        public int TimeOutAnswerGSM { get; set; }

        public int TimeOutAfterGSM { get; set; }

        public int MaxRepeatGSM { get; set; }

        /// <summary>
        /// Повторять чтение после ошибки, не дожидаясь следующего окна
        /// </summary>
        public bool RepeatErrorRead { get; set; }

        /// <summary>
        /// Правила опроса по времени ("[d.]hh:mm-hh:mm;...")
        /// </summary>
        public string ReadTimes { get; set; }

        /// <summary>
        /// Период опроса, с
        /// </summary>
        public string ReadPeriod { get; set; }

        /// <summary>
        /// Точка подключения LoraOrion (URL WebSocket)
        /// </summary>
        public string Lora_Orion_Net_point { get; set; }

        /// <summary>
        /// Канал радиомодема (RadioModemLink)
        /// </summary>
        public enRadioLinkMode RadioLinkPortMode { get; set; }

        /// <summary>
        /// Сервер ChirpStack и порт приема uplink (RadioModemLink)
        /// </summary>
        public RadioLinkServerInfo RADIOLINKInfo { get; set; } = new RadioLinkServerInfo();

        public TCPInfo TCPINFO
        {
            get { return ObjectConnectConfig as TCPInfo ?? (ObjectConnectConfig as TCPPulsarModem4kInfo)?.TCP; }
        }

        public int PortName
        {
            get { return (ObjectConnectConfig as RS232Info)?.PortName ?? 0; }
        }

        public int Speed
        {
            get { return (ObjectConnectConfig as RS232Info)?.Speed ?? 0; }
        }

        public int DataBit
        {
            get { return (ObjectConnectConfig as RS232Info)?.DataBits ?? 0; }
        }

        public new DeviceNode[] ChildNod
        {
            get { return base.ChildNod.Cast<DeviceNode>().ToArray(); }
        }

        public DeviceNode[] Devices
        {
            get { return ChildNod; }
        }
    }

    /// <summary>
    /// Сервер ChirpStack и порт, на котором принимаются его uplink-запросы
    /// </summary>
    [Serializable]
    public class RadioLinkServerInfo : SerialChirpStackInfo
    {
        public int IP_Port { get; set; }
    }

    /// <summary>
    /// Объект опроса через шлюз
    /// </summary>
    [Serializable]
    public class GateConfigNode : ConnectConfigNode
    {
    }
}
