using ACL.ES;
using BC.Billing.Order;

namespace BC.Location
{
	public partial class LocationProjection
	{
		/// <summary>The location of an order item's latest appointment; none if it was never scheduled.</summary>
		public AggregateID<Location> GetMostRecentLocation(AggregateID<OrderItem> orderItemID) => this[orderItemID]?.Info.LocationID ?? default;
	}
}
