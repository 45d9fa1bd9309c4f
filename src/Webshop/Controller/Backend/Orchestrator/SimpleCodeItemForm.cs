/*
 * Provides the back-office editor for an order item backed by a simple-code catalog product. The
 * user picks a product and that product's characteristics. The price is recomputed from the
 * catalog price, the alterations and the chosen characteristics each time the characteristics
 * change. The list of selections holds at most one entry in this form's own code, and only its
 * first entry is read.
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

public class SimpleCodeItemForm : ValueOrderItemForm
{
    private readonly SimpleCodeOrderItem SimpleCodeOrderItem;
    private readonly FormList<CharacteristicsSelection> CharacteristicsSelection;
    
    public SimpleCodeItemForm(OrderItemEntry entry, OrderForm orderForm) : base(entry, orderForm, true)
    {
        // Falls back to SimpleCodeOrderItem.Default when the entry is not of this type, so later
        // reads never hit null.
        SimpleCodeOrderItem = Entry as SimpleCodeOrderItem ?? SimpleCodeOrderItem.Default;
        // Seeds the selection list with one selection built from the stored product ID and the
        // stored characteristics.
        CharacteristicsSelection = new FormList<CharacteristicsSelection>(() => Tools.Yield(new CharacteristicsSelection(SimpleCodeOrderItem.ProductID, SimpleCodeOrderItem.CharacteristicsInfo)));
        // Recomputes the price whenever the characteristic choices change.
        CharacteristicsSelection.Changed += (_, _) => CalculatePrice();

        if (IsNewItem)
            RevalidateProduct();

        RegisterForms(CharacteristicsSelection);
    }

    protected override bool InvalidProduct(ProductEntry product) => false;

    protected override void OnProductSet()
    {
        // Drops the old product's selection first. If the new product is missing or is not
        // simple-code, the list stays empty.
        CharacteristicsSelection.Clear();
        if (Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]?.Product is SimpleCodeProductInfo productInfo)
            CharacteristicsSelection.Add(new CharacteristicsSelection(productInfo.CharacteristicsInfo));
    }

    public override void CalculatePrice()
    {
        // Leaves the current value unchanged when the product ID is not in the catalog or is not a
        // simple-code product.
        if (Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value] is not { } productEntry || productEntry.Product is not SimpleCodeProductInfo productInfo)
            return;

        // The price is computed for quantity 1, and the quantity output is discarded.
        var valueInfo = PriceHelper.GetValue(1, productInfo.Price, alterationItems: ValueInfoForm.GetAlterationItems(),
            characteristics: CharacteristicsSelection.FirstOrDefault()?.GetInfo(), quantityInfo: out var _);

        ValueInfoForm.SetValueInfo(valueInfo);
    }
    
    protected override OrderItemCardRenderObject GetCurrentRenderObject() => OrderItemCardRenderObject.FromSimpleProduct(Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor,
        ValueInfoForm.Amount.GrossAmount.ToCurrencyString()) with { RenderAdditionalContent = CharacteristicsSelection.FirstOrDefault()?.Render()};
    
    protected override VNode RenderEdit()
    {
        // Lists simple-code catalog products that are valid today. The change button appears only
        // when there are at least two.
        var products = GetProducts();
        return DOM.Col(OrderStyles.TandemEdit,
            RenderProductFlyout(default),
            
            DOM.Row(OrderStyles.ResetProductContainer,
                products.Length <= 1
                    ? null!
                    : DOM.Button(BC.Webshop.Translation.ChangeProduct, onClick: () =>
                    {
                        // Clearing the product ID and reopening the flyout makes the user pick
                        // again.
                        ValueInfoForm.ProductID.Value = default;
                        ShowProductFlyout = true;
                    }).WithStyle(OrderStyles.ResetProductButton)),
            
            ValueInfoForm.RenderPrice(default));
    }

    protected override ProductEntry[] GetProducts() => Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance.SelectMany(sm => sm.Products.Values)
        .Where(w => w.Product is SimpleCodeProductInfo && w.IsValid(Time.Today, out _)).ToArray();

    protected override SimpleCodeOrderItem GetNewOrderItemWithoutMetadata()
    {
        var valueInfo = ValueInfoForm.GetNewValueInfo();
        // An empty list gives a fresh, empty CharacteristicsInfo.
        var characteristicsInfo = CharacteristicsSelection.FirstOrDefault()?.GetInfo() ?? new CharacteristicsInfo();

        // Keeps the code of the existing item, or CodeInfo.Default when there is none.
        return new SimpleCodeOrderItem(OrderItemID, GetTitle(), ValueInfoForm.ProductID.Value, characteristicsInfo, valueInfo, SimpleCodeOrderItem?.Code ?? CodeInfo.Default);
    }

    protected override LocalizableString AlternateTitleString()
    {
        var result = Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value]?.Product.ProductInfo?.Title;
        // Uses the catalog product's title, or the generic simple-product label when the title is
        // null or empty.
        return !string.IsNullOrEmpty(result) ? result : BC.Webshop.Translation.SimpleProduct.ToLocalizableString();
    }
}
