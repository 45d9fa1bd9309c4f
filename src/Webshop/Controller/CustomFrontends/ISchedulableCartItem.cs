/*
 * Lets a cart item turn its date, location and voucher type into a scheduled tandem-flight order
 * item through a default interface method.
 */
using BC.Location;
using BC.Webshop.Config;
using ACL.ES;
using ACL.Sys;
using System;
using BC.Billing.Order;
using BC.Products;

namespace MainApp.Webshop.Controller.CustomFrontends
{
    public interface ISchedulableCartItem
    {
        AggregateID<BC.Location.Location> LocationID { get; }
        VoucherType VoucherType { get; }
        AggregateID<OrderItem> OrderItemID { get; }
        LocalDateTime DateTime { get; init; }

        /// <summary>
        /// Non-null only when the item is not a plain Voucher, has a DateTime, the shop is Tandem
        /// or TwoForOne, and LocationID is set. For example, a Tandem shop with a default
        /// LocationID yields null.
        /// </summary>
        IScheduledOrderItem? GetScheduledOrderItem(AggregateID<Order> orderID, BaseBooking.ShopType shopType) =>
            VoucherType != VoucherType.Voucher && DateTime != default
                ? shopType switch
                {
                    BaseBooking.ShopType.Tandem or BaseBooking.ShopType.TwoForOne => LocationID == default
                        ? null
                        : new ScheduledOrderItem(OrderItemID, orderID, DateTime, SchedulingType.TandemFlight, LocationID),
                    _ => null
                }
                : null;
    }
}
