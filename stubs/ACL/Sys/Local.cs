// Stand-in for the maker's framework (ACL.Sys): the program's default and the current language.
using System.Collections.Concurrent;
using System.Globalization;

namespace ACL.Sys;

/// <summary>The current language is the one of the current UI culture (a session sets its culture per request,
/// <see cref="SetCurrentThreadLanguage"/> sets it for the running flow); <see cref="DefaultLanguage"/> when that culture has no known language.</summary>
public static class Local
{
	static Languages defaultLanguage = Languages.E;
	static readonly ConcurrentDictionary<Languages, CultureInfo> Cultures = new();

	/// <summary>The program's language (set at start from the customer); never none.</summary>
	public static Languages DefaultLanguage
	{
		get => defaultLanguage;
		set => defaultLanguage = value == Languages.None ? Languages.E : value;
	}

	public static Languages CurrentLanguage
		=> LanguageInfo.FromCode(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, false) is var l && l != Languages.None ? l : DefaultLanguage;

	/// <summary>Makes <paramref name="language"/> (none: the default one) the language and culture of the running flow.</summary>
	public static void SetCurrentThreadLanguage(Languages language)
		=> CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = GetLanguageCulture(language);

	/// <summary>The culture that formats texts, dates and numbers in <paramref name="language"/> (none: the default one).</summary>
	public static CultureInfo GetLanguageCulture(Languages language)
		=> Cultures.GetOrAdd(language == Languages.None ? DefaultLanguage : language, l =>
		{
			try { return CultureInfo.GetCultureInfo(LanguageInfo.CultureName(l) ?? ""); }
			catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
		});
}
