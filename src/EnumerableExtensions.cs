using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp;

internal static class EnumerableExtensions
{
    /// <summary>The first <paramref name="maxCount"/> items, each made into a <typeparamref name="TResult"/>; <paramref name="hasMoreItems"/> tells whether more were left.</summary>
    public static TResult[] ToArray<T, TResult>(this IEnumerable<T> collection, Func<T, TResult> selector, int maxCount, out bool hasMoreItems)
    {
        // Reads one item past maxCount, so the extra item tells whether more exist without walking
        // the whole sequence. With maxCount 50, at most 51 are read.
        var items = collection.Take(maxCount + 1).ToArray();
        hasMoreItems = items.Length > maxCount;
        return items.Take(maxCount).Select(selector).ToArray();
    }
}
