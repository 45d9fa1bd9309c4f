/*
 * English and German errors about locations; LocationUnknown is raised when items are scheduled
 * at, or allowed at, a location the projection does not know.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string LocationExists => InternationalString.T("The location exists already", "Der Standort existiert bereits");
	public static string LocationUnknown => InternationalString.T("Unknown location", "Unbekannter Standort");
	public static string LocationTypeUnknown => InternationalString.T("Unknown kind of location", "Unbekannte Art von Standort");
	public static string LocationNeedsTitle => InternationalString.T("A location needs a name", "Ein Standort braucht einen Namen");
	/// <summary>
	/// Both languages state the same limit of 1 to 3 characters.
	/// </summary>
	public static string LocationAbbreviationLength => InternationalString.T("The abbreviation must have 1 to 3 characters", "Die Abkürzung muss 1 bis 3 Zeichen haben");
}
