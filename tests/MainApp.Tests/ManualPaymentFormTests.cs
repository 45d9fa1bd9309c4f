/*
 * Drives the manual and external payment forms against two submitted orders: a tandem to be paid,
 * and a money voucher of 100 whose code pays part of it. The amounts follow one trace: 60 in cash,
 * then a voucher payment of 150 refused as over the credit, then 40 by voucher. That leaves 100
 * paid and 60 on the voucher, and an external payment of 25 brings the voucher down to 35. The
 * same figures must hold after the store is reopened.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.OrderItems;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The booking screen's payment side panels: a payment registered by hand (cash or a money voucher), a voucher spent elsewhere.</summary>
public class ManualPaymentFormTests
{
	[Fact]
	public void CashAndVoucherPayment_ExternalVoucherPayment_TooMuchRefused_AfterRestart()
	{
		using var store = new TestStore();
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee" }), [tandem], 10, VoucherCodeProvider.Instance));
		var money = MoneyVoucherOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Voucher"), Amount = 100 };
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Kim" }), [money], 10,
			VoucherCodeProvider.Instance));
		// The voucher's code is read from the projection once the voucher order exists.
		var code = OrderProjection.Instance[money.OrderItemID]!.OrderItem.GetCode();

		var form = new ManualPaymentForm(orderID);
		var render = form.Render;
		Type(render, "Payment", "60");
		Click(render, "Pay");
		Assert.Equal(60m, PaymentProjection.Instance.GetPaidAmount(orderID));

		// Switches the handling type to voucher redemption through the select that lists the money
		// voucher option.
		All(render()).First(n => n.Change != null && n.InnerText.Contains("Money voucher")).Change!(nameof(ManualPaymentHandlingType.VoucherRedemption));
		Type(render, "Payment", "150");
		Type(render, "Code", code);
		Assert.True(Shows(render(), "Remaining credit: 100.00 of 100.00"));
		Assert.Throws<InvalidOperationException>(() => Click(render, "Pay")); // the voucher does not cover it: no enabled "Pay"
		Type(render, "Payment", "40");
		Click(render, "Pay");
		Assert.Equal(100m, PaymentProjection.Instance.GetPaidAmount(orderID));
		Assert.Equal(60m, PaymentProjection.Instance.GetVoucherEntry(code).RemainingValue);

		var external = new ExternalPaymentForm(code);
		VNode Panel() => external.Render(false);
		Click(Panel, "Register external payment");
		Type(Panel, "Amount", "25");
		Type(Panel, "Comment", "at the partner shop");
		Click(Panel, "Register");
		// Spending elsewhere lowers the voucher, 60 − 25 = 35, but leaves the order's paid amount
		// at 100.
		Assert.Equal(35m, PaymentProjection.Instance.GetVoucherEntry(code).RemainingValue);
		Assert.Equal(100m, PaymentProjection.Instance.GetPaidAmount(orderID));

		store.Open();
		Assert.Equal(100m, PaymentProjection.Instance.GetPaidAmount(orderID));
		Assert.Equal((100m, 35m), (PaymentProjection.Instance.GetVoucherEntry(code).InitialValue, PaymentProjection.Instance.GetVoucherEntry(code).RemainingValue));
		// The external payment must be stored with both its comment and its amount of 25.
		Assert.Contains(PaymentProjection.Instance, p => p.PaymentInfo is ExternalVoucherPaymentInfo { Comment: "at the partner shop", Amount: 25 });
	}
}
