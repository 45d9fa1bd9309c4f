using ACL.ES;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location.Command;
using BC.Location.Event;
using BC.Products;

namespace BC.Billing.Order
{
	// An order item may be scheduled at the locations allowed for it: its order keeps the list.
	public partial class Order
	{
		IEnumerable<IAggregateMessage> Handle(AllowLocations c)
		{
			CheckAllowedLocations(c.ID, c.OrderItemID, c.LocationIDs);
			yield return new LocationsAllowed(c.ID, c.OrderItemID, c.LocationIDs.Where(l => l != default).Distinct().ToArray());
		}

		IEnumerable<IAggregateMessage> Handle(SetAllowedLocations c)
		{
			CheckAllowedLocations(c.ID, c.OrderItemID, c.LocationIDs);
			yield return new AllowedLocationsSet(c.ID, c.OrderItemID, c.LocationIDs.Where(l => l != default).Distinct().ToArray());
		}

		void CheckAllowedLocations(AggregateID<Order> orderID, AggregateID<OrderItem> orderItemID, AggregateID<Location.Location>[] locationIDs)
		{
			Check(Exists && orderID != default, Tr.OrderUnknown);
			Check(!IsCanceled, Tr.OrderCanceled);
			Check(Items.ContainsKey(orderItemID) && !Cancelled.Contains(orderItemID), Tr.OrderItemUnknown);
			Check(locationIDs != null && locationIDs.Where(l => l != default).All(l => BC.Location.LocationProjection.Instance[l] != null), Tr.LocationUnknown);
		}
	}
}

namespace BC.Location
{
	public partial class LocationProjection
	{
		readonly Dictionary<AggregateID<OrderItem>, AggregateID<Location>[]> AllowedLocations = new();

		/// <summary>Where an order item may be scheduled: the locations set for it, else its product's locations.</summary>
		public IEnumerable<AggregateID<Location>> GetAllowedLocations(AggregateID<OrderItem> orderItemID)
		{
			if (AllowedLocations.TryGetValue(orderItemID, out var allowed)) return allowed;
			var productID = OrderProjection.Instance[orderItemID]?.OrderItem.ProductID ?? default;
			return (ProductCatalogProjection.Instance[productID]?.Product as JumpProductInfo)?.Locations?.ToArray() ?? [];
		}

		/// <summary>The locations allowed for all of the items.</summary>
		public IEnumerable<AggregateID<Location>> GetAllowedLocations(IEnumerable<AggregateID<OrderItem>> orderItemIDs)
		{
			var ids = orderItemIDs.ToArray();
			return ids.Length == 0 ? [] : ids.Select(id => GetAllowedLocations(id)).Aggregate((a, b) => a.Intersect(b)).ToArray();
		}

		void On(LocationsAllowed e)
			=> AllowedLocations[e.OrderItemID] = GetAllowedLocations(e.OrderItemID).Concat(e.LocationIDs).Distinct().ToArray();

		void On(AllowedLocationsSet e) => AllowedLocations[e.OrderItemID] = e.LocationIDs;
	}
}

namespace BC.Location.Command
{
	/// <summary>Allows an order item also at these locations (besides those it may be scheduled at already).</summary>
	public record AllowLocations(AggregateID<OrderItem> OrderItemID, AggregateID<Location>[] LocationIDs)
		: AggregateCommand<Order>(OrderProjection.Instance[OrderItemID]?.OrderID ?? default);

	/// <summary>Sets the locations where an order item may be scheduled (its order is looked up when sent: it may be submitted in the same batch).</summary>
	public record SetAllowedLocations(AggregateID<OrderItem> OrderItemID, AggregateID<Location>[] LocationIDs) : AggregateCommand<Order>(default(AggregateID<Order>)), IAggregateCommand
	{
		public new AggregateID<Order> ID => OrderProjection.Instance[OrderItemID]?.OrderID ?? default;
		IAggregateID IAggregateCommand.AggregateID => ID;
	}
}

namespace BC.Location.Event
{
	public record LocationsAllowed(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID, AggregateID<Location>[] LocationIDs) : AggregateEvent<Order>(ID);
	public record AllowedLocationsSet(AggregateID<Order> ID, AggregateID<OrderItem> OrderItemID, AggregateID<Location>[] LocationIDs) : AggregateEvent<Order>(ID);
}
