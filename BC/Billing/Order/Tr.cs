/*
 * Bilingual texts, English first and German second, for the order checks' messages and the
 * shipping methods' names; each expression-bodied property builds its text anew on every read.
 */
using ACL.Sys;

namespace BC;

public static partial class Tr
{
	public static string OrderExists => InternationalString.T("The order exists already", "Die Bestellung existiert bereits");
	public static string OrderUnknown => InternationalString.T("Unknown order", "Unbekannte Bestellung");
	public static string OrderNeedsContact => InternationalString.T("An order needs a contact", "Eine Bestellung braucht einen Kontakt");
	public static string OrderNeedsItems => InternationalString.T("An order needs at least one item", "Eine Bestellung braucht mindestens eine Position");
	public static string OrderIsNoReservation => InternationalString.T("The order is no reservation", "Die Bestellung ist keine Reservierung");
	public static string OrderCanceled => InternationalString.T("The order is cancelled", "Die Bestellung ist storniert");
	public static string OrderItemExists => InternationalString.T("The order item exists already", "Die Position existiert bereits");
	public static string OrderItemUnknown => InternationalString.T("Unknown order item", "Unbekannte Position");
	public static string OrderItemNeedsID => InternationalString.T("An order item needs an ID", "Eine Position braucht eine ID");
	/// <summary>
	/// One message covers both a negative price and a negative quantity, so it does not say which
	/// of the two was wrong.
	/// </summary>
	public static string OrderItemAmountNegative => InternationalString.T("Price and quantity must not be negative", "Preis und Menge dürfen nicht negativ sein");
	public static string MoneyVoucherNeedsAmount => InternationalString.T("A money voucher needs an amount above 0", "Ein Wertgutschein braucht einen Betrag über 0");
	/// <summary>
	/// VoucherCodeProvider and the order lookups compare codes ignoring letter case, so codes that
	/// differ only in case count as one code.
	/// </summary>
	public static string VoucherCodeInUse => InternationalString.T("This code is in use already", "Dieser Code wird bereits verwendet");
	public static string OrderItemTransferredAlready => InternationalString.T("The order item was transferred already", "Die Position wurde bereits übertragen");
	public static string ScheduleItemsElsewhere => InternationalString.T("Items to schedule need this location", "Zu planende Positionen brauchen diesen Ort");
	public static string LocationDisabled => InternationalString.T("The location is disabled", "Der Standort ist deaktiviert");
	public static string CommentExists => InternationalString.T("The comment exists already", "Der Kommentar existiert bereits");
	public static string CommentNeedsText => InternationalString.T("A comment needs a text", "Ein Kommentar braucht einen Text");
	/// <summary>
	/// One message for both enums of the shop front ends: OrderSource (Shop or Tickets) and
	/// StockOperationHandlingType (None or Stock).
	/// </summary>
	public static string OrderSourceUnknown => InternationalString.T("Unknown source or stock handling of the order", "Unbekannte Herkunft oder Lagerbehandlung der Bestellung");
	/// <summary>
	/// ShippingMethodTranslation.T returns these five names for their methods and falls back to the
	/// enum name for any other value. Only Shipping makes OrderEntry.NeedsShipping true; Delivery
	/// and Dispatch do not.
	/// </summary>
	public static string ShippingMethodShipping => InternationalString.T("Shipping", "Versand");
	public static string ShippingMethodDelivery => InternationalString.T("Delivery", "Lieferung");
	public static string ShippingMethodDispatch => InternationalString.T("Dispatch", "Zustellung");
	public static string ShippingMethodCustomer => InternationalString.T("Pick-up by the customer", "Abholung durch den Kunden");
	public static string ShippingMethodOrganizer => InternationalString.T("Handed over by the organizer", "Übergabe durch den Veranstalter");
}
