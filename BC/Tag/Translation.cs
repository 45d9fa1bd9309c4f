using ACL.Sys;

namespace BC.Webshop;

/// <summary>The webshop's strings, in the session's language.</summary>
public static partial class Translation
{
	public static string Add => InternationalString.T("Add", "Hinzufügen");
	public static string Name => InternationalString.T("Name", "Name");
	public static string Apply => InternationalString.T("Apply", "Übernehmen");
}
