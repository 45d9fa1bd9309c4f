// Stand-in for the maker's framework (ACL.Sys): dictionary helpers.
namespace ACL.Sys;

public static class DictionaryExtensions
{
	/// <summary>The value under <paramref name="key"/>; if there is none, <paramref name="create"/>(key) is stored under it and returned.</summary>
	public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> create)
	{
		if (!dictionary.TryGetValue(key, out var value))
			dictionary[key] = value = create(key);
		return value;
	}
}
