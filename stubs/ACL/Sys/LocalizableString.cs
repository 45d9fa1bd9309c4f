// Stand-in for the maker's framework (ACL.Sys): a user-edited text with one value per language.
using System.Collections;

namespace ACL.Sys;

/// <summary>Values per language; read as a string it gives the current language's value, else the default language's, else English, else any.
/// Serialises (Newtonsoft) as the JSON array of its <see cref="LocalizedString"/> items.</summary>
public sealed class LocalizableString : IEnumerable<LocalizableString.LocalizedString>, IEquatable<LocalizableString>
{
	public sealed record LocalizedString
	{
		public Languages Language { get; init; }
		public string? Value { get; init; }
		public override string ToString() => Value ?? "";
	}

	readonly LocalizedString[] Values;

	/// <summary>Keeps the last value given per language.</summary>
	public LocalizableString(IEnumerable<LocalizedString>? values)
		=> Values = (values ?? []).Where(v => v is not null).GroupBy(v => v.Language).Select(g => g.Last()).OrderBy(v => v.Language).ToArray();

	/// <summary>A text given in English, German and then further languages in the order of <see cref="Languages"/>; null ones are left out.</summary>
	public static LocalizableString T(string english, string? german = null, params string?[] more)
		=> new(new[] { english, german }.Concat(more ?? []).Select((v, i) => new LocalizedString { Language = (Languages)(i + 1), Value = v }).Where(v => v.Value is not null));

	public static LocalizableString T(InternationalString text) => text.ToLocalizableString();

	/// <summary>The value stored for exactly <paramref name="language"/>, null if none.</summary>
	public string? GetValue(Languages language) => Values.FirstOrDefault(v => v.Language == language)?.Value;

	/// <summary>The value for <paramref name="language"/>, falling back to the default language, English, then any non-empty value.</summary>
	public string GetText(Languages language)
		=> new[] { language, Local.DefaultLanguage, Languages.E }.Select(GetValue).FirstOrDefault(v => !string.IsNullOrEmpty(v))
		   ?? Values.Select(v => v.Value).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";

	public LocalizableString AppendText(string? text) => new(Values.Select(v => v with { Value = v.Value + text }));

	/// <summary>Appends <paramref name="other"/> per language (its fallback text where it lacks one).</summary>
	public LocalizableString AppendLocalizableString(LocalizableString? other)
		=> other is null ? this : new(Values.Select(v => v.Language).Union(other.Values.Select(v => v.Language))
			.Select(l => new LocalizedString { Language = l, Value = GetText(l) + other.GetText(l) }));

	public override string ToString() => GetText(Local.CurrentLanguage);

	public static implicit operator string(LocalizableString? text) => text?.ToString();

	public IEnumerator<LocalizedString> GetEnumerator() => ((IEnumerable<LocalizedString>)Values).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public bool Equals(LocalizableString? other) => other is not null && Values.SequenceEqual(other.Values);
	public override bool Equals(object? obj) => obj is LocalizableString other && Equals(other);
	public override int GetHashCode() => Values.Aggregate(Values.Length, (h, v) => HashCode.Combine(h, v));
	public static bool operator ==(LocalizableString? a, LocalizableString? b) => a?.Equals(b) ?? b is null;
	public static bool operator !=(LocalizableString? a, LocalizableString? b) => !(a == b);
}

public static class LocalizableStringExtensions
{
	/// <summary>This English text with its German one (<paramref name="de"/>) as a text shown in the current language.</summary>
	public static LocalizableString T(this string english, string? de = null) => LocalizableString.T(english, de);

	/// <summary>This text (already in the current language) as the current language's value of a text.</summary>
	public static LocalizableString ToLocalizableString(this string? text) => ((LocalizableString?)null).SetValue(Local.CurrentLanguage, text);

	/// <summary>A copy of <paramref name="text"/> (or a new text when null) with <paramref name="value"/> for <paramref name="language"/>.</summary>
	public static LocalizableString SetValue(this LocalizableString? text, Languages language, string? value)
		=> new((text ?? Enumerable.Empty<LocalizableString.LocalizedString>()).Where(v => v.Language != language)
			.Append(new LocalizableString.LocalizedString { Language = language, Value = value }));
}
