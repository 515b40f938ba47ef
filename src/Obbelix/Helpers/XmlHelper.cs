/*
 * Helpers for walking and building XmlElement trees, with case-insensitive element-name matching,
 * plus a type lookup by full name across loaded assemblies. XmlSerializationArgs carries a
 * collection-item initializer with a Push/Pop stack, so a caller can change it temporarily and
 * restore it afterwards. Child lookups filter element children by name, and FindChildElement picks
 * the n-th match from that list. Creation helpers take the new node from the element's owner
 * document and attach it straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Obbelix.Helpers {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class XmlAllowNullAttribute : BaseAttribute {
        // empty
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XmlIgnoreCollectionAttribute : BaseAttribute {
        // empty
    }

    public sealed class XmlSerializationArgs {
        private readonly IList<XmlSerializationArgs> cache = new List<XmlSerializationArgs>();

        public XmlSerializationArgs() {
            Clear();
        }

        /// <summary>
        /// The source must be an XmlSerializationArgs, or the cast in Assign throws.
        /// </summary>
        public XmlSerializationArgs(object source) {
            Assign(source);
        }

        public TypeInitializeProc CollectionItemInitializer;

        public void Clear() {
            CollectionItemInitializer = null;
        }
        public void Assign(object source) {
            var src = (XmlSerializationArgs)source;

            CollectionItemInitializer = src.CollectionItemInitializer;
        }

        /// <summary>
        /// Saves a copy of the current initializer. The copy gets its own empty stack, so only the
        /// initializer is stored.
        /// </summary>
        public void Push() {
            var temp = new XmlSerializationArgs();
            temp.Assign(this);

            cache.Add(temp);
        }
        /// <summary>
        /// Restores the most recently pushed settings and discards them, last in first out. Push,
        /// then set a new initializer, then Pop brings back the earlier one.
        /// </summary>
        public void Pop() {
            if (cache.Count <= 0) {
                throw new InvalidOperationException("stack is empty");
            }

            var index = cache.Count - 1;
            Assign(cache[index]);
            cache.RemoveAt(index);
        }
    }

    public static class XmlHelper {
        private static bool ElementNameEquals(string name1, string name2) {
            // An ordinal, case-insensitive compare makes "Item" and "ITEM" match. The public
            // overloads return false for a null node or name.
            return string.Compare(name1, name2, StringComparison.OrdinalIgnoreCase) == 0;
        }
        public static bool ElementNameEquals(XmlNode node1, XmlNode node2) {
            return (node1 != null) && (node2 != null) && ElementNameEquals(node1.Name, node2.Name);
        }
        public static bool ElementNameEquals(XmlNode node1, string name2) {
            return (node1 != null) && (name2 != null) && ElementNameEquals(node1.Name, name2);
        }

        public static string GetPrefferedXmlName(this Type type) {
            var xra = ReflectionHelper.GetAttribute<XmlRootAttribute>(type);

            // Uses the XmlRootAttribute element name when the type has that attribute, otherwise
            // the plain type name.
            return (xra == null) ? type.Name : xra.ElementName;
        }

        /// <summary>
        /// New nodes must come from the same document as the element they are attached to, so an
        /// element without an owner document throws.
        /// </summary>
        private static XmlDocument CheckDocument(this XmlNode node) {
            var document = node.OwnerDocument;
            if (document == null) {
                throw new InvalidOperationException("owner document is not assigned");
            }
            return document;
        }
        public static XmlElement CreateChildElement(this XmlElement node, string name) {
            var result = node.CheckDocument().CreateElement(name);
            node.AppendChild(result);
            return result;
        }
        public static IList<XmlElement> GetChildElements(this XmlElement element, string name = null) {
            // Children that are not elements, such as text, a comment or whitespace, are skipped.
            var children = element.ChildNodes.OfType<XmlElement>();
            return string.IsNullOrEmpty(name) ? children.ToList() : children.Where(e => ElementNameEquals(e, name)).ToList();
        }
        /// <summary>
        /// With three &lt;item&gt; children, index 2 returns the third, and index 3 returns null
        /// rather than throwing.
        /// </summary>
        public static XmlElement FindChildElement(this XmlElement node, string name = null, int index = 0) {
            if (index < 0) {
                throw new ArgumentOutOfRangeException("index");
            }

            var elements = GetChildElements(node, name);

            return (index >= elements.Count) ? null : elements[index];
        }
        public static bool IsEmpty(this XmlElement node) {
            return !node.HasChildNodes && !node.HasAttributes && string.IsNullOrEmpty(node.InnerText);
        }

        public static XmlAttribute CreateChildAttribute(this XmlElement node, string name) {
            var result = node.CheckDocument().CreateAttribute(name);
            // If an attribute with this name already exists, XmlAttributeCollection.Append
            // replaces it.
            node.Attributes.Append(result);
            return result;
        }
        public static XmlAttribute FindChildAttribute(this XmlElement node, string name) {
            return node.GetAttributeNode(name);
        }

        /// <summary>
        /// Scans non-dynamic loaded assemblies and returns the first type whose FullName matches
        /// exactly and case-sensitively, or null. A ReflectionTypeLoadException from any assembly
        /// ends the whole search with null.
        /// </summary>
        public static Type FindType(this string fullName) {
            try {
                return AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.FullName.Equals(fullName));
            } catch (ReflectionTypeLoadException) {
                return null;
            }
        }
    }
}
