/*
 * LINQ helpers for optional filtering, for ordering items by a list of keys, and for turning
 * default struct values into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MainApp;

internal static class LinqExtensions
{
	public static IEnumerable<T> ConditionalWhere<T>(this IEnumerable<T> collection, bool apply, Func<T, bool> include)
	{
		if (!apply) return collection;
		return collection.Where(t => include(t));
	}

	/// <summary>
	/// Join keeps the order of sortKeys. Items whose key is not in the list are dropped, and a
	/// repeated key repeats its items.
	/// </summary>
	public static IEnumerable<T> SortBy<T, TKey>(this IEnumerable<T> itemsToSort, IEnumerable<TKey> sortKeys,Func<T, TKey> matchFunc) =>
		sortKeys.Join(itemsToSort, key => key, matchFunc, (key, item) => item);

	public static T? NUllIfDefault<T>(this T value) where T : struct
    {
		if (value.Equals(default(T))) return null;
		return value;
    }
}
