using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;

namespace BC.Billing.Order;

/// <summary>Whether the price of a business invoice line was entered net or gross.</summary>
public enum PriceDefinition
{
	Net,
	Gross,
}

/// <summary>A quantity that may be a fraction (hours, kilograms), and what one unit costs.</summary>
public record DecimalQuantityInfo(decimal Quantity, PriceInfo SingleItemAmount)
{
	public static DecimalQuantityInfo Default => new(1, PriceInfo.Zero);
}

/// <summary>A free line of a business invoice: text, quantity in a unit, price entered net or gross, the day the service was given.</summary>
public record BusinessInvoiceOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString Text, IValueInfo ValueInfo, DecimalQuantityInfo QuantityInfo,
	UnitType UnitType, PriceDefinition PriceDefinition, DateOnly DateOfService)
	: OrderItem(OrderItemID, Text, default), IValueOrderItem;

public static class DecimalQuantityExtensions
{
	/// <summary>The value of <paramref name="quantity"/> units (a fraction allowed) at this value each; <paramref name="quantityInfo"/> keeps the single unit.</summary>
	public static IValueInfo ApplyQuantity(this ValueInfo value, decimal quantity, ref DecimalQuantityInfo quantityInfo)
	{
		quantityInfo = new DecimalQuantityInfo(quantity, value.Amount);
		return value with
		{
			Amount = value.Amount * quantity,
			SubAmounts = value.SubAmounts?.Select(s => s with { PriceInfo = s.PriceInfo * quantity }).ToArray()
		};
	}
}
