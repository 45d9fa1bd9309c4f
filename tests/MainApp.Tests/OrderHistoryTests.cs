/*
 * Drives the billing, order-history and person domains through the command bus of a test store,
 * then reopens the store and checks the projections rebuilt from its events. The first test builds
 * one order holding a money voucher and a tandem voucher. It spends voucher credit outside the
 * order, completes the tandem voucher, pays part of the order in cash, cancels the money voucher
 * and turns the order's contact into a person. The second test checks that an external voucher
 * payment lowers the voucher's remaining value and keeps the date it was given. Commands that
 * break a rule are expected to throw CommandRejectedException.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Billing.Payment.Event;
using BC.Manifest.Person;
using BC.OrderItems;
using BC.Person.Command;
using BC.Webshop.History;
using PersonAggregate = BC.Person.Person;

namespace MainApp.Tests;

/// <summary>The booking screen's domain parts: a money voucher spent elsewhere, a tandem voucher used up, the order's history, a customer registered as a person.</summary>
public class OrderHistoryTests
{
	[Fact]
	public void VoucherSpentElsewhere_TandemVoucherCompleted_HistoryAndCustomerPerson_AfterRestart()
	{
		using var store = new TestStore();
		var orderID = AggregateID<Order>.Create();
		var contact = OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee", EMail = "ann@example.com", Phone1 = "+49 171 5550" };
		var money = MoneyVoucherOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Voucher"), Amount = 100 };
		var tandem = TandemVoucherOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, default)) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Tandem voucher"), ValueInfo = new ValueInfo(PriceInfo.FromGross(250m, 0.19m))
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(contact), [money, tandem], 10, VoucherCodeProvider.Instance));
		// The submit has the code provider fill in both voucher codes, and the test reads them
		// back from the order projection as soon as Send returns.
		var moneyCode = OrderProjection.Instance[money.OrderItemID]!.OrderItem.GetCode();
		var tandemCode = OrderProjection.Instance[tandem.OrderItemID]!.OrderItem.GetCode();

		// the backend's "register external payment" on a money voucher: it uses up credit but pays no order
		var external = AggregateID<Payment>.Create();
		// Spends 30 of the money voucher's 100, which leaves 70 on it.
		store.Bus.Send(new RegisterPayment(external, new ExternalVoucherPaymentInfo("at the partner shop", 30, default, moneyCode)));
		// 70.01 is one cent above the remaining 70, so the command is refused, and the message is
		// expected to state the 70.00 still available.
		var refused = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(),
			new ExternalVoucherPaymentInfo("too much", 70.01m, default, moneyCode))));
		Assert.Contains("70.00", refused.Message);
		// A code that belongs to no voucher is refused as well.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(),
			new ExternalVoucherPaymentInfo("no voucher", 5, default, "NO-SUCH-CODE"))));

		// a tandem voucher used up for a ticket in one step, once
		var ticketID = AggregateID<OrderItem>.Create();
		// Completion ties the tandem voucher to the new ticket. A second completion with the same
		// code is refused, and so is a completion given the money voucher's code.
		store.Bus.Send(new CompleteTandemVoucher(AggregateID<Payment>.Create(), orderID, tandemCode, ticketID));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new CompleteTandemVoucher(AggregateID<Payment>.Create(), orderID, tandemCode, ticketID)));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new CompleteTandemVoucher(AggregateID<Payment>.Create(), orderID, moneyCode, ticketID)));

		// Only this cash payment of 50 counts toward the order: the paid amount checked later is
		// 50, without the 30 spent externally.
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new ManualPaymentInfo(orderID, 50, ManualPaymentHandlingType.Cash)));
		store.Bus.Send(new RequestOrderItemCancellation(orderID, money.OrderItemID));

		// the order's customer becomes a person, with his e-mail address and phone number; a contact without a name is refused
		var personID = AggregateID<PersonAggregate>.Create();
		// The contact has a first and last name, an e-mail address and a phone number, and these
		// are checked on the person after the reopen. The second contact carries only an e-mail
		// address and is refused.
		store.Bus.Send(new RegisterPersonFromContact(personID, contact));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RegisterPersonFromContact(AggregateID<PersonAggregate>.Create(),
			OrderContactInfo.Default(Languages.en) with { EMail = "x@example.com" })));

		// Reopening rebuilds every projection from the stored events, so each assert below checks
		// state as it stands after a restart.
		store.Open();
		var voucher = PaymentProjection.Instance.GetVoucherEntry(moneyCode);
		Assert.Null(voucher); // the money voucher was cancelled with its item
		Assert.Equal(50m, PaymentProjection.Instance.GetPaidAmount(orderID));
		Assert.Equal(ticketID, ((ServiceVoucherOrderItemEntry)OrderProjection.Instance[tandem.OrderItemID]!).ResultingTicket);
		var order = OrderProjection.Instance[orderID]!;
		// The cancelled money voucher is listed as removed, dated today, and its removal also sets
		// the order's Edited time.
		Assert.Equal([money.OrderItemID], order.RemovedOrderItemEntries.Select(r => r.OrderItemEntry.OrderItemID));
		Assert.Equal(Time.Today, order.RemovedOrderItemEntries[0].DateOfRemoval);
		Assert.NotEqual(default, order.Edited);

		// The history holds exactly these three events, in order, so the other commands sent above
		// leave no further entry in this order's history.
		var history = OrderHistoryProjection.Instance[orderID]!.HistoricalEvents.Select(e => e.GetType().Name).ToArray();
		Assert.Equal(["OrderSubmitted", "PaymentRegistered", "OrderItemCancelled"], history);

		var person = PersonProjection.Instance[personID]!;
		Assert.Equal(("Ann", "Lee", "ann@example.com", "+49 171 5550"), (person.Info.FirstName, person.Info.LastName, person.EmailAddress, person.PhoneNumber));
		// GetWebshopContact maps the person back to a contact with the same first name and e-mail
		// address.
		Assert.Equal(("Ann", "ann@example.com"), (person.GetWebshopContact().FirstName, person.GetWebshopContact().EMail));
	}

	[Fact]
	public void ExternalVoucherPayment_UsesUpCredit_AfterRestart()
	{
		using var store = new TestStore();
		var money = MoneyVoucherOrderItem.Default with { OrderItemID = AggregateID<OrderItem>.Create(), Text = LocalizableString.T("Voucher"), Amount = 80 };
		store.Bus.Send(new SubmitOrder(AggregateID<Order>.Create(), new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee" }), [money], 10,
			VoucherCodeProvider.Instance));
		var code = OrderProjection.Instance[money.OrderItemID]!.OrderItem.GetCode();
		// Spends 30 of the 80 and gives the payment an explicit date instead of the current time.
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new ExternalVoucherPaymentInfo("partner", 30, new DateOnly(2027, 3, 1), code)));

		store.Open();
		var voucher = PaymentProjection.Instance.GetVoucherEntry(code);
		// 80 - 30 = 50 remains on the voucher.
		Assert.Equal((80m, 50m), (voucher.InitialValue, voucher.RemainingValue));
		// Single also proves that the store holds exactly one payment, and that payment's date is
		// the one passed in the command.
		Assert.Equal(new DateOnly(2027, 3, 1), DateOnly.FromDateTime(PaymentProjection.Instance.Single().DateTimeOffset.DateTime));
	}
}
