/*
 * Helpers over OData query options: a raw-text check on $filter, and an ApplyTo wrapper that
 * adjusts settings first.
 */
using Microsoft.AspNetCore.OData.Query;

using System.Linq;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class ODataExtensions
    {
        public static bool FilterContains(this ODataQueryOptions queryOptions, string key)
        {
            // This is a plain substring test on the raw $filter text, so a key inside a string
            // literal also matches. No filter gives false.
            return queryOptions?.Filter?.RawValue.Contains(key) == true;
        }

        public static IQueryable ApplyToQuery(this ODataQueryOptions options, IQueryable query, ODataQuerySettings querySettings = null, AllowedQueryOptions? ignoredQueryOptions = null)
        {
            if (querySettings == null)
                querySettings = new ODataQuerySettings();

            // The caller's settings object is changed in place, and stable ordering is always
            // turned off.
            querySettings.EnsureStableOrdering = false;

            if (ignoredQueryOptions.HasValue)
                querySettings.IgnoredQueryOptions = ignoredQueryOptions.Value;

            return options.ApplyTo(query, querySettings);
        }
    }
}
