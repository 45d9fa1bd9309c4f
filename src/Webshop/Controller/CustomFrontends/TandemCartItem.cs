/*
 * An abstract webshop cart entry for a tandem product. It works out which product applies, renders
 * the cart row (name fields, gift message, package choice, and price or deposit), and builds the
 * priced order item. The constructor fixes the voucher type, altitude, package selection and
 * deposit flag. GetProductID feeds Product, TandemInfo and both order-item builders, so when no
 * product ID was passed in, the result follows the current Date, Time and booking arguments. Both
 * builders create a voucher or ticket item according to VoucherType, collect automatic alterations
 * through a best-discount callback bound to that unpriced item, and return a copy carrying the
 * computed ValueInfo.
 */
using System;
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.Units;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Message.Template;
using BC.OrderItems;
using BC.Products;
using BC.Location;
using BC.Package.PackageGroup;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Helpers;
using MainApp.Webshop.Controller.Backend;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp;
using ACL.MUI.Form;
using Styles = MainApp.Styles;

namespace MainApp.Webshop.Controller.CustomFrontends;

public abstract class TandemCartItem : CartItemBase, ISchedulableCartItem
{
    protected readonly PackageSelection PackageSelection;
    /// <summary>
    /// When left at default, GetProductID looks the product up through the location on every call
    /// instead of using this value.
    /// </summary>
    private readonly AggregateID<Product> ProductID = default;

    protected readonly WebshopFrontendOrderItemInfo Config;
    public VoucherType VoucherType { get; }
    protected Altitude Altitude { get; set; }

    public bool UseDepositIfAvailable { get; }

    public TandemCartItem(
        FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm,
        AggregateID<BC.Location.Location> locationID,
        VoucherType voucherType,
        WebshopFrontendOrderItemInfo frontendTandemOrderItemInfo,
        bool useDepositIfAvailable = false,
        Altitude? altitude = default,
        AggregateID<Product> productID = default)
        : base(
            priceAdjustingItemsForm,
            frontendTandemOrderItemInfo,
            null,
            locationID) {
        VoucherType = voucherType;
        // A missing altitude falls back to the configured default altitude, so TandemInfo always
        // has a value to use.
        Altitude = altitude ?? Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;
        ProductID = productID;
        // The package group is the webshop default for the product resolved at construction time;
        // if that product has no default group, the selection starts from a default group ID.
        PackageSelection =
            new PackageSelection(Projection<PackageGroupProjection>.Instance.WebshopDefault(GetProductID())
                ?.PackageGroupID ?? default);
        // The deposit is also switched on whenever a "deposit" booking argument exists, whatever
        // its value.
        UseDepositIfAvailable = useDepositIfAvailable || BaseBooking.GetArg("deposit") != null;
        Config = Projection<ConfigProjection>.Instance.UiFrontendConfig.Ticket;
        RegisterForms(new Form[] {this.PackageSelection});
    }


