/*
 * Holds the English and German labels of the webshop's payment listings. Each label is built by
 * InternationalString.T on every read, as the properties are expression-bodied.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	// the range buttons of the webshop's report date filter (Reports › Payments)

	// Reports › Payments and the payments download
	public static InternationalString Payments => InternationalString.T("Payments", "Zahlungen");
	/// <summary>
	/// Payments keeps the InternationalString type while these labels are typed string, so a
	/// conversion between the two applies to the value T gives.
	/// </summary>
	public static string OrderCancelled => InternationalString.T("Order cancelled", "Bestellung storniert");
	public static string ShowDeletedEntries => InternationalString.T("Show deleted entries", "Gelöschte Einträge anzeigen");
	public static string OrderID => InternationalString.T("Order ID", "Bestell-ID");
	public static string EffectivePaymentDate => InternationalString.T("Payment date", "Zahlungsdatum");
	public static string PaymentTime => InternationalString.T("Payment time", "Zahlungszeit");
	public static string Price => InternationalString.T("Price", "Preis");
	public static string Comment => InternationalString.T("Comment", "Kommentar");
}
