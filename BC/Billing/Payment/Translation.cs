using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	// the range buttons of the webshop's report date filter (Reports › Payments)
	public static string Today => InternationalString.T("Today", "Heute");
	public static string ThisWeek => InternationalString.T("This week", "Diese Woche");
	public static string ThisMonth => InternationalString.T("This month", "Dieser Monat");
	public static string ThisYear => InternationalString.T("This year", "Dieses Jahr");
	public static string AllTime => InternationalString.T("All time", "Gesamter Zeitraum");

	// Reports › Payments and the payments download
	public static string Payments => InternationalString.T("Payments", "Zahlungen");
	public static string OrderCancelled => InternationalString.T("Order cancelled", "Bestellung storniert");
	public static string ShowDeletedEntries => InternationalString.T("Show deleted entries", "Gelöschte Einträge anzeigen");
	public static string OrderID => InternationalString.T("Order ID", "Bestell-ID");
	public static string EffectivePaymentDate => InternationalString.T("Payment date", "Zahlungsdatum");
	public static string PaymentTime => InternationalString.T("Payment time", "Zahlungszeit");
	public static string Price => InternationalString.T("Price", "Preis");
	public static string Comment => InternationalString.T("Comment", "Kommentar");
	public static string Download => InternationalString.T("Download", "Herunterladen");
}
