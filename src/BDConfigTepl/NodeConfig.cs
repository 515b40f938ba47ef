using System;
using System.Collections.Generic;

namespace BDConfigTepl
{
    /// <summary>
    /// Узел дерева конфигурации
    /// </summary>
    [Serializable]
    public class NodeConfig
    {
        public enum TypeNodeConfig
        {
            Database,
            Assessment,
            Plc,
            Resource,
            Connects,
            SourceMessage
        }

        private readonly List<NodeConfig> childs = new List<NodeConfig>();
        private bool locked;

        public NodeConfig()
        {
        }

        protected NodeConfig(TypeNodeConfig typ)
        {
            this.typ = typ;
        }

        public TypeNodeConfig typ { get; protected set; }

        /// <summary>
        /// id записи в базе
        /// </summary>
        public int id { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Родитель; не сериализуется, чтобы ветвь (например, справочники) передавалась без остального дерева
        /// </summary>
        [field: NonSerialized]
        public NodeConfig ParentNode { get; set; }

        /// <summary>
        /// Копия списка дочерних узлов
        /// </summary>
        public virtual NodeConfig[] ChildNod
        {
            get { return childs.ToArray(); }
        }

        public void AddChild(NodeConfig node)
        {
            childs.Add(node);
            node.ParentNode = this;
        }

        public void ClearChild()
        {
            childs.Clear();
        }

        /// <summary>
        /// Узел занят опросом; взятие и снятие учитывается в SubLockedCount всех родителей
        /// </summary>
        public bool Locked
        {
            get { return locked; }
            set
            {
                if (locked == value)
                    return;
                locked = value;
                for (var node = ParentNode; node != null; node = node.ParentNode)
                    node.SubLockedCount += value ? 1 : -1;
            }
        }

        /// <summary>
        /// Число занятых узлов среди потомков
        /// </summary>
        public int SubLockedCount { get; private set; }
    }
}
