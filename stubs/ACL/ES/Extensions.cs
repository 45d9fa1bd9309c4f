// Stand-in for the maker's event-sourcing framework (ACL.ES): small sequence helpers its callers use on values.
namespace ACL.ES;

public static class Extensions
{
	/// <summary>The value as a sequence of one.</summary>
	public static IEnumerable<T> Yield<T>(this T value) => MUI.Tools.Yield(value);
	/// <summary>The value as a collection of one; null stays null.</summary>
	public static IReadOnlyCollection<T>? YieldToCollectionOrNull<T>(this T? value) where T : class => value == null ? null : [value];
	public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : class => MUI.Tools.WhereNotNull(items);
	public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : struct => items.Where(i => i.HasValue).Select(i => i!.Value);
	public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T>? items) => MUI.Tools.EmptyIfNull(items);
	public static T[] EmptyIfNull<T>(this T[]? items) => items ?? [];
	/// <summary>Each item with its position, from 0.</summary>
	public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> items) => items.Select((item, index) => (item, index));
	/// <summary>The items in consecutive batches of <paramref name="size"/> (the last one may be shorter).</summary>
	public static IEnumerable<T[]> Batchify<T>(this IEnumerable<T> items, int size) => items.Chunk(size);
}
