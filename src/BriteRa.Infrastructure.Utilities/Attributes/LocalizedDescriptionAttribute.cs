/*
 * Supplies a DescriptionAttribute whose text is read from resources on each access. The
 * constructor builds a ComponentResourceManager over the given type, and Description looks the key
 * up, falling back to the key itself when the lookup is blank.
 */
using System;
using System.ComponentModel;

namespace BriteRa.Infrastructure.Utilities.Attributes
{
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private ComponentResourceManager _resourceManager;
        private string _resourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceManager = new ComponentResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                string displayName = _resourceManager.GetString(_resourceKey);
                return string.IsNullOrWhiteSpace(displayName) ? (_resourceKey ?? "") : displayName;
            }
        }
    }
}
