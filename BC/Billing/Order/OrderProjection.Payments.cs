using ACL.ES;
using BC.Billing.Payment;
using BC.Billing.Payment.Event;

namespace BC.Billing.Order
{
	/// <summary>
	/// The payments' part of the orders: what a payment, a refund or a redeemed voucher changes on its order. Whether the
	/// payments projection has seen an event before this one does is not known, so what a later event needs (the amount of an
	/// online payment, reported paid later) is kept here from the request.
	/// </summary>
	public partial class OrderProjection
	{
		readonly Dictionary<AggregateID<Payment.Payment>, PaymentInfo> RequestedPayments = new();

		void On(PaymentRegistered e)
		{
			RecordPayment(e.Payment.OrderID, e.Payment.Amount, e.Payment.OrderItems);
			if (e.Payment is ServiceVoucherPaymentInfo voucher)
				RecordVoucherRedemption(voucher.VoucherCode, voucher.OrderItems?.FirstOrDefault() ?? default, voucher.PaymentDate);
		}

		void On(TandemVoucherCompleted e) =>
			RecordVoucherRedemption(e.Payment.VoucherCode, e.Payment.OrderItems?.FirstOrDefault() ?? default, e.Payment.PaymentDate);

		void On(PaymentRequested e) => RequestedPayments[e.ID] = e.Payment;

		/// <summary>An online payment counts once, when the provider reports it paid.</summary>
		void On(PaymentStateSet e)
		{
			if (e.State == PaymentState.Succeeded && RequestedPayments.Remove(e.ID, out var payment))
				RecordPayment(payment.OrderID, payment.Amount, payment.OrderItems);
		}

		/// <summary>A refund counts negative, from the items paid first.</summary>
		void On(RefundRequested e) => RecordPayment(e.Refund.OrderID, e.Refund.Amount);
	}
}
