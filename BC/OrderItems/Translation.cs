/*
 * English and German captions for the display texts of the day and time restrictions.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	public static string AllowedDays => InternationalString.T("Allowed days", "Erlaubte Tage");
	public static string TimeRestriction => InternationalString.T("Time restriction", "Zeiteinschränkung");
	public static string NoNegativeOrZeroTimeOnly => InternationalString.T("No time set", "Keine Uhrzeit gesetzt");
}
