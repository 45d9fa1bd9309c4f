/*
 * Drives payments through the bus alone and tracks the paid amount of one order. Cash 40 counts at
 * once; card 60 counts only once the provider's Success arrives, giving 100. A refund of 30 leaves
 * 70, and a negative cash payment of 20 leaves 50. Along the way it checks that over-limit refunds
 * and payouts, a cancel after success, an unknown voucher code and a second use of a code are
 * rejected. Finally it compares every payment before and after store.Open.
 */
using ACL.ES;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;

namespace MainApp.Tests;

public class PaymentTests
{
	[Fact]
	public void CashAndOnlinePayment_OnlineCountsOnlyWhenTheProviderReportsIt_RefundAtMostWhatWasPaid()
	{
		using var store = new TestStore();
		var orderID = AggregateID<Order>.Create();
		var cashID = AggregateID<Payment>.Create();
		var onlineID = AggregateID<Payment>.Create();

		store.Bus.Send(new RegisterPayment(cashID, new CashPaymentInfo(orderID, 40, 50, 10)));
		store.Bus.Send(new RequestPayment(onlineID, new EnginePaymentInfo(orderID, 60, EnginePaymentHandlingType.OnlinePaymentCreditCard)));
		store.Bus.Send(new SetPaymentReferenceNumber(onlineID, "idpayment-1"));

		// The requested payment is found by the reference number set just before.
		var online = PaymentProjection.Instance["idpayment-1"];
		Assert.Equal((onlineID, PaymentState.Registered, 60m), (online.PaymentID, online.State, online.PaymentInfo.Amount));
		// The list for the order holds only the cash payment, because the requested card payment
		// is still only registered.
		Assert.Equal([cashID], PaymentProjection.Instance[orderID].Select(p => p.PaymentID));
		Assert.Equal(40m, PaymentProjection.Instance.GetPaidAmount(orderID));
		// An engine payment cannot be registered directly, so the card payment enters only through
		// RequestPayment.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(),
			new EnginePaymentInfo(orderID, 60, EnginePaymentHandlingType.OnlinePaymentCreditCard))));

		// what Application.PaymentCallback sends for the provider's report "paid"
		store.Bus.Send(new SetPaymentState(online.PaymentID, PaymentState.Success, new CreditCardInfo("4242", "Ann Air", "VISA", "12/29")));
		Assert.Equal((PaymentState.Succeeded, "4242"), (PaymentProjection.Instance[onlineID].State, PaymentProjection.Instance[onlineID].CreditCardInfo.CardNumberLastDigits));
		Assert.Equal(100m, PaymentProjection.Instance.GetPaidAmount(orderID));
		// A payment that has succeeded can no longer be cancelled.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SetPaymentState(onlineID, PaymentState.Cancelled)));

		// 100.01 is more than the 100 paid, so the refund is refused with a "cannot exceed"
		// message.
		var refused = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestRefund(AggregateID<Payment>.Create(),
			new RefundInfo(orderID, new CashRefund(default), 100.01m))));
		Assert.Contains("cannot exceed", refused.Message);
		// 100 - 30 = 70 paid.
		store.Bus.Send(new RequestRefund(AggregateID<Payment>.Create(), new RefundInfo(orderID, new CashRefund(default), 30)));
		Assert.Equal(70m, PaymentProjection.Instance.GetPaidAmount(orderID));
		// the manifest's order form pays an overpaid amount back as a negative cash payment
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, -70.01m, -70.01m, 0))));
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, -20, -20, 0)));
		Assert.Equal(50m, PaymentProjection.Instance.GetPaidAmount(orderID));

		// A voucher payment for a code. It is only accepted once an order carries that code, and
		// only once.
		var voucher = new ServiceVoucherPaymentInfo(orderID, default, "TV-1234", AggregateID<OrderItem>.Create());
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), voucher))); // no order has this code yet
		// An order whose single zero-priced item carries the code TV-1234.
		store.Bus.Send(new BC.Billing.Order.Command.SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(ACL.Sys.Languages.en)),
			[new BC.OrderItems.SimpleCodeOrderItem(AggregateID<OrderItem>.Create(), ACL.Sys.LocalizableString.T("Tunnel"), default, new CharacteristicsInfo(),
				new ValueInfo(BC.Billing.Invoice.PriceInfo.Zero), new CodeInfo("TV-1234"))], 10, VoucherCodeProvider.Instance));
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), voucher));
		// A second payment with the same code is rejected.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), voucher)));

		// The tuples hold the values, so value equality compares them after the reload.
		var before = PaymentProjection.Instance.Select(p => (p.PaymentID, p.PaymentInfo, p.State, p.ReferenceNumber, p.CreditCardInfo)).ToArray();
		store.Open();
		Assert.Equal(before, PaymentProjection.Instance.Select(p => (p.PaymentID, p.PaymentInfo, p.State, p.ReferenceNumber, p.CreditCardInfo)).ToArray());
		// The card handling type of the request is read back as the CreditCard payment method.
		Assert.Equal(PaymentMethod.CreditCard, PaymentProjection.Instance["idpayment-1"].PaymentInfo.PaymentMethod);
		Assert.Equal(50m, PaymentProjection.Instance.GetPaidAmount(orderID));
	}
}
