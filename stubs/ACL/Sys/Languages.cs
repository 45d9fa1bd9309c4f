// Stand-in for the maker's framework (ACL.Sys): the languages of texts and their codes.
namespace ACL.Sys;

/// <summary>A language of texts. The aliases (none/undefined, letter, ISO code, English name) name the same value.</summary>
public enum Languages
{
	None = 0, Undefined = None, Unknown = None, Undetermined = None,
	E = 1, en = E, English = E,
	D = 2, de = D, German = D,
}

public static class LanguageInfo
{
	static readonly (Languages Language, string Code, string CultureName, string English, string German)[] Known =
		[(Languages.E, "en", "en-US", "English", "Englisch"), (Languages.D, "de", "de-DE", "German", "Deutsch")];

	/// <summary>The language of an ISO code ("de", "en-GB"), a letter or a name; <see cref="Languages.Unknown"/> or an exception if none fits.</summary>
	public static Languages FromCode(string? code, bool throwIfUnknown = true)
	{
		code = code?.Trim() ?? "";
		var iso = code.Split('-', '_')[0];
		foreach (var k in Known)
			if (string.Equals(k.Code, iso, StringComparison.OrdinalIgnoreCase)) return k.Language;
		if (Enum.TryParse<Languages>(code, true, out var l) && Enum.IsDefined(l) && l != Languages.None) return l;
		return throwIfUnknown ? throw new ArgumentException($"unknown language code '{code}'", nameof(code)) : Languages.Unknown;
	}

	/// <summary>The ISO 639-1 code of <paramref name="language"/>, null for none.</summary>
	public static string? Code(this Languages language) => Known.FirstOrDefault(k => k.Language == language).Code;

	internal static string? CultureName(Languages language) => Known.FirstOrDefault(k => k.Language == language).CultureName;

	/// <summary>The name of <paramref name="language"/> in the current language, null for none.</summary>
	public static InternationalString? Translation(this Languages language)
		=> Known.FirstOrDefault(k => k.Language == language) is { Code: not null } k ? InternationalString.T(k.English, k.German) : null;
}
