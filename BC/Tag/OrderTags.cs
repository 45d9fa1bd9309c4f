using ACL.ES;
using BC.Billing.Order;
using BC.Tag.Command;
using BC.Tag.Event;

namespace BC.Tag
{
	// Tags are put on orders and taken off again (the tag row of an order; the day reports list an order's tags).
	public partial class Tag
	{
		IEnumerable<IAggregateMessage> Handle(ToggleOrderTag c)
		{
			Check(Exists, Tr.TagUnknown);
			Check(OrderProjection.Instance[c.OrderID] != null, Tr.OrderUnknown);
			yield return new OrderTagToggled(c.ID, c.OrderID);
		}
	}

	public partial class TagProjection
	{
		readonly Dictionary<AggregateID<Order>, List<AggregateID<Tag>>> OrderTags = new();

		/// <summary>The tags on an order, in the order they were put on.</summary>
		public TagEntry[] this[AggregateID<Order> orderID] =>
			OrderTags.TryGetValue(orderID, out var tags) ? tags.Select(id => Entries[id]).ToArray() : [];

		void On(OrderTagToggled e)
		{
			var tags = OrderTags.TryGetValue(e.OrderID, out var list) ? list : OrderTags[e.OrderID] = new();
			if (!tags.Remove(e.ID)) tags.Add(e.ID);
		}
	}
}

namespace BC.Tag.Command
{
	public record ToggleOrderTag(AggregateID<Tag> ID, AggregateID<Order> OrderID) : AggregateCommand<Tag>(ID);
}

namespace BC.Tag.Event
{
	public record OrderTagToggled(AggregateID<Tag> ID, AggregateID<Order> OrderID) : AggregateEvent<Tag>(ID);
}
