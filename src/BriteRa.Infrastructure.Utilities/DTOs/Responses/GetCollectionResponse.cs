/*
 * Wraps one page of query results with an optional next-page link and total count. Both
 * constructors cast the queryable to IEnumerable<object> and pass it to Initialize, taking the
 * link and count either directly or from the request's OData feature. When the first item is a
 * DynamicTypeWrapper, each wrapper's values are copied by name onto a new T and the count is taken
 * from the list. Otherwise the items and count pass through unchanged. ToDictionary then flattens
 * the result into lowercase keys.
 */
using Microsoft.AspNetCore.OData.Abstracts;
using Microsoft.AspNetCore.OData.Query.Wrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BriteRa.Infrastructure.Utilities.DTOs.Responses
{
    public class GetCollectionResponse<T> where T : class, new()
    {
        private long? _count = null;

        [DataMember]
        public Uri NextPageLink
        {
            get;
            private set;
        }

        [DataMember]
        public long? Count
        {
            get
            {
                return _count;
            }
            // Null means no count is known; a negative count throws ArgumentOutOfRangeException.
            private set
            {
                if (value.HasValue && (value.Value < 0))
                {
                    throw new ArgumentOutOfRangeException("value", value.Value, null);
                }

                _count = value;
            }
        }

        public IEnumerable<object> Items
        {
            get;
            private set;
        }

        public GetCollectionResponse(
            IQueryable queryable,
            Uri nextPageLink,
            long? count)
        {
            Initialize(queryable as IEnumerable<object>, nextPageLink, count);
        }


        public GetCollectionResponse(
           IQueryable queryable,
           IODataFeature dataFeature)
        {
            Initialize(queryable as IEnumerable<object>, dataFeature.NextLink, dataFeature.TotalCount);
        }

        private void Initialize(
            IEnumerable<object> list,
            Uri nextPageLink, long? count)
        {
            // Only the first item picks the branch. The source is enumerated again by the loop and
            // by Count, so a queryable runs its query more than once.
            var obj = list.FirstOrDefault();
            if (obj != null && obj is DynamicTypeWrapper)
            {
                List<T> customList = new List<T>();
                foreach (var item in list)
                {
                    DynamicTypeWrapper dynamicTypeWrapper = (DynamicTypeWrapper)item;
                    T self = new T();
                    Type type = self.GetType();
                    foreach (var property in dynamicTypeWrapper.Values)
                    {
                        // Each key must exactly name a public property of T; otherwise GetProperty
                        // returns null and the SetValue call throws.
                        type.GetProperty(property.Key).SetValue(self, property.Value, null);
                    }
                    customList.Add(self);
                }

                Items = customList.AsQueryable();
                NextPageLink = nextPageLink;
                if (customList.Any())
                {
                    // The count argument is ignored here: three wrappers give Count 3 even if 50
                    // was passed.
                    Count = list.Count();
                }
                else
                {
                    Count = 0;
                }
            }
            else
            {
                Items = list;
                NextPageLink = nextPageLink;
                Count = count;
            }
        }

        /// <summary>
        /// The link key is omitted when NextPageLink is null, and the count key when Count is null.
        /// OriginalString keeps the link text as it was built.
        /// </summary>
        public IDictionary<string, object> ToDictionary()
        {
            var result = new Dictionary<string, object>
            {
                ["items"] = Items
            };
            if (NextPageLink != null)
            {
                result["nextpagelink"] = NextPageLink.OriginalString;
            }

            if (Count != null)
            {
                result["count"] = Count.Value;
            }

            return result;
        }
    }
}
