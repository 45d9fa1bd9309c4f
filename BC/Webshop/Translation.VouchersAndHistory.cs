/*
 * Gives the webshop's voucher-credit and order-history texts, each as an English and a German text
 * passed to InternationalString.T. NotEnoughFunds and RemainingCredit return strings with amounts
 * to two decimals. NotEnoughFunds shows a null remaining credit as 0.00. RemainingCredit gives the
 * no-voucher text whenever remaining is null, so initial is read only when remaining has a value;
 * for 20 of 50 it reads "Remaining credit: 20.00 of 50.00". The properties are expression-bodied,
 * so each read builds its pair anew.
 */
using ACL.Sys;

namespace BC.Webshop;

public static partial class Translation
{
	/// <summary>A voucher's credit does not cover the amount: what it still has.</summary>
	public static string NotEnoughFunds(decimal? remaining) => InternationalString.T(
		$"Not enough funds (remaining credit: {remaining ?? 0:0.00})", $"Nicht genügend Guthaben (Restguthaben: {remaining ?? 0:0.00})");

	/// <summary>What a money voucher still has, of what it was sold with.</summary>
	public static string RemainingCredit(decimal? remaining, decimal? initial) => remaining == null
		? InternationalString.T("No voucher with this code", "Kein Gutschein mit diesem Code")
		: InternationalString.T($"Remaining credit: {remaining:0.00} of {initial:0.00}", $"Restguthaben: {remaining:0.00} von {initial:0.00}");

	// the order history (the booking screen's history tab): its filters and the names of what happened
	public static InternationalString EmailSMS => InternationalString.T("E-mail/SMS", "E-Mail/SMS");
	public static InternationalString ScheduleChanges => InternationalString.T("Schedule changes", "Terminänderungen");
	/// <summary>
	/// Plural, unlike VoucherPrinted further down; the two are separate entries, so changing the
	/// wording of one leaves the other as it is.
	/// </summary>
	public static InternationalString VouchersPrinted => InternationalString.T("Vouchers printed", "Gedruckte Gutscheine");
	public static InternationalString OrderSubmitted => InternationalString.T("Order submitted", "Bestellung aufgegeben");
	public static InternationalString CancelledOrderRestored => InternationalString.T("Cancelled order restored", "Stornierte Bestellung wiederhergestellt");
	public static InternationalString OrderItemAdded => InternationalString.T("Item added", "Position hinzugefügt");
	public static InternationalString OrderItemChanged => InternationalString.T("Item changed", "Position geändert");
	public static InternationalString OrderItemCancelled => InternationalString.T("Item cancelled", "Position storniert");
	public static InternationalString TransferredToOtherSystem => InternationalString.T("Handed to another system", "An ein anderes System übergeben");
	public static InternationalString PaymentRequested => InternationalString.T("Payment requested", "Zahlung angefordert");
	public static InternationalString PaymentRegistered => InternationalString.T("Payment registered", "Zahlung erfasst");
	public static InternationalString PaymentStateRefreshed => InternationalString.T("Payment state refreshed", "Zahlungsstatus aktualisiert");
	public static InternationalString InvoiceIssued => InternationalString.T("Invoice issued", "Rechnung ausgestellt");
	/// <summary>
	/// Past-tense name of a reversal that happened, unlike RevertInvoice, which is worded as an
	/// action to take.
	/// </summary>
	public static InternationalString InvoiceReversed => InternationalString.T("Invoice reversed", "Rechnung storniert");
	public static InternationalString CommentAdded => InternationalString.T("Comment added", "Kommentar hinzugefügt");
	public static InternationalString EmailSent => InternationalString.T("E-mail sent", "E-Mail gesendet");
	public static InternationalString EmailSendingFailed => InternationalString.T("E-mail could not be sent", "E-Mail konnte nicht gesendet werden");
	/// <summary>
	/// Has the same name as the SmsSent event record in BC.Webshop.Sms.Event; written as
	/// Translation.SmsSent, the two cannot be mixed up.
	/// </summary>
	public static InternationalString SmsSent => InternationalString.T("SMS sent", "SMS gesendet");
	public static InternationalString Queued => InternationalString.T("Queued", "In Warteschlange");
	public static InternationalString Manual => InternationalString.T("Manual", "Manuell");
	public static InternationalString Deleted => InternationalString.T("Deleted", "Gelöscht");
	public static InternationalString VoucherPrinted => InternationalString.T("Voucher printed", "Gutschein gedruckt");
	/// <summary>
	/// RevertInvoice and CreateInvoice are worded as actions to take, unlike the past-tense names
	/// above them.
	/// </summary>
	public static InternationalString RevertInvoice => InternationalString.T("Reverse invoice", "Rechnung stornieren");
	public static InternationalString CreateInvoice => InternationalString.T("Create invoice", "Rechnung erstellen");
}
