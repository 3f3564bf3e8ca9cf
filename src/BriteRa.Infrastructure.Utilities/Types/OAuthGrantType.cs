/*
 * Lists OAuth 2.0 grant types, each tagged with a Description that holds its standard string name.
 */
using System.ComponentModel;

namespace BriteRa.Infrastructure.Utilities.Types
{
    /// <summary>
    /// https://auth0.com/docs/protocols/oauth2
    /// </summary>
    public enum OAuthGrantType
    {
        [Description("authorization_code")]
        AuthorizationCode,
        [Description("client_credentials")]
        ClientCredentials,
        [Description("implicit")]
        Implicit,
        [Description("password")]
        Password,
        /// <summary>
        /// The device code grant is named by a full URN rather than a short word.
        /// </summary>
        [Description("urn:ietf:params:oauth:grant-type:device_code")]
        DeviceCode,
        [Description("refresh_token")]
        RefreshToken
    }
}
