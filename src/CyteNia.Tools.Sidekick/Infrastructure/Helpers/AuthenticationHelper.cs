/*
 * Wraps an MSAL public client set up for an Azure AD B2C sign-up/sign-in authority, whose token
 * cache is persisted through TokenCacheHelper. Initialize must run before any other member,
 * because all of them use the shared client. The sign-in check and the user id and email getters
 * try a silent token acquisition for the first cached account. A failure there counts as signed
 * out, and a success supplies the claims that the getters read. Interactive sign-in opens an
 * embedded web view.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CyteNia.Tools.Sidekick.Infrastructure.Helpers
{
    public static class AuthenticationHelper
    {
        /// <summary>
        /// Shared client, assigned only by Initialize; until then every method that uses it throws.
        /// </summary>
        static IPublicClientApplication _clientApp;

        #region PUBLIC METHODS
        public static void Initialize()
        {
            _clientApp = PublicClientApplicationBuilder.Create(Config.AppSettings.AzureAd_ClientId)
                .WithB2CAuthority(Config.AppSettings.AzureAd_AuthoritySignUpSignIn)
                .WithRedirectUri(Config.AppSettings.AzureAd_RedirectUri)
                .WithWindowsEmbeddedBrowserSupport()
                .Build();
            // Binding the cache right after building the client means every later token call loads
            // from and saves to the encrypted cache file.
            TokenCacheHelper.Bind(_clientApp.UserTokenCache);
        }

        public static async Task SignOutAsync()
        {
            // Removes every cached account under the sign-up/sign-in policy. Later silent calls
            // then fail, so the user reads as signed out.
            var accounts = await _clientApp.GetAccountsAsync(Config.AppSettings.AzureAd_SignUpSignInPolicyId);
            foreach (var account in accounts)
            {
                await _clientApp.RemoveAsync(account).ConfigureAwait(false);
            }
        }

        public static async Task<Guid> GetUserIdAsync()
        {
            // The silent acquisition runs twice, once inside this check and once for the claims.
            var isUserSignedIn = await IsUserSignedInAsync();
            if (!isUserSignedIn)
            {
                return Guid.Empty;
            }

            var authResult = await AcquireTokenSilentAsync();
            var userIdVal = authResult.ClaimsPrincipal.FindFirst("oid")?.Value;
            // The oid claim is parsed as a Guid, and a missing or malformed value gives
            // Guid.Empty, the same result as being signed out.
            return Guid.TryParse(userIdVal, out var userId) ? userId : Guid.Empty;
        }

        public static async Task<string> GetUserEmailAsync()
        {
            var isUserSignedIn = await IsUserSignedInAsync();
            if (!isUserSignedIn)
            {
                return string.Empty;
            }

            var authResult = await AcquireTokenSilentAsync();
            // Reads the emails claim; when it is missing the result is empty text, the same as
            // when signed out.
            return authResult.ClaimsPrincipal.FindFirst("emails")?.Value ?? "";
        }

        public static async Task<AuthenticationResult> AcquireTokenSilentAsync()
        {
            var accounts = await _clientApp.GetAccountsAsync(Config.AppSettings.AzureAd_SignUpSignInPolicyId);
            // With no cached account, FirstOrDefault passes null and MSAL throws rather than
            // returning a result; IsUserSignedInAsync relies on that throw.
            return await _clientApp.AcquireTokenSilent(new List<string> { Config.AppSettings.AzureAd_Scope }, accounts.FirstOrDefault())
                .ExecuteAsync();
        }

        public static async Task<AuthenticationResult> ShowSignInPage()
        {
            // Requests the same single scope as the silent path, so tokens from this sign-in
            // satisfy later silent calls.
            return await _clientApp.AcquireTokenInteractive(scopes: new List<string> { Config.AppSettings.AzureAd_Scope })
                // We need to specify this because the dialog will show as belonging to the active parent window, 
                // who will soon be closed.
                .WithParentActivityOrWindow(Application.Current.MainWindow)

                .WithUseEmbeddedWebView(true)
                .WithExtraQueryParameters(new Dictionary<string, string> { { "sidekick", true.ToString() } })
                .ExecuteAsync();
        }

        /// <summary>
        /// Any exception counts as signed out, including network or configuration errors, not only
        /// a missing account.
        /// </summary>
        public static async Task<bool> IsUserSignedInAsync()
        {
            try
            {
                await AcquireTokenSilentAsync().ConfigureAwait(true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
