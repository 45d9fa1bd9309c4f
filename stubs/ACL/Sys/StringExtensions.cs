// Stand-in for the maker's framework (ACL.Sys): small helpers on strings.
namespace ACL.Sys;

public static class StringExtensions
{
	/// <summary>The text without any white space (codes typed with blanks); null stays null.</summary>
	public static string? StripWhitespace(this string? text) => text == null ? null : string.Concat(text.Where(c => !char.IsWhiteSpace(c)));
}

public static class TextShortcuts
{
	extension(string? text)
	{
		/// <summary>The text itself, as <see cref="InternationalString._"/> gives a program text in the current language.</summary>
		public string? _ => text;
	}
}
