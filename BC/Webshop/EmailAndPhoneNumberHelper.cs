using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.OrderItems;

namespace BC
{
	/// <summary>Whom the messages about an order's items go to: each item's own contact where it has an address or number, else the order's contact; one message per recipient.</summary>
	public static class EmailAndPhoneNumberHelper
	{
		/// <summary>One message: the order, the recipient's e-mail address or phone number, the items it is about, and the recipient's language.</summary>
		public record MessageSendingObject(OrderEntry Order, string NumberOrEmailAddress, AggregateID<OrderItem>[] OrderItemIDs, Languages Language);

		public static IEnumerable<MessageSendingObject> GetEmails(OrderEntry? order, AggregateID<OrderItem>[] orderItemIDs)
			=> Group(order, orderItemIDs, c => c.EMail);

		public static IEnumerable<MessageSendingObject> GetSms(OrderEntry? order, AggregateID<OrderItem>[] orderItemIDs)
			=> Group(order, orderItemIDs, c => c.Phone1);

		static IEnumerable<MessageSendingObject> Group(OrderEntry? order, AggregateID<OrderItem>[] orderItemIDs, Func<ContactInfo, string> address)
		{
			if (order == null) return [];
			return orderItemIDs
				.Select(id => (ID: id, Contact: Recipient(order, id, address)))
				.Where(r => r.Contact != null)
				.GroupBy(r => (Address: address(r.Contact!).Trim(), r.Contact!.Language))
				.Select(g => new MessageSendingObject(order, g.Key.Address, g.Select(r => r.ID).ToArray(), g.Key.Language))
				.ToArray();
		}

		static ContactInfo? Recipient(OrderEntry order, AggregateID<OrderItem> orderItemID, Func<ContactInfo, string> address)
		{
			var itemContact = (order[orderItemID]?.OrderItem as ISingleContactItem)?.Contact;
			if (itemContact != null && !string.IsNullOrWhiteSpace(address(itemContact))) return itemContact;
			var orderContact = order.Order.Contact;
			return orderContact != null && !string.IsNullOrWhiteSpace(address(orderContact)) ? orderContact : null;
		}
	}
}
