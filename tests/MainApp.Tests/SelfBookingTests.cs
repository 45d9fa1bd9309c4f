/*
 * Tests of the pages where a customer changes, cancels or books his own tandem appointment. Each
 * test starts a fresh TestStore and builds a drop zone with DropZone: the permit in the
 * self-scheduling settings, a tandem product, the location, and a day with two slots. BookedTandem
 * then needs that location, day and product to add an order whose tandem is scheduled at 10:00 and
 * to open its page. The page is driven by re-rendering a controller and clicking or typing on
 * shown texts, and projections are read after store.Open().
 */
extern alias PaymentEngine;
using ACL.ES;
using ACL.Net;
using ACL.Sys;
using ACL.Units;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Billing.ProductCatalog;
using BC.Billing.ProductCatalog.Command;
using BC.Config.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>SelfBooking (`?id` / `?orderitemid`): a customer moves his own tandem appointment to another slot through his link.</summary>
public class SelfBookingTests
{
	/// <summary>
	/// The tandem moves from 10:00 to 14:00. Confirming is tried once without the terms ticked and
	/// once with them, and only the second shows the thank-you text.
	/// </summary>
	[Fact]
	public void Customer_MovesHisTandemToAnotherSlot_OnlyWithTheTermsAccepted()
	{
		using var store = new TestStore();
		var (location, day, tandemID) = DropZone(store, SchedulePermitType.Change);
		var (orderID, tandem, render) = BookedTandem(store, location, day, tandemID);

		// The change flow is opened by the permit's text as the page shows it.
		Click(render, SchedulePermitType.Change.T(false));
		// ClickExactly compares the whole trimmed text, so the day number and the time each hit
		// only an element with exactly that text.
		ClickExactly(render, day.Day.ToString());
		ClickExactly(render, "14:00");
		Click(render, "Select date");
		Click(render, "Confirm changes");
		Assert.False(Shows(render(), ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.SelfSchedulingThankYou])); // refused: terms not accepted
		Type(render, "I have read and accept the terms and conditions", "true");
		Click(render, "Confirm changes");
		Assert.True(Shows(render(), ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.SelfSchedulingThankYou]));
		// The store is reopened before the projections are read, so the new appointment and the
		// payment are checked after a restart.
		store.Open();
		Assert.Equal(new LocalDateTime(day, new TimeOnly(14, 0)), LocationProjection.Instance[tandem.OrderItemID]!.Info.Appointment);
		Assert.Equal((orderID, 249m), (Assert.Single(PaymentProjection.Instance).PaymentInfo.OrderID, PaymentProjection.Instance.Single().PaymentInfo.Amount)); // the rest is asked online
	}

	/// <summary>
	/// A voucher order is paid in cash in full, and its code then opens a booking at 14:00 that
	/// turns the voucher into a scheduled ticket.
	/// </summary>
	[Fact]
	public void Customer_RedeemsHisVoucher_PicksASlotAndConfirms()
	{
		using var store = new TestStore();
		var (location, day, tandemID) = DropZone(store, SchedulePermitType.RedeemVoucher);
		var orderID = AggregateID<Order>.Create();
		var voucher = TandemVoucherOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), ProductID = tandemID, Text = LocalizableString.T("Tandem voucher"), ValueInfo = new ValueInfo(PriceInfo.FromGross(249m, 0.19m))
		};
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Tom", LastName = "Lee", EMail = "lee@example.org" }), [voucher], 10, VoucherCodeProvider.Instance));
		// Cash of 249 covers the gross price of 249, so the voucher counts as paid.
		store.Bus.Send(new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, 249m, 249m, 0m)));
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?redeemvoucher") }));
		var page = new RedeemVoucherController();
		var render = () => page.Render();

		Type(render, "Voucher code", OrderProjection.Instance[voucher.OrderItemID]!.OrderItem.GetCode());
		Click(render, "Redeem Voucher");
		// Once the code is accepted, exactly one enabled button is left, and its text is Schedule.
		Assert.Equal(["Schedule"], All(render()).Where(n => n.Tag == "button" && !n.Attributes.ContainsKey("disabled")).Select(n => n.InnerText.Trim()));
		Click(render, SchedulePermitType.Schedule.T(false));
		ClickExactly(render, day.Day.ToString());
		ClickExactly(render, "14:00");
		Click(render, "Select date");
		foreach (var (label, text) in new[] { ("First name", "Tom"), ("Last name", "Lee"), ("E-mail", "lee@example.org"), ("Phone number", "+4917012345") })
			Type(render, label, text);
		Click(render, "Redeem voucher");
		Assert.True(Shows(render(), ConfigProjection.Instance.FrontEndTextConfig[FrontEndTextType.RedeemVoucherThankYou]));
		store.Open();
		// The day's only scheduled item must be the new ticket. The voucher's entry is cast to
		// ServiceVoucherOrderItemEntry, so any other entry type fails the test with a cast error.
		var ticket = Assert.Single(LocationProjection.Instance.GetScheduledOrderItems(location, day)).Info;
		Assert.Equal((new TimeOnly(14, 0), ticket.OrderItemID), (ticket.Appointment.Time, ((ServiceVoucherOrderItemEntry)OrderProjection.Instance[voucher.OrderItemID]!).ResultingTicket));
	}

	/// <summary>"Cancel" is offered for a booked tandem and, saved, takes its appointment away (the slot is free again); an item without one is not offered it.</summary>
	[Fact]
	public void Customer_CancelsHisAppointment_TheSlotIsFreeAgain()
	{
		using var store = new TestStore();
		var (location, day, tandemID) = DropZone(store, SchedulePermitType.Cancel);
		var (_, tandem, render) = BookedTandem(store, location, day, tandemID);

		// After this click the Cancel text may no longer be clickable, as the next assertion
		// checks.
		ClickExactly(render, SchedulePermitType.Cancel.T(false));
		Assert.DoesNotContain(All(render()), n => n.Click != null && n.InnerText.Trim() == SchedulePermitType.Cancel.T(false));
		Type(render, "I have read and accept the terms and conditions", "true");
		Click(render, "Confirm changes");
		// Cancelling leaves the default appointment and no scheduled item on the day, without a
		// store reopen.
		Assert.Equal(default, LocationProjection.Instance[tandem.OrderItemID]!.Info.Appointment);
		Assert.Empty(LocationProjection.Instance.GetScheduledOrderItems(location, day));
	}

	/// <summary>An order of a tandem ticket with its appointment at 10:00 on <paramref name="day"/>, and the customer's self-booking page of it.</summary>
	static (AggregateID<Order> OrderID, TandemTicketOrderItem Tandem, Func<VNode> Render) BookedTandem(TestStore store, AggregateID<Location> location, DateOnly day, AggregateID<Product> tandemID)
	{
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with
		{
			OrderItemID = AggregateID<OrderItem>.Create(), ProductID = tandemID, Text = LocalizableString.T("Tandem"), ValueInfo = new ValueInfo(PriceInfo.FromGross(249m, 0.19m))
		};
		// The order's single item is the tandem, priced 249 gross at a 19 % rate.
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { LastName = "Lee", EMail = "lee@example.org" }), [tandem], 10, VoucherCodeProvider.Instance));
		// The tandem is placed in the 10:00 slot of the day, so the 14:00 slot stays free to move
		// into.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(tandem.OrderItemID, orderID, new LocalDateTime(day, new TimeOnly(10, 0)), SchedulingType.CurrentlyActive, location)]));
		// The session is built from a self-booking request before the controller is created, and
		// the object itself is discarded.
		_ = new Session(SessionStartupInfo.FromRequest(new HttpRequest { Path = "/", Arguments = new Arguments("?selfbooking&id=x") }));
		var page = new SelfSchedulingController(tandem.OrderItemID, SelfSchedulingType.ChangeAppointment);
		// The payment engine runs in simulation, with a handler that does nothing.
		PaymentEngine::Payment.Engine.Init(_ => { }, simulate: true);
		// The closure re-renders the same controller on every call, so each helper sees the page
		// as the previous action left it.
		return (orderID, tandem, () => page.Render());
	}

	/// <summary>A drop zone whose tandem has two free slots (10:00, 14:00) on a day ten days ahead; self-scheduling allows <paramref name="permit"/>.</summary>
	static (AggregateID<Location> Location, DateOnly Day, AggregateID<Product> TandemID) DropZone(TestStore store, SchedulePermitType permit)
	{
		// The settings hold this one permit, allowed, so each test enables only the flow it
		// drives.
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.SelfSchedulingConfig with { Permits = [new SelfSchedulingPermit(permit, true)] }));
		var location = AggregateID<Location>.Create();
		var day = Time.Today.AddDays(10);
		var catalogID = AggregateID<ProductCatalog>.Create();
		var tandemID = AggregateID<Product>.Create();
		var price = new ProductPrice(ProductPriceDefinition.Gross, default, 249m, 249m);
		store.Bus.Send(new AddProductCatalog(catalogID, new ProductCatalogInfo("Shop", Time.Today, Time.Today.AddYears(2))));
		// The product is priced 249 at 4000, bound to this location, and sold as ticket and as
		// voucher.
		store.Bus.Send(new AddProduct(catalogID, tandemID, new JumpProductInfo(new ProductInfo(LocalizableString.T("Tandem"), null, [], default, default, false),
			"tandem", [new AltitudePrice(new Altitude(4000), price)], default, 0, [location], [VoucherType.Ticket, VoucherType.Voucher], new ExpirationDates(), default, [])));
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ", DefaultProducts: [tandemID]), ScheduleType.Main));
		// The day runs 8 hours from 9:00 in 30-minute steps. Both tandem slots have a capacity of
		// 2.
		store.Bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(day, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
			[new TandemSlot(new TimeOnly(10, 0), default, null, false, false, 2), new TandemSlot(new TimeOnly(14, 0), default, null, false, false, 2)])));
		return (location, day, tandemID);
	}

	/// <summary>
	/// This renders once and takes the last node that has a click handler and the given trimmed
	/// text. Last throws when none matches, which fails the test.
	/// </summary>
	internal static void ClickExactly(Func<VNode> render, string text) => All(render()).Last(n => n.Click != null && n.InnerText.Trim() == text).Click!();
}
