using System;
using System.Net;
using BDConfigTepl.Dictionary;

namespace BDConfigTepl
{
    /// <summary>
    /// Набор соединений объекта учета ("Tepl"."Connect_cnt" с его plc_id)
    /// </summary>
    [Serializable]
    public class ConnectsNode : NodeConfig
    {
        public ConnectsNode(DictionariesNode dictionaries, ConnectBDConfig connect) : this(TypeNodeConfig.Connects)
        {
            DisplayName = "Соединения";
        }

        protected ConnectsNode(TypeNodeConfig typ) : base(typ)
        {
        }

        /// <summary>
        /// Объект учета, которому принадлежат соединения
        /// </summary>
        public Assessment.Node ParentPlaceNode
        {
            get { return ParentNode as Assessment.Node; }
        }

        public int Count
        {
            get { return ChildNod.Length; }
        }

        public ConnectNode this[int index]
        {
            get { return ChildNod[index] as ConnectNode; }
        }
    }

    /// <summary>
    /// Узел УСПД: общий для всех соединений под ним клиент
    /// </summary>
    public interface IUSPDNode
    {
    }

    /// <summary>
    /// УСПД с двоичным протоколом ("Tepl"."USPD_cnt", Version = 1)
    /// </summary>
    [Serializable]
    public class USPDNode : ConnectsNode, IUSPDNode
    {
        public USPDNode() : base(TypeNodeConfig.SourceMessage)
        {
        }

        /// <summary>
        /// Подключаться к УСПД автоматически
        /// </summary>
        public bool AutoLoad { get; set; }

        /// <summary>
        /// Основной адрес УСПД (null - не задан)
        /// </summary>
        public IPEndPoint PriorityIP { get; set; }

        /// <summary>
        /// УСПД подключается сам (программа - сервер)
        /// </summary>
        public bool SlaveOn { get; set; }

        public int MaxRepeat { get; set; }

        /// <summary>
        /// Ожидание подтверждения, мс
        /// </summary>
        public uint TimeOutSend { get; set; }

        /// <summary>
        /// Период проверки связи, мс
        /// </summary>
        public uint PeriodTest { get; set; }
    }

    /// <summary>
    /// УСПД с REST API ("Tepl"."USPD_cnt", Version = 2)
    /// </summary>
    [Serializable]
    public class USPDNode2 : ConnectsNode, IUSPDNode
    {
        public USPDNode2() : base(TypeNodeConfig.SourceMessage)
        {
        }

        public string API_IPAddress { get; set; }

        public int Port { get; set; }

        public string Login { get; set; }

        public string Paswprd { get; set; }
    }
}
