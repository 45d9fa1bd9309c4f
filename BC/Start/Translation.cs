/*
 * Adds sidebar names to the Translation class of BC.Webshop, which is kept apart from Tr in BC.
 * The TaxRate and Statistic properties have singular names but return plural texts.
 */
using ACL.Sys;

namespace BC.Webshop;

// the back office's sidebar
public static partial class Translation
{
	public static string Booking => InternationalString.T("Booking", "Buchung");
	public static string Schedule => InternationalString.T("Schedule", "Planung");
	public static string TaxRate => InternationalString.T("Tax rates", "Steuersätze");
	public static string Users => InternationalString.T("Users", "Benutzer");
	public static string Roles => InternationalString.T("Roles", "Rollen");
	public static string Reports => InternationalString.T("Reports", "Berichte");
	public static string DayView => InternationalString.T("Day view", "Tagesansicht");
	public static string Statistic => InternationalString.T("Statistics", "Statistik");
}
