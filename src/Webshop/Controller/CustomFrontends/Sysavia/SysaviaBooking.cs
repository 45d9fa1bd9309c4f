/*
 * A booking frontend that offers tandem tickets, two-for-one tandem groups and money vouchers, and
 * keeps the chosen items in the shared Tickets list. GetSelection turns a picked date into the
 * cart item for the current shop type. The payment and customer sections appear only while Tickets
 * holds something. Every tandem item receives a removal callback, so it can take itself out of the
 * list that owns it.
 */
using System;
using BC.Products;
using ACL.ES;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using ACL.MUI.Form;
using ACL.MUI;
using static ACL.MUI.DOM;
using BC.Webshop.Config;
using ACL.UI.React;
using ACL.Sys;
using Location = BC.Location.Location;
using ACL.Units;
using System.Linq;
using static MainApp.Webshop.Controller.CustomFrontends.FrontendForms;
using MainApp.Webshop.Controller.CustomFrontends.TandemSkyDive;
using MainApp.Webshop.Controller.CustomFrontends;
using ACL.MUI.Components;

namespace MainApp.Webshop.Controller.CustomFrontends.Sysavia;

class SysaviaBooking : BaseBooking
{
    /// <summary>
    /// The payment section stays hidden until at least one item is in the cart.
    /// </summary>
    public override bool ShowPaymentRender => Tickets.Any();
    
    public override bool ShowCustomerRender => Tickets.Any();
    
    /// <summary>
    /// Tandem and two-for-one items are tied to the selected location and ticket type. Any other
    /// shop type throws NotImplementedException.
    /// </summary>
    protected override CartItemBase GetSelection(LocalDateTime dateTime) => Type switch
    {
        ShopType.Tandem => new SpacelandCartItem(PriceAdjustingItemsForm,dateTime, Tickets.Remove,
            SelectedLocation.Value, TicketType, TicketType.GetFrontendConfig()),
        ShopType.TwoForOne => new SpacelandMultipleCartItem(PriceAdjustingItemsForm, dateTime, SelectedLocation.Value, TicketType),
        ShopType.MoneyVoucher => new MoneyVoucherCartItem(),
        _ => throw new NotImplementedException()
    };

    protected override VNode RenderTicketsWithSelection()
    {
        return DOM.Div(
            DOM.Fragment(
                Tickets.Select(( s, index) => s.Render(ci => Tickets.Remove(ci), Tickets.Count <= 1 ? 0 : index + 1))
            )).WithKey(CartKey);
    }

    public SysaviaBooking(VoucherType ticketType, ShopType shopType)
        : base(shopType, ticketType)
    {
        // A money-voucher shop needs no date selection, so it starts with one voucher in the cart.
        // That makes the payment and customer sections visible at once.
        if (Type == ShopType.MoneyVoucher)
            Tickets.Add(new MoneyVoucherCartItem());
    }

    /// <summary>
    /// The base is always built with useDepositIfAvailable set to false.
    /// </summary>
    public class SpacelandMultipleCartItem(
        PriceAdjustingItemsForm priceAdjustingItemsForm,
        LocalDateTime dateTime,
        AggregateID<Location> locationID,
        VoucherType voucherType) : MultipleTandemCartItem(priceAdjustingItemsForm,dateTime, locationID, voucherType, useDepositIfAvailable: false)
    {
        protected override TandemCartItem GetTandemCartItem(PriceAdjustingItemsForm priceAdjustingItemsForm, AggregateID<Product> productID, AggregateID<Location> locationID, VoucherType voucherType, WebshopFrontendOrderItemInfo config, Altitude altitude, bool useDepositIfAvailable = false)
        {
            // Uses the group's own DateTime and ignores the useDepositIfAvailable argument. The
            // removal callback removes the item from the group's _Tandems list, not from the
            // booking's Tickets.
            return new SpacelandCartItem(priceAdjustingItemsForm,DateTime, cartItem => _Tandems.Remove(cartItem), locationID, voucherType, config, productID, altitude);
        }
    }

    public class SpacelandCartItem : TandemCartItem
    {
        public Action<SpacelandCartItem> RemoveItem { get; }

        public SpacelandCartItem(PriceAdjustingItemsForm priceAdjustingItemsForm, 
            LocalDateTime dateTime, Action<SpacelandCartItem> removeItem, AggregateID<Location> airfieldID,
            VoucherType voucherType, WebshopFrontendOrderItemInfo config, AggregateID<Product> productID = default, Altitude? altitude = null) :
            base(priceAdjustingItemsForm, airfieldID, voucherType, config, false, altitude, productID)
        {
            DateTime = dateTime;
            RemoveItem = removeItem;
        }

        /// <summary>
        /// Each item counts as exactly one unit.
        /// </summary>
        public override int UsedTimeOrQuantity() => 1;
    }
}
