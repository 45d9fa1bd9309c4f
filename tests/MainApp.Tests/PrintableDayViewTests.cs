/*
 * Checks the printable day view of tandem appointments. Each test plans a day and books a tandem
 * ticket on one slot through BookTandem. It then renders the view's header and body together and
 * reads their joined inner text. The card prints the order's contact, not the jumper on the
 * ticket, and a booking shows only on its own day.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using ACL.UI.React;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Reports › Day view: the chosen day's tandem appointments as printable cards with the customer's name and phone.</summary>
public class PrintableDayViewTests
{
	[Fact]
	public void BookedTandem_ShowsOnItsDay_NotOnTheNext_AfterRestart()
	{
		using var store = new TestStore();
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var date = new DateOnly(2027, 5, 3);
		// The jumper is Ann Lee but the order is placed by Bob Lee, so the expected card text
		// tells which contact the view prints.
		BookTandem(store, location, new LocalDateTime(date, new TimeOnly(10, 0)), ContactInfo.Default() with { FirstName = "Ann", LastName = "Lee" },
			OrderContactInfo.Default(Languages.en) with { FirstName = "Bob", LastName = "Lee", Phone1 = "555-0199" });

		// Opening the store again before the view is built makes the view read the booking back,
		// as the restart in the test name requires.
		store.Open();
		var view = new PrintableDayView(MainApp.Webshop.Controller.Backend.Orchestrator.Type.Tandem);
		VNode render() => ACL.MUI.DOM.Div(view.RenderHeader(), view.Render());
		Type(render, "Date", date.ToString("yyyy-MM-dd"));
		// InnerText joins the nodes without separators, so time, first name, last name and phone
		// run together as one string.
		Assert.Contains("10:00BobLee555-0199", render().InnerText);
		Click(render, "Next day");
		// After moving on one day, the phone number no longer appears anywhere in the rendered
		// tree.
		Assert.False(Shows(render(), "555-0199"));
	}

	[Fact]
	public void TwoTandemLocations_TheTandemShowsAtTheLocationItIsBookedAt()
	{
		using var store = new TestStore();
		var (main, north) = (Location.DefaultLocation, AggregateID<Location>.Create());
		store.Bus.Send(new OpenLocation(main, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		store.Bus.Send(new OpenLocation(north, new LocationInfo("Flugplatz Nord", "FN"), ScheduleType.Main));
		var date = new DateOnly(2027, 5, 3);
		BookTandem(store, north, new LocalDateTime(date, new TimeOnly(11, 0)), ContactInfo.Default(),
			OrderContactInfo.Default(Languages.en) with { FirstName = "Eva", LastName = "Nord", Phone1 = "555-0123" });

		// Here the day is passed to the constructor instead of being typed into the Date field.
		var view = new PrintableDayView(MainApp.Webshop.Controller.Backend.Orchestrator.Type.Tandem, date);
		Assert.Contains("11:00EvaNord555-0123", ACL.MUI.DOM.Div(view.RenderHeader(), view.Render()).InnerText);
	}

	/// <summary>A day planned at <paramref name="location"/> with a tandem slot at <paramref name="time"/>, and a tandem ticket ordered by
	/// <paramref name="orderContact"/> and booked on it.</summary>
	static void BookTandem(TestStore store, AggregateID<Location> location, LocalDateTime time, ContactInfo jumper, OrderContactInfo orderContact)
	{
		// The day runs from 9:00 for eight hours with 30-minute steps. It holds one tandem slot at
		// the booked time with capacity 2, so a single booking fits.
		store.Bus.Send(new ScheduleDay(location, new DayPlanInfo(new LocalDateTime(time.Date, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30),
			[new TandemSlot(time.Time, default, null, false, false, 2)])));
		var orderID = AggregateID<Order>.Create();
		var tandem = TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, new Altitude(4000))) with { OrderItemID = AggregateID<OrderItem>.Create(), Contact = jumper };
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(orderContact), [tandem], 10, VoucherCodeProvider.Instance));
		// Scheduling the ticket's order item at the slot's time and location is what puts the
		// appointment on the day.
		store.Bus.Send(new ScheduleOrderItems(location, [new ScheduledOrderItem(tandem.OrderItemID, orderID, time, SchedulingType.Time, location)]));
	}
}