    public override VNode Render(Action<CartItemBase> removeCartItem = null, int index = 0,
        Func<OrderItem> getOrderItem = null) {
        // A caller may pass an already built item to avoid rebuilding it. If the item is not a
        // BaseTandemOrderItem the cast yields null, and the rest of Render tolerates a null item.
        var item = (getOrderItem?.Invoke() ?? GetOrderItem()) as BaseTandemOrderItem;
        var taxConf = Projection<ConfigProjection>.Instance.UiFrontendConfig.TaxUsageInfo;

        JumpProductInfo product =
            Projection<ProductCatalogProjection>.Instance[item?.ProductID ?? default]?.Product as JumpProductInfo;
        TriggerOptions? triggerOptions = Projection<MessageTemplateProjection>.Instance
            .GetLocationTemplate(MessageKind.GiftMessage, LocationID)?.Info.Email.Triggers;

        // Index 0 shows the plain display name, while index 2 shows the display name followed by "
        // 2".
        string nameString = (index > 0 ? $"{Config.DisplayName} {index}" : Config.DisplayName);
        string? locationTitle = Projection<LocationProjection>.Instance[LocationID]?.Info.Title;
        // The location line is left out when there is only one location, when the location has no
        // title, or for code vouchers.
        string? locationText = Projection<LocationProjection>.Instance.Count == 1
                               || locationTitle is null
                               || VoucherType == VoucherType.Code
            ? null
            : $"{Translation.Location}: {locationTitle}";

        // With an empty SubAmounts array the whole amount is used; otherwise the first
        // sub-amount's price is used, net or gross according to the tax configuration. A null
        // SubAmounts does not compare equal to 0, so it falls through to the sub-amount path and
        // yields 0.
        decimal GetSelectionPrice() {
            IValueInfo valueInfo = item?.ValueInfo;
            if (valueInfo is null) return 0;

            if (valueInfo.SubAmounts?.Length == 0)
                return taxConf.UseNetPrices ? valueInfo.Amount.NetAmount : valueInfo.Amount.GrossAmount;
            var priceInfo = valueInfo.SubAmounts?[0].PriceInfo;
            return (taxConf.UseNetPrices
                ? priceInfo?.NetAmount
                : priceInfo?.GrossAmount) ?? 0;
        }

        // Date and time appear only when Date is set, and the "x" delete button only when a remove
        // callback is given. The send-message checkbox needs the location's gift-message email
        // trigger to be enabled and allowed from the frontend, and the recipient email field
        // appears only once that checkbox is ticked. The deposit replaces the normal price only
        // when the deposit flag is on and the item needs a positive deposit.
        return DOM.Div(CartStyles.ProductBase & ACL.NUI.Styles.WFull & ACL.NUI.Styles.MB4,
            DOM.Row(Styles.Bold,
                DOM.Text(nameString, CartStyles.CartItemTitle),
                Date == default
                    ? null
                    : DOM.Text($"{Date.ToShortDateString()} {Time.ToShortTimeString()}", CartStyles.CartItemDateTime),
                removeCartItem is null ? null : DOM.Text("x", CartStyles.DeleteButton, () => removeCartItem(this))),
            DOM.Text(locationText,
                CartStyles.CartItemTitle & ACL.NUI.Styles.WFit & ACL.NUI.Styles.FontBold
            ),
            RenderNameInput(),
            Config.GiftMessageInfo.ShowGiftMessage
                ? DOM.Fragment(
                    VoucherMessage.RenderTextArea(Config.GiftMessageInfo.MessageDisplayName,
                        CartStyles.RecipientInput,
                        ACL.MUI.DOM.Size.Small),
                    triggerOptions is not { IsDisabled: false, TriggerFromFrontend: true } ? null :
                    DOM.Fragment(SendVoucherMessage.Render(
                        Config.GiftMessageInfo.SendCheckboxDisplayName),
                        !SendVoucherMessage.Value ? null :
                        VoucherRecipientEmail.Render(Config.GiftMessageInfo.EmailAddressDisplayName)))
                : null,
            this.PackageSelection.RenderSelectionFrontend(GetSelectionPrice()).AndStyle(ACL.NUI.Styles.MT4),
            (UseDepositIfAvailable && item is not null && item.NeededDepositAmount > 0)
                ? DOM.Fragment(FrontendForms.RenderDeposit(item))
                : DOM.Fragment(FrontendForms.RenderPrice(item, Config.ShowSplitPrices))
        );
    }

    protected VNode RenderNameInput() {
        // Returns null rather than an empty row when neither name field is configured to show.
        if (!Config.RecipientFirstName.ShowRender && !Config.RecipientLastName.ShowRender) return null;
        return DOM.Row(CartStyles.NameRow,
            !Config.RecipientFirstName.ShowRender
                ? null
                : FirstName.Render(Config.RecipientFirstName.DisplayName, CartStyles.CartItemName),
            !Config.RecipientLastName.ShowRender
                ? null
                : LastName.Render(Config.RecipientLastName.DisplayName, ACL.MUI.BasicStyles.W13C)
        );
    }

