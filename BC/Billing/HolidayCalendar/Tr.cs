/*
 * English and German labels and messages for holiday calendars, as properties of the shared
 * partial class Tr. Each property calls InternationalString.T with both texts on every read, so
 * nothing is cached between reads.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string HolidayCalendar => InternationalString.T("Holiday calendar", "Feiertagskalender");
	public static string Holiday => InternationalString.T("Holiday", "Feiertag");
	public static string Holidays => InternationalString.T("Holidays", "Feiertage");
	public static string RemoveAllHolidays => InternationalString.T("Remove all holidays", "Alle Feiertage entfernen");
	public static string Date => InternationalString.T("Date", "Datum");
	/// <summary>
	/// The following messages name a rule that a holiday calendar or holiday fails: a duplicate, an
	/// unknown one, or a missing name or date.
	/// </summary>
	public static string HolidayCalendarExists => InternationalString.T("The holiday calendar exists already", "Der Feiertagskalender existiert bereits");
	public static string HolidayCalendarUnknown => InternationalString.T("Unknown holiday calendar", "Unbekannter Feiertagskalender");
	public static string HolidayCalendarNeedsName => InternationalString.T("A holiday calendar needs a name", "Ein Feiertagskalender braucht einen Namen");
	public static string HolidayExists => InternationalString.T("The holiday exists already", "Der Feiertag existiert bereits");
	public static string HolidayUnknown => InternationalString.T("Unknown holiday", "Unbekannter Feiertag");
	public static string HolidayNeedsDate => InternationalString.T("A holiday needs a date", "Ein Feiertag braucht ein Datum");
	public static string HolidayNeedsName => InternationalString.T("A holiday needs a name", "Ein Feiertag braucht einen Namen");
}
