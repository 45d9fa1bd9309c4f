/*
 * Shows a payment line in an order form as a card that cannot be selected or edited. The
 * constructor wraps the text and price in a PaymentOrderItem under a new order ID. The card shows
 * the gross amount as a currency string in the configured color for other order items. The edit
 * view returns null.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.OrderItems;
using BC.Webshop.Config;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class PaymentItemForm : OrderItemForm
{
    public PaymentItemForm(OrderForm orderForm, LocalizableString text, PriceInfo priceInfo) :
        base(new OrderItemEntry(new AggregateID<Order>(), new PaymentOrderItem(text, priceInfo)), orderForm)
    {
    }

    protected override bool NotSelectable => true;

    #region Computed Accessors

    /// <summary>
    /// Falls back to 0 when Entry is not a PaymentOrderItem.
    /// </summary>
    private decimal Amount => (Entry as PaymentOrderItem)?.Amount.GrossAmount ?? 0.0m;

    #endregion

    #region Full Override (Overridable)

    /// <summary>
    /// Produces no new order item; the only item is the one built in the constructor.
    /// </summary>
    protected override OrderItem? GetNewOrderItemWithoutMetadata()
    {
        return null;
    }

    protected override LocalizableString AlternateTitleString()
    {
        return Entry.Text;
    }

    #endregion

    #region Override (Overridable)

    protected override OrderItemCardRenderObject GetCurrentRenderObject()
    {
        return OrderItemCardRenderObject.FromPaymentItem(Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor, Amount.ToCurrencyString());
    }

    protected override VNode? RenderEdit()
    {
        return null;
    }

    #endregion
}