    /// <summary>
    /// Built afresh on each access, so it reflects the current package choice, altitude and the
    /// tandem level of the currently resolved product.
    /// </summary>
    protected TandemInfo TandemInfo =>
        new TandemInfo(
            PackageSelection.GetNewInfo(null),
            Altitude,
            Projection<ProductCatalogProjection>.Instance[GetProductID()].GetTandemLevel());

    public override AggregateID<Product> GetProductID() {
        // An explicitly supplied product always wins over the location lookup.
        if (ProductID != default) return ProductID;
        // An optional "product" booking argument acts only as a preferred product type for the
        // location's first valid tandem product at the chosen date and time.
        var productType = BaseBooking.GetArg("product");
        AggregateID<Product> productID = Projection<LocationProjection>.Instance[LocationID]?
                   .Info.FirstValidTandemProductID(DateTime.Date, VoucherType, Time, preferredProductType: productType) ?? default;
        // If nothing matches the preferred type, the lookup is retried without a preference; the
        // result stays default when the location is unknown or has no valid product.
        if (productID == default)
            productID = Projection<LocationProjection>.Instance[LocationID]?.Info.FirstValidTandemProductID(DateTime.Date,
                   VoucherType, Time) ?? default;
        return productID;
    }

    protected virtual JumpProductInfo Product =>
        Projection<ProductCatalogProjection>.Instance[GetProductID()]?.Product as JumpProductInfo;

    public sealed override OrderItem GetOrderItem() {
        var productID = GetProductID();
        ContactInfo? contactInfo = ContactInfo.FromLimitedInfo(FirstName.Value, LastName.Value, null,
            null, Session.Instance.Language);

        // The payment due date is derived from the cart item's Date.
        DateOnly paymentDueDate = OrderItemForm.GetDueDate(Date, DateOnly.MinValue, false);
        // A deposit is charged only when the flag is set and the product resolves to a
        // JumpProductInfo; otherwise it is 0.
        decimal depositAmount = !(UseDepositIfAvailable && Product is { } product) ? 0m : product.DepositAmount;
        // The catalog title is preferred, and the cart item's own Title is the fallback.
        LocalizableString title = Projection<ProductCatalogProjection>.Instance[productID]?.Product.ProductInfo?.Title ?? Title;
        // Code and Voucher both produce a voucher item whose VoucherInfo carries the recipient and
        // gift message, while Ticket produces a ticket item. Any other voucher type throws.
        BaseTandemOrderItem result = VoucherType switch {
            VoucherType.Code or VoucherType.Voucher => new TandemVoucherOrderItem(
                OrderItemID,
                title,
                productID,
                ValueInfo.Default,
                new VoucherInfo(CodeInfo.Default,
                    ExpirationDateHelper.GetNewExpiry(VoucherType, productID), new DateOnly(),
                    contactInfo, VoucherMessage.Value) {},
                contactInfo,
                depositAmount,
                TandemInfo,
                default,
                Product?.Restrictions.ToInfo())
            {
                // Records the frontend webshop as the point of sale for the item's last change.
                PointOfSaleForLastChange = PointOfSale.FrontendWebshop,
                PaymentDueDate = paymentDueDate
            },
            VoucherType.Ticket => new TandemTicketOrderItem(OrderItemID,
                title, productID,
                ValueInfo.Default, CodeInfo.Default, ExpirationDateHelper.GetNewExpiry(VoucherType, productID), contactInfo,
                depositAmount,
                TandemInfo, default, Product?.Restrictions.ToInfo())
            {
                PointOfSaleForLastChange = PointOfSale.FrontendWebshop,
                PaymentDueDate = paymentDueDate
            },
            _ => throw new NotImplementedException($"Cannot generate new OrderItem for {VoucherType}")
        };
        // The best-discount callback sees result as it stands before pricing, with
        // ValueInfo.Default, so discounts are chosen against the unpriced item.
        AlterationItem[] alterations = AutomaticAlterationHelper.GetAutomaticAlterations(this.DateTime, productID, TandemInfo, OrderItemID, VoucherType, PriceAdjustingItemsForm, () => {
                    return PriceAdjustingItemsForm.GetBestDiscount(result);
                }, PointOfSale.FrontendWebshop, UseDepositIfAvailable);
        // The price combines the product, the tandem details and the automatic alterations found
        // above.
        IValueInfo value = PriceHelper.GetValueInfo(productID, TandemInfo, alterations, OrderItemID);
        // The `with` expression returns a copy carrying the price; result itself keeps the default
        // value.
        return result with
        {
            ValueInfo = value
        };
    }

