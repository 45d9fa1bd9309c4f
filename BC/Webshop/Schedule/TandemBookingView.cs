using ACL.ES;
using BC.Billing.Order;
using BC.Location;

namespace BC.Webshop
{
	/// <summary>The tandem bookings of a day at a location, slot by slot, as the planning calendar and the day reports show them.</summary>
	public class TandemBookingView
	{
		public static TandemBookingView Instance { get; } = new();

		/// <summary>The day at <paramref name="locationID"/> on <paramref name="date"/>; empty when nothing is planned.</summary>
		public TandemBookingDay this[DateOnly date, AggregateID<Location.Location> locationID]
		{
			get
			{
				var day = LocationProjection.Instance[locationID]?[date];
				var slots = day?.PlannedTimeSlots.Select(s => new UITimeSlot(date, s.StartTime, s.IsEnabled, s.Capacity, OrderCards(s.OrderItems.Select(id => OrderProjection.Instance[id])), false)).ToList() ?? [];
				var unslotted = day == null ? [] : day.ScheduledOrderItems.Where(s => day.SlotAt(s.Info.Appointment.Time) == null)
					.Select(s => OrderProjection.Instance[s.Info.OrderItemID]).ToArray();
				if (unslotted.Length > 0) slots.Insert(0, new UITimeSlot(date, default, false, 0, OrderCards(unslotted), true));
				return new TandemBookingDay(date, locationID, slots.ToArray());
			}
		}

		static OrderCard[] OrderCards(IEnumerable<OrderItemEntry> items) => items.GroupBy(i => i.OrderID)
			.Select(g => OrderProjection.Instance[g.Key]?.Order.Contact is { } contact
				? new OrderCard(contact.FirstName, contact.LastName, g.ToArray())
				: new OrderCard("", "", g.ToArray()))
			.ToArray();

		/// <summary>The booked order items of one order in a slot, under the order's contact name.</summary>
		public record OrderCard(string FirstName, string LastName, OrderItemEntry[] Appointments);

		/// <summary>A slot of the day; <see cref="IsDefault"/> holds the bookings that fall into no planned slot.</summary>
		public record UITimeSlot(DateOnly Date, TimeOnly Time, bool IsEnabled, int Capacity, OrderCard[] OrderCards, bool IsDefault)
		{
			public int RequiredCapacity => OrderCards.Sum(c => c.Appointments.Length);
			public int Available => Capacity - RequiredCapacity;
		}
	}

	/// <summary>A day of <see cref="TandemBookingView"/>: the capacity of its enabled slots and how much of it the bookings use.</summary>
	public record TandemBookingDay(DateOnly Date, AggregateID<Location.Location> LocationID, TandemBookingView.UITimeSlot[] Slots)
	{
		public int UsedCapacity => Slots.Sum(s => s.RequiredCapacity);
		public int EnabledCapacity => Slots.Where(s => s.IsEnabled).Sum(s => s.Capacity);
		public bool DayIsFilledOverMaxCapacity => UsedCapacity > EnabledCapacity;
		public bool AnyOverbookedSlots => Slots.Any(s => !s.IsDefault && s.Available < 0) || Slots.Any(s => s.IsDefault);
		public double PercentFull => EnabledCapacity == 0 ? UsedCapacity > 0 ? 100 : 0 : Math.Min(100.0, 100.0 * UsedCapacity / EnabledCapacity);
	}
}
