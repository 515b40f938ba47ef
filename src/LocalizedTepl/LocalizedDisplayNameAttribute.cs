/*
 * Display-name attribute that looks up its text by key in the resources of the given type; a
 * missing or blank entry shows as the key in double brackets, so key Name gives "[[Name]]".
 */
using System.ComponentModel;
using System.Resources;

namespace LocalizedTepl
{
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceKey;

        public LocalizedDisplayNameAttribute(string resourceKey, System.Type resourceType)
        {
            _resourceManager = new ResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string DisplayName => _resourceManager.GetString(_resourceKey) is string s && !string.IsNullOrWhiteSpace(s)
                    ? s
                    : string.Format("[[{0}]]", _resourceKey);
    }
}
