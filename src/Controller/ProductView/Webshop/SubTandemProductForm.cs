/*
 * Edits one sub-product of a tandem: a jump product picked from the catalog, a quantity, and
 * optional overrides of price, altitude, voucher type and expiration dates. The constructor seeds
 * each field from the SubTandemProduct entry. Render draws one row whose delete button passes this
 * form back to the owner's callback. GetNewSubProduct converts the edited values back into a
 * SubTandemProduct.
 */
using ACL;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Units;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.SpecialEvent;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Billing.Controller;
using System;
using System.Linq;
using ACL.UI.React;
using ACL.MUI.Components;
using WebshopTranslation = BC.Webshop.Translation;

namespace MainApp.Controller.ProductView.Webshop;

internal class SubTandemProductForm : Form<SubTandemProduct>
{
    private readonly EditField<AggregateID<Product>> ProductID;
    private readonly EditField<int> Quantity;
    private readonly BoolEditField OverridePrice;
    private readonly BaseProductController.PriceForm Price;
    private readonly AltitudeEditField Altitude;
    private readonly EditField<VoucherType> VoucherType;
    private readonly ExpirationDatesForm ExpirationDatesForm;

    private readonly BoolEditField ShowOtherOptions;

    public SubTandemProductForm(SubTandemProduct entry) : base(entry)
    {
        // A default ID counts as nothing chosen, so the picker shows an error until a product is
        // selected.
        ProductID = new(() => Entry.ProductID, null, GetErroneousState);
        Quantity = new(() => Entry.Quantity, int.Parse, ErroneousState.NoLower1Number);
        // Without an override, the price sub-form starts at zero; its value is used only while
        // OverridePrice is checked.
        Price = new(Entry.OverrideProductPrice ?? ProductPrice.Zero);
        VoucherType = new(() => Entry.OverrideVoucherType);
        ExpirationDatesForm = new ExpirationDatesForm(Entry.ExpirationDates);
        // Without a stored override, the altitude starts at 0 in the configured default unit,
        // which GetNewSubProduct reads as no override.
        Altitude = new(() => Entry.OverrideAltitude ?? new(0, Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit),
            Entry.OverrideAltitude?.Unit ?? Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeUnit);
        // Starts expanded when any option already holds an override, so existing values are
        // visible.
        ShowOtherOptions = new(() => Entry.OverrideAltitude.HasValue || Entry.ExpirationDates.HasValues()
            || Entry.OverrideVoucherType != BC.Products.VoucherType.None);
        OverridePrice = new(() => Entry.OverrideProductPrice is not null);
        RegisterForms(Price, ExpirationDatesForm);
    }

    private ErroneousState GetErroneousState(AggregateID<Product> id) 
        => id != default ? ErroneousState.False : new(true, WebshopTranslation.SelectProduct);
    


    /// <summary>
    /// Offers only catalog products valid today whose product is a JumpProductInfo. The label falls
    /// back to the select-product prompt when no ID is set or the projection has no title for it.
    /// Hidden sections render as null.
    /// </summary>
    public VNode Render(Action<SubTandemProductForm> removeItem)
    {
        var jumpProducts = Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(Sys.Time.Today)
               .Where(pe => pe.Product is JumpProductInfo);

        return DOM.Row(BasicStyles.AlignItemsCenter,
            DOM.Col(ProductStyles.TypeAndExpirationContainer,
                    DropdownPickerComponent<ProductEntry>.Use(ProductID.Value != default ? Projection<ProductCatalogProjection>.Instance[ProductID.Value]?.Product.ProductInfo?.Title
                        ?? WebshopTranslation.SelectProduct.ToLocalizableString() : WebshopTranslation.SelectProduct.ToLocalizableString(),
                        jumpProducts, pe => DOM.Text(pe.Product.ProductInfo?.Title), pe => ProductID.Value = pe.ProductID),
                    DOM.Row(NUI.Styles.ItemsCenter, 
                        OverridePrice.Render(WebshopTranslation.OverrideAmount), !OverridePrice.Value ? null : Price.Render()),
                    DOM.Row(BasicStyles.AlignItemsCenter,
                    Quantity.Render(WebshopTranslation.Quantity, BasicStyles.W8C),
                    ShowOtherOptions.Render(WebshopTranslation.ShowOptions)),
                    !ShowOtherOptions.Value ? null : DOM.Fragment(
                        Altitude.Render(WebshopTranslation.Altitude, ProductStyles.AltitudeWidth),

                              DOM.Row(BasicStyles.AlignItemsBaseline,
                              DOM.H4(WebshopTranslation.OverrideType, ProductStyles.ExpirationDatesText & BasicStyles.W15C),
                              DropdownPickerComponent<VoucherType>.Use(VoucherType.Value == BC.Products.VoucherType.None 
                                ? WebshopTranslation.NoSelection : VoucherType.Value.ToString(),
                                Enum.GetValues<VoucherType>().Distinct(), vt => DOM.Text(vt.ToString()),
                                vt => VoucherType.Value = vt)),
                        ExpirationDatesForm.Render(WebshopTranslation.OverrideVoucherExpiration,
                        WebshopTranslation.OverrideTicketExpiration, BasicStyles.W15C))),

            DOM.IconButton(DOM.IconButtonType.DeleteOutline, () => removeItem(this)));
    }

    public SubTandemProduct GetNewSubProduct()
    {
        // Unchecking OverridePrice discards any typed price and stores null.
        var price = !OverridePrice.Value ? null : Price.GetNewPrice();
        // Zero in any unit means no override; for example, 0 ft becomes null, while 4000 ft is
        // kept. Voucher type and expirations are read even while the options are hidden.
        var altitude = Altitude.Value.Value == 0 ? (Altitude?)null : Altitude.Value;

        return new SubTandemProduct(ProductID.Value, Quantity.Value, price, VoucherType.Value, 
            altitude, ExpirationDatesForm.NewExpirations());
    }
}
