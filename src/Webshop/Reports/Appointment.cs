/*
 * Report entry for one order item that looks up the item's scheduling and, through that
 * scheduling's location ID, its location, both from the location projection.
 */
using ACL.ES;
using BC.Billing.Order;
using BC.Location;
using BC.OrderItems;

namespace MainApp.Webshop.Reports;

internal class Appointment : TandemOrderItemReportBase
{
    public ScheduledOrderItemEntry? ScheduledOrderItem { get; }
    public LocationEntry? Location { get; }

    public Appointment(OrderEntry orderEntry, OrderItemEntry orderItemEntry) : base(orderEntry,
        orderItemEntry)
    {
        this.ScheduledOrderItem =
            Projection<LocationProjection>.Instance[orderItemEntry.OrderItem.OrderItemID];
        // When no scheduling is found, the lookup uses the default location ID.
        this.Location =
            Projection<LocationProjection>.Instance[this.ScheduledOrderItem?.Info.LocationID ?? default];


    }
}
