/*
 * General string helpers for truncating, normalising and stripping text, splitting e-mail
 * addresses, joining name parts and lenient JSON deserialisation. Each method stands alone, and
 * most return the input, an empty string or null for blank input instead of throwing.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class StringExtensions
    {
        public static string Left(this string str, int length)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            if (str.Length <= length)
                return str;

            // A negative length reaches Substring and throws ArgumentOutOfRangeException.
            return str.Substring(0, length);
        }

        public static string ToURLFriendly(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // Each run of characters other than ASCII letters, digits, '_', '.' and '~' is
            // deleted, not replaced: "My File (1).pdf" becomes "MyFile1.pdf".
            return Regex.Replace(str.Trim(), "[^A-Za-z0-9_\\.~]+", "");
        }

        public static string ToCamelCase(this string str)
        {
            // Only the first character is lowered, so "HelloWorld" gives "helloWorld";
            // one-character strings are returned unchanged.
            return !string.IsNullOrEmpty(str) && str.Length > 1 ? char.ToLowerInvariant(str[0]) + str.Substring(1, str.Length - 1) : str;
        }

        public static string GetEmailUser(this string email)
        {
            // TryCreate parses the address without throwing. The part before '@' is returned, or
            // an empty string if parsing fails.
            bool isValidEmail = MailAddress.TryCreate(email, out var mailAddress);
            return isValidEmail ? mailAddress.User : string.Empty;
        }

        /// <summary>
        /// Joins the non-blank parts, each trimmed, with single spaces: ("Ann ", "", " Lee", null)
        /// gives "Ann Lee". When every part is blank the result is an empty string.
        /// </summary>
        public static string ParseFullName(string firstName, string initial, string lastName, string secondLastName)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                sb.Append(firstName.Trim());
            }

            if (!string.IsNullOrWhiteSpace(initial))
            {
                if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    sb.Append(" ");

                sb.Append(initial.Trim());
            }

            if (!string.IsNullOrWhiteSpace(lastName))
            {
                if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    sb.Append(" ");

                sb.Append(lastName.Trim());
            }

            if (!string.IsNullOrWhiteSpace(secondLastName))
            {
                if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    sb.Append(" ");

                sb.Append(secondLastName.Trim());
            }

            return sb.ToString().Trim();
        }

        public static T Deserialize<T>(this string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                // A null result from blank input looks the same to the caller as a null from any
                // JSON error.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                return null;
            }
        }

        public static string RemoveSpecialCharacters(this string str, bool allowSpaces = false)
        {
            // Keeps only ASCII letters and digits, plus spaces when allowed, so accented letters
            // are dropped entirely.
            var regString = string.Format("[^a-zA-Z0-9{0}]", allowSpaces ? " " : "");

            return !string.IsNullOrEmpty(str) ? Regex.Replace(str, regString, "") : string.Empty;
        }

        public static string RemoveDiacritics(this string text)
        {
            // Decomposing splits accented letters into a base letter plus combining marks, which
            // the loop drops before recomposing: "café" becomes "cafe". Null text throws.
            string normalizedString = text.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            foreach (char c in normalizedString)
            {
                var unicodeCategory = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static Dictionary<string, string> GetHtmlEncodedMetadata(this string value, string key)
        {
            if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(key))
                return null;

            // Returns a single-entry dictionary holding the HTML-encoded value; a blank value or
            // key gives null instead.
            return new Dictionary<string, string>
            {
                { key, HttpUtility.HtmlEncode(value) }
            };
        }
    }
}
