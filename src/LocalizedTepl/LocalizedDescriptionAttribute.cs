using System.ComponentModel;
using System.Resources;

namespace LocalizedTepl
{
    /// <summary>
    /// Описание свойства из ресурсов типа resourceType; пустая строка ресурса заменяется ключом
    /// в двойных скобках.
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, System.Type resourceType)
        {
            _resourceManager = new ResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string Description => _resourceManager.GetString(_resourceKey) is string s && !string.IsNullOrWhiteSpace(s)
                    ? s
                    : string.Format("[[{0}]]", _resourceKey);
    }
}
