/*
 * Stores string settings as item elements with a key attribute under a single root element, kept
 * in an in-memory XmlDocument until Save writes it to FileName. The constructor always leaves a
 * root element in place, so the indexer and Find can use DocumentElement without null checks.
 */
using System.IO;
using System.Xml;

namespace PlatformTools
{
    /// <summary>
    /// Настройки "ключ-значение" в XML файле: &lt;settings&gt;&lt;item key="..."&gt;значение&lt;/item&gt;&lt;/settings&gt;.
    /// </summary>
    public sealed class XmlSettings
    {
        private const string ROOT = "settings";
        private const string ITEM = "item";
        private const string KEY = "key";

        private readonly XmlDocument document = new XmlDocument();

        /// <param name="load">Загрузить файл, если он существует</param>
        /// <param name="fileName">Путь к файлу настроек</param>
        public XmlSettings(bool load, string fileName)
        {
            FileName = fileName;

            if (load && File.Exists(fileName))
            {
                try
                {
                    document.Load(fileName);
                }
                catch (XmlException)
                {
                    // A malformed file is discarded and replaced by an empty root, so its old
                    // contents are lost on the next Save; other errors, such as IOException, still
                    // propagate.
                    document.RemoveAll();
                }
            }

            if (document.DocumentElement == null)
            {
                document.AppendChild(document.CreateElement(ROOT));
            }
        }

        public string FileName { get; private set; }

        /// <summary>
        /// Значение по ключу, null если его нет; присвоение null удаляет ключ.
        /// </summary>
        public string this[string key]
        {
            get
            {
                XmlElement item = Find(key);
                return item == null ? null : item.InnerText;
            }
            set
            {
                XmlElement item = Find(key);

                if (value == null)
                {
                    // Deletes only the first matching item, because Find stops at the first match;
                    // a duplicate key from a hand-edited file stays behind and becomes visible
                    // again.
                    if (item != null) document.DocumentElement.RemoveChild(item);
                    return;
                }

                if (item == null)
                {
                    item = document.CreateElement(ITEM);
                    item.SetAttribute(KEY, key);
                    document.DocumentElement.AppendChild(item);
                }

                item.InnerText = value;
            }
        }

        /// <summary>
        /// Сохраняет файл; при ошибке записи бросает исключение.
        /// </summary>
        public void Save()
        {
            document.Save(FileName);
        }

        private XmlElement Find(string key)
        {
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement item = node as XmlElement;
                // Keys are compared case-sensitively, so "Port" and "port" are separate settings;
                // only direct children of the root are searched.
                if (item != null && item.Name == ITEM && item.GetAttribute(KEY) == key) return item;
            }
            return null;
        }
    }
}
