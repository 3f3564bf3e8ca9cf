/*
 * Form helpers: a lookup by key and a wrapper that reads chunked-upload fields.
 */
using BriteRa.Infrastructure.Utilities.Types;

using Microsoft.AspNetCore.Http;

using System.Linq;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class FormCollectionExtensions
    {
        public static string GetKeyValue(this IFormCollection formCollection, string key)
        {
            // Form keys are lowercased before the comparison, so key must be passed in lowercase.
            // A missing key yields an empty string, and a null collection yields null.
            return formCollection?.FirstOrDefault(x => x.Key.ToLower() == key).Value.ToString();
        }

        public static FormCollectionChunkInfo GetChunkInfo(this IFormCollection formCollection)
        {
            return new FormCollectionChunkInfo(formCollection);
        }
    }
}
