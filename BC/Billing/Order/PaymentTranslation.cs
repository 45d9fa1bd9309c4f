using ACL.ES;
using ACL.Sys;
using BC.Billing.Payment;

namespace BC.Billing.Order
{
	/// <summary>How an order or an item was paid, as the booking cards and the history show it: the methods of its paid payments, or "unpaid".</summary>
	public static class PaymentTranslationExtensions
	{
		/// <summary>The methods of the order's paid payments ("Cash, Voucher"); "unpaid" when none.</summary>
		public static InternationalString PaymentTranslation(this AggregateID<Order> orderID) => Methods(PaymentProjection.Instance[orderID]);

		/// <summary>The methods of the payments on the item; payments that name no items count for all items of the order.</summary>
		public static InternationalString PaymentTranslation(this AggregateID<OrderItem> orderItemID)
		{
			var orderID = OrderProjection.Instance[orderItemID]?.OrderID ?? default;
			return Methods(PaymentProjection.Instance[orderID].Where(p =>
				p.PaymentInfo.OrderItems == null || !p.PaymentInfo.OrderItems.Any() || p.PaymentInfo.OrderItems.Contains(orderItemID)));
		}

		/// <summary>The method of the order's payment <paramref name="paymentID"/>; "unpaid" while it is not paid.</summary>
		public static InternationalString PaymentTranslation(this AggregateID<Order> orderID, AggregateID<Payment.Payment> paymentID) =>
			Methods(PaymentProjection.Instance[orderID].Where(p => p.PaymentID == paymentID));

		static InternationalString Methods(IEnumerable<PaymentProjection.PaymentEntry> payments)
		{
			var methods = payments.Select(p => p.PaymentInfo.PaymentMethod).Distinct().ToArray();
			return methods.Length == 0
				? InternationalString.T("Unpaid", "Unbezahlt")
				: InternationalString.T(string.Join(", ", methods.Select(m => m.T().GetText(Languages.English))),
					string.Join(", ", methods.Select(m => m.T().GetText(Languages.German))));
		}
	}
}
