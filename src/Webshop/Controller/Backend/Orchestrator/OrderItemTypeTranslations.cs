/*
 * Names each kind of item the order form can add, in English and German, for the form's item type
 * choice.
 */
using ACL.Sys;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

/// <summary>The names of the kinds of item that the order form adds.</summary>
public static class OrderItemTypeTranslations
{
	/// <summary>
	/// Extension on the nested OrderForm.OrderItemType. An unlisted type falls back to its enum
	/// name through the one-argument InternationalString.T, unlike the two-argument pairs above.
	/// TwoForOne is shown as "Several jumps" rather than by its code name.
	/// </summary>
	public static InternationalString T(this OrderForm.OrderItemType type) => type switch
	{
		OrderForm.OrderItemType.Tandem => InternationalString.T("Tandem", "Tandem"),
		OrderForm.OrderItemType.Tunnel => InternationalString.T("Tunnel", "Tunnel"),
		OrderForm.OrderItemType.Aff => InternationalString.T("AFF", "AFF"),
		OrderForm.OrderItemType.Event => InternationalString.T("Event", "Event"),
		OrderForm.OrderItemType.MoneyVoucher => InternationalString.T("Money voucher", "Wertgutschein"),
		OrderForm.OrderItemType.SimpleProduct => InternationalString.T("Product", "Produkt"),
		OrderForm.OrderItemType.SimpleCustomItem => InternationalString.T("Custom item", "Freie Position"),
		OrderForm.OrderItemType.SimpleCodeProduct => InternationalString.T("Product with code", "Produkt mit Code"),
		OrderForm.OrderItemType.TwoForOne => InternationalString.T("Several jumps", "Mehrere Sprünge"),
		OrderForm.OrderItemType.ShippingItem => InternationalString.T("Shipping", "Versand"),
		OrderForm.OrderItemType.SportJump => InternationalString.T("Sport jump", "Sportsprung"),
		OrderForm.OrderItemType.SpecialtyJump => InternationalString.T("Specialty jump", "Spezialsprung"),
		_ => InternationalString.T(type.ToString())
	};
}
