/*
 * Requests an OAuth client-credentials token by posting a form to the token endpoint, then returns
 * the access token from the JSON reply. It returns null when the status is unsuccessful, the body
 * is blank or the token field is absent. Network and JSON errors propagate to the caller. A new
 * HttpClient is created and disposed on each call.
 */
using BriteRa.Infrastructure.Utilities.Extensions;
using BriteRa.Infrastructure.Utilities.Types;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public static class AuthenticationHelper
    {
        public static async Task<string> GetClientCredentialTokenAsync(string accessTokenUrl, string clientId, string clientSecret, string scope = null, string resource = null)
        {
            using (HttpClient client = new HttpClient())
            {
                // The Content-Type pair is sent as an ordinary form field; FormUrlEncodedContent
                // sets the real header itself.
                Dictionary<string, string> requestParams = new Dictionary<string, string>
                {
                    { "Content-Type", "application/x-www-form-urlencoded" },
                    { "client_id", clientId },
                    {"client_secret", clientSecret },
                    { "grant_type", OAuthGrantType.ClientCredentials.GetEnumDescription() }
                };

                // The optional resource and scope are sent only when they are non-blank.
                if (!string.IsNullOrWhiteSpace(resource))
                    requestParams.Add("resource", resource);

                if (!string.IsNullOrWhiteSpace(scope))
                    requestParams.Add("scope", scope);

                using (FormUrlEncodedContent content = new FormUrlEncodedContent(requestParams))
                {
                    HttpResponseMessage response = await client.PostAsync(accessTokenUrl, content);
                    if (response.IsSuccessStatusCode)
                    {
                        string result = await response.Content.ReadAsStringAsync();

                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            AzureAuthResponse authResponse = JsonConvert.DeserializeObject<AzureAuthResponse>(result);
                            return authResponse?.Access_Token;
                        }
                    }
                }
            }

            return null;
        }
    }
}
