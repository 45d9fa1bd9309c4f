using BC.Billing.Order;
using BC.OrderItems;

namespace BC.Webshop.Shop;

public static class ShopExtensions
{
	/// <summary>Whether the item is a voucher still to be sent: its order asks for shipping and it has not been printed yet.</summary>
	public static bool NeedsShipping(this OrderItemEntry item)
		=> !item.IsCanceled && item.LastPrinted == default
		   && item.OrderItem is MoneyVoucherOrderItem or TandemVoucherOrderItem or AffVoucherOrderItem
		   && item.GetOrderEntry()?.NeedsShipping == true;
}
