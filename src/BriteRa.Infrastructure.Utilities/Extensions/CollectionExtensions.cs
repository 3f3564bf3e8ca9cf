/*
 * Index-based sequence helpers: Replace lazily substitutes the value at one position, and Swap
 * chains two Replace calls to exchange two positions.
 */
using System.Collections.Generic;
using System.Linq;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class CollectionExtensions
    {
        public static IEnumerable<T> Swap<T>(this IEnumerable<T> list, int targetIdx, int destinationIdx)
        {
            if (list == null)
                return null;

            // Both items are read eagerly here and on the next line, so a bad index throws at
            // once, while the returned sequence stays lazy.
            var selectedItem = list.ToArray()[targetIdx];
            list = list.Replace(targetIdx, list.ElementAt(destinationIdx));
            return list.Replace(destinationIdx, selectedItem);
        }

        public static IEnumerable<T> Replace<T>(this IEnumerable<T> enumerable, int index, T value)
        {
            if (enumerable == null)
                return null;

            return enumerable.Select((x, i) => index == i ? value : x);
        }
    }
}
