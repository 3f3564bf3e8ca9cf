/*
 * Holds an access token and its lifetime in seconds, as returned by the token endpoint.
 */
namespace CyteNia.Tools.Sidekick.Updater.DTOs.Responses
{
    public class AzureAuthResponse
    {
        public string Access_Token { get; set; }
        public long Expires_In { get; set; }
    }
}
