using ACL.ES;
using ACL.Sys;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.SpecialEvent;

namespace BC.OrderItems
{
	/// <summary>An item that carries a contact of its own (the printed recipient falls back to it).</summary>
	public interface IContactInfoOrderItem
	{
		ContactInfo Contact { get; }
	}

	/// <summary>An item sold as a voucher: code, expiry, recipient and message.</summary>
	public interface IVoucherOrderItem
	{
		VoucherInfo VoucherInfo { get; }
	}

	/// <summary>An item that is valid until a day.</summary>
	public interface IExpirable
	{
		DateOnly Expiry { get; }
	}

	/// <summary>The registration for a special event, at the event's fee.</summary>
	public record SpecialEventOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
		IValueInfo ValueInfo, AggregateID<SpecialEvent.SpecialEvent> SpecialEventID)
		: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem;

	public static class SpecialEventOrderItems
	{
		extension(SpecialEventEntry entry)
		{
			/// <summary>The registrations of the event in orders that stand, in the order they were submitted.</summary>
			public IEnumerable<AggregateID<OrderItem>> OrderItems => OrderProjection.Instance
				.Where(o => !o.IsCanceled)
				.SelectMany(o => o.OrderItems)
				.Where(i => i.OrderItem is SpecialEventOrderItem s && s.SpecialEventID == entry.SpecialEventID)
				.OrderBy(i => i.Submitted)
				.Select(i => i.OrderItem.OrderItemID);

			/// <summary>Whether the event takes another registration: fewer registrations stand than it allows.</summary>
			public bool HasSpace() => entry.OrderItems.Count() < entry.Info.AllowedQuantity;
		}
	}
}