    /// <summary>
    /// Builds the order item for one sub-product of a multiple-jumps bundle. It uses the bundle's
    /// title and restrictions, records the bundle's product ID, and sets the deposit to zero.
    /// </summary>
    public OrderItem GetOrderItemFromMultipleProduct(AggregateID<Product> productID, MultipleJumpsProductInfo multipleJumps,
                                                     AggregateID<Product> multipleJumpsProductID) {
        // If productID is not among the bundle's sub-products, subProduct is null and is passed to
        // the expiration helper as it is.
        var subProduct = multipleJumps.SubProducts.FirstOrDefault(f => f.ProductID == productID);
        var multipleJumpsRestrictions = multipleJumps.Restrictions;
        // The expiration comes from the bundle helper rather than from ExpirationDateHelper, which
        // GetOrderItem uses.
        DateOnly expiration =
            MultipleJumpsHelper.GetSubProductExpiration(VoucherType, Product, subProduct, multipleJumps);
        ContactInfo contactInfo = ContactInfo.FromLimitedInfo(FirstName.Value, LastName.Value, null,
            null, Session.Instance.Language);

        DateOnly paymentDueDate = OrderItemForm.GetDueDate(Date, DateOnly.MinValue, false);

        BaseTandemOrderItem result = VoucherType switch {
            VoucherType.Code or VoucherType.Voucher => new TandemVoucherOrderItem(
                OrderItemID,
                multipleJumps.ProductInfo?.Title ?? Title,
                productID,
                ValueInfo.Default,
                new VoucherInfo(CodeInfo.Default,
                    expiration, new DateOnly(),
                    contactInfo, VoucherMessage.Value) { },
                contactInfo,
                decimal.Zero,
                TandemInfo,
                multipleJumpsProductID,
                multipleJumpsRestrictions.ToInfo())
            {
                PointOfSaleForLastChange = PointOfSale.FrontendWebshop,
                PaymentDueDate = paymentDueDate
            },
            VoucherType.Ticket => new TandemTicketOrderItem(OrderItemID,
                multipleJumps.ProductInfo?.Title ?? Title,
                productID,
                ValueInfo.Default, CodeInfo.Default, expiration, contactInfo,
                decimal.Zero,
                TandemInfo, multipleJumpsProductID, multipleJumpsRestrictions.ToInfo())
            {
                PointOfSaleForLastChange = PointOfSale.FrontendWebshop,
                PaymentDueDate = paymentDueDate
            },
            _ => throw new NotImplementedException($"Cannot generate new OrderItem for {VoucherType}")
        };

        // The deposit flag is passed as false here, matching the zero deposit set on the item.
        AlterationItem[] alterations = AutomaticAlterationHelper.GetAutomaticAlterations(this.DateTime, productID, TandemInfo, OrderItemID, VoucherType, PriceAdjustingItemsForm, () => {
                    return PriceAdjustingItemsForm.GetBestDiscount(result);
                }, PointOfSale.FrontendWebshop, false);
        // The value is this sub-item's single share of the bundle's price instead of a standalone
        // product price.
        IValueInfo value =
            PriceHelper.GetSinglePriceForSubItem(productID, multipleJumps, TandemInfo, alterations);
        return result with
        {
            ValueInfo = value
        };
    }
}
