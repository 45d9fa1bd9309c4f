/*
 * One tandem order at 250 gross is submitted for a customer named Lee, then found and paid in cash
 * through TandemCheckout's header and list. The payment must reach PaymentProjection, and the
 * order must leave the list of orders to check out. After the store is reopened, the order must
 * have nothing left to pay and must show among the paid orders.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.OrderItems;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Checkout › Tandem (TandemCheckout): the day's tandem orders, paid at the counter (the payment row shows no stray text).</summary>
public class TandemCheckoutTests
{
	[Fact]
	public void TodaysTandemOrder_PaidInCash()
	{
		using var store = new TestStore();
		_ = new Session(new ACL.UI.Manager.SessionStartupInfo());
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		// The last name Lee is what the checkout list shows, and what the test clicks.
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee" }), [tandem], 10, VoucherCodeProvider.Instance));

		var checkout = new TandemCheckout();
		VNode Render() => ACL.MUI.DOM.Div(checkout.RenderHeader(), checkout.Render());
		Type(Render, "Show orders", "true");
		Click(Render, "Lee");
		Assert.False(Shows(Render(), "System.Func"));
		// Selecting every unpaid item adds them into the total shown, here the one tandem at
		// 250.00.
		Type(Render, "Select all unpaid items", "true");
		Assert.True(Shows(Render(), "Total: 250.00 EUR"));
		Click(Render, "Cash");
		Click(Render, "Submit");
		Assert.Equal(250m, PaymentProjection.Instance.GetPaidAmount(orderID));
		Assert.False(Shows(Render(), "Lee")); // paid: no longer among the orders to check out

		store.Open();
		Assert.Equal(0m, OrderProjection.Instance[orderID]!.UnpaidAmount);
		Type(Render, "Show paid orders", "true");
		Assert.True(Shows(Render(), "Total: 250.00 EUR / 250.00 EUR"));
	}
}
