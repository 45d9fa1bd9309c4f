// Stand-in for the maker's framework (ACL.Sys): the text typed into a search box and how it matches items.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace ACL.Sys;

/// <summary>An item that tells the texts a search looks at.</summary>
public interface ISearchable
{
	IEnumerable<string?> GetPropertyStrings();
}

/// <summary>A search: every word of <see cref="Query"/> must occur (ignoring case and accents) in one of an item's texts. Empty matches all.</summary>
public sealed record SearchQuery
{
	public static readonly SearchQuery Empty = new("");

	readonly string[] Words;

	SearchQuery(string query) => (Query, Words) = (query, query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

	public string Query { get; }
	public bool IsEmpty => Words.Length == 0;

	public static SearchQuery FromString(string? query) => string.IsNullOrWhiteSpace(query) ? Empty : new(query);
	public static implicit operator SearchQuery(string? query) => FromString(query);
	public bool Equals(SearchQuery? other) => other is not null && Query == other.Query;
	public override int GetHashCode() => Query.GetHashCode();

	public bool Matches(IEnumerable<string?>? texts)
	{
		if (IsEmpty) return true;
		var list = texts?.Where(t => !string.IsNullOrEmpty(t)).ToArray() ?? [];
		return Words.All(w => list.Any(t => CultureInfo.InvariantCulture.CompareInfo.IndexOf(t!, w, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0));
	}

	public bool Matches<T>(T item, Func<T, IEnumerable<string?>?> getTexts) => IsEmpty || item is not null && Matches(getTexts(item));

	/// <summary>Matches an <see cref="ISearchable"/> by its texts, a text or list of texts as such, any other item by its public simple-valued properties.</summary>
	public bool Matches(object? item) => IsEmpty || item switch
	{
		null => false,
		ISearchable s => Matches(s.GetPropertyStrings()),
		string s => Matches([s]),
		IEnumerable<string?> texts => Matches(texts),
		_ => Matches(PropertyTexts(item)),
	};

	static IEnumerable<string?> PropertyTexts(object item)
		=> item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
			.Select(p => p.GetValue(item))
			.SelectMany(v => v switch
			{
				ISearchable s => s.GetPropertyStrings(),
				string or LocalizableString or InternationalString or Enum or IFormattable => [v.ToString()],
				IEnumerable e and not IDictionary => e.OfType<ISearchable>().SelectMany(s => s.GetPropertyStrings()),
				_ => [],
			});
}
