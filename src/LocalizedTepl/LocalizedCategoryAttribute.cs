using System.ComponentModel;
using System.Resources;

namespace LocalizedTepl
{
    /// <summary>
    /// Категория свойства из ресурсов типа resourceType; как у LocalizedDisplayNameAttribute,
    /// пустая строка ресурса заменяется ключом в двойных скобках.
    /// </summary>
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        private readonly ResourceManager _resourceManager;

        public LocalizedCategoryAttribute(string resourceKey, System.Type resourceType) : base(resourceKey)
        {
            _resourceManager = new ResourceManager(resourceType);
        }

        protected override string GetLocalizedString(string value)
        {
            return _resourceManager.GetString(value) is string s && !string.IsNullOrWhiteSpace(s)
                ? s
                : string.Format("[[{0}]]", value);
        }
    }
}
