/*
 * Holds the access token read from a token endpoint's JSON reply.
 */
namespace BriteRa.Infrastructure.Utilities.Types
{
    public class AzureAuthResponse
    {
        public string Access_Token { get; set; }
    }
}
