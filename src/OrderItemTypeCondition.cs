/*
 * Defines the order item conditions and gives each one an English and German name. A value the
 * switch does not list shows its enum name in both languages instead of failing.
 */
using ACL.Sys;

namespace MainApp;

/// <summary>The item types a message template can test with <c>Is(...)</c>.</summary>
public enum OrderItemTypeCondition
{
	/// <summary>
	/// The values are implicit by position, so TandemBooking is 0 and MoneyVoucher is 11. Adding a
	/// member anywhere but at the end renumbers the members after it.
	/// </summary>
	TandemBooking, TandemTicket, TandemVoucher, AccountBooking, Aff, AffTicket, AffVoucher, CourseBooking, DepositBooking, FunJumpBooking, EventBooking,
	MoneyVoucher
}

/// <summary>
/// Not an extension class, so callers write OrderItemTypeTranslations.T(condition). A class with
/// the same name in the Orchestrator namespace handles OrderForm.OrderItemType instead.
/// </summary>
public static class OrderItemTypeTranslations
{
	/// <summary>
	/// The fallback case uses condition.ToString() for both languages, so an unlisted member shows
	/// as its code name.
	/// </summary>
	public static InternationalString T(OrderItemTypeCondition condition) => condition switch
	{
		OrderItemTypeCondition.TandemBooking => InternationalString.T("Tandem booking", "Tandembuchung"),
		OrderItemTypeCondition.TandemTicket => InternationalString.T("Tandem ticket", "Tandemticket"),
		OrderItemTypeCondition.TandemVoucher => InternationalString.T("Tandem voucher", "Tandemgutschein"),
		OrderItemTypeCondition.AccountBooking => InternationalString.T("Account booking", "Kontobuchung"),
		OrderItemTypeCondition.Aff => InternationalString.T("AFF", "AFF"),
		OrderItemTypeCondition.AffTicket => InternationalString.T("AFF ticket", "AFF-Ticket"),
		OrderItemTypeCondition.AffVoucher => InternationalString.T("AFF voucher", "AFF-Gutschein"),
		OrderItemTypeCondition.CourseBooking => InternationalString.T("Course booking", "Kursbuchung"),
		OrderItemTypeCondition.DepositBooking => InternationalString.T("Booking with deposit", "Buchung mit Anzahlung"),
		OrderItemTypeCondition.FunJumpBooking => InternationalString.T("Fun jump booking", "Sportsprungbuchung"),
		OrderItemTypeCondition.EventBooking => InternationalString.T("Event booking", "Eventbuchung"),
		OrderItemTypeCondition.MoneyVoucher => InternationalString.T("Money voucher", "Wertgutschein"),
		_ => InternationalString.T(condition.ToString(), condition.ToString())
	};
}
