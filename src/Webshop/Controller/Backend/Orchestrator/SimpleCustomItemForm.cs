/*
 * Provides the back-office editor for a free-form order item with a typed title, a quantity and a
 * manually entered price. It has no catalog products and no automatic pricing. The card and the
 * saved item both multiply the entered price by the quantity.
 */
namespace MainApp.Webshop.Controller.Backend.Orchestrator;

using BC.Billing.Order;
using BC.OrderItems;
using BC.Products;
using BC.Webshop.Config;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;
using ProductEntry = BC.Billing.ProductCatalog.ProductEntry;

public class SimpleCustomItemForm : ValueOrderItemForm
{
    private readonly SimpleOrderItem SimpleOrderItem;
    private readonly EditField<string> Title;
    private readonly EditField<int> Quantity;

    public SimpleCustomItemForm(OrderItemEntry entry, OrderForm orderForm) : base(entry, orderForm, false)
    {
        SimpleOrderItem = Entry as SimpleOrderItem ?? SimpleOrderItem.Default;
        // The title starts as the entry's text and is taken back unchanged.
        Title = new EditField<string>(() => Entry.Text, s => s);

        // A missing quantity defaults to 1.
        int quantity = SimpleOrderItem.QuantityInfo?.Quantity ?? 1;
        // Values below 1 are raised on display, so a stored 0 shows as 1. Typed input goes through
        // int.Parse and is checked by ErroneousState.NoLower1Number.
        Quantity = new EditField<int>(() => Math.Max(quantity, 1), int.Parse, ErroneousState.NoLower1Number);
    }

    protected override bool InvalidProduct(ProductEntry product) => false;

    /// <summary>
    /// Left empty because the price is entered by hand in RenderManualPrice.
    /// </summary>
    public override void CalculatePrice()
    {
    }

    protected override OrderItemCardRenderObject GetCurrentRenderObject() => OrderItemCardRenderObject.FromSimpleProduct(Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor,
        (ValueInfoForm.Amount.GrossAmount * Quantity.Value).ToCurrencyString());
    
    protected override VNode RenderEdit()
    {
        return DOM.Col(OrderStyles.TandemEdit, 
	        Title.Render(BC.Webshop.Translation.Title),
            ValueInfoForm.RenderManualPrice(Quantity));
    }

    protected override ProductEntry[] GetProducts() => Array.Empty<ProductEntry>();

    protected override SimpleOrderItem GetNewOrderItemWithoutMetadata()
    {
        // The quantity is applied to the manual price here, which produces both the stored value
        // and the quantity info.
        var valueInfo = ValueInfoForm.GetNewValueInfo().ApplyQuantity(Quantity.Value, out var quantityInfo);
        // The typed title is passed as both arguments of LocalizableString.T. The characteristics
        // are carried over from the existing item.
        return new SimpleOrderItem(OrderItemID, LocalizableString.T(Title.Value, Title.Value), default, SimpleOrderItem.CharacteristicsInfo, valueInfo, quantityInfo);
    }

    protected override LocalizableString AlternateTitleString() => LocalizableString.T(Title.Value, Title.Value);
}
