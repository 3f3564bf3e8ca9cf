/*
 * Gives typed access to Shared.resx entries through a ResourceManager, which looks each name up
 * for the current UI culture.
 */
using System.Resources;

namespace CyteNia.Tools.Sidekick.Resources
{
    /// <summary>
    /// Strings of Shared.resx.
    /// </summary>
    internal static class Shared
    {
        static readonly ResourceManager _resourceManager = new ResourceManager(typeof(Shared));

        internal static string Exit => _resourceManager.GetString(nameof(Exit));
    }
}
