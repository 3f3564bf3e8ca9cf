/*
 * Finds a localised string by locating a resource type inside the given type's assembly. It can
 * then format the string with arguments supplied as a JSON string array. Any failure along the way
 * yields null.
 */
using Newtonsoft.Json;

using System;
using System.ComponentModel;
using System.Linq;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public static class ResourceManagerHelper
    {
        public static string BuildResource(Type type, string resourceName, string resourceKey, string jsonResourceParams, string resourcePrefixFolderLocation = "Resources")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(resourceName) || string.IsNullOrWhiteSpace(resourceKey))
                    return null;

                var assembly = type.Assembly;

                Type[] allTypes = assembly.GetTypes();
                // Prefix match on AssemblyName.Folder.resourceName: the first type whose full name
                // starts with it wins, so "Errors" can also match "ErrorsExtra".
                Type resourceType = allTypes?.FirstOrDefault(x => x.FullName.StartsWith($"{assembly.GetName().Name}.{resourcePrefixFolderLocation}.{resourceName}"));

                if (resourceType == null)
                    return null;

                string[] arguments = null;
                if (!string.IsNullOrWhiteSpace(jsonResourceParams))
                    arguments = JsonConvert.DeserializeObject<string[]>(jsonResourceParams);

                ComponentResourceManager manager = new ComponentResourceManager(resourceType);

                // A missing key makes GetString return null. Formatting that null throws, and the
                // catch below then returns null.
                return arguments == null || arguments.Length == 0 ? manager.GetString(resourceKey) : string.Format(manager.GetString(resourceKey), arguments);
            }
            catch
            {
                return null;
            }
        }
    }
}
