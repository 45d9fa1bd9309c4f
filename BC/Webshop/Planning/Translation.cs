/*
 * Adds to the partial Translation class the English and German labels of the calendar's step
 * buttons, with the arrow symbol placed on the side of the step's direction.
 */
using ACL.Sys;

namespace BC.Webshop;

/// <summary>The calendar headers' step buttons (schedule, booking overview, day view).</summary>
public static partial class Translation
{
	public static string PreviousWeekWithSymbol => InternationalString.T("◀ Previous week", "◀ Vorherige Woche");
	public static string NextWeekWithSymbol => InternationalString.T("Next week ▶", "Nächste Woche ▶");
	public static string PreviousMonthWithSymbol => InternationalString.T("◀ Previous month", "◀ Vorheriger Monat");
	public static string NextMonthWithSymbol => InternationalString.T("Next month ▶", "Nächster Monat ▶");
}
