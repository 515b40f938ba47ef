using System;
using System.Linq;

namespace BDConfigTepl
{
    /// <summary>
    /// Соединение ("Tepl"."Connect_cnt"): дочерние узлы - опрашиваемые объекты (ConnectConfigNode)
    /// </summary>
    [Serializable]
    public class ConnectNode : NodeConfig
    {
        public ConnectType.enTypeConnect TypeConnect { get; set; }

        /// <summary>
        /// Набор соединений: объекта учета (ConnectsNode) или УСПД (USPDNode, USPDNode2)
        /// </summary>
        public ConnectsNode ParentConnects
        {
            get { return ParentNode as ConnectsNode; }
        }

        /// <summary>
        /// Поток опроса (Starter), которому отдано соединение; 0 - любой
        /// </summary>
        public int Starter_id { get; set; }

        /// <summary>
        /// Объект учета соединения (plc_id)
        /// </summary>
        public int PlaceID { get; set; }

        public new ConnectConfigNode[] ChildNod
        {
            get { return base.ChildNod.Cast<ConnectConfigNode>().ToArray(); }
        }

        public int ChildCount
        {
            get { return base.ChildNod.Length; }
        }

        public int Count
        {
            get { return ChildCount; }
        }

        public ConnectConfigNode this[int index]
        {
            get { return (ConnectConfigNode)base.ChildNod[index]; }
        }
    }
}
