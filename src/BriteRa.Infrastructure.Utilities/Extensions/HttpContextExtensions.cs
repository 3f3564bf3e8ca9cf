/*
 * Reads per-request identity and client data through an IHttpContextAccessor. Each getter first
 * checks that a request exists. Where relevant it tries the authenticated user's claims, then
 * falls back to a named request header read through GetHeaderValue. Guid getters return Guid.Empty
 * and string getters return null when nothing usable is found. GetIpAddress tries proxy headers
 * before the socket address.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

using System;
using System.Linq;
using System.Web;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Retrieve the Authorization Token that was passed via Http Header
        /// </summary>
        public static string GetAuthorizationToken(this IHttpContextAccessor httpContextAccesor)
        {
            // Without a live request there is no header to read, so the token is reported as
            // absent.
            if (httpContextAccesor?.HttpContext?.Request == null)
                return null;

            // Casting the StringValues to string gives null for a missing header and joins
            // repeated headers with commas.
            var authorizationToken = (string)httpContextAccesor.GetHeaderValue("Authorization");

            if (string.IsNullOrWhiteSpace(authorizationToken))
                return null;

            // Everything up to the last "Bearer" is dropped and the rest is trimmed, so "Bearer
            // abc" gives "abc". A value that does not contain that word is returned whole,
            // trimmed.
            return authorizationToken.Split("Bearer", StringSplitOptions.RemoveEmptyEntries).LastOrDefault()?.Trim();
        }

        /// <summary>
        /// Retrieve the Account Id that was passed via Http Header
        /// </summary>
        public static Guid GetAccountId(this IHttpContextAccessor httpContextAccesor)
        {
            if (httpContextAccesor?.HttpContext?.Request == null)
                return default;

            // A missing or unparsable AccountId header yields Guid.Empty, which is how absence is
            // signalled.
            return Guid.TryParse((string)httpContextAccesor.GetHeaderValue("AccountId"), out var accountId) ? accountId : default;
        }

        /// <summary>
        /// Retrieve the Current Environment Id that was passed via Http Header
        /// </summary>
        public static Guid GetEnvironmentId(this IHttpContextAccessor httpContextAccesor)
        {
            if (httpContextAccesor?.HttpContext?.Request == null)
                return default;

            return Guid.TryParse((string)httpContextAccesor.GetHeaderValue("EnvironmentId"), out var environmentId) ? environmentId : default;
        }

        /// <summary>
        /// Retrieve the User Id that was passed via Http Header or from current Claims Principal
        /// </summary>
        public static Guid GetUserId(this IHttpContextAccessor httpContextAccesor)
        {
            // A user principal must exist even when the value ends up coming from the header.
            if (httpContextAccesor?.HttpContext?.User == null || httpContextAccesor?.HttpContext?.Request == null)
                return default;

            var claimsIdentity = httpContextAccesor.HttpContext.User;
            // The name-identifier claim wins when it parses to a non-empty Guid. An empty Guid in
            // the claim falls through to the UserId header.
            if (Guid.TryParse(claimsIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value, out Guid userId))
                if (userId != Guid.Empty)
                    return userId;

            return Guid.TryParse((string)httpContextAccesor.GetHeaderValue("UserId"), out var userId2) ? userId2 : default;
        }

        /// <summary>
        /// Retrieve the User Full Name that was passed via Http Header or from current Claims Principal
        /// </summary>
        public static string GetUserFullName(this IHttpContextAccessor httpContextAccesor)
        {
            if (httpContextAccesor?.HttpContext?.User == null || httpContextAccesor?.HttpContext?.Request == null)
                return null;

            var claimsIdentity = httpContextAccesor.HttpContext.User;
            // The "name" claim is preferred; a blank claim falls back to the UserName header.
            string userFullName = claimsIdentity.FindFirst("name")?.Value;
            if (!string.IsNullOrWhiteSpace(userFullName))
                return userFullName;

            // The header value is HTML-decoded, so "A &amp; B" becomes "A & B"; a blank result
            // becomes null.
            userFullName = HttpUtility.HtmlDecode((string)httpContextAccesor.GetHeaderValue("UserName"));
            return !string.IsNullOrWhiteSpace(userFullName) ? userFullName : null;
        }

        /// <summary>
        /// Retrieve the User Email that was passed via Http Header or from current Claims Principal
        /// </summary>
        public static string GetUserEmail(this IHttpContextAccessor httpContextAccesor)
        {
            if (httpContextAccesor?.HttpContext?.User == null || httpContextAccesor?.HttpContext?.Request == null)
                return null;

            var claimsIdentity = httpContextAccesor.HttpContext.User;
            // The claim is looked up under the type "emails"; the UserEmail header is used only
            // when that claim is blank.
            string userEmail = claimsIdentity.FindFirst("emails")?.Value;
            if (!string.IsNullOrWhiteSpace(userEmail))
                return userEmail;

            userEmail = (string)httpContextAccesor.GetHeaderValue("UserEmail");
            return !string.IsNullOrWhiteSpace(userEmail) ? userEmail : null;
        }

        public static StringValues GetHeaderValue(this IHttpContextAccessor httpContextAccesor, string key)
        {
            if (httpContextAccesor?.HttpContext?.Request == null)
                return new StringValues();

            // A missing header gives an empty StringValues rather than null, and header names are
            // matched case-insensitively.
            return httpContextAccesor.HttpContext.Request.Headers[key];
        }

        public static string GetIpAddress(this IHttpContextAccessor httpContextAccessor)
        {
            if (httpContextAccessor != null)
            {
                // Sources are tried in this order: X-FORWARDED-FOR, CF-CONNECTING-IP,
                // HTTP_X_FORWARDED_FOR, then the connection's remote address, and the first
                // non-blank one wins. A forwarded header is returned as sent, including any
                // comma-separated chain of addresses.
                string ipAddress = httpContextAccessor.GetHeaderValue("X-FORWARDED-FOR").ToString();
                if (string.IsNullOrWhiteSpace(ipAddress))
                    ipAddress = httpContextAccessor.GetHeaderValue("CF-CONNECTING-IP").ToString();

                if (string.IsNullOrWhiteSpace(ipAddress))
                    ipAddress = httpContextAccessor.GetHeaderValue("HTTP_X_FORWARDED_FOR").ToString();

                if (string.IsNullOrWhiteSpace(ipAddress))
                    ipAddress = httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.ToString();

                return ipAddress;
            }

            return null;
        }
    }
}
