using System;
using System.Collections;
using BDConfigTepl;

namespace Utils
{
    /// <summary>
    /// Обход дерева конфигурации и группировка массивов
    /// </summary>
    public static class Navigator
    {
        /// <summary>
        /// Вызывает action для узла и всех его потомков (сверху вниз)
        /// </summary>
        public static void ReqursiveLoop(NodeConfig node, Action<NodeConfig> action)
        {
            ReqursiveLoopFix(node, n =>
            {
                action(n);
                return true;
            });
        }

        /// <summary>
        /// Обход с отсечением: потомки узла обходятся, только если func вернула true
        /// </summary>
        public static void ReqursiveLoopFix(NodeConfig node, Func<NodeConfig, bool> func)
        {
            if (!func(node))
                return;
            foreach (var child in node.ChildNod)
                ReqursiveLoopFix(child, func);
        }

        /// <summary>
        /// База, которой принадлежит узел (первый BDNode среди родителей), или null
        /// </summary>
        public static BDNode FindBDNode(NodeConfig node)
        {
            while (node != null && !(node is BDNode))
                node = node.ParentNode;
            return (BDNode)node;
        }

        /// <summary>
        /// Сортирует копию массива и делит ее на группы элементов, равных по comparer
        /// </summary>
        public static ArrayList[] SplitArray(Array array, IComparer comparer)
        {
            var items = new object[array.Length];
            array.CopyTo(items, 0);
            Array.Sort(items, comparer);
            var groups = new ArrayList();
            ArrayList group = null;
            foreach (var item in items)
            {
                if (group == null || comparer.Compare(group[0], item) != 0)
                    groups.Add(group = new ArrayList());
                group.Add(item);
            }
            return (ArrayList[])groups.ToArray(typeof(ArrayList));
        }
    }
}
