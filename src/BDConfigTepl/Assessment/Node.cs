using System;
using System.Data;
using System.Linq;

namespace BDConfigTepl.Assessment
{
    /// <summary>
    /// Объект учета ("Tepl"."Places_cnt", id - plc_id): дочерние узлы - вложенные объекты,
    /// ресурсы (ResourceNode), УСПД и набор соединений Connects
    /// </summary>
    [Serializable]
    public class Node : NodeConfig
    {
        public Node() : base(TypeNodeConfig.Assessment)
        {
        }

        /// <summary>
        /// Соединения объекта; null - их нет
        /// </summary>
        public ConnectsNode Connects { get; set; }

        /// <summary>
        /// Шаблоны отчетов, доступные пользователю; usr_id = -1 - все шаблоны
        /// </summary>
        public static UserPatternItems.Item[] GetUserPatternsFromTable(int usr_id, ConnectBDConfig connect)
        {
            return connect.Table("SELECT pat_id, \"Name\" FROM \"Tepl\".\"PaternRep_cnt\" " +
                    "WHERE @p0 = -1 OR pat_id IN (SELECT pat_id FROM \"Tepl\".\"GetUserPatternIds\"(@p0)) ORDER BY pat_id", usr_id)
                .Rows.Cast<DataRow>()
                .Select(row => new UserPatternItems.Item { Num = (int)row[0], id = (int)row[0], name = row[1] as string })
                .ToArray();
        }

        public class UserPatternItems
        {
            /// <summary>
            /// Шаблон отчета: Num и id - pat_id
            /// </summary>
            [Serializable]
            public class Item
            {
                public int Num;
                public string name;
                public int id;
            }
        }
    }

    /// <summary>
    /// Ресурс объекта учета ("Tepl"."Resourse_cnt", id - res_id): дочерние узлы - его параметры
    /// </summary>
    [Serializable]
    public class ResourceNode : NodeConfig
    {
        public ResourceNode() : base(TypeNodeConfig.Plc)
        {
        }
    }
}
