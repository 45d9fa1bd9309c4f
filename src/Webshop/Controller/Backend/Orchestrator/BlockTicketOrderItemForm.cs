/*
 * Edit form for a ticket order item on an order, restricted to sport jump and specialty jump
 * products. The constructor sets up quantity, premium and altitude fields. Any later product
 * change resets premium and altitude to the first prices the chosen block ticket product offers.
 * For existing orders and event bookings, GetNewOrderItemWithoutMetadata copies the stored item
 * and only updates quantity and person. For new orders it prices a new item from quantity,
 * altitude and premium. CalculatePrice feeds that item's value back into ValueInfoForm, which the
 * card and edit views then render.
 */
using System;
using System.Linq;
using System.Text;
using BC;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.Webshop.Config;
using ACL.ES;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using MainApp.Manifest;

namespace MainApp.Webshop.Controller.Backend.Orchestrator;

public class BlockTicketOrderItemForm : ValueOrderItemForm, ITicketItemForm
{
    private readonly PersonTicketOrderItem PersonOrderItem;
    private readonly EditField<int> Quantity;
    private readonly EditField<AltitudePrice?> AltitudePrice;
    private readonly EditField<PremiumPrice?> Premium;
    private AggregateID<Person> GetPersonID() => OrderForm.PersonIdField.Value!;

    public bool IsEventBooking { get; }

    protected override bool NotSelectable => IsEventBooking;

    public bool IsTicketItem { get => true; }

    public BlockTicketOrderItemForm(OrderItemEntry entry, OrderForm orderForm, bool isEventBooking) : base(entry, orderForm, true)
    {
        IsEventBooking = isEventBooking;
        // Event bookings get a null selection state, matching NotSelectable, while other items
        // start unselected.
        IsSelected = isEventBooking ? null : false;

        PersonOrderItem = Entry as BC.OrderItems.PersonTicketOrderItem;
        // The shown quantity is the stored quantity clamped at zero, so a stored -2 displays as 0.
        Quantity = new(() => Math.Max(PersonOrderItem.QuantityInfo.Quantity, 0), i => int.Parse(i), QuantityErroneousState);
        Premium = new(() => default);
        AltitudePrice = new(() => default);

        if (IsNewItem)
            RevalidateProduct();

        // Subscribed after the initial product check, so premium and altitude stay unset until the
        // product ID changes afterwards.
        ValueInfoForm.ProductID.ValueChanged += (sender, e) => SetPremiumAndAltitude();
    }

    /// <summary>
    /// New orders delegate to ErroneousState.NoLower1Number. Existing orders may only lower the
    /// quantity: with 5 stored, entering 6 is an error and entering 3 is accepted.
    /// </summary>
    private ErroneousState QuantityErroneousState(int i)
    {
        if (IsNewOrder)
            return ErroneousState.NoLower1Number(i);
        else if (PersonOrderItem.QuantityInfo.Quantity < Quantity.Value)
            return new ErroneousState(true, InternationalString.T("Can't increase ticket quantity", "Ticketanzahl kann nicht erhöht werden"));
        else
            return ErroneousState.False;
    }

