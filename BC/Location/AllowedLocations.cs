using ACL.ES;
using BC.Billing.Order;
using BC.Location.Command;
using BC.Location.Event;

namespace BC.Location
{
	/// <summary>The locations one order item (a tandem ticket or voucher) may be scheduled at; one per order item, under the item's id.</summary>
	public class AllowedLocations : Aggregate
	{
		IEnumerable<IAggregateMessage> Handle(SetAllowedLocations c)
		{
			Check(c.OrderItemID != default, Tr.OrderItemUnknown);
			var locations = (c.Locations ?? []).Distinct().ToArray();
			Check(locations.All(id => LocationProjection.Instance[id] != null), Tr.LocationUnknown);
			yield return new AllowedLocationsSet(c.ID, c.OrderItemID, locations);
		}
	}

	public partial class LocationProjection
	{
		readonly Dictionary<AggregateID<OrderItem>, AggregateID<Location>[]> AllowedByItem = new();

		/// <summary>The locations the item may be scheduled at; none while none were set.</summary>
		public IEnumerable<AggregateID<Location>> GetAllowedLocations(AggregateID<OrderItem> orderItemID)
			=> AllowedByItem.GetValueOrDefault(orderItemID) ?? [];

		/// <summary>The locations that every one of the items may be scheduled at.</summary>
		public IEnumerable<AggregateID<Location>> GetAllowedLocations(IEnumerable<AggregateID<OrderItem>> orderItemIDs)
		{
			var sets = orderItemIDs.Select(GetAllowedLocations).ToArray();
			return sets.Length == 0 ? [] : sets.Aggregate((a, b) => a.Intersect(b)).ToArray();
		}

		void On(AllowedLocationsSet e) => AllowedByItem[e.OrderItemID] = e.Locations;
	}
}

namespace BC.Location.Command
{
	/// <summary>Sets the locations that the order item may be scheduled at (sent to the item's <see cref="AllowedLocations"/>).</summary>
	public record SetAllowedLocations(AggregateID<OrderItem> OrderItemID, AggregateID<Location>[] Locations)
		: AggregateCommand<AllowedLocations>(new AggregateID<AllowedLocations>(OrderItemID.ID));
}

namespace BC.Location.Event
{
	public record AllowedLocationsSet(AggregateID<AllowedLocations> ID, AggregateID<OrderItem> OrderItemID, AggregateID<Location>[] Locations)
		: AggregateEvent<AllowedLocations>(ID);
}
