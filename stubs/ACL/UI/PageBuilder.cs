// Stand-in for the maker's UI framework (ACL.UI.React): a tree as a whole HTML page, for printing and downloads.
using System.Net;
using ACL.CSS;

namespace ACL.UI.React;

/// <summary>The page holds the framework's CSS, the caller's <paramref name="rules"/> and the rendered <paramref name="content"/>; it has no script.</summary>
public class PageBuilder(VNode content, Rule[]? rules, string? title, string? head)
{
	public string Build() => $"""
		<!DOCTYPE html>
		<html><head><meta charset="utf-8"><title>{WebUtility.HtmlEncode(title ?? "")}</title>
		<style>{Rule.ToCSS(StyleRegistry.All.Concat(rules ?? []).Distinct())}</style>{head}</head>
		<body>{new HtmlRenderer().Render(content)}</body></html>
		""";
}
