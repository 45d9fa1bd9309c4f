/*
 * Supplies the English and German texts for payment, voucher and refund failures, plus the filter
 * labels of the payments report. Each text is an English string paired with its German one through
 * InternationalString.T. Tr is a partial static class, so these properties sit beside the class's
 * other texts, such as the product catalog texts that ProductCatalog reads from Tr. Most members
 * are properties; RefundExceedsPaid is a method because its text contains an amount.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	/// <summary>
	/// Every property here is expression-bodied, so InternationalString.T runs anew on each read
	/// instead of once when the class loads.
	/// </summary>
	public static string PaymentExists => InternationalString.T("The payment exists already", "Die Zahlung existiert bereits");
	public static string PaymentUnknown => InternationalString.T("Unknown payment", "Unbekannte Zahlung");
	public static string PaymentNeedsOrder => InternationalString.T("A payment needs an order", "Eine Zahlung braucht eine Bestellung");
	public static string PaymentMustBePositive => InternationalString.T("The amount must be greater than 0", "Der Betrag muss größer als 0 sein");
	public static string DepositExceedsPayment => InternationalString.T("The deposit cannot exceed the payment", "Die Anzahlung kann die Zahlung nicht übersteigen");
	public static string VoucherCodeMissing => InternationalString.T("No voucher code given", "Kein Gutscheincode angegeben");
	public static string VoucherAlreadyRedeemed => InternationalString.T("The voucher has been redeemed already", "Der Gutschein wurde bereits eingelöst");
	public static string VoucherUnknown => InternationalString.T("No order has a voucher with this code", "Keine Bestellung hat einen Gutschein mit diesem Code");
	public static string PaymentOnlyThroughProvider => InternationalString.T("An online payment is requested from the payment provider, not registered", "Eine Onlinezahlung wird beim Zahlungsanbieter angefordert, nicht erfasst");
	public static string PaymentReferenceMissing => InternationalString.T("No payment reference number given", "Keine Zahlungsreferenz angegeben");
	public static string PaymentAlreadyStarted => InternationalString.T("The payment has been started at the provider already", "Die Zahlung wurde beim Anbieter bereits gestartet");
	public static string PaymentStateNotReported => InternationalString.T("The payment provider cannot report this state", "Diesen Zustand kann der Zahlungsanbieter nicht melden");
	public static string PaymentAlreadyPaid => InternationalString.T("The payment has been paid already", "Die Zahlung wurde bereits bezahlt");
	public static string RefundTypeMissing => InternationalString.T("No refund type selected", "Kein Rückzahlungstyp gewählt");
	public static string NothingToRefund => InternationalString.T("Nothing was paid that could be refunded", "Es wurde nichts bezahlt, das zurückgezahlt werden könnte");
	/// <summary>
	/// Both texts print paid with the custom format 0.00 in the current culture, whichever language
	/// is shown. For example, 12.5 becomes 12.50, or 12,50 under a German culture.
	/// </summary>
	public static string RefundExceedsPaid(decimal paid) =>
		InternationalString.T($"A refund cannot exceed what was paid ({paid:0.00})", $"Eine Rückzahlung kann nicht höher sein als bezahlt wurde ({paid:0.00})");

	// the range buttons of the report date filters (Reports › Payments and the other reports)

	// Reports › Payments
	public static string FilterCashRegister => InternationalString.T("Filter by cash register", "Nach Kasse filtern");
	public static string FilterPaymentMethod => InternationalString.T("Filter by payment method", "Nach Zahlungsart filtern");
}
