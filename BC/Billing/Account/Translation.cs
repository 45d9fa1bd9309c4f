using ACL.Sys;

namespace BC.Webshop;

/// <summary>The quick ranges of the webshop's date filter; the tips that go to accounts.</summary>
public static partial class Translation
{
	public static string Today => InternationalString.T("Today", "Heute");
	public static string ThisWeek => InternationalString.T("This week", "Diese Woche");
	public static string ThisMonth => InternationalString.T("This month", "Dieser Monat");
	public static string ThisYear => InternationalString.T("This year", "Dieses Jahr");
	public static string AllTime => InternationalString.T("All time", "Gesamter Zeitraum");

	public static string Account => InternationalString.T("Account", "Konto");
	public static string Tips => InternationalString.T("Tips", "Trinkgelder");
}
