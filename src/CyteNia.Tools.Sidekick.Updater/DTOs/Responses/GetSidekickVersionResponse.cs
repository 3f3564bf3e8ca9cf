/*
 * Carries the latest published version string and its installer download URL.
 */
namespace CyteNia.Tools.Sidekick.Updater.DTOs.Responses
{
    public class GetSidekickVersionResponse
    {
        public string Version { get; set; }
        public string Url { get; set; }
    }
}
