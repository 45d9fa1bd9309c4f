/*
 * Abstract cart item for a multiple-jumps product that expands into one child tandem item per unit
 * of each sub-product. The product comes from the "product" request argument, matched against
 * valid multiple-jumps catalog entries on the item's date. GetOrderItems and Render each
 * re-resolve the product and delegate to the children. GetOrderItem is always null, so this item's
 * orders come only from GetOrderItems. The item also supplies VoucherType, LocationID and DateTime
 * for scheduling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Webshop.Config;
using BC.Location;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.MUI;
using ACL.UI.Manager;
using ACL.UI.React;
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using ACL.MQ;
using BC.Billing.ProductCatalog;
using BC.Message.Template;
using BC.Products;

namespace MainApp.Webshop.Controller.CustomFrontends;

public abstract class MultipleTandemCartItem : CartItemBase, ISchedulableCartItem
{
    /// <summary>
    /// Child tandem forms, filled through the factory given in the constructor.
    /// </summary>
    protected readonly FormList<TandemCartItem> _Tandems;
    /// <summary>
    /// Subclasses build each child from the sub-product's ID, derived voucher type and altitude.
    /// </summary>
    protected abstract TandemCartItem GetTandemCartItem(
        FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm,
        AggregateID<Product> productID,
        AggregateID<BC.Location.Location> locationID,
        VoucherType voucherType,
        WebshopFrontendOrderItemInfo config,
        Altitude altitude,
        bool useDepositIfAvailable = false
    );
    
    public VoucherType VoucherType { get; }
    public IEnumerable<TandemCartItem> Tandems => _Tandems.Items;

    public MultipleTandemCartItem(
        FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm,
        LocalDateTime dateTime,
        AggregateID<BC.Location.Location> locationID,
        VoucherType voucherType,
        bool useDepositIfAvailable = false) :
        base(
             priceAdjustingItemsForm,
             Projection<ConfigProjection>.Instance.UiFrontendConfig.MultipleJumps,
             locationID: locationID)
    {
        VoucherType = voucherType;
        DateTime = dateTime;
        // GetInitialForms is passed as a factory, so the children are built from the product
        // resolved at that call.
        _Tandems = new(() => GetInitialForms(useDepositIfAvailable));
    }
    
    public sealed override AggregateID<Product> GetProductID()
    {
        // A missing or empty argument gives the default ID, and then GetInitialForms,
        // GetOrderItems and Render yield nothing.
        var productIdentity = BaseBooking.GetArg("product");
        if (string.IsNullOrEmpty(productIdentity))
            return default;

        // An unset date falls back to today for the validity check.
        var date = Date != default ? Date : ACL.Sys.Time.Today;

        // The identity is compared ignoring case, and the first valid multiple-jumps entry wins.
        var validMultipleTandemProductEntry = 
            Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(date)
                .Where(entry =>
                    entry.IsValid(date, out _) &&
                    entry.Product is MultipleJumpsProductInfo &&
                    productIdentity.Equals(entry.Product.ProductIdentity, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
        return validMultipleTandemProductEntry?.ProductID ?? default;
    }

    private IEnumerable<TandemCartItem> GetInitialForms(bool useDepositIfAvailable = false)
    {
        var productID = GetProductID();
        // Any other product type produces no children.
        if (Projection<ProductCatalogProjection>.Instance[productID]?.Product is not MultipleJumpsProductInfo multiple)
            yield break;

        foreach (var product in multiple.SubProducts)
        {
            // Sub-products with quantities 2 and 1 yield three children, and the first two share a
            // ProductID. The cast requires Config to be a WebshopFrontendOrderItemInfo, otherwise
            // it throws InvalidCastException.
            for (int index = 1; index <= product.Quantity; index++)
                yield return
                    GetTandemCartItem(
                        PriceAdjustingItemsForm,
                        product.ProductID, 
                        LocationID,
                        MultipleJumpsHelper.GetSubProductVoucherType(VoucherType, product, multiple),
                        (WebshopFrontendOrderItemInfo)Config,
                        MultipleJumpsHelper.GetSubProductAltitude(product, multiple),
                        useDepositIfAvailable
                    );
        }
    }

    /// <summary>
    /// Sealed to null, so the base single-item GetOrderItems never applies here.
    /// </summary>
    public sealed override OrderItem? GetOrderItem() => null;

    public override IEnumerable<OrderItem> GetOrderItems()
    {
        var productID = GetProductID();
        if (Projection<ProductCatalogProjection>.Instance[productID]?.Product is not MultipleJumpsProductInfo info)
            return Enumerable.Empty<OrderItem>();

        // Each child builds its item from its own product ID together with the parent's product
        // info and ID.
        return _Tandems.Items.OfType<TandemCartItem>()
            .Select(item => item.GetOrderItemFromMultipleProduct(item.GetProductID(), info, productID));
    }

    /// <summary>
    /// Counts children whose VoucherType is Voucher: three children with one plain voucher give 1.
    /// </summary>
    public override int UsedTimeOrQuantity() => _Tandems.Where(w => w.VoucherType == VoucherType.Voucher).Count();

    public override VNode? Render(
        Action<CartItemBase>? removeCartItem = null, 
        int index = 0,
        Func<OrderItem>? getOrderItem = null)
    {
        var productID = GetProductID();
        if (Projection<ProductCatalogProjection>.Instance[productID]?.Product is not MultipleJumpsProductInfo info)
            return null;

        // Children get no remove action and index 0; the delete button removes this whole group at
        // once.
        return DOM.Row(
            DOM.Col(
                DOM.Fragment(
                    _Tandems.Select(
                        t => t.Render(null, 0, () => t.GetOrderItemFromMultipleProduct(t.GetProductID(), info, productID)))
                )
            ),
            DOM.IconButton(DOM.IconButtonType.Delete, () => removeCartItem?.Invoke(this))
        );
    }
}
