/*
 * Exercises orders through the command bus and the backend order form. It checks totals built from
 * gross prices, quantities and discounts, along with voucher codes, a schedule and a comment that
 * survive a store reopen. It follows a cash payment spread over items, and invoices that are
 * reversed and reissued after an item is cancelled. Refunds are limited to what was paid above the
 * order's total. A last test removes a paid item and refunds its price to the buyer's account
 * balance.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Account;
using BC.Billing.Invoice;
using BC.Billing.Modification;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.OrderItems;
using BC.Person;
using BC.Person.Command;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class OrderTests
{
	[Fact]
	public void OrderWithTwoItems_TotalWithTax_SurvivesRestart()
	{
		using var store = new TestStore();
		var orderID = AggregateID<Order>.Create();
		var contact = OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee", EMail = "ann@example.com" };
		var discount = new AlterationItem(default, LocalizableString.T("Friends", "Freunde"), new AbsoluteAlteration(10, ModificationType.Discount));
		// 23.80 gross x 2 = 47.60 gross, or 40.00 net at 19%.
		var shirt = new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Shirt", "Shirt"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(23.80m, 0.19m)).ApplyQuantity(2, out var quantity), quantity);
		// 119 gross with an absolute discount of 10 gives 109 gross, about 91.60 net. With the
		// shirt the order comes to 156.60 gross and 131.60 net, as asserted.
		var voucher = new SimpleCodeOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Tunnel", "Tunnel"), default, new CharacteristicsInfo(),
			BaseValueInfo.CreateInfo(PriceInfo.FromGross(119m, 0.19m), [discount]), CodeInfo.Default);
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(contact) { PointOfSale = PointOfSale.Backend }, [shirt, voucher], 10, VoucherCodeProvider.Instance));

		var entry = OrderProjection.Instance[orderID]!;
		Assert.Equal((156.60m, 131.60m), (entry.TotalAmount.GrossAmount, entry.TotalAmount.NetAmount));
		Assert.Equal(156.60m, entry.UnpaidAmount);
		// The item was given CodeInfo.Default, and the submit replaces it with a generated code.
		var code = OrderProjection.Instance[voucher.OrderItemID]!.OrderItem.GetCode();
		Assert.False(string.IsNullOrEmpty(code));

		var location = BC.Location.Location.DefaultLocation;
		// The default location is opened, and the voucher item is scheduled there at a fixed time;
		// after the reopen the location projection must still hold that appointment.
		store.Bus.Send(new BC.Location.Command.OpenLocation(location, new BC.Location.LocationInfo("Drop zone", "DZ"), BC.Location.ScheduleType.Main));
		var appointment = new LocalDateTime(new DateOnly(2027, 5, 1), new TimeOnly(10, 0));
		store.Bus.Send(new BC.Location.Command.ScheduleOrderItems(location,
			[new BC.Location.ScheduledOrderItem(voucher.OrderItemID, orderID, appointment, BC.Location.SchedulingType.Time, location)]));

		store.Bus.Send(new SubmitOrderComment(orderID, new Comment(AggregateID<Comment>.Create(), appointment, "Bring ID", false, false)));

		store.Open();
		Assert.Equal("Bring ID", Assert.Single(OrderProjection.Instance.GetOrderedCommentsByID(orderID)).Message);
		Assert.Equal(appointment, BC.Location.LocationProjection.Instance[voucher.OrderItemID]!.Info.Appointment);
		entry = OrderProjection.Instance[orderID]!;
		Assert.Equal(("Ann", 2, 156.60m, 131.60m), (entry.Order.Contact.FirstName, entry.OrderItems.Length, entry.TotalAmount.GrossAmount, entry.TotalAmount.NetAmount));
		Assert.Equal(2, ((SimpleOrderItem)entry.OrderItems[0].OrderItem).QuantityInfo.Quantity);
		// The generated code leads back to its order item through the projection's code lookup.
		Assert.Equal(voucher.OrderItemID, OrderProjection.Instance.GetOrderItemByVoucherCode(code)!.OrderItemID);

		// Cancelling the shirt drops its 47.60, leaving the voucher's 109.
		store.Bus.Send(new RequestOrderItemCancellation(orderID, shirt.OrderItemID));
		Assert.Equal(109m, OrderProjection.Instance[orderID]!.TotalAmount.GrossAmount);

		var copy = voucher with { OrderItemID = AggregateID<OrderItem>.Create(), Code = new CodeInfo(code) };
		// A copy carrying an existing code is refused, and so is an order with no items. Neither
		// refusal adds anything to the order.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new AddOrderItem(orderID, copy, 10, VoucherCodeProvider.Instance)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(contact), [], 10, VoucherCodeProvider.Instance)));
		Assert.Single(OrderProjection.Instance[orderID]!.OrderItems);
	}

	[Fact]
	public void PayPartByCash_InvoiceFromTheItems_ReissuedOnChange_RefundOfTheOverpaidRest()
	{
		using var store = new TestStore();
		// Invoices are numbered per month as yyyyMM-NNNN.
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance;
		var orderID = AggregateID<Order>.Create();
		// Jump 119 + video 60 = 179 gross.
		var jump = new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Tandem jump"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(119m, 0.19m)), new IntegerQuantityInfo(1, PriceInfo.FromGross(119m, 0.19m)));
		var video = jump with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Video"), ValueInfo = new ValueInfo(PriceInfo.FromGross(60m, 0.19m)) };
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en)), [jump, video], 10, VoucherCodeProvider.Instance));
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, 100, 100, 0)));
		store.Bus.Send(new RequestInvoice(orderID));

		var order = OrderProjection.Instance[orderID]!;
		// 179 - 100 = 79 unpaid. The first item still lacks 119 - 100 = 19, so the 100 paid goes
		// to the items in order.
		Assert.Equal((100m, 79m, 19m), (order.PaidAmount, order.UnpaidAmount, order.OrderItems[0].UnpaidAmount));
		var invoice = InvoiceProjection.Instance[orderID]!.LatestEntry!;
		Assert.Equal($"{Time.Today:yyyyMM}-0001", invoice.Info.Number);
		Assert.Equal(179m, invoice.Info.GetAmount().GrossAmount);
		// A refund of 100.01 exceeds the 100 paid and is refused.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestRefund(AggregateID<Payment>.Create(), new RefundInfo(orderID, new CashRefund(default), 100.01m))));

		store.Open();
		// The number provider is set again after the reopen, before any further invoice is
		// requested.
		InvoiceProcessManager.StaticNumberProvider = MonthInvoiceNumberRangeProvider.Instance;
		Assert.Equal((100m, 79m), (OrderProjection.Instance[orderID]!.PaidAmount, OrderProjection.Instance[orderID]!.UnpaidAmount));
		Assert.Equal(100m, Assert.Single(OrderProjection.Instance[orderID]!.Payments).PaymentInfo.Amount);
		// The invoice's items are unchanged after the reopen.
		Assert.Equal(invoice.Info.Items, InvoiceProjection.Instance[orderID]!.LatestEntry!.Info.Items);

		// the video is dropped: the invoice is reversed and issued anew; what was paid above the rest (100 - 119) is nothing to refund
		store.Bus.Send(new RequestOrderItemCancellation(orderID, video.OrderItemID));
		// The two requests leave exactly three invoices: the original, its reversion and a new one
		// for the 119 that remains, numbered 0003 in the month.
		store.Bus.Send(new RequestInvoice(orderID));
		store.Bus.Send(new RequestInvoice(orderID));
		var invoices = InvoiceProjection.Instance[orderID]!.Invoices.ToArray();
		Assert.Equal([false, true, false], invoices.Select(i => i.IsReversion));
		Assert.Equal(($"{Time.Today:yyyyMM}-0003", 119m), (invoices[2].Info.Number, invoices[2].Info.GetAmount().GrossAmount));
		// 100 paid against a 119 total leaves no overpayment, so a refund without an amount is
		// refused.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestRefund(AggregateID<Payment>.Create(), new RefundInfo(orderID, new CashRefund(default)))));
		// Cancelling the whole order makes everything paid refundable, and the refund without an
		// amount takes the paid amount to 0.
		store.Bus.Send(new RequestOrderCancellation(orderID, "weather"));
		store.Bus.Send(new RequestRefund(AggregateID<Payment>.Create(), new RefundInfo(orderID, new CashRefund(default))));
		Assert.Equal(0m, OrderProjection.Instance[orderID]!.PaidAmount);
	}

	/// <summary>The booking screen: the cap removed from Carl's paid order, refunded to his account balance, raises the balance by its price.</summary>
	[Fact]
	public void ItemRemoved_RefundedToTheAccountBalance_RaisesIt()
	{
		using var store = new TestStore();
		var carl = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(carl, new PersonInfo(null, null, "Carl", null, "Cole", null, null, Gender.Unknown, default, null, null), false));
		var orderID = AggregateID<Order>.Create();
		var shirt = new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Shirt"), default, new CharacteristicsInfo(),
			new ValueInfo(PriceInfo.FromGross(29.90m, 0.19m)), new IntegerQuantityInfo(1, PriceInfo.FromGross(29.90m, 0.19m)));
		var cap = shirt with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Cap") };
		// RegisteredPersonExtraOrderInfo ties the order to the registered person. The two items at
		// 29.90 each are then paid in full with 59.80 in cash.
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Cole", EMail = "carl@example.org" }, RegisteredPersonExtraOrderInfo.FromPersonID(carl)),
			[shirt, cap], 10, VoucherCodeProvider.Instance));
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, 59.80m, 59.80m, 0)));

		var form = new OrderForm(OrderProjection.Instance[orderID], new OrchestratorState(false));
		All(form.Render()).Last(n => n.Attributes.GetValueOrDefault("type") as string == "checkbox").Change!("true"); // the cap's
		// Remove, then choose the account balance as refund target, then save, then confirm the
		// delete dialog; the balance is checked only after all four steps.
		Click(form.Render, "Remove");
		Type(form.Render, "Account balance", "true");
		Click(form.Render, "Save");
		Click(form.Render, "Do you really want to delete the selected items?");
		// The balance starts from nothing here, so it rises by exactly the cap's price, 29.90.
		Assert.Equal(29.90m, AccountProjection.Instance[new PersonAccountOwner(carl)]!.Balance);
	}
}
