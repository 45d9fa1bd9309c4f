/*
 * Shop strings in the partial class Translation of BC.Webshop, a class separate from BC.Tr. As
 * there, each property builds its text on every read by passing English and German to
 * InternationalString.T.
 */
using ACL.Sys;

namespace BC.Webshop;

/// <summary>The manifest screen's and the webshop half-sheets' shop strings.</summary>
public static partial class Translation
{
	public static string FutureAppointments => InternationalString.T("Future appointments", "Zukünftige Termine");
	public static string NoLocationSelected => InternationalString.T("No location selected", "Kein Standort ausgewählt");
	public static string PastAppointments => InternationalString.T("Past appointments", "Vergangene Termine");
	public static string Print => InternationalString.T("Print", "Drucken");
	public static string SearchResults => InternationalString.T("Search results", "Suchergebnisse");
}
