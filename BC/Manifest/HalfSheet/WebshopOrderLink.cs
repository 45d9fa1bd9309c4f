using ACL.ES;
using BC.Billing.Order;
using BC.Manifest.HalfSheet;

namespace BC.Manifest
{
	/// <summary>A tandem booked in the webshop: the order and its order item.</summary>
	public record WebshopOrderLink(AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID) : IOrderLink;
}
