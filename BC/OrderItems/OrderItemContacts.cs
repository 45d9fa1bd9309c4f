using ACL.ES;
using BC.Billing.Order;

namespace BC.OrderItems
{
	public static class OrderItemContacts
	{
		/// <summary>
		/// The contact with a name that an order item stands for: the item's own contact (of the one person it is booked for) when it
		/// carries a name, else its order's contact; none for an unknown item.
		/// </summary>
		public static ContactInfo GetContactWithName(this AggregateID<OrderItem> orderItemID)
		{
			var entry = OrderProjection.Instance[orderItemID];
			// An item the projection does not know gives null.
			if (entry == null) return null;
			// A first name or a last name alone counts as named. A contact with neither falls back
			// to the order's contact, which may itself be null.
			if (entry.OrderItem is ISingleContactItem { Contact: { } own } && (!string.IsNullOrWhiteSpace(own.FirstName) || !string.IsNullOrWhiteSpace(own.LastName)))
				return own;
			return entry.GetOrderEntry()?.Order.Contact;
		}
	}
}

namespace BC.OrderItems
{
	/// <summary>An item that gets an appointment at a location (a ticket: tandem, AFF jump, tunnel flights), as opposed to a voucher or a product.</summary>
	public interface ISchedulableOrderItem;
}
