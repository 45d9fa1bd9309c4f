/*
 * A tandem cart item fixed to one date. Its order item settings come from the voucher type's
 * frontend config, and it stores a removal callback that the owning booking supplies. It always
 * counts as a single unit.
 */
using System;
using BC.Products;
using ACL.ES;
using BC.Billing.ProductCatalog;
using ACL.MUI;
using static ACL.MUI.DOM;
using BC.Webshop.Config;
using ACL.UI.React;
using ACL.Sys;
using Location = BC.Location.Location;
using ACL.Units;

namespace MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;

public class EVTAROTandemCartItem : TandemCartItem
{
    public EVTAROTandemCartItem(FrontendForms.PriceAdjustingItemsForm priceAdjustingItemsForm, 
        LocalDateTime dateTime, Action<EVTAROTandemCartItem> removeItem,
        AggregateID<Location> airfieldID, VoucherType voucherType, AggregateID<Product> productID = default, Altitude? altitude = null) :
        base(priceAdjustingItemsForm, airfieldID, voucherType, voucherType.GetFrontendConfig(),false, altitude, productID)
    {
        DateTime = dateTime;
        this.RemoveItem = removeItem;
    }

    /// <summary>
    /// Set once in the constructor. The booking passes its Tickets.Remove.
    /// </summary>
    public Action<EVTAROTandemCartItem> RemoveItem { get; }

    public override int UsedTimeOrQuantity() => 1;
}
