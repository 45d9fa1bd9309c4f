using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;

namespace BC.OrderItems
{
	/// <summary>A payment shown among an order's items (for instance a used money voucher): its text and amount; it sells nothing.</summary>
	public record PaymentOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, PriceInfo Amount)
		: OrderItem(OrderItemID, Text, default)
	{
		public PaymentOrderItem(LocalizableString text, PriceInfo amount) : this(AggregateID<OrderItem>.Create(), text, amount) { }
	}
}
