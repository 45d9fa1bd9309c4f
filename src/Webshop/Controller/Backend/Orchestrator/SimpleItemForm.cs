/*
 * Provides the back-office editor for an order item backed by a simple catalog product. It offers
 * product selection, one characteristics selection and a quantity. CalculatePrice stores a unit
 * price for quantity 1. The card multiplies that unit price by the quantity, and
 * GetNewOrderItemWithoutMetadata applies the quantity when the item is rebuilt. Choosing a product
 * resets the characteristics to that product's own options.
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
using MainApp.Controller;
using MainApp.Manifest;

public class SimpleItemForm : ValueOrderItemForm
{
    private readonly SimpleOrderItem SimpleOrderItem;
    private readonly FormList<CharacteristicsSelection> CharacteristicsSelection;
    private readonly EditField<int> Quantity;
    
    public SimpleItemForm(OrderItemEntry entry, OrderForm orderForm) : base(entry, orderForm, true)
    {
        // Falls back to SimpleOrderItem.Default when the entry is not of this type.
        SimpleOrderItem = Entry as SimpleOrderItem ?? SimpleOrderItem.Default;
        // Seeds the selection list with one selection from the stored product ID and the stored
        // characteristics.
        CharacteristicsSelection = new FormList<CharacteristicsSelection>(() => Tools.Yield(new CharacteristicsSelection(SimpleOrderItem.ProductID, SimpleOrderItem.CharacteristicsInfo)));

        int quantity = SimpleOrderItem.QuantityInfo?.Quantity ?? 1;
        // A missing quantity becomes 1, and values below 1 are raised to 1. Typed input goes
        // through int.Parse and is checked by ErroneousState.NoLower1Number.
        Quantity = new EditField<int>(() => Math.Max(quantity, 1), int.Parse, ErroneousState.NoLower1Number);

        if (IsNewItem)
            RevalidateProduct();

        RegisterForms(CharacteristicsSelection);
    }

    protected override bool InvalidProduct(ProductEntry product) => false;

    protected override void OnProductSet()
    {
        // Clears the old product's selection. If the new product is missing or is not a
        // SimpleProductInfo, the list stays empty.
        CharacteristicsSelection.Clear();
        if (Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]?.Product is SimpleProductInfo productInfo)
            CharacteristicsSelection.Add(new CharacteristicsSelection(productInfo.CharacteristicsInfo));
    }

    public override void CalculatePrice()
    {
        // Does nothing when the product ID has no catalog entry or the entry is not a simple
        // product.
        if (Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value] is not { } productEntry || productEntry.Product is not SimpleProductInfo productInfo)
            return;
        
        // The price is computed for quantity 1, with the quantity output discarded. The quantity
        // is applied later.
        var valueInfo = PriceHelper.GetValue(1, productInfo.Price, alterationItems: ValueInfoForm.GetAlterationItems(), 
            characteristics: CharacteristicsSelection.FirstOrDefault()?.GetInfo(), quantityInfo: out _);

        ValueInfoForm.SetValueInfo(valueInfo);
    }
    
    protected override OrderItemCardRenderObject GetCurrentRenderObject() => OrderItemCardRenderObject.FromSimpleProduct(Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor,
        (ValueInfoForm.Amount.GrossAmount * Quantity.Value).ToCurrencyString()) with { RenderAdditionalContent = CharacteristicsSelection.FirstOrDefault()?.Render()};
    
    protected override VNode RenderEdit()
    {
        // Lists simple catalog products that are valid today. The change button appears only when
        // there are at least two.
        var products = GetProducts();
        return DOM.Col(OrderStyles.TandemEdit,
            RenderProductFlyout(default),
            
            DOM.Row(OrderStyles.ResetProductContainer,
                products.Length <= 1
                    ? null!
                    : DOM.Button(BC.Webshop.Translation.ChangeProduct, onClick: () =>
                    {
                        // Clearing the product ID and reopening the flyout makes the user choose a
                        // product again.
                        ValueInfoForm.ProductID.Value = default;
                        ShowProductFlyout = true;
                    }).WithStyle(OrderStyles.ResetProductButton)),
            
            ValueInfoForm.RenderPrice(Quantity));
    }

    protected override ProductEntry[] GetProducts() => Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance.SelectMany(sm => sm.Products.Values)
        .Where(w => w.Product is SimpleProductInfo && w.IsValid(Time.Today, out _)).ToArray();

    protected override SimpleOrderItem GetNewOrderItemWithoutMetadata()
    {
        // Applies the quantity to the unit value and yields the quantity info that is stored with
        // the item.
        var valueInfo = ValueInfoForm.GetNewValueInfo().ApplyQuantity(Quantity.Value, out var quantityInfo);
        // An empty selection list gives a fresh, empty CharacteristicsInfo.
        var characteristicsInfo = CharacteristicsSelection.FirstOrDefault()?.GetInfo() ?? new CharacteristicsInfo();

        return new SimpleOrderItem(OrderItemID, GetTitle(), ValueInfoForm.ProductID.Value, characteristicsInfo, valueInfo, quantityInfo);
    }

    protected override LocalizableString AlternateTitleString()
    {
        var result = Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]?.Product.ProductInfo?.Title;
        // Uses the catalog title, or the generic simple-product label when the title is null or
        // empty.
        return !string.IsNullOrEmpty(result) ? result : BC.Webshop.Translation.SimpleProduct.ToLocalizableString();
    }
}