    /// <summary>
    /// If the product is missing or not a BlockTicketProduct, both premium and altitude become
    /// null. Otherwise each takes the first entry of its price array, or null when that array is
    /// empty.
    /// </summary>
    private void SetPremiumAndAltitude()
    {
        var product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value!]?.Product as TicketProduct;
        PremiumPrice[]? premiumPrices = default;
        AltitudePrice[]? altitudePrices = default;
        PremiumPrice? premium = null;
        (product as BlockTicketProduct)?.Let(product => premiumPrices = product.PremiumPrices);
        if (premiumPrices?.Any() ?? false)
            premium = premiumPrices.First();
        Premium.Value = premium;
        AltitudePrice? altitude = null;
        (product as BlockTicketProduct)?.Let(product => altitudePrices = product.AltitudePrices);
        if (altitudePrices?.Any() ?? false)
            altitude = altitudePrices.First();
        AltitudePrice.Value = altitude;
    }

    protected override OrderItem GetNewOrderItemWithoutMetadata()
    {
        // Existing orders and event bookings keep the stored item and never reprice from altitude
        // or premium.
        if (!IsNewOrder || IsEventBooking)
        {
            if (Quantity.HasChanged)
            {
                // Stored sub-amounts are kept when present. Otherwise a value is rebuilt from the
                // single item amount and the manual-pricing flag, and ApplyQuantity then derives
                // both the new value and the new quantity info.
                var valueInfo = PersonOrderItem.ValueInfo.SubAmounts != null ? new ValueInfo(PersonOrderItem.ValueInfo.SubAmounts) : new ValueInfo(PersonOrderItem.QuantityInfo.SingleItemAmount, PersonOrderItem.ValueInfo.IsManuallyPriced);
                var newValueInfo = valueInfo.ApplyQuantity(Quantity.Value, out var quantityInfo);
                return PersonOrderItem with { ValueInfo = newValueInfo, QuantityInfo = quantityInfo, PersonID = GetPersonID() };
            }
            return PersonOrderItem with { PersonID = GetPersonID() };
        }

        // Until both an altitude and a premium are chosen, a default item stands in, so
        // CalculatePrice falls back to its value.
        if (Premium.Value is not { } premiumPrice || AltitudePrice.Value is not { } altitudePrice)
            return SportJumpOrderItem.Default;

        var valueInf = Manifest.PriceHelper.GetValue(Quantity.Value, altitudePrice, premiumPrice, null, out var q);
        var product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value!];
        var title = product?.Product.ProductInfo?.Title;
        var blockTicketProduct = product?.Product as BlockTicketProduct;
        var specialJumpProduct = product?.Product as SpecialtyJumpProduct;
        // The item quantity comes from the block ticket product and falls back to 1 otherwise.
        // Product types other than these two throw, which GetProducts avoids by offering only
        // these two.
        return product?.Product switch
        {
            SportJumpProduct => new SportJumpOrderItem(OrderItemID, title, product?.ProductID ?? default, valueInf, q, altitudePrice.Altitude, premiumPrice.Premium, GetPersonID(), blockTicketProduct?.Quantity ?? 1),
            SpecialtyJumpProduct => new SpecialJumpOrderItem(OrderItemID, title, product?.ProductID ?? default, valueInf, q, specialJumpProduct?.SpecialtyJump, altitudePrice.Altitude, premiumPrice.Premium, GetPersonID(), blockTicketProduct?.Quantity ?? 1),
            _ => throw new NotSupportedException()
        };
    }

    public override void CalculatePrice()
    {
        var newOrderItem = GetNewOrderItem() as IValueOrderItem;
        // A result that is not an IValueOrderItem resets the price to ValueInfo.Default.
        ValueInfoForm.SetValueInfo(newOrderItem?.ValueInfo ?? ValueInfo.Default);
    }

    protected override LocalizableString AlternateTitleString()
    {
        // With a quantity of 3 and text "A" the title is "A x 3". Quantities of 0 or 1 show the
        // text alone.
        var quantity = (Entry as PersonTicketOrderItem)?.QuantityInfo.Quantity ?? 0;
        if (quantity > 1)
            return $"{Entry.Text} x {quantity}".T();

        return Entry.Text;
    }

    protected override OrderItemCardRenderObject GetCurrentRenderObject()
    {
        StringBuilder sb = new StringBuilder();
        // Each alteration title is followed by a space, so the string keeps a trailing space.
        foreach (var alterationItem in ValueInfoForm.GetAlterationItems())
            sb.Append($"{alterationItem.Title} ");

        string alterationString = sb.ToString();
        var cardColor = Projection<ConfigProjection>.Instance.UiConfig.GetOrderItemColor(GetNewOrderItem());
        var paymentString = Entry.OrderItemID.PaymentTranslation();
        return new(null, ValueInfoForm.ProductID.Value!, cardColor, paymentString, alterationString, null, null, ValueInfoForm.Amount.GrossAmount.ToCurrencyString(), null, null, default, default, false, default, default, null, null, (string)AlternateTitleString(), null);
    }

    protected override BC.Billing.ProductCatalog.ProductEntry[] GetProducts() => Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(Time.Today).Where(entry => entry.Product is SpecialtyJumpProduct or SportJumpProduct).ToArray();

    /// <summary>
    /// Once the order exists, every product counts as invalid.
    /// </summary>
    protected override bool InvalidProduct(ProductEntry product) => !IsNewOrder;

    protected override VNode RenderEdit()
    {
        // products feeds the change-product button condition, and product supplies the altitude
        // and premium choices.
        var products = GetProducts();
        var product = Projection<ProductCatalogProjection>.Instance[ValueInfoForm.ProductID.Value!]?.Product as BlockTicketProduct;
        return Col(OrderStyles.TandemEdit,
            RenderProductFlyout(),
            Row(Styles.ItemsBaseline,
                Quantity.Render(BC.Webshop.Translation.Quantity, Styles.W12 & Styles.MRAuto),
                IsNewOrder && (products.Length > 1 || ValueInfoForm.IsManualPrice.Value && products.Length >= 1) ? Button(BC.Webshop.Translation.ChangeProduct, ButtonType.Accent, () => ShowProductFlyout = true).WithStyle(OrderStyles.ResetProductButton) : null
            ),
            !IsNewOrder ? null :
               Fragment(
                ValueInfoForm.RenderPrice(null, true),
                CustomFrontends.FrontendForms.RenderCollection(product?.AltitudePrices, true, a => a.Altitude.Value.ToAltitudeString(), a => AltitudePrice.Value = a, a => a.Altitude.Value == AltitudePrice.Value?.Altitude.Value, BC.Webshop.Translation.Altitudes),
                CustomFrontends.FrontendForms.RenderCollection(product?.PremiumPrices, true, p => p.Premium, p => Premium.Value = p, p => Premium.Value?.Premium == p.Premium, Tr.Premiums)

                )
        );
    }
}
