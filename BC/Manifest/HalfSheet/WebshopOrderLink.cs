using ACL.ES;
using BC.Billing.Order;
using BC.Manifest.HalfSheet;
using BC.Manifest.LoadSheet;

namespace BC.Manifest
{
	/// <summary>A tandem booked in the webshop: the order and its order item; a half-sheet's order and a tandem jump's origin.</summary>
	public record WebshopOrderLink(AggregateID<Order> OrderID, AggregateID<OrderItem> OrderItemID) : IOrderLink, ITandemJumpLink;
}

namespace BC.Manifest
{
	/// <summary>A tandem booked in the WooCommerce shop: the shop's order and line item numbers; the manifest does not fly these from a half-sheet.</summary>
	public record WooCommerceOrderLink(int OrderID, int OrderItemID) : IOrderLink;
}
