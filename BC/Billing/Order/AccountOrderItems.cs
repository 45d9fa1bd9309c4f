using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.ProductCatalog;

namespace BC.Billing.Order;

/// <summary>Money a person pays into his account (<paramref name="Amount"/>, what the order charges for it).</summary>
public record AccountDepositOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
	AggregateID<BC.Billing.Account.Account> AccountID, decimal Amount)
	: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem
{
	/// <summary>The product that stands for account deposits (there is no catalogue product for them).</summary>
	public static readonly AggregateID<Product> AccountDepositProductID = new(new Guid("6f1d2c4e-3a7b-4e59-9c1d-a0c0de000001"));
	public IValueInfo ValueInfo => new ValueInfo(PriceInfo.FromGross(Amount));
}

/// <summary>Money paid out of a person's account (<paramref name="Amount"/> is negative: the order pays it back).</summary>
public record AccountWithdrawalOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, AggregateID<Product> ProductID,
	AggregateID<BC.Billing.Account.Account> AccountID, decimal Amount)
	: OrderItem(OrderItemID, Text, ProductID), IValueOrderItem
{
	public IValueInfo ValueInfo => new ValueInfo(PriceInfo.FromGross(Amount));
}
