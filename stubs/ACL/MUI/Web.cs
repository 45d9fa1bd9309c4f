// Stand-in for the maker's UI framework (ACL.MUI.Web): the framework's strings of its web pages, in the session's language.
namespace ACL.MUI;

/// <summary>Read as <c>Web.Search!</c> and <c>Web.Download!</c> by src, so the texts are nullable strings.</summary>
public static class Web
{
	public static string? Search => T.Tr("Search", "Suche");
	public static string? Download => T.Tr("Download", "Herunterladen");
}
