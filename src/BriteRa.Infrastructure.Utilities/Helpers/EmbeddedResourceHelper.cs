/*
 * Reads an embedded manifest resource as text, defaulting to the assembly that called Read.
 */
using System.IO;
using System.Reflection;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public static class EmbeddedResourceHelper
    {
        public static string Read(string resourceName, Assembly resourceAssembly = null)
        {
            // resourceName must be the full manifest name. A missing resource yields a null
            // stream, and the StreamReader constructor then throws.
            if (resourceAssembly == null)
                resourceAssembly = Assembly.GetCallingAssembly();

            using (Stream stream = resourceAssembly.GetManifestResourceStream(resourceName))
            using (StreamReader streamReader = new StreamReader(stream))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
