// Stand-in for the maker's framework (ACL.Sys): a program text in every language, shown in the current one.
namespace ACL.Sys;

public sealed class InternationalString
{
	readonly LocalizableString Texts;

	InternationalString(LocalizableString texts) => Texts = texts;

	/// <summary>A text given in English, German and then further languages in the order of <see cref="Languages"/>.</summary>
	public InternationalString(string english, string? german = null, params string?[] more) : this(LocalizableString.T(english, german, more)) { }

	/// <summary>A text given in English, German and then further languages in the order of <see cref="Languages"/>.</summary>
	public static InternationalString T(string english, string? german = null, params string?[] more) => new(english, german, more);

	/// <summary>The text in <paramref name="language"/>, else in the default language, else in English.</summary>
	public string GetText(Languages language) => Texts.GetText(language);

	public LocalizableString ToLocalizableString() => Texts;

	/// <summary>The text in the current language.</summary>
	public string Str => ToString();

	/// <summary>The text in the current language (short form of <see cref="Str"/>).</summary>
	public string _ => ToString();

	public override string ToString() => GetText(Local.CurrentLanguage);

	public static implicit operator string(InternationalString? text) => text?.ToString();
}
