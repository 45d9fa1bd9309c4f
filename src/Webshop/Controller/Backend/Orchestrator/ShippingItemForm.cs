/*
 * Provides the back-office editor for the shipping order item: a shipping-method dropdown and a
 * gross price field. Picking a method overwrites the price with that method's preset.
 * GetNewOrderItemWithoutMetadata turns the edited price and method back into a ShippingOrderItem.
 */
namespace MainApp.Webshop.Controller.Backend.Orchestrator;

using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;
using Components = ACL.MUI.Components;

using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop.Config;

public class ShippingItemForm : OrderItemForm
{
	private readonly PriceEditField Price;
	private readonly EditField<ShippingMethod> Shipping;

	public ShippingItemForm(OrderItemEntry entry, OrderForm orderForm) : base(entry, orderForm)
	{
		// Is null when the entry holds no shipping item, so both fields then start from their type
		// defaults.
		var shippingOrderItem = entry.OrderItem as ShippingOrderItem;
		Shipping = new EditField<ShippingMethod>(() => shippingOrderItem?.ShippingMethod ?? default);
		Price = new PriceEditField(() => shippingOrderItem?.ValueInfo.Amount?.GrossAmount ?? default, PriceInfo.MoneyRoundingFromString);
	}

	protected override ShippingOrderItem GetNewOrderItemWithoutMetadata()
	{
		// The edited gross price and the literal rate 0.19 are passed to PriceInfo.FromGross.
		return new ShippingOrderItem(OrderItemID, GetTitle(), default, PriceInfo.FromGross(Price.Value, 0.19m), Shipping.Value);
	}

	protected override OrderItemCardRenderObject GetCurrentRenderObject() => OrderItemCardRenderObject.FromShippingItem(Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor,
			Price.Value.ToCurrencyString());

	/// <summary>
	/// The dropdown lists every ShippingMethod value by its ToString text. The price field is
	/// formatted with "N2".
	/// </summary>
	protected override VNode RenderEdit() => DOM.Col(OrderStyles.TandemEdit
		, DOM.Row(Components.DropdownPickerComponent<ShippingMethod>.Use(Shipping.Value.ToString(), Enum.GetValues<ShippingMethod>(), s => s.ToString(), SetShippingMethod))
		, Price.Render(T.Price, style: null!, "N2"));

	private void SetShippingMethod(ShippingMethod shippingMethod)
	{
		Shipping.Value = shippingMethod;

		// Choosing Customer sets the price to 3 and Organizer sets it to 0. For any other value,
		// BC.Log.Error receives 0 as its second argument and its result becomes the price.
		Price.Value = shippingMethod switch
		{
			ShippingMethod.Customer => 3,
			ShippingMethod.Organizer => 0,
			_ => BC.Log.Error<int>($"{shippingMethod} not implemented", 0)
		};
	}

	protected override LocalizableString AlternateTitleString()
	{
		return BC.Webshop.Translation.Shipping.ToLocalizableString();
	}
}
