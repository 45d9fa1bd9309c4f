/*
 * Gives each SortBy value the label the persons screen shows for it, either from existing
 * translation properties or as an inline English and German pair.
 */
using ACL.Sys;

namespace MainApp.Manifest.Controller.Backend.PersonView;

/// <summary>The names of the persons screen's sort orders.</summary>
internal static class EnumTranslations
{
	/// <summary>
	/// Any value not listed falls to Log.MissingTranslation().
	/// </summary>
	public static string T(SortBy sortBy) => sortBy switch
	{
		SortBy.LastName => BC.Webshop.Translation.LastName,
		SortBy.FirstName => BC.Webshop.Translation.FirstName,
		SortBy.CreationDate => InternationalString.T("Creation date", "Erstellungsdatum"),
		SortBy.TicketCount => InternationalString.T("Ticket count", "Anzahl Tickets"),
		SortBy.AccountBalance => BC.Tr.AccountBalance,
		_ => BC.Log.MissingTranslation(),
	};
}
