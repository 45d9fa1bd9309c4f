/*
 * Defines two order items whose value is one plain gross price: a money voucher, which also
 * carries a code, and the cost of shipping.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.ProductCatalog;

namespace BC.Billing.Order;

/// <summary>A voucher worth an amount of money.</summary>
public record MoneyVoucherOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
	VoucherInfo VoucherInfo, decimal Amount, string Description = null)
	: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem, ICodeOrderItem, BC.OrderItems.IVoucherOrderItem
{
	public static MoneyVoucherOrderItem Default => new(default, null, default, VoucherInfo.Default, 0);
	/// <summary>
	/// Amount is taken as a gross price, with no tax rate given to FromGross.
	/// </summary>
	public IValueInfo ValueInfo => new ValueInfo(PriceInfo.FromGross(Amount));
	public CodeInfo Code => VoucherInfo?.Code ?? CodeInfo.Default;
	/// <summary>
	/// A null VoucherInfo is replaced by VoucherInfo.Default before the code is set. This lets an
	/// item built from Default take a code while its other voucher fields keep their defaults.
	/// </summary>
	public OrderItem WithCode(CodeInfo code) => this with { VoucherInfo = (VoucherInfo ?? VoucherInfo.Default) with { Code = code } };
}

/// <summary>The cost of sending what was ordered.</summary>
public record ShippingOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
	PriceInfo Price, ShippingMethod ShippingMethod)
	: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem
{
	public static ShippingOrderItem Default => new(default, null, default, PriceInfo.Zero, ShippingMethod.Shipping);
	public IValueInfo ValueInfo => new ValueInfo(Price);
}
