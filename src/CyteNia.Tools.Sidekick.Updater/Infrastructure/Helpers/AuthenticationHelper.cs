/*
 * Gets an OAuth client-credentials access token. AuthenticateAsync reads the client id, secret,
 * token endpoint and scope from settings and passes them to GetClientCredentialTokenAsync. That
 * method posts a form-encoded request and turns the JSON reply into a token plus an absolute UTC
 * expiry. GetAccessTokenAsync keeps only the token and drops the expiry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CyteNia.Tools.Sidekick.Updater.DTOs.Responses;
using Newtonsoft.Json;

namespace CyteNia.Tools.Sidekick.Updater.Infrastructure.Helpers;

public static class AuthenticationHelper
{
    public static async Task<string> GetAccessTokenAsync()
    {
        var authResult = await AuthenticateAsync();
        return authResult.Item1;
    }

    /// <summary>
    /// Returns the token and its UTC expiry. The token is null and the expiry is DateTime.MinValue
    /// when the reply body is blank or deserializes to null.
    /// </summary>
    public static async Task<(string, DateTime)> AuthenticateAsync()
    {
        var clientId = Config.AppSettings.CyteniaServices_ClientId;
        var clientSecret = Config.AppSettings.CyteniaServices_ClientSecret;
        var authority = Config.AppSettings.CyteniaServices_Authority;
        var scope = Config.AppSettings.CyteniaServices_Scope;

        return await GetClientCredentialTokenAsync(authority, clientId, clientSecret, scope);
    }

    private static async Task<(string, DateTime)> GetClientCredentialTokenAsync(string accessTokenUrl,
        string clientId,
        string clientSecret,
        string scope = null,
        string resource = null,
        string grantType = "client_credentials")
    {
        using var client = new HttpClient();

        var requestParams = new Dictionary<string, string>
        {
            {"Content-Type", "application/x-www-form-urlencoded"},
            {"client_id", clientId},
            {"client_secret", clientSecret},
            {"grant_type", grantType}
        };

        // Resource and scope are sent only when they are non-blank, so a null scope setting gives
        // a request with neither field.
        if (!string.IsNullOrWhiteSpace(resource))
            requestParams.Add("resource", resource);

        if (!string.IsNullOrWhiteSpace(scope))
            requestParams.Add("scope", scope);

        using var content = new FormUrlEncodedContent(requestParams);

        var result = await client.PostAsync(accessTokenUrl, content);
        // Throws HttpRequestException on any non-2xx status, so a rejected login reaches callers
        // as an exception rather than as a null token.
        result.EnsureSuccessStatusCode();

        var jsonResult = await result.Content.ReadAsStringAsync();

        if (!string.IsNullOrWhiteSpace(jsonResult))
        {
            var authRes = JsonConvert.DeserializeObject<AzureAuthResponse>(jsonResult);

            // Expires_In counts seconds from now, so 3600 gives an expiry one hour after UtcNow.
            if (authRes != null)
                return (authRes.Access_Token,
                    DateTime.UtcNow.AddSeconds(authRes.Expires_In));
        }

        return (null, DateTime.MinValue);
    }
}
