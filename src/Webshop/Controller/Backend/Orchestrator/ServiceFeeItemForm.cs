/*
 * Provides the back-office card for a service-fee order item, which can be displayed but not
 * edited. The quantity comes from the stored item, and the unit price is the item's fixed single
 * price. The card shows the quantity, the unit price and the total. When the item is rebuilt,
 * GetNewOrderItemWithoutMetadata applies the quantity to that fixed price.
 */
namespace MainApp.Webshop.Controller.Backend.Orchestrator;

using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;

using BC.Billing.Order;
using BC.OrderItems;
using BC.Products;
using BC.Webshop.Config;

public class ServiceFeeItemForm : OrderItemForm
{
    public EditField<int> Quantity { get; }
    /// <summary>
    /// Gross total shown on the card, for example quantity 2 times a fixed gross price of 1.50
    /// gives 3.00.
    /// </summary>
    private decimal TotalPrice => ((decimal) Quantity.Value) * ServiceFeeItem.FixedSinglePrice.GrossAmount;
    /// <summary>
    /// Direct cast, so it throws InvalidCastException if the entry is not a ServiceFeeItem.
    /// </summary>
    private ServiceFeeItem ServiceFeeItem => (ServiceFeeItem) Entry;
    private readonly string Title;

    public ServiceFeeItemForm(OrderItemEntry entry, OrderForm orderForm, string? title = null) : base(entry, orderForm)
    {
        Quantity = new EditField<int>(() => ServiceFeeItem.QuantityInfo.Quantity);
        // A caller that passes no title gets the built-in fee label, which AlternateTitleString
        // localizes.
        Title = title ?? "reservation system fee";
    }

    protected override bool NotSelectable => true;

    protected override ServiceFeeItem GetNewOrderItemWithoutMetadata()
    {
        // The fixed single price is wrapped in a ValueInfo, and the current quantity is applied to
        // it. ApplyQuantity also returns the matching quantity info, which is stored alongside the
        // value.
        return new ServiceFeeItem(OrderItemID, GetTitle(), default, new ValueInfo(ServiceFeeItem.FixedSinglePrice, false).ApplyQuantity(Quantity.Value, out var quantity), quantity);
    }

    private VNode RenderAdditonalContent() => DOM.Fragment(DOM.Text($"quantity: {Quantity.Value}", OrderStyles.OrderItemCardText),
	    DOM.Row(OrderStyles.OrderItemCardRow, 
		    DOM.Text("single price: " + ServiceFeeItem.FixedSinglePrice.GrossAmount.ToCurrencyString(), OrderStyles.OrderItemCardText), 
		    DOM.Text("total price: " + TotalPrice.ToCurrencyString(), OrderStyles.OrderItemCardAmount)));    
    
    protected override OrderItemCardRenderObject GetCurrentRenderObject() => OrderItemCardRenderObject.FromServiceFeeItem(Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor
		    , RenderAdditonalContent());

    protected override VNode RenderEdit() => null!;

    protected override LocalizableString AlternateTitleString() => LocalizableString.T(Title);
}
