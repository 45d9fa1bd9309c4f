// Stand-in for the maker's framework (ACL.Sys): turning HTML snippets into plain text.
using System.Net;
using System.Text.RegularExpressions;

namespace ACL.Sys;

public static class HTMLEncoding
{
	/// <summary>The text of <paramref name="html"/>: line breaks for &lt;br&gt;, tags dropped, entities decoded.</summary>
	public static string HTML2String(string? html)
		=> html is null ? null : WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));
}
