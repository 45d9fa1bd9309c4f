/*
 * Plans a tandem day through the ScheduleDay command and copies its week with the week copy form.
 * It then books two order items into the first slot and checks how new plans for the booked day
 * are judged against those bookings. Slots and their use are read from the location projection and
 * TandemBookingView after store.Open().
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Location;
using BC.Location.Command;
using BC.OrderItems;
using BC.Webshop;
using MainApp.Webshop.Controller.Backend.Planning;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

// The Schedule screen (PlanningOrchestrator, TandemController, TandemDayForm) waits for MainApp.Styles and the course planning;
// the day is planned through its command and the week is copied through the week copy form of the calendar.
public class ScheduleTests
{
	static TandemSlot Slot(int hour, int capacity) => new(new TimeOnly(hour, 0), default, null, false, false, capacity);

	/// <summary>
	/// Every test day starts at 9:00 and lasts eight hours with 30-minute steps; only the slots
	/// differ.
	/// </summary>
	static DayPlanInfo Day(DateOnly date, params TandemSlot[] slots) =>
		new(new LocalDateTime(date, new TimeOnly(9, 0)), TimeSpan.FromHours(8), 1, TimeSpan.FromMinutes(30), slots);

	[Fact]
	public void PlanDay_CopyWeek_BookingUsesCapacity_SurvivesRestart()
	{
		using var store = new TestStore();
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var monday = new DateOnly(2027, 5, 3);
		store.Bus.Send(new ScheduleDay(location, Day(monday, Slot(10, 2), Slot(12, 3))));

		var copy = new WeekCopyForm(monday, location);
		Click(() => copy.RenderPaste(7, monday.AddDays(7)), "p");

		var orderID = AggregateID<Order>.Create();
		var items = Enumerable.Range(0, 2).Select(_ => new SimpleOrderItem(AggregateID<OrderItem>.Create(), LocalizableString.T("Tandem", "Tandem"), default,
			new CharacteristicsInfo(), new ValueInfo(PriceInfo.FromGross(200m, 0.19m)).ApplyQuantity(1, out var quantity), quantity)).ToArray();
		store.Bus.Send(new SubmitOrder(orderID, new OrderInfo(OrderContactInfo.Default(Languages.en) with { FirstName = "Ann", LastName = "Lee" }), items, 10, VoucherCodeProvider.Instance));
		// Both items are booked at 10:30, which the assertions below show counting against the
		// 10:00 slot.
		store.Bus.Send(new ScheduleOrderItems(location, items.Select(i =>
			new ScheduledOrderItem(i.OrderItemID, orderID, new LocalDateTime(monday, new TimeOnly(10, 30)), SchedulingType.Time, location)).ToArray()));

		// New plans for the booked day are refused for a zero capacity, for two slots at the same
		// hour, and for a capacity of 1, below the two already booked.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ScheduleDay(location, Day(monday, Slot(10, 0)))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ScheduleDay(location, Day(monday, Slot(10, 2), Slot(10, 3)))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ScheduleDay(location, Day(monday, Slot(10, 1), Slot(12, 3)))));

		store.Open();
		var entry = LocationProjection.Instance[location]!;
		// Only the 10:00 slot is used, two of two. The copy a week later has the same slots with
		// nothing booked.
		Assert.Equal([(10, 2, 2), (12, 3, 0)], entry.GetSlotsByDate(monday).Select(s => (s.StartTime.Hour, s.Capacity, s.UsedCapacity)));
		Assert.Equal([(10, 2, 0), (12, 3, 0)], entry.GetSlotsByDate(monday.AddDays(7)).Select(s => (s.StartTime.Hour, s.Capacity, s.UsedCapacity)));
		var day = TandemBookingView.Instance[monday, location];
		// The enabled capacity is 2 + 3 = 5 with two places used, so the first slot has nothing
		// left.
		Assert.Equal((2, 5, "Lee", 0), (day.UsedCapacity, day.EnabledCapacity, day.Slots[0].OrderCards.Single().LastName, day.Slots[0].Available));
		Assert.Equal((2, 3), (day.Slots[0].Slots.Count(s => s.BlockType == TandemBookingView.BlockType.Full), day.Slots[1].Slots.Count(s => !s.IsAppointment)));
		// The refused plans leave no entry in the day's history; only the first plan is recorded.
		Assert.Single(entry[monday]!.HistoryEntries);
	}
}
